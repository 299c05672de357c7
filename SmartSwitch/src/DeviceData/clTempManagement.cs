/*
 * Holds a setting byte and a minimum and maximum temperature for each of 21 indices. They change
 * only through SET_PARAMETERS, which stores all three at once, announces every derived view and
 * marks the object changed on a user edit. The getters hand out copies, and TEMP_DATA_INT16
 * rebuilds the combined min/max layout on each read.
 */
using SignalsMonitor;

namespace Smart_Switch
{
    /// <summary>
    /// Temperature limits. Index 0 = device, 1..8 = output id, 9..20 = virtual output id + 8.
    /// </summary>
    public class clTempManagement : clDataBase
    {
        private const int COUNT = 21;

        /// <summary>
        /// Three parallel arrays indexed 0..20; an index outside that range makes SET_PARAMETERS
        /// throw IndexOutOfRangeException.
        /// </summary>
        private readonly byte[] tempSettingBytes = new byte[COUNT];
        private readonly short[] devMinTemp = new short[COUNT];
        private readonly short[] devMaxTemp = new short[COUNT];
        private string devTemperature;
        private string hdcTemperature;
        private clStandardLists.dev_properties devProperties;

        public clTempManagement(MainWindow parent) : base(parent)
        {
        }

        public clStandardLists.dev_properties DEV_PROPERTIES
        {
            get { return devProperties; }
            set
            {
                devProperties = value;
                OnPropertyChanged();
            }
        }

        public bool IS_VALUE_CHANGED { get; set; }

        public byte[] TEMP_SETTING_BYTES
        {
            // Returns a copy, so changing the returned array never alters the stored settings.
            get { return (byte[])tempSettingBytes.Clone(); }
        }

        public short[] DEV_MIN_TEMP
        {
            get { return (short[])devMinTemp.Clone(); }
        }

        public short[] DEV_MAX_TEMP
        {
            get { return (short[])devMaxTemp.Clone(); }
        }

        /// <summary>
        /// 42 entries laid out like clVoltManagement.VOLTAGE_DATA_BYTES: min of index 0..8 at [index], max at [index+9];
        /// min of index 9..20 at [index+9], max at [index+21].
        /// </summary>
        public short[] TEMP_DATA_INT16
        {
            get
            {
                short[] data = new short[2 * COUNT];
                for (int i = 0; i < COUNT; i++)
                {
                    // Example: index 3 puts min at 3 and max at 12; index 12 puts min at 21 and
                    // max at 33; index 20 puts max in the last slot, 41.
                    data[i <= 8 ? i : i + 9] = devMinTemp[i];
                    data[i <= 8 ? i + 9 : i + 21] = devMaxTemp[i];
                }
                return data;
            }
        }

        public string DEV_TEMPERATURE
        {
            get { return devTemperature; }
            set
            {
                devTemperature = value;
                OnPropertyChanged();
            }
        }

        public string HDC_TEMPERATURE
        {
            get { return hdcTemperature; }
            set
            {
                hdcTemperature = value;
                OnPropertyChanged();
            }
        }

        public void SET_PARAMETERS(byte index, short min, short max, byte setting)
        {
            // Identical values return early, so a repeated reply from the unit raises no
            // notifications and sets no flag.
            if (tempSettingBytes[index] == setting && devMinTemp[index] == min && devMaxTemp[index] == max)
            {
                return;
            }
            tempSettingBytes[index] = setting;
            devMinTemp[index] = min;
            devMaxTemp[index] = max;
            // All four views derive from the arrays, so each is announced on any change.
            OnPropertyChanged(nameof(TEMP_SETTING_BYTES));
            OnPropertyChanged(nameof(DEV_MIN_TEMP));
            OnPropertyChanged(nameof(DEV_MAX_TEMP));
            OnPropertyChanged(nameof(TEMP_DATA_INT16));
            // A change not made by the user updates the values but leaves IS_VALUE_CHANGED as it
            // was.
            if (UserEdit())
            {
                IS_VALUE_CHANGED = true;
            }
        }
    }
}
