using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Smart_Switch
{
    /// <summary>
    /// Bluetooth module: name and password (upload `$3` 12, IS_VALUE_CHANGED), the eight remote buttons
    /// (upload `$3` 14, IS_BUTTONS_CHANGED) and live values.
    /// </summary>
    public class clBLEControl : clDataBase
    {
        // No byte buffer: device and profile paths both use the typed members. BLE_BTN_SYMBOLS holds indexes into
        // SYMBOLS_LIST, whose item n has ID n for every ID 0..254 (0 = none); an index past it (IndexOf gives -1,
        // stored as 255, for an ID not in the list) becomes 0.
        private static readonly List<Symbol> Symbols = Enumerable.Range(0, 255).Select(n => new Symbol((byte)n, n == 0 ? "none" : "Symbol " + n)).ToList();
        private readonly Bytes symbols, colors;
        private string bleName = "SYSTEM-1", blePass = "123456", bleMac;
        private byte bleClicks, buttonsFunctionByte;
        private bool trickleDown = true, pendingButtons, pendingSymbols, isControlEnabled;
        private Visibility controlVisibility;

        public clBLEControl(MainWindow parent) : base(parent)
        {
            // The limit is the symbol count, so IDs 0..254 are kept and 255 (an ID not in the
            // list) is stored as 0. Symbol edits pass true so that Flush also rebuilds the BT
            // button lists.
            symbols = new Bytes(8, Symbols.Count, (i, v) => ButtonsEdited(true));
            // A limit of 256 keeps every byte value. Colour edits flag the buttons but never
            // rebuild the lists.
            colors = new Bytes(8, 256, (i, v) => ButtonsEdited(false));
        }

        /// <summary>
        /// A button symbol: its ID on the device and its display name.
        /// </summary>
        public class Symbol
        {
            public Symbol(byte id, string name)
            {
                ID = id;
                NAME = name;
            }

            public byte ID { get; }

            public string NAME { get; }

            public override string ToString()
            {
                return NAME;
            }
        }

        public bool IS_VALUE_CHANGED { get; set; }

        public bool IS_BUTTONS_CHANGED { get; set; }

        /// <summary>
        /// While false, user edits of the buttons are only collected; setting it true flags them, calls triggerChange
        /// and rebuilds the BT button lists if a symbol changed.
        /// </summary>
        public bool TRICKLE_DOWN
        {
            get { return trickleDown; }
            set
            {
                // Setting false only holds later user edits and raises no PropertyChanged. Setting
                // true with nothing pending does nothing.
                trickleDown = value;
                Flush();
            }
        }

        /// <summary>
        /// At most 8 characters, without '\0' padding.
        /// </summary>
        public string BLE_NAME
        {
            get { return bleName; }
            // The |= keeps the flag raised until someone clears it. A device or profile write
            // still stores and notifies, but Set returns false for it.
            set { IS_VALUE_CHANGED |= Set(ref bleName, FitText(value, 8)); }
        }

        /// <summary>
        /// At most 6 characters, without '\0' padding.
        /// </summary>
        public string BLE_PASS
        {
            get { return blePass; }
            set { IS_VALUE_CHANGED |= Set(ref blePass, FitText(value, 6)); }
        }

        public string BLE_MAC
        {
            get { return bleMac; }
            set
            {
                bleMac = value;
                OnPropertyChanged();
            }
        }

        public byte BLE_CLICKS
        {
            get { return bleClicks; }
            set
            {
                bleClicks = value;
                OnPropertyChanged();
            }
        }

        public List<Symbol> SYMBOLS_LIST
        {
            get { return Symbols; }
        }

        public ObservableCollection<byte> BLE_BTN_SYMBOLS
        {
            get { return symbols; }
        }

        public ObservableCollection<byte> BT_BUTTONS_COLOR
        {
            get { return colors; }
        }

        public byte BUTTONS_FUNCTION_BYTE
        {
            get { return buttonsFunctionByte; }
            set
            {
                if (buttonsFunctionByte != value)
                {
                    buttonsFunctionByte = value;
                    OnPropertyChanged();
                    // OnPropertyChanged fires for every writer; ButtonsEdited then flags only a
                    // user edit.
                    ButtonsEdited(false);
                }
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

        public Visibility CONTROL_VISIBILITY
        {
            get { return controlVisibility; }
            set
            {
                controlVisibility = value;
                OnPropertyChanged();
            }
        }

        private void ButtonsEdited(bool symbol)
        {
            // Device, profile and program writes never touch the pending flags, so they are not
            // uploaded back.
            if (OWNER == (int)myGlobals.EDataSource.DATA_SOURCE_NA)
            {
                pendingButtons = true;
                // The |= keeps a symbol edit pending even if a colour edit follows it in the same
                // held batch.
                pendingSymbols |= symbol;
                Flush();
            }
        }

        private void Flush()
        {
            if (!trickleDown || !pendingButtons)
            {
                return;
            }
            IS_BUTTONS_CHANGED = true;
            // The flags are read and cleared before the parent is called, so a write made during
            // those calls starts a new batch instead of being lost.
            bool rebuild = pendingSymbols;
            pendingButtons = pendingSymbols = false;
            parent?.triggerChange(this);
            if (rebuild)
            {
                parent?.update_BT_button_list_on_childs();
            }
        }
    }
}
