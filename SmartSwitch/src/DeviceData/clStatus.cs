/*
 * Holds unit status values bound to a view. Live readings and identity strings just store and
 * notify on each write. Setting setters pass through Set and OR its result into IS_VALUE_CHANGED,
 * so the flag, once true, stays true until code elsewhere clears it. FIRMWARE strips '\0',
 * UNIT_FRIENDLY_NAME is fitted to 25 characters before comparing, and RESTART_DATA packs and
 * unpacks the three restart settings in their packet order.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using SignalsMonitor;

namespace Smart_Switch
{
    /// <summary>
    /// Unit status: live values, identity, friendly name, restart and voltage-limit settings, notes (StatusControl).
    /// User edits of the name, restart and voltage limits set IS_VALUE_CHANGED (upload stages 0-2).
    /// </summary>
    public class clStatus : clDataBase
    {
        /// <summary>
        /// firmware starts as "", keeping FIRMWARE non-null before the first write; the other
        /// strings start null.
        /// </summary>
        private string voltage, current, temperature, firmware = "", serialNumber, revisionNumber;
        private string unitFriendlyName, activeProfileName, notesData, tabInView;
        private byte exInputs, minVoltage12V, maxVoltage12V, minVoltage24V, maxVoltage24V;
        private byte restartInput, restartClicks, restartDuration;
        private clStandardLists.dev_properties devProperties;

        public clStatus(MainWindow parent) : base(parent)
        {
        }

        public bool IS_VALUE_CHANGED { get; set; }

        public string VOLTAGE
        {
            get { return voltage; }
            set
            {
                voltage = value;
                OnPropertyChanged();
            }
        }

        public string CURRENT
        {
            get { return current; }
            set
            {
                current = value;
                OnPropertyChanged();
            }
        }

        public string TEMPERATURE
        {
            get { return temperature; }
            set
            {
                temperature = value;
                OnPropertyChanged();
            }
        }

        public byte EX_INPUTS
        {
            get { return exInputs; }
            set
            {
                exInputs = value;
                OnPropertyChanged();
            }
        }

        public byte MIN_VOLTAGE_12V
        {
            get { return minVoltage12V; }
            // |= means a later write that changes nothing leaves an earlier true flag in place,
            // never clearing it.
            set { IS_VALUE_CHANGED |= Set(ref minVoltage12V, value); }
        }

        public byte MAX_VOLTAGE_12V
        {
            get { return maxVoltage12V; }
            set { IS_VALUE_CHANGED |= Set(ref maxVoltage12V, value); }
        }

        public byte MIN_VOLTAGE_24V
        {
            get { return minVoltage24V; }
            set { IS_VALUE_CHANGED |= Set(ref minVoltage24V, value); }
        }

        public byte MAX_VOLTAGE_24V
        {
            get { return maxVoltage24V; }
            set { IS_VALUE_CHANGED |= Set(ref maxVoltage24V, value); }
        }

        /// <summary>
        /// Firmware string of the device, without its '\0' padding; never null.
        /// </summary>
        public string FIRMWARE
        {
            get { return firmware; }
            set
            {
                // "ABC\0\0" becomes "ABC", and null becomes "".
                firmware = (value ?? "").Replace("\0", "");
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

        public string SERIAL_NUMBER
        {
            get { return serialNumber; }
            set
            {
                serialNumber = value;
                OnPropertyChanged();
            }
        }

        public string REVISION_NUMBER
        {
            get { return revisionNumber; }
            set
            {
                revisionNumber = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// At most 25 characters: the upload frame holds the name in ddata[4..28].
        /// </summary>
        public string UNIT_FRIENDLY_NAME
        {
            get { return unitFriendlyName; }
            // Set compares the fitted text, so a longer name whose fitted form equals the current
            // name neither notifies nor flags.
            set { IS_VALUE_CHANGED |= Set(ref unitFriendlyName, FitText(value, 25)); }
        }

        public byte RESTART_INPUT
        {
            get { return restartInput; }
            set { IS_VALUE_CHANGED |= Set(ref restartInput, value); }
        }

        public byte RESTART_CLICKS
        {
            get { return restartClicks; }
            set { IS_VALUE_CHANGED |= Set(ref restartClicks, value); }
        }

        public byte RESTART_DURATION
        {
            get { return restartDuration; }
            set { IS_VALUE_CHANGED |= Set(ref restartDuration, value); }
        }

        /// <summary>
        /// Reply 0x53 buf[3..5] = { RESTART_INPUT, RESTART_CLICKS, RESTART_DURATION }, the order of upload `$3` 10.
        /// </summary>
        public byte[] RESTART_DATA
        {
            // A new array on every read; changing its elements has no effect on the three
            // settings.
            get { return new[] { restartInput, restartClicks, restartDuration }; }
            set
            {
                // Null or fewer than three bytes are ignored without a notification; bytes past
                // index 2 are dropped.
                if (value != null && value.Length >= 3)
                {
                    // Each value goes through its own property, which notifies and flags only on a
                    // change; RESTART_DATA raises no notification of its own.
                    RESTART_INPUT = value[0];
                    RESTART_CLICKS = value[1];
                    RESTART_DURATION = value[2];
                }
            }
        }

        /// <summary>
        /// Backgrounds of the six external-input pull-up indicators.
        /// </summary>
        public ObservableCollection<Brush> BG_PU_EXIN { get; } = new ObservableCollection<Brush>(Enumerable.Repeat<Brush>(Brushes.Transparent, 6));

        public string ACTIVE_PROFILE_NAME
        {
            get { return activeProfileName; }
            set
            {
                activeProfileName = value;
                OnPropertyChanged();
            }
        }

        public string NOTES_DATA
        {
            get { return notesData; }
            set
            {
                notesData = value;
                OnPropertyChanged();
            }
        }

        public string TAB_IN_VIEW
        {
            get { return tabInView; }
            set
            {
                tabInView = value;
                OnPropertyChanged();
            }
        }
    }
}
