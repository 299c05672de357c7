/*
 * Keeps a setting byte and a byte-sized minimum and maximum voltage for 21 indices; SET_PARAMETERS
 * writes them, announces both copy-returning views and flags a user edit.
 */
using SignalsMonitor;

namespace Smart_Switch
{
    /// <summary>
    /// Voltage limits. Index 0 = device, 1..8 = output id, 9..20 = virtual output id + 8.
    /// </summary>
    public class clVoltManagement : clDataBase
    {
        private const int COUNT = 21;

        private readonly byte[] voltSettingBytes = new byte[COUNT];
        private readonly byte[] voltageDataBytes = new byte[2 * COUNT];
        private clStandardLists.dev_properties devProperties;

        public clVoltManagement(MainWindow parent) : base(parent)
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

        public byte[] VOLT_SETTING_BYTES
        {
            get { return (byte[])voltSettingBytes.Clone(); }
        }

        /// <summary>
        /// Fixed layout: [0..8] min and [9..17] max of index 0..8; [18..29] min and [30..41] max of index 9..20.
        /// </summary>
        public byte[] VOLTAGE_DATA_BYTES
        {
            get { return (byte[])voltageDataBytes.Clone(); }
        }

        public void SET_PARAMETERS(byte index, byte min, byte max, byte setting)
        {
            // The slots follow the fixed layout: index 5 uses min 5 and max 14, and index 20 uses
            // min 29 and max 41. An index above 20 throws.
            int minSlot = index <= 8 ? index : index + 9;
            int maxSlot = index <= 8 ? index + 9 : index + 21;
            // Identical values return early, so no notification fires and the change flag is
            // untouched.
            if (voltSettingBytes[index] == setting && voltageDataBytes[minSlot] == min && voltageDataBytes[maxSlot] == max)
            {
                return;
            }
            voltSettingBytes[index] = setting;
            voltageDataBytes[minSlot] = min;
            voltageDataBytes[maxSlot] = max;
            OnPropertyChanged(nameof(VOLT_SETTING_BYTES));
            OnPropertyChanged(nameof(VOLTAGE_DATA_BYTES));
            // Only a user edit sets IS_VALUE_CHANGED; values written otherwise are stored without
            // it.
            if (UserEdit())
            {
                IS_VALUE_CHANGED = true;
            }
        }
    }
}
