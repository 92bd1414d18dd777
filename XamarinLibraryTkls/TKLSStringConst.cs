namespace XamarinLibraryTkls
{
    /// <summary>
    /// Pick lists of the sensor and app settings: display text and the value (tag) that is stored
    /// or sent to the sensor.
    /// </summary>
    public static class TKLSStringConst
    {
        /// <summary>
        /// The text of the entry with this tag, or an empty string when the list has none.
        /// </summary>
        public static string SearchByTag(NameCheck[] array, int tag)
        {
            foreach (var nameCheck in array)
            {
                if (nameCheck.Tag == tag)
                {
                    return nameCheck.Name;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// RS-485 baud rates; the tag is the rate itself.
        /// </summary>
        public static readonly NameCheck[] ArrayBaudRate =
        {
            new NameCheck("2400", 2400),
            new NameCheck("4800", 4800),
            new NameCheck("9600", 9600),
            new NameCheck("19200", 19200),
            new NameCheck("38400", 38400),
            new NameCheck("57600", 57600),
            new NameCheck("115200", 115200),
        };

        /// <summary>
        /// Modbus formats before firmware 1.60.
        /// </summary>
        public static readonly NameCheck[] ArrayFormatModbus =
        {
            new NameCheck("Integer", 0),
            new NameCheck("Float", 1),
        };

        /// <summary>
        /// Modbus formats from firmware 1.60: the older ones with the same tags, plus the swapped
        /// float, so a value picked from either list reads back with the same text.
        /// </summary>
        public static readonly NameCheck[] ArrayFormatModbus_1_60 =
        {
            new NameCheck("Integer", 0),
            new NameCheck("Float", 1),
            new NameCheck("Float, swapped words", 2),
        };

        public static readonly NameCheck[] ArrayFormatIndications =
        {
            new NameCheck("Level", 0),
            new NameCheck("Level, %", 1),
        };

        /// <summary>
        /// Frequency output signal; tag 3 puts the sensor into automatic calibration.
        /// </summary>
        public static readonly NameCheck[] ArrayTypeOutputSignal =
        {
            new NameCheck("Frequency", 0),
            new NameCheck("Pulses", 1),
            new NameCheck("Discrete", 2),
            new NameCheck("Auto-calibration", 3),
        };

        /// <summary>
        /// Automatic data transfer; 0 is off.
        /// </summary>
        public static readonly NameCheck[] ArrayModeAutoIssue =
        {
            new NameCheck("Off", 0),
            new NameCheck("Binary", 1),
            new NameCheck("Text", 2),
        };

        /// <summary>
        /// 0 averages over an interval; the other methods use a weight factor.
        /// </summary>
        public static readonly NameCheck[] ArrayTypeAveraging =
        {
            new NameCheck("Interval", 0),
            new NameCheck("Weighted", 1),
        };

        /// <summary>
        /// Output range presets of firmware before 1.55.
        /// </summary>
        public static readonly NameCheck[] ArrayRange =
        {
            new NameCheck("0 - 4095", 0),
            new NameCheck("0 - 1023", 1),
        };

        public static readonly NameCheck[] ArrayYesNo =
        {
            new NameCheck("No", 0),
            new NameCheck("Yes", 1),
        };

        /// <summary>
        /// The tag is the oldAdvertising flag.
        /// </summary>
        public static readonly NameCheck[] ArrayFormatAdvertising =
        {
            new NameCheck("New", 0),
            new NameCheck("Old", 1),
        };

        /// <summary>
        /// Operating modes of an angle sensor's output; the tag is the DeviceAngleOutputMode value.
        /// </summary>
        public static readonly NameCheck[] ArrayOutputsModeAmwl =
        {
            new NameCheck("By threshold", 0),
            new NameCheck("Out of range", 1),
            new NameCheck("Hysteresis", 2),
            new NameCheck("Hysteresis 2", 3),
            new NameCheck("Delta threshold", 4),
            new NameCheck("Pump", 5),
            new NameCheck("Vibration", 6),
            new NameCheck("Temperature", 7),
            new NameCheck("Roll", 8),
            new NameCheck("Pitch", 9),
        };

        public static readonly NameCheck[] ArrayActiveStateOutput =
        {
            new NameCheck("Low", 0),
            new NameCheck("High", 1),
        };

        /// <summary>
        /// Which reading a tare table holds; the tag is the TypeValueTableTare value.
        /// </summary>
        public static readonly NameCheck[] ArrayValueTableTare =
        {
            new NameCheck("ADC level", 0),
            new NameCheck("Frequency", 1),
        };
    }
}
