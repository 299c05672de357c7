/*
 * Keeps one switch panel's 28 setting bytes in a single array and exposes them two ways: as a raw
 * copy (DATA_BYTES) and as typed views, meaning four 8-element collections plus byte and flag
 * properties. Every write from a typed view goes through Edit. Edit and the DATA_BYTES setter both
 * store the bytes, then call Refresh to push the array back into the collections and raise
 * notifications, then call Edited, which flags the panel only on a user edit. Live readings
 * (temperature, sensor value, firmware, clicks, device properties) are kept outside the array and
 * only raise change notifications.
 */
using System;
using System.Collections.ObjectModel;
using SignalsMonitor;

namespace Smart_Switch
{
    /// <summary>
    /// Switch panel 1..4: button, LED, colour, buzzer and light-sensor settings (DATA_BYTES) and live values.
    /// </summary>
    public class clSwitchPanel : clDataBase
    {
        // Layout of DATA_BYTES (28 bytes, all a `$3` 37 frame carries): SPL_BUTTONS_FUNCTION [0..7], SPL_B_LEDS_FUNCTION [8..15],
        // SPL_BUTTONS_COLOR (low nibble) | SPL_BUTTONS_COLOR2 (high nibble) [16..23], PARALLEL_PANEL_CMB_IDX [24],
        // BUZZER_TRIG_SOURCE [25], flags [26] (bit 0 IS_BUZZER_ENABLED, bit 1 BEEP_ON_KEYPRESS, bit 2 IS_LIGHTSENSOR_ENABLED);
        // [27] and the other flag bits are kept as received. Colours are 0..15 (a larger value becomes 0).
        private const int COUNT = 28, FUNCTION = 0, LEDS = 8, COLORS = 16, PARALLEL = 24, BUZZER_SOURCE = 25, FLAGS = 26;
        /// <summary>
        /// Panel number; only id 1 triggers the rebuild of the HC button lists in Edited.
        /// </summary>
        private readonly byte id;
        /// <summary>
        /// Single store of every setting; the collections and typed properties read from and write
        /// to it, never the other way round.
        /// </summary>
        private readonly byte[] data = new byte[COUNT];
        private readonly Bytes functions, leds, colors, colors2;
        private string splTemperature;
        private byte sensorValue, splClicks;
        private byte[] splFirmware = new byte[2];
        private clStandardLists.dev_properties devProperties;

        public clSwitchPanel(MainWindow parent, byte id) : base(parent)
        {
            this.id = id;
            // Each collection's callback receives an element index and value and maps them to a
            // byte: function i to data[i], LED i to data[8 + i].
            functions = new Bytes(8, 256, (i, v) => Edit(FUNCTION + i, v));
            leds = new Bytes(8, 256, (i, v) => Edit(LEDS + i, v));
            // The two colour views share bytes 16..23. A low-nibble edit keeps the high nibble:
            // byte 0x5A with colour 3 becomes 0x53. A high-nibble edit of 7 on 0x53 keeps 0x03 and
            // gives 0x73.
            colors = new Bytes(8, 16, (i, v) => Edit(COLORS + i, (byte)(data[COLORS + i] & 0xF0 | v)));
            colors2 = new Bytes(8, 16, (i, v) => Edit(COLORS + i, (byte)(data[COLORS + i] & 0x0F | v << 4)));
        }

        public bool IS_VALUE_CHANGED { get; set; }

        public bool IS_PROCESSED { get; set; }

        public int DATA_BYTES_COUNT
        {
            get { return COUNT; }
        }

        /// <summary>
        /// Reply 0x43/0x26 buf[3..30] = upload `$3` 37 ddata[4..31]; always 28 bytes, copied in and out.
        /// </summary>
        public byte[] DATA_BYTES
        {
            get { return (byte[])data.Clone(); }
            set
            {
                bool changed = false, functionsChanged = false;
                // Only the first min(28, length) bytes are compared and copied, so a short array
                // updates just a prefix, and a null array changes nothing but still triggers
                // Refresh.
                for (int k = 0; k < Math.Min(COUNT, value?.Length ?? 0); k++)
                {
                    if (data[k] != value[k])
                    {
                        changed = true;
                        // Any changed index below 8 is a button-function byte, which Edited needs
                        // to decide on the HC list rebuild.
                        functionsChanged |= k < FUNCTION + 8;
                        data[k] = value[k];
                    }
                }
                // Refresh runs even when nothing changed, so views and bindings are re-synced on
                // every assignment; Edited runs only on a real change.
                Refresh();
                if (changed)
                {
                    Edited(functionsChanged);
                }
            }
        }

        public ObservableCollection<byte> SPL_BUTTONS_FUNCTION
        {
            get { return functions; }
        }

        public ObservableCollection<byte> SPL_B_LEDS_FUNCTION
        {
            get { return leds; }
        }

        public ObservableCollection<byte> SPL_BUTTONS_COLOR
        {
            get { return colors; }
        }

        public ObservableCollection<byte> SPL_BUTTONS_COLOR2
        {
            get { return colors2; }
        }

        public byte PARALLEL_PANEL_CMB_IDX
        {
            get { return data[PARALLEL]; }
            set { Edit(PARALLEL, value); }
        }

        public byte BUZZER_TRIG_SOURCE
        {
            get { return data[BUZZER_SOURCE]; }
            set { Edit(BUZZER_SOURCE, value); }
        }

        public bool IS_BUZZER_ENABLED
        {
            get { return (data[FLAGS] & 0x01) != 0; }
            set { EditFlag(0x01, value); }
        }

        public bool BEEP_ON_KEYPRESS
        {
            get { return (data[FLAGS] & 0x02) != 0; }
            set { EditFlag(0x02, value); }
        }

        public bool IS_LIGHTSENSOR_ENABLED
        {
            get { return (data[FLAGS] & 0x04) != 0; }
            set { EditFlag(0x04, value); }
        }

        public string SPL_TEMPERATURE
        {
            get { return splTemperature; }
            set
            {
                splTemperature = value;
                OnPropertyChanged();
            }
        }

        public byte SENSOR_VALUE
        {
            get { return sensorValue; }
            set
            {
                sensorValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// { major, minor }.
        /// </summary>
        public byte[] SPL_FIRMWARE
        {
            get { return splFirmware; }
            set
            {
                splFirmware = value;
                OnPropertyChanged();
            }
        }

        public byte SPL_CLICKS
        {
            get { return splClicks; }
            set
            {
                splClicks = value;
                OnPropertyChanged();
            }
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

        private void EditFlag(int bit, bool on)
        {
            // Sets or clears just the given bit and keeps the rest of byte 26; for example, flags
            // 0x05 with bit 0x02 on gives 0x07. Edit then skips the write if the result equals the
            // old byte.
            Edit(FLAGS, (byte)(on ? data[FLAGS] | bit : data[FLAGS] & ~bit));
        }

        /// <summary>
        /// An edit of one byte of DATA_BYTES through a typed member.
        /// </summary>
        private void Edit(int index, byte value)
        {
            // An unchanged byte returns early, so no notifications fire and IS_VALUE_CHANGED stays
            // as it was.
            if (data[index] == value)
            {
                return;
            }
            data[index] = value;
            Refresh();
            // Indices 0..7 are button functions; this tells Edited whether the HC lists may need
            // rebuilding.
            Edited(index < FUNCTION + 8);
        }

        /// <summary>
        /// A user edit flags the panel; on panel 1 a change of a button function rebuilds the HC button lists.
        /// </summary>
        private void Edited(bool functionsChanged)
        {
            // Changes that are not user edits, such as bytes read from the unit, still refresh the
            // views but leave IS_VALUE_CHANGED and the HC lists untouched.
            if (UserEdit())
            {
                IS_VALUE_CHANGED = true;
                if (functionsChanged && id == 1)
                {
                    parent?.update_HC_button_list_on_childs();
                }
            }
        }

        /// <summary>
        /// Brings the typed views in line with DATA_BYTES.
        /// </summary>
        private void Refresh()
        {
            // Every element of all four collections is rewritten from data on each refresh, not
            // only the changed one. Each colour byte is split: the low nibble goes to
            // SPL_BUTTONS_COLOR and the high nibble to SPL_BUTTONS_COLOR2.
            for (int i = 0; i < 8; i++)
            {
                functions.Show(i, data[FUNCTION + i]);
                leds.Show(i, data[LEDS + i]);
                colors.Show(i, (byte)(data[COLORS + i] & 0x0F));
                colors2.Show(i, (byte)(data[COLORS + i] >> 4));
            }
            // DATA_BYTES and the five single-byte and flag properties are announced together on
            // every refresh, because any edit can change the copy and these properties read
            // straight from data.
            OnPropertyChanged(nameof(DATA_BYTES));
            OnPropertyChanged(nameof(PARALLEL_PANEL_CMB_IDX));
            OnPropertyChanged(nameof(BUZZER_TRIG_SOURCE));
            OnPropertyChanged(nameof(IS_BUZZER_ENABLED));
            OnPropertyChanged(nameof(BEEP_ON_KEYPRESS));
            OnPropertyChanged(nameof(IS_LIGHTSENSOR_ENABLED));
        }
    }
}
