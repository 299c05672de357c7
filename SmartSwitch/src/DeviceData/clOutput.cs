/*
 * Holds the settings of one output as typed members. Each setter goes through Set, so only a write
 * made while OWNER is -1 raises the flag of the packet that member belongs to: IS_VALUE_CHANGED
 * for voltages, input 3, function 1 and fades; IS_EXT_VALUE_CHANGED for the names;
 * IS_EXT2_VALUE_CHANGED for functions 2/3, timers and polarity. Several members are views of
 * others (TIMER_1/2, NEG_POLARITY, IN3_INVERTED, the fade flags), and RaiseDerived or the setters
 * notify them alongside. Moving a shared output to or from MOTOR_CONTROL makes the window re-sort
 * the shared outputs, guarded against re-entry.
 */
using System.Windows;

namespace Smart_Switch
{
    /// <summary>
    /// Settings and live values of one output (OUTPUTS_DATA[id - 1]).
    /// </summary>
    public class clOutput : clOutputBase
    {
        public enum FunctionId
        {
            LIGHT_CONTROL = 0,      // the ordinary function (value free)
            MOTOR_CONTROL = 102     // outputs 3/4 or 7/8 driven by a motor-control unit
        }

        public enum OutputGroup
        {
            LOUT1 = 0, LOUT2 = 1, LOUT3 = 2, LOUT4 = 3, LOUT5 = 4, LOUT6 = 5, LOUT7 = 6, LOUT8 = 7
        }

        // Set while overridePWMOutputs runs, since it writes FUNCTION_ID_1 of the other shared outputs.
        private static bool overriding;

        private byte _outputId, _minVoltage, _maxVoltage, _exInput3;
        private byte _function1, _function2, _function3, _fadeIn, _fadeOut;
        private uint _timer11, _timer21, _timer12, _timer22;
        private bool _negPolarity;
        private string _outputName, _friendlyName = "";
        private Visibility _controlVisibility = Visibility.Visible;

        public clOutput(MainWindow parent, byte outputId) : base(parent)
        {
            _outputId = outputId;
            // The default name is the id as text: output 5 is named "5".
            _outputName = outputId.ToString();
        }

        public bool IS_PROCESSED { get; set; }
        public bool fuseError { get; set; }

        public byte OUTPUT_ID
        {
            get { return _outputId; }
            set { _outputId = value; OnPropertyChanged(); }
        }

        public string OUTPUT_NAME
        {
            get { return _outputName; }
            // Set returns true only for a user edit, so names loaded from a profile are stored
            // without flagging.
            set { if (Set(ref _outputName, value)) IS_EXT_VALUE_CHANGED = true; }
        }

        /// <summary>
        /// Without '\0', at most 16 UTF-8 bytes (the room in the device frames).
        /// </summary>
        public string FRIENDLY_NAME
        {
            get { return _friendlyName; }
            set
            {
                // FitText drops '\0' characters and removes whole characters from the end until
                // the name fits; "ab\0c" is stored as "abc".
                if (Set(ref _friendlyName, FitText(value, 16))) IS_EXT_VALUE_CHANGED = true;
            }
        }

        public byte MIN_VOLTAGE
        {
            get { return _minVoltage; }
            set { if (Set(ref _minVoltage, value)) IS_VALUE_CHANGED = true; }
        }

        public byte MAX_VOLTAGE
        {
            get { return _maxVoltage; }
            set { if (Set(ref _maxVoltage, value)) IS_VALUE_CHANGED = true; }
        }

        public byte EX_INPUT_3
        {
            get { return _exInput3; }
            set { if (Set(ref _exInput3, value)) IS_VALUE_CHANGED = true; }
        }

        /// <summary>
        /// Bit 2 of INVERTED_BYTE (bits 0, 1: IN1_INVERTED, IN2_INVERTED).
        /// </summary>
        public bool IN3_INVERTED
        {
            get { return (INVERTED_BYTE & 0x04) != 0; }
            set { INVERTED_BYTE = (byte)(value ? INVERTED_BYTE | 0x04 : INVERTED_BYTE & ~0x04); }
        }

        /// <summary>
        /// When the user moves output 3, 4, 7 or 8 to or from MOTOR_CONTROL, the window re-sorts the shared outputs.
        /// </summary>
        public byte FUNCTION_ID_1
        {
            get { return _function1; }
            set
            {
                // This is read before Set overwrites the field, so a move away from MOTOR_CONTROL
                // is still detected.
                bool wasMotor = _function1 == (byte)FunctionId.MOTOR_CONTROL;
                // Set returns false both for an unchanged value and for a device or profile write,
                // so those return here without a flag or a re-sort.
                if (!Set(ref _function1, value))
                {
                    return;
                }
                IS_VALUE_CHANGED = true;
                bool shared = OUTPUT_ID == 3 || OUTPUT_ID == 4 || OUTPUT_ID == 7 || OUTPUT_ID == 8;
                // For output 3, a change from 0 to 102 (wasMotor false, new value MOTOR_CONTROL)
                // or from 102 to 0 (wasMotor true) re-sorts; output 5 never does.
                if (shared && !overriding && (wasMotor || value == (byte)FunctionId.MOTOR_CONTROL))
                {
                    // The flag is static and shared by every output, so the FUNCTION_ID_1 writes
                    // that overridePWMOutputs makes on the other outputs do not start another
                    // re-sort.
                    overriding = true;
                    try
                    {
                        // OWNER is always -1 at this point, because Set only returned true for a
                        // user edit.
                        parent.overridePWMOutputs(OUTPUT_ID, OWNER);
                    }
                    finally
                    {
                        // This is reset in finally so that a failing re-sort does not block every
                        // later one.
                        overriding = false;
                    }
                }
            }
        }

        public byte FUNCTION_ID_2
        {
            get { return _function2; }
            set { if (Set(ref _function2, value)) IS_EXT2_VALUE_CHANGED = true; }
        }

        public byte FUNCTION_ID_3
        {
            get { return _function3; }
            set { if (Set(ref _function3, value)) IS_EXT2_VALUE_CHANGED = true; }
        }

        /// <summary>
        /// Older profiles' name of TIMER_1_0.
        /// </summary>
        public uint TIMER_1
        {
            // There is no storage of its own: it reads and writes TIMER_1_0, so both names always
            // agree.
            get { return TIMER_1_0; }
            set { TIMER_1_0 = value; }
        }

        /// <summary>
        /// Older profiles' name of TIMER_2_0.
        /// </summary>
        public uint TIMER_2
        {
            get { return TIMER_2_0; }
            set { TIMER_2_0 = value; }
        }

        public uint TIMER_1_1
        {
            get { return _timer11; }
            set { if (Set(ref _timer11, value)) IS_EXT2_VALUE_CHANGED = true; }
        }

        public uint TIMER_2_1
        {
            get { return _timer21; }
            set { if (Set(ref _timer21, value)) IS_EXT2_VALUE_CHANGED = true; }
        }

        public uint TIMER_1_2
        {
            get { return _timer12; }
            set { if (Set(ref _timer12, value)) IS_EXT2_VALUE_CHANGED = true; }
        }

        public uint TIMER_2_2
        {
            get { return _timer22; }
            set { if (Set(ref _timer22, value)) IS_EXT2_VALUE_CHANGED = true; }
        }

        public bool NEG_POLARITY_ENABLED
        {
            get { return _negPolarity; }
            set
            {
                if (Set(ref _negPolarity, value)) IS_EXT2_VALUE_CHANGED = true;
                // NEG_POLARITY is notified on every write, even an unchanged one, so a binding to
                // the byte form stays in step.
                OnPropertyChanged(nameof(NEG_POLARITY));
            }
        }

        /// <summary>
        /// NEG_POLARITY_ENABLED as 0/1 (the profile's form).
        /// </summary>
        public byte NEG_POLARITY
        {
            // True gives 1 and false gives 0; the setter treats any nonzero byte as true.
            get { return (byte)(NEG_POLARITY_ENABLED ? 1 : 0); }
            set { NEG_POLARITY_ENABLED = value != 0; }
        }

        public byte FADE_IN_LEVEL
        {
            get { return _fadeIn; }
            set
            {
                if (Set(ref _fadeIn, value)) IS_VALUE_CHANGED = true;
                // IS_FADE_IN_ENABLED has no field of its own; it is computed from the level, so it
                // must be notified here.
                OnPropertyChanged(nameof(IS_FADE_IN_ENABLED));
            }
        }

        public byte FADE_OUT_LEVEL
        {
            get { return _fadeOut; }
            set
            {
                if (Set(ref _fadeOut, value)) IS_VALUE_CHANGED = true;
                OnPropertyChanged(nameof(IS_FADE_OUT_ENABLED));
            }
        }

        public bool IS_FADE_IN_ENABLED
        {
            // A level of 0 means fade in is off; any level from 1 to 255 turns it on.
            get { return FADE_IN_LEVEL > 0; }
        }

        public bool IS_FADE_OUT_ENABLED
        {
            get { return FADE_OUT_LEVEL > 0; }
        }

        public Visibility CONTROL_VISIBILITY
        {
            get { return _controlVisibility; }
            set { _controlVisibility = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// INVERTED_BYTE also shows as IN3_INVERTED, TIMER_1_0 and TIMER_2_0 as TIMER_1 and TIMER_2.
        /// </summary>
        protected override void RaiseDerived(string name)
        {
            // The names are those of members of clOutputBase; this raises the alias views that
            // depend on them.
            switch (name)
            {
                case nameof(INVERTED_BYTE): OnPropertyChanged(nameof(IN3_INVERTED)); break;
                case nameof(TIMER_1_0): OnPropertyChanged(nameof(TIMER_1)); break;
                case nameof(TIMER_2_0): OnPropertyChanged(nameof(TIMER_2)); break;
            }
        }

        /// <summary>
        /// EXTENDED_DATA_BYTES (laid out in clOutputBase): an edit of bytes 0..7 flags packet 21 (IS_EXT_VALUE_CHANGED),
        /// of bytes 8..13 packet 23 (IS_EXT2_VALUE_CHANGED).
        /// </summary>
        protected override void ExtEdited(bool part1, bool part2)
        {
            // The flags are OR-ed in, so an edit that touches only part 2 does not clear a part 1
            // flag that is already pending.
            IS_EXT_VALUE_CHANGED |= part1;
            IS_EXT2_VALUE_CHANGED |= part2;
        }
    }
}
