using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Text;
using System.Windows;
using SignalsMonitor;

namespace Smart_Switch
{
    /// <summary>
    /// Settings and live values of one output (OUTPUTS_DATA[id - 1]).
    /// </summary>
    public class clOutput : clDataBase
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

        private byte _outputId, _minVoltage, _maxVoltage, _exInput1, _exInput2, _exInput3, _inverted;
        private byte _function1, _function2, _function3, _slowFuse, _slowFuseSize, _slowFuseDuration, _fadeIn, _fadeOut;
        private uint _timer10, _timer20, _timer11, _timer21, _timer12, _timer22;
        private int _fuseSize;
        private bool _negPolarity;
        private string _outputName, _friendlyName = "", _outputLoad;
        private byte[] _outputsStatus = new byte[2];
        private Visibility _controlVisibility = Visibility.Visible;
        private clStandardLists.dev_properties _devProperties;
        private ObservableCollection<clStandardLists.hcButtonsList> _hcButtonsList, _btButtonsList, _can22chIuList;

        // EXTENDED_DATA_BYTES, 14 bytes (the views below are windows on it):
        // [0..1] LED on/off, [2..4] BT, [5..7] HC (packet 21); [8..10] CAN_IU, [11..13] IB (packet 23).
        private readonly byte[] _ext = new byte[14];
        private readonly List<KeyValuePair<int, ObservableCollection<byte>>> _views = new List<KeyValuePair<int, ObservableCollection<byte>>>();
        private bool _refreshing;

        public clOutput(MainWindow parent, byte outputId) : base(parent)
        {
            _outputId = outputId;
            _outputName = outputId.ToString();
            EXTENDED_DATA_LED = View(0, 2);
            EXTENDED_DATA_BT = View(2, 3);
            EXTENDED_DATA_HC = View(5, 3);
            EXTENDED_DATA_CAN_IU = View(8, 3);
            EXTENDED_DATA_IB = View(11, 3);
        }

        public bool IS_VALUE_CHANGED { get; set; }
        public bool IS_EXT_VALUE_CHANGED { get; set; }
        public bool IS_EXT2_VALUE_CHANGED { get; set; }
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
                string name = (value ?? "").Replace("\0", "");
                while (Encoding.UTF8.GetByteCount(name) > 16)
                {
                    name = name.Substring(0, name.Length - 1);
                }
                if (Set(ref _friendlyName, name)) IS_EXT_VALUE_CHANGED = true;
            }
        }

        public int FUSE_SIZE
        {
            get { return _fuseSize; }
            set { if (Set(ref _fuseSize, value)) IS_VALUE_CHANGED = true; }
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

        public byte EX_INPUT_1
        {
            get { return _exInput1; }
            set { if (Set(ref _exInput1, value)) IS_VALUE_CHANGED = true; }
        }

        public byte EX_INPUT_2
        {
            get { return _exInput2; }
            set { if (Set(ref _exInput2, value)) IS_VALUE_CHANGED = true; }
        }

        public byte EX_INPUT_3
        {
            get { return _exInput3; }
            set { if (Set(ref _exInput3, value)) IS_VALUE_CHANGED = true; }
        }

        /// <summary>
        /// Bit 0, 1, 2: input 1, 2, 3 inverted (IN1..IN3_INVERTED); the other bits are kept as they come.
        /// </summary>
        public byte INVERTED_BYTE
        {
            get { return _inverted; }
            set
            {
                if (Set(ref _inverted, value)) IS_VALUE_CHANGED = true;
                OnPropertyChanged(nameof(IN1_INVERTED));
                OnPropertyChanged(nameof(IN2_INVERTED));
                OnPropertyChanged(nameof(IN3_INVERTED));
            }
        }

        public bool IN1_INVERTED
        {
            get { return (INVERTED_BYTE & 0x01) != 0; }
            set { INVERTED_BYTE = (byte)(value ? INVERTED_BYTE | 0x01 : INVERTED_BYTE & ~0x01); }
        }

        public bool IN2_INVERTED
        {
            get { return (INVERTED_BYTE & 0x02) != 0; }
            set { INVERTED_BYTE = (byte)(value ? INVERTED_BYTE | 0x02 : INVERTED_BYTE & ~0x02); }
        }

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
                bool wasMotor = _function1 == (byte)FunctionId.MOTOR_CONTROL;
                if (!Set(ref _function1, value))
                {
                    return;
                }
                IS_VALUE_CHANGED = true;
                bool shared = OUTPUT_ID == 3 || OUTPUT_ID == 4 || OUTPUT_ID == 7 || OUTPUT_ID == 8;
                if (shared && !overriding && (wasMotor || value == (byte)FunctionId.MOTOR_CONTROL))
                {
                    overriding = true;
                    try
                    {
                        parent.overridePWMOutputs(OUTPUT_ID, OWNER);
                    }
                    finally
                    {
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

        public uint TIMER_1_0
        {
            get { return _timer10; }
            set
            {
                if (Set(ref _timer10, value)) IS_VALUE_CHANGED = true;
                OnPropertyChanged(nameof(TIMER_1));
            }
        }

        public uint TIMER_2_0
        {
            get { return _timer20; }
            set
            {
                if (Set(ref _timer20, value)) IS_VALUE_CHANGED = true;
                OnPropertyChanged(nameof(TIMER_2));
            }
        }

        /// <summary>
        /// Older profiles' name of TIMER_1_0.
        /// </summary>
        public uint TIMER_1
        {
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

        public byte SLOW_FUSE
        {
            get { return _slowFuse; }
            set { if (Set(ref _slowFuse, value)) IS_VALUE_CHANGED = true; }
        }

        public byte SLOW_FUSE_SIZE
        {
            get { return _slowFuseSize; }
            set { if (Set(ref _slowFuseSize, value)) IS_VALUE_CHANGED = true; }
        }

        public byte SLOW_FUSE_DURATION
        {
            get { return _slowFuseDuration; }
            set { if (Set(ref _slowFuseDuration, value)) IS_VALUE_CHANGED = true; }
        }

        public bool NEG_POLARITY_ENABLED
        {
            get { return _negPolarity; }
            set
            {
                if (Set(ref _negPolarity, value)) IS_EXT2_VALUE_CHANGED = true;
                OnPropertyChanged(nameof(NEG_POLARITY));
            }
        }

        /// <summary>
        /// NEG_POLARITY_ENABLED as 0/1 (the profile's form).
        /// </summary>
        public byte NEG_POLARITY
        {
            get { return (byte)(NEG_POLARITY_ENABLED ? 1 : 0); }
            set { NEG_POLARITY_ENABLED = value != 0; }
        }

        public byte FADE_IN_LEVEL
        {
            get { return _fadeIn; }
            set
            {
                if (Set(ref _fadeIn, value)) IS_VALUE_CHANGED = true;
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
            get { return FADE_IN_LEVEL > 0; }
        }

        public bool IS_FADE_OUT_ENABLED
        {
            get { return FADE_OUT_LEVEL > 0; }
        }

        /// <summary>
        /// A copy of the 14 extended bytes; setting copies the given bytes in (the length stays 14).
        /// </summary>
        public byte[] EXTENDED_DATA_BYTES
        {
            get { return (byte[])_ext.Clone(); }
            set { WriteExt(0, value); }
        }

        public ObservableCollection<byte> EXTENDED_DATA_LED { get; }
        public ObservableCollection<byte> EXTENDED_DATA_BT { get; }
        public ObservableCollection<byte> EXTENDED_DATA_HC { get; }
        public ObservableCollection<byte> EXTENDED_DATA_CAN_IU { get; }
        public ObservableCollection<byte> EXTENDED_DATA_IB { get; }

        public string OUTPUT_LOAD
        {
            get { return _outputLoad; }
            set { _outputLoad = value; OnPropertyChanged(); }
        }

        public byte[] OUTPUTS_STATUS
        {
            get { return _outputsStatus; }
            set { _outputsStatus = value; OnPropertyChanged(); }
        }

        public Visibility CONTROL_VISIBILITY
        {
            get { return _controlVisibility; }
            set { _controlVisibility = value; OnPropertyChanged(); }
        }

        public clStandardLists.dev_properties DEV_PROPERTIES
        {
            get { return _devProperties; }
            set { _devProperties = value; OnPropertyChanged(); }
        }

        public ObservableCollection<clStandardLists.hcButtonsList> HC_BUTTONS_LIST
        {
            get { return _hcButtonsList; }
            set { _hcButtonsList = value; OnPropertyChanged(); }
        }

        public ObservableCollection<clStandardLists.hcButtonsList> BT_BUTTONS_LIST
        {
            get { return _btButtonsList; }
            set { _btButtonsList = value; OnPropertyChanged(); }
        }

        public ObservableCollection<clStandardLists.hcButtonsList> CAN_22CH_IU_LIST
        {
            get { return _can22chIuList; }
            set { _can22chIuList = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// A collection showing _ext[offset .. offset + count - 1]; an element written into it is written through.
        /// </summary>
        private ObservableCollection<byte> View(int offset, int count)
        {
            var view = new ObservableCollection<byte>(new byte[count]);
            view.CollectionChanged += (s, e) =>
            {
                if (!_refreshing && e.Action == NotifyCollectionChangedAction.Replace)
                {
                    WriteExt(offset + e.NewStartingIndex, new[] { (byte)e.NewItems[0] });
                }
            };
            _views.Add(new KeyValuePair<int, ObservableCollection<byte>>(offset, view));
            return view;
        }

        /// <summary>
        /// Copies data into _ext from offset on (as much as fits); on a real change refreshes the views,
        /// notifies, and on a user edit flags packet 21 (bytes 0..7) and/or packet 23 (bytes 8..13).
        /// </summary>
        private void WriteExt(int offset, byte[] data)
        {
            bool part1 = false, part2 = false;
            for (int i = 0; i < data.Length && offset + i < _ext.Length; i++)
            {
                if (_ext[offset + i] != data[i])
                {
                    _ext[offset + i] = data[i];
                    part1 |= offset + i < 8;
                    part2 |= offset + i >= 8;
                }
            }
            if (!part1 && !part2)
            {
                return;
            }
            _refreshing = true;
            foreach (var view in _views)
            {
                for (int i = 0; i < view.Value.Count; i++)
                {
                    if (view.Value[i] != _ext[view.Key + i]) view.Value[i] = _ext[view.Key + i];
                }
            }
            _refreshing = false;
            OnPropertyChanged(nameof(EXTENDED_DATA_BYTES));
            if (UserEdit())
            {
                IS_EXT_VALUE_CHANGED |= part1;
                IS_EXT2_VALUE_CHANGED |= part2;
            }
        }
    }
}
