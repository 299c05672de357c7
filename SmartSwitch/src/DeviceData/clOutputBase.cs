using System.Collections.Generic;
using System.Collections.ObjectModel;
using SignalsMonitor;

namespace Smart_Switch
{
    /// <summary>
    /// What an output (clOutput) and a motor-control unit standing in for outputs (clMDirectionControl) share;
    /// the upload code reads these members of either through `dynamic`.
    /// </summary>
    public abstract class clOutputBase : clDataBase
    {
        private byte _exInput1, _exInput2, _inverted, _slowFuse, _slowFuseSize, _slowFuseDuration;
        private uint _timer10, _timer20;
        private int _fuseSize;
        private string _outputLoad;
        private byte[] _outputsStatus = new byte[2];
        private clStandardLists.dev_properties _devProperties;
        private ObservableCollection<clStandardLists.hcButtonsList> _hcButtonsList, _btButtonsList, _can22chIuList;

        // EXTENDED_DATA_BYTES, 14 bytes (the views below are windows on it):
        // [0..1] LED on/off, [2..4] BT, [5..7] HC (packet 21); [8..10] CAN_IU, [11..13] IB (packet 23).
        private readonly byte[] _ext = new byte[14];
        /// <summary>
        /// Each key is the view's start offset in _ext. WriteExt uses it to refresh every view from
        /// the array.
        /// </summary>
        private readonly List<KeyValuePair<int, Bytes>> _views = new List<KeyValuePair<int, Bytes>>();

        protected clOutputBase(MainWindow parent) : base(parent)
        {
            // Together the views cover bytes 0..13 once each, e.g. View(11, 3) is bytes 11..13. A
            // new view must not overlap them, or one byte would show in two places.
            EXTENDED_DATA_LED = View(0, 2);
            EXTENDED_DATA_BT = View(2, 3);
            EXTENDED_DATA_HC = View(5, 3);
            EXTENDED_DATA_CAN_IU = View(8, 3);
            EXTENDED_DATA_IB = View(11, 3);
        }

        public bool IS_VALUE_CHANGED { get; set; }
        public bool IS_EXT_VALUE_CHANGED { get; set; }
        public bool IS_EXT2_VALUE_CHANGED { get; set; }

        public int FUSE_SIZE
        {
            get { return _fuseSize; }
            set { if (Set(ref _fuseSize, value)) IS_VALUE_CHANGED = true; }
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

        /// <summary>
        /// Bit 0: input 1 inverted, bit 1: input 2 inverted; the derived class names its own further bit
        /// (RaiseDerived). The other bits are kept as they come.
        /// </summary>
        public byte INVERTED_BYTE
        {
            get { return _inverted; }
            set
            {
                // Any change flags IS_VALUE_CHANGED, from a load or an edit alike. The bit members
                // are notified even when nothing changed.
                if (Set(ref _inverted, value)) IS_VALUE_CHANGED = true;
                OnPropertyChanged(nameof(IN1_INVERTED));
                OnPropertyChanged(nameof(IN2_INVERTED));
                RaiseDerived(nameof(INVERTED_BYTE));
            }
        }

        public bool IN1_INVERTED
        {
            get { return (INVERTED_BYTE & 0x01) != 0; }
            // Only bit 0 changes: clearing IN1_INVERTED on 0x05 gives 0x04.
            set { INVERTED_BYTE = (byte)(value ? INVERTED_BYTE | 0x01 : INVERTED_BYTE & ~0x01); }
        }

        public bool IN2_INVERTED
        {
            get { return (INVERTED_BYTE & 0x02) != 0; }
            set { INVERTED_BYTE = (byte)(value ? INVERTED_BYTE | 0x02 : INVERTED_BYTE & ~0x02); }
        }

        public uint TIMER_1_0
        {
            get { return _timer10; }
            set
            {
                if (Set(ref _timer10, value)) IS_VALUE_CHANGED = true;
                // RaiseDerived runs even on an unchanged value, so alias members stay notified.
                RaiseDerived(nameof(TIMER_1_0));
            }
        }

        public uint TIMER_2_0
        {
            get { return _timer20; }
            set
            {
                if (Set(ref _timer20, value)) IS_VALUE_CHANGED = true;
                RaiseDerived(nameof(TIMER_2_0));
            }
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

        /// <summary>
        /// A copy of the 14 extended bytes; setting copies the given bytes in (the length stays 14).
        /// </summary>
        public byte[] EXTENDED_DATA_BYTES
        {
            get { return (byte[])_ext.Clone(); }
            // Starts at byte 0. A longer array gives its first 14 bytes, and a shorter one changes
            // only the leading bytes.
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
        /// Called after a write of INVERTED_BYTE, TIMER_1_0 or TIMER_2_0 (changed or not): raises PropertyChanged
        /// for the derived class's own members that show it.
        /// </summary>
        protected abstract void RaiseDerived(string name);

        /// <summary>
        /// A user edit changed the extended bytes: part1 if any of bytes 0..7 (packet 21), part2 if any of 8..13 (packet 23).
        /// </summary>
        protected abstract void ExtEdited(bool part1, bool part2);

        /// <summary>
        /// A collection showing _ext[offset .. offset + count - 1]; an element written into it is written through.
        /// </summary>
        private Bytes View(int offset, int count)
        {
            // An element write becomes a one-byte WriteExt: EXTENDED_DATA_IB[2] writes _ext[13].
            var view = new Bytes(count, 256, (i, v) => WriteExt(offset + i, new[] { v }));
            _views.Add(new KeyValuePair<int, Bytes>(offset, view));
            return view;
        }

        /// <summary>
        /// Copies data into _ext from offset on (as much as fits); on a real change refreshes the views,
        /// notifies, and on a user edit calls ExtEdited.
        /// </summary>
        private void WriteExt(int offset, byte[] data)
        {
            bool part1 = false, part2 = false;
            // Stops at whichever ends first, the data or _ext, so offset + data length may run
            // past 14.
            for (int i = 0; i < data.Length && offset + i < _ext.Length; i++)
            {
                if (_ext[offset + i] != data[i])
                {
                    _ext[offset + i] = data[i];
                    // Byte 7 marks part1 (packet 21) and byte 8 marks part2 (packet 23). Only
                    // bytes that really differ count.
                    part1 |= offset + i < 8;
                    part2 |= offset + i >= 8;
                }
            }
            // With no byte changed there is no view refresh, no notification and no flag.
            if (!part1 && !part2)
            {
                return;
            }
            // Every view is re-shown, not only the one written, because EXTENDED_DATA_BYTES can
            // change all of them at once.
            foreach (var view in _views)
            {
                for (int i = 0; i < view.Value.Count; i++)
                {
                    view.Value.Show(i, _ext[view.Key + i]);
                }
            }
            OnPropertyChanged(nameof(EXTENDED_DATA_BYTES));
            // Notification follows any change, but ExtEdited runs only for a user edit.
            if (UserEdit())
            {
                ExtEdited(part1, part2);
            }
        }
    }
}
