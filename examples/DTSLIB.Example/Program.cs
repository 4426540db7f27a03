/*
 * Runs each DTSLIB utility once and prints what it returns: a byte conversion round trip, a queue
 * filled with two arrays and dequeued once, an XML save and recall of a settings dictionary, a
 * timing report written to a CSV file, and a window of enum drop-downs. The steps share no state
 * except files in the working directory. The drop-down choices are printed only after the window
 * closes, because Application.Run blocks until then.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using RALMEDEX.DAS.Concepts.Test.Module;
using RALMEDEX.DASLib.Utility;

namespace RALMEDEX.DASLib.Example
{
    /// <summary>
    /// Uses each part of DTSLIB once and prints what it gives.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Converts -123456 to bytes and reads it back from offset 0, so the second printed
            // value matches the first only if the two calls agree.
            byte[] bytes = ByteConvertor.ToByteArray(-123456);
            Int32 number;
            ByteConvertor.Convert(bytes, 0, out number);
            Console.WriteLine("ByteConvertor: -123456 -> {0} -> {1}", BitConverter.ToString(bytes), number);

            using (SecureQueue<byte> queue = new SecureQueue<byte>(SecureQueue<byte>.NullPolicy.SkipNull, "Example"))
            {
                queue.Enqueue(new byte[] { 1, 2 });
                queue.Enqueue(new byte[] { 3, 4, 5 });
                // Dequeue(true) is called once after both arrays are in; UtilityTests expects such
                // a call to return the enqueued arrays joined in order, here 1 2 3 4 5.
                Console.WriteLine("SecureQueue: dequeued {0}", string.Join(" ", queue.Dequeue(true)));
            }

            XmlDictionary settings = new XmlDictionary();
            settings.Dictionary.Add("TestName", "Sled 4");
            settings.Dictionary.Add("SampleRate", 10000);
            settings.Dictionary.Add("PreTriggerSeconds", 0.5);
            // The same serializer both writes and reads the file.
            XmlSerializer serializer = new XmlSerializer(typeof(XmlDictionary));
            using (StreamWriter writer = new StreamWriter("Settings.xml"))
            {
                serializer.Serialize(writer, settings);
            }
            using (StreamReader reader = new StreamReader("Settings.xml"))
            {
                // Replacing settings with the recalled object means the printed type names show
                // what survived the round trip, not what was added.
                settings = (XmlDictionary)serializer.Deserialize(reader);
            }
            foreach (var entry in settings.Dictionary)
            {
                Console.WriteLine("XmlDictionary: {0} = {1} ({2})", entry.Key, entry.Value, entry.Value.GetType().Name);
            }

            StopWatchQueue watch = new StopWatchQueue("ExampleWatch");
            for (int i = 0; i < 5; i++)
            {
                watch.Start();
                Thread.Sleep(2);
                watch.Stop();
            }
            watch.DumpData();
            // Earlier runs can leave more files that match ExampleWatch*.csv; Max takes the one
            // with the greatest name.
            string report = Directory.GetFiles(".", "ExampleWatch*.csv").Max();
            Console.WriteLine("StopWatchQueue: {0}", report);
            // UtilityTests expects these two lines to be the entry count and the statistics line.
            Console.WriteLine(string.Join(Environment.NewLine, File.ReadLines(report).Take(2)));

            // The excitation drop-down gets a filter that is false for Volt2, so that value is
            // left out of its list.
            ComboBox[] dropDowns = { new EnumShuntMode(), new EnumZeroMethod(),
                new EnumExcitation(option => option != ExcitationVoltageOption.Volt2),
                new EnumBridgeType(), new EnumRecordingMode() };
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            foreach (ComboBox dropDown in dropDowns)
            {
                // Setting index 0 needs at least one item; an empty list would make ComboBox
                // throw.
                dropDown.SelectedIndex = 0;
                panel.Controls.Add(dropDown);
            }
            Form form = new Form { Text = "DTSLIB drop-downs" };
            form.Controls.Add(panel);
            Application.Run(form);
            foreach (ComboBox dropDown in dropDowns)
            {
                // SelectedItem holds whatever the user last chose before closing the window.
                Console.WriteLine("{0}: {1}", dropDown.GetType().Name, dropDown.SelectedItem);
            }
        }
    }
}
