/*
 * Holds one virtual output's settings. The input, inversion, function and timer fields have
 * setters that mark IS_VALUE_CHANGED on any change. Twelve extended bytes live in _ext and can be
 * reached as two 6-byte copies (EXTENDED_DATA_BYTES, EXTENDED_DATA_BYTES_P2) and as four 3-element
 * collections built by View. Every write from either side goes through WriteExt, which stores the
 * bytes, re-shows all collections and raises the flag for the half that changed. Status, device
 * properties and the button lists only raise notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SignalsMonitor;

namespace Smart_Switch
{
    /// <summary>
    /// Settings of one virtual output (VOUTPUTS_DATA[id - 1]).
    /// </summary>
    public class clVirtualOutput : clDataBase
    {
        private byte _exInput1, _exInput2, _exInput3, _inverted, _function1;
        private uint _timer1, _timer2;
        private byte[] _voutputsStatus = new byte[2];
        private clStandardLists.dev_properties _devProperties;
        private ObservableCollection<clStandardLists.hcButtonsList> _hcButtonsList, _btButtonsList, _can22chIuList;

        // 12 extended bytes (the views below are windows on them): [0..5] = EXTENDED_DATA_BYTES = BT[0..2], HC[0..2]
        // (packet 31/1, IS_VALUE_CHANGED); [6..11] = EXTENDED_DATA_BYTES_P2 = CAN_IU[0..2], IB[0..2] (31/2, IS_EXT_VALUE_CHANGED).
        private readonly byte[] _ext = new byte[12];
        /// <summary>
        /// Each entry pairs a collection with its starting offset in _ext, so WriteExt can re-show
        /// every collection after a change.
        /// </summary>
        private readonly List<KeyValuePair<int, Bytes>> _views = new List<KeyValuePair<int, Bytes>>();

        public clVirtualOutput(MainWindow parent, byte id) : base(parent)
        {
            VOUTPUT_ID = id;
            EXTENDED_DATA_BT = View(0, 3);
            EXTENDED_DATA_HC = View(3, 3);
            EXTENDED_DATA_CAN_IU = View(6, 3);
            EXTENDED_DATA_IB = View(9, 3);
        }

        public byte VOUTPUT_ID { get; }

        public bool IS_VALUE_CHANGED { get; set; }
        public bool IS_EXT_VALUE_CHANGED { get; set; }
        public bool IS_PROCESSED { get; set; }
        public bool IS_EXT_PROCESSED { get; set; }

        public byte EX_INPUT_1
        {
            get { return _exInput1; }
            // IS_VALUE_CHANGED is set whenever Set reports a change, whether or not it was a user
            // edit. The extended bytes written through WriteExt differ: they flag only user edits.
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
                // The three IN*_INVERTED notifications fire on every assignment, even when the
                // byte is unchanged.
                if (Set(ref _inverted, value)) IS_VALUE_CHANGED = true;
                OnPropertyChanged(nameof(IN1_INVERTED));
                OnPropertyChanged(nameof(IN2_INVERTED));
                OnPropertyChanged(nameof(IN3_INVERTED));
            }
        }

        public bool IN1_INVERTED
        {
            get { return (INVERTED_BYTE & 0x01) != 0; }
            // Rewrites only bit 0 through INVERTED_BYTE, so 0x06 with IN1 set gives 0x07; the
            // change flag and notifications come from that setter.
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

        public byte FUNCTION_ID_1
        {
            get { return _function1; }
            set { if (Set(ref _function1, value)) IS_VALUE_CHANGED = true; }
        }

        public uint TIMER_1
        {
            get { return _timer1; }
            set { if (Set(ref _timer1, value)) IS_VALUE_CHANGED = true; }
        }

        public uint TIMER_2
        {
            get { return _timer2; }
            set { if (Set(ref _timer2, value)) IS_VALUE_CHANGED = true; }
        }

        /// <summary>
        /// A copy of BT[0..2], HC[0..2]; setting copies the given bytes in (the length stays 6).
        /// </summary>
        public byte[] EXTENDED_DATA_BYTES
        {
            get { return Slice(0); }
            // A null value throws in WriteExt, a shorter array updates only its leading bytes, and
            // bytes beyond the sixth are ignored.
            set { WriteExt(0, value, 6); }
        }

        /// <summary>
        /// A copy of CAN_IU[0..2], IB[0..2]; setting copies the given bytes in (the length stays 6).
        /// </summary>
        public byte[] EXTENDED_DATA_BYTES_P2
        {
            get { return Slice(6); }
            set { WriteExt(6, value, 6); }
        }

        public ObservableCollection<byte> EXTENDED_DATA_BT { get; }
        public ObservableCollection<byte> EXTENDED_DATA_HC { get; }
        public ObservableCollection<byte> EXTENDED_DATA_CAN_IU { get; }
        public ObservableCollection<byte> EXTENDED_DATA_IB { get; }

        public byte[] VOUTPUTS_STATUS
        {
            get { return _voutputsStatus; }
            set { _voutputsStatus = value; OnPropertyChanged(); }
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

        private byte[] Slice(int offset)
        {
            // Always returns a fresh 6-byte array, taken from offset 0 for the first half and
            // offset 6 for the second.
            byte[] part = new byte[6];
            Array.Copy(_ext, offset, part, 0, 6);
            return part;
        }

        /// <summary>
        /// A collection showing _ext[offset .. offset + count - 1]; an element written into it is written through.
        /// </summary>
        private Bytes View(int offset, int count)
        {
            // The lambda captures offset, so writing element i of a view becomes a one-byte
            // WriteExt at offset + i; for example, HC element 1 writes _ext[4].
            var view = new Bytes(count, 256, (i, v) => WriteExt(offset + i, new[] { v }, 1));
            _views.Add(new KeyValuePair<int, Bytes>(offset, view));
            return view;
        }

        /// <summary>
        /// Copies up to count bytes of data into _ext from offset on; on a real change refreshes the views,
        /// notifies, and on a user edit flags IS_VALUE_CHANGED (bytes 0..5) and/or IS_EXT_VALUE_CHANGED (6..11).
        /// </summary>
        private void WriteExt(int offset, byte[] data, int count)
        {
            bool part1 = false, part2 = false;
            // Stops at whichever is shorter, the data or count, and records whether the changed
            // bytes fall in the first half (0..5) or the second (6..11).
            for (int i = 0; i < data.Length && i < count; i++)
            {
                if (_ext[offset + i] != data[i])
                {
                    _ext[offset + i] = data[i];
                    part1 |= offset + i < 6;
                    part2 |= offset + i >= 6;
                }
            }
            // When nothing changed, there is no view refresh, notification or flag.
            if (!part1 && !part2)
            {
                return;
            }
            // Every view is re-shown from _ext, not only the one written, so all four collections
            // stay consistent with the array.
            foreach (var view in _views)
            {
                for (int i = 0; i < view.Value.Count; i++)
                {
                    view.Value.Show(i, _ext[view.Key + i]);
                }
            }
            if (part1) OnPropertyChanged(nameof(EXTENDED_DATA_BYTES));
            if (part2) OnPropertyChanged(nameof(EXTENDED_DATA_BYTES_P2));
            if (UserEdit())
            {
                // Flags are only ever set here, never cleared. A non-user write, such as bytes
                // read from the unit, updates values and notifications without marking either half
                // changed.
                IS_VALUE_CHANGED |= part1;
                IS_EXT_VALUE_CHANGED |= part2;
            }
        }
    }
}
