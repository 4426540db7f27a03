// The enums of the DAS concepts (test, module, sensor) that the drop-downs of Utility.cs list.

namespace RALMEDEX.DAS.Concepts.Test
{
    /// <summary>
    /// How a test records: until memory is full, or the latest data around the trigger.
    /// </summary>
    public enum RecordingMode { RecorderMode, CircularBuffer }
}

namespace RALMEDEX.DAS.Concepts.Test.Module
{
    /// <summary>
    /// The excitation voltage that a module supplies.
    /// </summary>
    public enum ExcitationVoltageOption { Volt2, Volt5, Volt10 }
}

namespace RALMEDEX.DAS.Concepts.Test.Module.Channel.Sensor
{
    /// <summary>
    /// Values keep their declaration order in the drop-down.
    /// </summary>
    public enum BridgeType { FullBridge, HalfBridge, QuarterBridge }

    public enum ShuntModeType { None, Emulation, Resistor }

    public enum ZeroMethodType { None, AverageOverTime, UseDiagnosticsZero }
}
