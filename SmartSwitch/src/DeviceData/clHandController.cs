using System;
using System.Collections.ObjectModel;

namespace Smart_Switch
{
    /// <summary>
    /// Hand controller: button, LED, colour and brightness settings (two 29-byte packets) and live values.
    /// </summary>
    public class clHandController : clDataBase
    {
        // Layout: GENERAL_DATA [0..28] and GENERAL_DATA_EXT [29..57] form one store: HC_BUTTONS_FUNCTION [0..14],
        // HC_B_LEDS_FUNCTION [15..22], CMB_BRIGHTNESS_TYPE [23], BRIGHTNESS_LEVEL_NUD [24], HC_BUTTONS_COLOR [25..39],
        // HC_BUTTONS_COLOR2 [40..54]; [55..57] are kept as received.
        private const int SIZE = 29, FUNCTION = 0, LEDS = 15, BR_TYPE = 23, BR_LEVEL = 24, COLOR = 25, COLOR2 = 40;
        /// <summary>
        /// Both packets in one array: GENERAL_DATA is [0..28] and GENERAL_DATA_EXT is [29..57], so
        /// a view can span the two, and its index decides which packet an edit flags.
        /// </summary>
        private readonly byte[] store = new byte[2 * SIZE];
        private readonly Bytes functions, leds, colors, colors2;
        /// <summary>
        /// trickleDown starts true, so edits flush at once. The pending flags hold user edits until
        /// Flush passes them on, and Flush clears them.
        /// </summary>
        private bool trickleDown = true, pendingGeneral, pendingExt, pendingFunctions, isControlEnabled;
        private byte[] hcClicks = new byte[2], hdcFirmware = new byte[2];
        private string hdcIdString, hdcTemperature;

        public clHandController(MainWindow parent) : base(parent)
        {
            // Written directly, not through Store, so this default marks nothing pending and stays
            // until a packet overwrites byte 24.
            store[BR_LEVEL] = 30;
            // Each element write goes through Edit at its store offset, without a name, so no
            // scalar PropertyChanged is raised for it.
            functions = new Bytes(15, 256, (i, v) => Edit(FUNCTION + i, v));
            leds = new Bytes(8, 256, (i, v) => Edit(LEDS + i, v));
            colors = new Bytes(15, 256, (i, v) => Edit(COLOR + i, v));
            colors2 = new Bytes(15, 256, (i, v) => Edit(COLOR2 + i, v));
        }

        public bool IS_VALUE_CHANGED { get; set; }

        public bool IS_EXT_VALUE_CHANGED { get; set; }

        /// <summary>
        /// While false, user edits are only collected; setting it true flags them, calls triggerChange
        /// and rebuilds the HC button lists if a button function changed.
        /// </summary>
        public bool TRICKLE_DOWN
        {
            get { return trickleDown; }
            set
            {
                trickleDown = value;
                // Setting false only makes Flush return early. Setting true releases everything
                // collected meanwhile in one triggerChange.
                Flush();
            }
        }

        /// <summary>
        /// Reply 0x48/0x11 buf[2..30] = upload `$3` 16 ddata[3..31]; always 29 bytes, copied in and out.
        /// </summary>
        public byte[] GENERAL_DATA
        {
            get { return Part(0); }
            set { Load(0, value); }
        }

        /// <summary>
        /// Reply 0x48/0x13 buf[2..30] = upload `$3` 18 ddata[3..31]; always 29 bytes, copied in and out.
        /// </summary>
        public byte[] GENERAL_DATA_EXT
        {
            get { return Part(SIZE); }
            set { Load(SIZE, value); }
        }

        public ObservableCollection<byte> HC_BUTTONS_FUNCTION
        {
            get { return functions; }
        }

        public ObservableCollection<byte> HC_B_LEDS_FUNCTION
        {
            get { return leds; }
        }

        public ObservableCollection<byte> HC_BUTTONS_COLOR
        {
            get { return colors; }
        }

        public ObservableCollection<byte> HC_BUTTONS_COLOR2
        {
            get { return colors2; }
        }

        public byte CMB_BRIGHTNESS_TYPE
        {
            get { return store[BR_TYPE]; }
            set { Edit(BR_TYPE, value, nameof(CMB_BRIGHTNESS_TYPE)); }
        }

        public byte BRIGHTNESS_LEVEL_NUD
        {
            get { return store[BR_LEVEL]; }
            set { Edit(BR_LEVEL, value, nameof(BRIGHTNESS_LEVEL_NUD)); }
        }

        public byte[] HC_CLICKS
        {
            get { return hcClicks; }
            set
            {
                hcClicks = value;
                OnPropertyChanged();
            }
        }

        public string HDC_ID_STRING
        {
            get { return hdcIdString; }
            set
            {
                hdcIdString = value;
                OnPropertyChanged();
            }
        }

        public byte[] HDC_FIRMWARE
        {
            get { return hdcFirmware; }
            set
            {
                hdcFirmware = value;
                OnPropertyChanged();
            }
        }

        public string HDC_TEMPERATURE
        {
            get { return hdcTemperature; }
            set
            {
                hdcTemperature = value;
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

        private byte[] Part(int offset)
        {
            byte[] part = new byte[SIZE];
            Array.Copy(store, offset, part, 0, SIZE);
            return part;
        }

        /// <summary>
        /// Copies a packet (at most 29 bytes) into the store and refreshes the typed views.
        /// </summary>
        private void Load(int offset, byte[] data)
        {
            // A null packet counts as length 0: nothing is stored, but the views are still
            // refreshed and notified. Bytes past 29 are ignored, and a short packet leaves the
            // rest of its half unchanged.
            for (int k = 0; k < Math.Min(SIZE, data?.Length ?? 0); k++)
            {
                // Goes through Store, so the same OWNER test as for edits decides whether loaded
                // bytes are counted as pending.
                Store(offset + k, data[k]);
            }
            // Every view element is re-shown from the store, even when the packet changed nothing.
            for (int i = 0; i < 15; i++)
            {
                functions.Show(i, store[FUNCTION + i]);
                colors.Show(i, store[COLOR + i]);
                colors2.Show(i, store[COLOR2 + i]);
            }
            for (int i = 0; i < 8; i++)
            {
                leds.Show(i, store[LEDS + i]);
            }
            OnPropertyChanged(nameof(CMB_BRIGHTNESS_TYPE));
            OnPropertyChanged(nameof(BRIGHTNESS_LEVEL_NUD));
            OnPropertyChanged(offset == 0 ? nameof(GENERAL_DATA) : nameof(GENERAL_DATA_EXT));
            // Passes on whatever is pending, including changes this load collected.
            Flush();
        }

        /// <summary>
        /// An edit of one typed member (a scalar or an element of a view).
        /// </summary>
        private void Edit(int index, byte value, string name = null)
        {
            // A scalar is notified only on a real change; an unchanged value still reaches Flush.
            if (Store(index, value) && name != null)
            {
                OnPropertyChanged(name);
            }
            Flush();
        }

        /// <summary>
        /// Stores one byte; a real change made by the user is collected for the packet that carries it
        /// (flagged, with triggerChange and the HC list rebuild, by Flush while TRICKLE_DOWN is true).
        /// </summary>
        private bool Store(int index, byte value)
        {
            // An equal value neither marks nor notifies, so rewriting the same byte is free.
            if (store[index] == value)
            {
                return false;
            }
            store[index] = value;
            // Only while OWNER equals DATA_SOURCE_NA does a change count as a user edit.
            if (OWNER == (int)myGlobals.EDataSource.DATA_SOURCE_NA)
            {
                // The split is by index, not by view: HC_BUTTONS_COLOR[3] is byte 28 and marks
                // GENERAL_DATA, while [4] is byte 29 and marks GENERAL_DATA_EXT.
                pendingGeneral |= index < SIZE;
                pendingExt |= index >= SIZE;
                // Bytes 0..14 are the button functions, and a change there also rebuilds the HC
                // button lists. These bytes always lie in the general half.
                pendingFunctions |= index < FUNCTION + 15;
            }
            return true;
        }

        private void Flush()
        {
            // pendingFunctions is never set without pendingGeneral, so testing the two packet
            // flags is enough.
            if (!trickleDown || !(pendingGeneral || pendingExt))
            {
                return;
            }
            // The flags are only raised here. A later Flush never clears one that is already set.
            IS_VALUE_CHANGED |= pendingGeneral;
            IS_EXT_VALUE_CHANGED |= pendingExt;
            bool rebuild = pendingFunctions;
            // Cleared before calling out, so a Flush reached again from triggerChange finds
            // nothing left to send twice.
            pendingGeneral = pendingExt = pendingFunctions = false;
            parent?.triggerChange(this);
            if (rebuild)
            {
                parent?.update_HC_button_list_on_childs();
            }
        }
    }
}
