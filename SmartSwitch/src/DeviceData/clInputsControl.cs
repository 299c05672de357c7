using SignalsMonitor;

namespace Smart_Switch
{
    /// <summary>
    /// Inputs settings, carried by the `$3` 29 packet.
    /// </summary>
    public class clInputsControl : clDataBase
    {
        private const int INPUT_SIZE = 29;

        private byte[] inputDataBytes = new byte[INPUT_SIZE];
        private clStandardLists.dev_properties devProperties;

        public clInputsControl(MainWindow parent) : base(parent)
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

        /// <summary>
        /// The store length: every INPUT_DATA_BYTES read returns exactly this many bytes.
        /// </summary>
        public int DATA_BYTES_COUNT
        {
            get { return INPUT_SIZE; }
        }

        /// <summary>
        /// Raw store: [k] = reply 0xFC buf[k+1] = upload `$3` 29 ddata[k+3], all 29 bytes the packet carries;
        /// [8..11] are the pull-up flags (1 = on). Copied in and out; always DATA_BYTES_COUNT bytes.
        /// </summary>
        public byte[] INPUT_DATA_BYTES
        {
            // A copy, so changing the returned array neither alters the store nor skips the change
            // flag.
            get { return (byte[])inputDataBytes.Clone(); }
            set
            {
                // The flag is raised only when SetBytes reports true. This class never clears it.
                if (SetBytes(ref inputDataBytes, value, INPUT_SIZE))
                {
                    IS_VALUE_CHANGED = true;
                }
            }
        }
    }
}
