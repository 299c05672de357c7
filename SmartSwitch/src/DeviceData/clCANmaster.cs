namespace Smart_Switch
{
    /// <summary>
    /// CAN master: live signal bytes from the quick sync (telemetry only).
    /// </summary>
    public class clCANmaster : clDataBase
    {
        private byte[] signalsData = new byte[4];

        public clCANmaster(MainWindow parent) : base(parent)
        {
        }

        /// <summary>
        /// Reply buf[4..7]; telemetry, never flagged. Copied in and out, always 4 bytes.
        /// </summary>
        public byte[] SIGNALS_DATA
        {
            get { return (byte[])signalsData.Clone(); }
            set
            {
                // Fit pads or cuts to exactly 4 bytes; a 2-byte value gives [b0, b1, 0, 0]. The
                // value must not be null.
                signalsData = Fit(value, 4);
                OnPropertyChanged();
            }
        }
    }
}
