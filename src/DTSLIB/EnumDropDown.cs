using System;
using System.Windows.Forms;

namespace RALMEDEX.Utilities
{
    /// <summary>
    /// A drop-down list of the values of the enum T, optionally filtered.
    /// A caller reads the choice from SelectedItem.
    /// </summary>
    /// <typeparam name="T">The enum whose values are listed</typeparam>
    public class EnumDropDown<T> : ComboBox
    {
        public delegate bool Filter(T value);

        /// <summary>
        /// A null filter lists every value. The filter runs once per value, here only.
        /// </summary>
        public EnumDropDown(Filter filterMethod)
        {
            // DropDownList allows no typed text, so SelectedItem is a listed value or null.
            DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                if (filterMethod == null || filterMethod(value))
                {
                    Items.Add(value);
                }
            }
        }
    }
}
