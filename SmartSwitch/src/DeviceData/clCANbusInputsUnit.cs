using System;

namespace Smart_Switch
{
    /// <summary>
    /// CAN-bus inputs unit 1..4: input settings (DATA_BYTES, upload `$3` 33, IS_INPUTS_CHANGED) and live values.
    /// </summary>
    public class clCANbusInputsUnit : clDataBase
    {
        // Layout of DATA_BYTES: 28 bytes, all a `$3` 33 frame carries (ddata[4..31]); [0] bits 0-5 = A1..A6,
        // [1] = B1..B8, [2] = C1..C8 input-enable masks; the other bytes are kept as received.
        private const int COUNT = 28;
        private readonly byte id;
        private readonly byte[] data = new byte[COUNT];
        private byte canbusIuId;
        private byte[] inputsStatus = new byte[3];
        private string unitTemperature;
        private bool trickleDown = true, pendingInputs, pendingMasks, isControlEnabled;

        public clCANbusInputsUnit(MainWindow parent, byte id) : base(parent)
        {
            // The unit number is fixed here and alone decides the mask rebuild; a later
            // CANBUS_IU_ID change does not affect it.
            this.id = id;
            canbusIuId = id;
        }

        public bool IS_INPUTS_CHANGED { get; set; }

        public bool IS_PROCESSED { get; set; }

        /// <summary>
        /// While false, user edits are only collected; setting it true flags them, calls triggerChange and,
        /// on unit 1, rebuilds the 22-channel input lists if a mask (DATA_BYTES[0..2]) changed.
        /// </summary>
        public bool TRICKLE_DOWN
        {
            get { return trickleDown; }
            set
            {
                trickleDown = value;
                Flush();
            }
        }

        public byte CANBUS_IU_ID
        {
            get { return canbusIuId; }
            set
            {
                canbusIuId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reply 0x43/0x22 buf[3..30] = upload `$3` 33 ddata[4..31]; always 28 bytes, copied in and out.
        /// </summary>
        public byte[] DATA_BYTES
        {
            // The copy means edits to the returned array cannot reach the store without being
            // flagged.
            get { return (byte[])data.Clone(); }
            set
            {
                // Only the first Min(28, length) bytes are overwritten and the rest keep their
                // values. For example, a 10-byte array replaces data[0..9], and a null or empty
                // array changes nothing.
                for (int k = 0; k < Math.Min(COUNT, value?.Length ?? 0); k++)
                {
                    if (data[k] != value[k] && OWNER == (int)myGlobals.EDataSource.DATA_SOURCE_NA)
                    {
                        pendingInputs = true;
                        // Only unit 1 owns the 22-channel lists, and only its mask bytes 0..2 make
                        // them stale.
                        pendingMasks |= k < 3 && id == 1;
                    }
                    data[k] = value[k];
                }
                // This notifies even when no byte changed.
                OnPropertyChanged();
                Flush();
            }
        }

        public byte[] INPUTS_STATUS
        {
            get { return inputsStatus; }
            set
            {
                inputsStatus = value;
                OnPropertyChanged();
            }
        }

        public string UNIT_TEMPERATURE
        {
            get { return unitTemperature; }
            set
            {
                unitTemperature = value;
                OnPropertyChanged();
            }
        }

        public bool IS_CONTROL_ENABLED
        {
            get { return isControlEnabled; }
            set
            {
                isControlEnabled = value;
                OnPropertyChanged();
            }
        }

        private void Flush()
        {
            if (!trickleDown || !pendingInputs)
            {
                return;
            }
            IS_INPUTS_CHANGED = true;
            bool rebuild = pendingMasks;
            pendingInputs = pendingMasks = false;
            parent?.triggerChange(this);
            if (rebuild)
            {
                parent?.update_22ch_canbus_inputs_list_on_childs();
            }
        }
    }
}
