using SignalsMonitor;

namespace Smart_Switch
{
    /// <summary>
    /// Power management settings, carried by the `$3` 3 packet.
    /// </summary>
    public class clPowerManagement : clDataBase
    {
        private const int PM_SIZE = 14;

        /// <summary>
        /// Always PM_SIZE long. Reads hand out a copy, so the stored array is never exposed.
        /// </summary>
        private byte[] pmDataBytes = new byte[PM_SIZE];
        private clStandardLists.dev_properties devProperties;

        public clPowerManagement(MainWindow parent) : base(parent)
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
        /// Raw store (no typed views): PM[k] = reply 0x50 buf[k+3] = upload `$3` 3 ddata[k+5].
        /// Copied in and out; always 14 bytes (a longer array gives its first 14).
        /// </summary>
        public byte[] PM_DATA_BYTES
        {
            get { return (byte[])pmDataBytes.Clone(); }
            set
            {
                // Flags only when SetBytes reports a change. Nothing in this class clears the
                // flag.
                if (SetBytes(ref pmDataBytes, value, PM_SIZE))
                {
                    IS_VALUE_CHANGED = true;
                }
            }
        }
    }
}
