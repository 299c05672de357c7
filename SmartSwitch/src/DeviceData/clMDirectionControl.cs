using System.Collections.ObjectModel;

namespace Smart_Switch
{
    /// <summary>
    /// A motor-control unit: MCONTROL_DATA[0/1] (ids 7, 8) stand in for outputs 7/8 (or 3/4) set to MOTOR_CONTROL;
    /// id 1 is MOTORCONTROL_DATA. No caller reads the id back.
    /// </summary>
    public class clMDirectionControl : clOutputBase
    {
        /// <summary>
        /// id is not stored; the unit behaves the same for every id.
        /// </summary>
        public clMDirectionControl(MainWindow parent, int id) : base(parent)
        {
            PWM_CONFIG_DATA = new Bytes(10, 256, (i, v) =>
            {
                // PWM writes flag IS_VALUE_CHANGED only when UserEdit() is true.
                if (UserEdit())
                {
                    IS_VALUE_CHANGED = true;
                }
            });
        }

        /// <summary>
        /// Bit 3 of INVERTED_BYTE: input 1 toggles. Bits 0, 1 are IN1_INVERTED, IN2_INVERTED (as on the output it
        /// shares the byte with; bit 2 is the output's input 3).
        /// </summary>
        public bool IN1_TOGGLE
        {
            get { return (INVERTED_BYTE & 0x08) != 0; }
            // Goes through INVERTED_BYTE, so its setter does the flagging and the IN1/IN2
            // notifications. Bits other than 3 are kept.
            set { INVERTED_BYTE = (byte)(value ? INVERTED_BYTE | 0x08 : INVERTED_BYTE & ~0x08); }
        }

        /// <summary>
        /// The 10 PWM settings of this unit (reply 0x4D, upload packet 27); a user edit flags IS_VALUE_CHANGED.
        /// </summary>
        public ObservableCollection<byte> PWM_CONFIG_DATA { get; }

        protected override void RaiseDerived(string name)
        {
            if (name == nameof(INVERTED_BYTE))
            {
                OnPropertyChanged(nameof(IN1_TOGGLE));
            }
        }

        /// <summary>
        /// EXTENDED_DATA_BYTES (laid out as clOutput's, in clOutputBase): a user edit flags IS_EXT_VALUE_CHANGED, plus
        /// IS_EXT2_VALUE_CHANGED for bytes 8..13 (the 0xFE reply rewrites all 14 bytes of this unit unless
        /// IS_EXT_VALUE_CHANGED is set).
        /// </summary>
        protected override void ExtEdited(bool part1, bool part2)
        {
            // Unlike clOutput, an edit touching only bytes 8..13 also flags IS_EXT_VALUE_CHANGED.
            IS_EXT_VALUE_CHANGED = true;
            IS_EXT2_VALUE_CHANGED |= part2;
        }
    }
}
