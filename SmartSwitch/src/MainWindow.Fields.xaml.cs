/*
 * Declares the main window's state: paired view and data objects for each device part, HID
 * connection and operation status, dialog and timer handles, the notes file location, and the
 * AHid.dll entry points used for USB HID transfers. The constructor makes the notes folder, loads
 * the XAML, marks both operations idle by setting Stage to -1, creates the user controls and wires
 * the notes buttons. Closing asks before discarding unsent changes. A 250 ms timer drives live
 * status polling and re-registers the device when replies stop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using SignalsMonitor;
using Smart_Switch.debugTerm;
using Smart_Switch.UserControls;

namespace Smart_Switch
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: fields, constructor and the handlers of the window itself
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        #region Views and their data

        /// <summary>
        /// Each view array has a data array of matching length, for example 8 outputs, 12 virtual
        /// outputs and 4 switch panels; elements stay null until assigned.
        /// </summary>
        internal clOutput[] OUTPUTS_DATA = new clOutput[8];
        internal OutputControl[] CONTROLS = new OutputControl[8];
        internal MDirOutputReplacement[] CONTROLS_REP = new MDirOutputReplacement[2];
        internal MDirOutputReplacement[] CONTROLS_REP_NANO = new MDirOutputReplacement[2];
        internal clMDirectionControl[] MCONTROL_DATA = new clMDirectionControl[2];
        internal clMDirectionControl[] MCONTROL_DATA_NANO = new clMDirectionControl[2];
        internal MDirectionControl[] MDIRCONTROL = new MDirectionControl[2];
        internal MotorControl MOTORCONTROL;
        internal clMDirectionControl MOTORCONTROL_DATA;
        internal clVirtualOutput[] VOUTPUTS_DATA = new clVirtualOutput[12];
        internal VirtualOutput[] VIRTUALOUTPUTS = new VirtualOutput[12];
        internal CANbusInputsUnit[] CANBUS_IU_CONTROL = new CANbusInputsUnit[4];
        internal clCANbusInputsUnit[] CANBUS_IU_DATA = new clCANbusInputsUnit[4];
        internal SwitchPanel[] SWITCH_PANEL_CONTROL = new SwitchPanel[4];
        internal clSwitchPanel[] SWITCH_PANEL_DATA = new clSwitchPanel[4];
        internal StatusControl STATUS_PAGE;
        internal clStatus STATUS_DATA;
        internal HandController HCONTROL;
        internal clHandController HCONTROL_DATA;
        internal BLEControl BCONTROL;
        internal clBLEControl BCONTROL_DATA;
        internal SensorModuleControl SENSOR_MODULE_CONTROL;
        internal clSensorModule SENSOR_MODULE_DATA;
        internal PowerManagement PWRCONTROL;
        internal clPowerManagement PWRCONTROL_DATA;
        internal TempControl TEMPCONTROL;
        internal clTempManagement TEMPCONTROL_DATA;
        internal VoltageControl VOLTCONTROL;
        internal clVoltManagement VOLTCONTROL_DATA;
        internal COMControl COMCONTROL;
        internal clComManagement COMCONTROL_DATA;
        internal InputsControl INPUTSCONTROL;
        internal clInputsControl INPUTSCONTROL_DATA;
        internal CANmaster CAN_MASTER_CONTROL;
        internal clCANmaster CAN_MASTER_DATA;
        internal SensorIOControl SENSOR_IO_CONTROL;
        internal clSensorIOUnit SENSOR_IO_DATA;

        #endregion

        #region Communication and operation state

        private uint _repSize = 32;
        /// <summary>
        /// Handles filled in by AHid_Register; closeThisApplication deregisters both when
        /// connected.
        /// </summary>
        private int _pipeOut, _pipeIn; /* pipe handles */
        private int _register;
        private int _deregister;
        private int _write;
        private bool _connected;
        private bool _attached;
        private bool _DATA_PROCESSED;
        private int HID_ATTEMPTS_COUNTER;
        private bool TEST_MODE;

        /// <summary>
        /// A Stage of -1 means idle; closing and the auto-sync tick both require both Stage values
        /// to be -1 before starting new work.
        /// </summary>
        internal OpStatusStruct OpStatus;
        internal OpStatusStruct UpStatus;
        internal OpSyncStruct AutoSyncStatus;
        private DispatcherTimer syncTimer, uploadTimer, autoSyncTimer;
        private ProgressDialogController syncController, uploadController, profileController;
        private System.Threading.CancellationTokenSource cancelSyncRequest_cts;
        private string uploadErrorStages, syncErrorStages;
        private bool closeAfterProcessing;
        private bool closingConfirmed;
        private bool? MControlEnabled;
        private int[] deviceRole = new int[2];
        private int parentTabIndex;
        private int[] childTabIndex = new int[3];

        // Vendor lock: uploads are enabled only for units whose serial number carries this mark.
        private const string fixedVendor = "ELC";
        private string vendorSuffix = null;

        internal ResourceDictionary dict = new ResourceDictionary() { Source = new Uri("pack://application:,,,/Selrevan_Control_Center;component/src/Resources/Strings.xaml") };
        internal SmartSwitch.Profile.Profile eProfile = new SmartSwitch.Profile.Xml();
        internal SmartSwitch.Profile.Profile userNotesFile = new SmartSwitch.Profile.Xml();
        /// <summary>
        /// The notes file lives in a folder under the user's local application data, which the
        /// constructor creates first.
        /// </summary>
        private string userNotesFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Addio_CC", "UserNotes.epf");

        /// <summary>
        /// Maps numeric device ids to display names.
        /// </summary>
        public List<clStandardLists.devNameList> HW_DEV_NAMES = new List<clStandardLists.devNameList> {
                                                                new clStandardLists.devNameList(){devID = 1, devName = "DRB9012-8"},
                                                                new clStandardLists.devNameList(){devID = 11, devName = "DRB3012-4"},
                                                                new clStandardLists.devNameList(){devID = 21, devName = "DRB1612-4"},
                                                                new clStandardLists.devNameList(){devID = 22, devName = "DRB1612-4 ADV"},
                                                                new clStandardLists.devNameList(){devID = 23, devName = "DRB1624-4"},
                                                                new clStandardLists.devNameList(){devID = 51, devName = "DRB9012-8 V2"},
                                                                new clStandardLists.devNameList(){devID = 101, devName = "DRB9012-8 ADV"},
                                                                new clStandardLists.devNameList(){devID = 151, devName = "DRB5024-8 ADV"}
                                                            };

        internal clStandardLists.dev_properties DEVICE_PROPERTIES = new clStandardLists.dev_properties()
        {
            HW_FAMILY_ID = 101,
            HW_REV = 0,
            ON_BOARD_BT = true,
            ON_BOARD_CAN = true,
            ON_BOARD_LCD = false,
            ON_BOARD_LEDS = true,
            SUPPORT_EXT_TEMP = false,
            TOTAL_OUTPUTS = 8,
            TOTAL_INPUTS = 8,
            DEV_NAME = "Elcentral SCR-9012 ADV",
            FW_VER_MIN = -1,
            FW_VER_MAJ = -1,
        };

        /// <summary>
        /// The AHid imports use the cdecl convention, and ref arguments such as pipe, written and
        /// read are filled in by the library.
        /// </summary>
        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_Init(int wnd, byte[] parm1);

        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_Register(ref int pipe, uint vid, uint pid, int mi, byte rep_id, byte rep_len, byte rep_type);

        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_Deregister(int pipe);

        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_Write(int pipe, byte[] buffer, UInt32 to_write, ref UInt32 written);

        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_Read(int pipe, byte[] buffer, UInt32 to_read, ref UInt32 read);

        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_Attached(int pipe, IntPtr wparam, IntPtr lparam);

        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_Find(int pipe);

        /// <summary>
        /// LoadLibraryW is imported with SetLastError, so a failed load's error code can be read
        /// through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibraryW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern IntPtr LoadLibrary(String path);

        #endregion

        public MainWindow()
        {
            try
            {
                // A failure here is reported but not fatal; the constructor goes on to build the
                // window.
                Directory.CreateDirectory(Path.GetDirectoryName(userNotesFilePath));
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Can not create user directory.\nError Description:\n{0}", ex), "Access Error");
            }

            InitializeComponent();

            // Both operation stages start at -1, the idle value the closing and auto-sync checks
            // wait for.
            OpStatus.Stage = -1;
            UpStatus.Stage = -1;
            createUserControls();

            // STATUS_PAGE must exist before these handlers are attached, so this runs after
            // createUserControls.
            STATUS_PAGE.btnNewNote.Click += BtnNewNote_Click;
            STATUS_PAGE.btnOpenNotes.Click += BtnOpenNotes_Click;
            STATUS_PAGE.btnSaveNotes.Click += BtnSaveNotes_Click;
            initNotesStartupDefaults();
        }

        /// <summary>
        /// A configuration value changed: there is something to upload.
        /// </summary>
        internal void triggerChange(object sender)
        {
            // The sender is ignored; the flag makes a later close ask whether to upload first.
            OpStatus.DATA_CHANGED = true;
        }

        /// <summary>
        /// Ends the application without asking again.
        /// </summary>
        private void closeThisApplication()
        {
            // Set first so that if the Closing handler runs during shutdown, it returns at once
            // instead of asking again.
            closingConfirmed = true;
            // Stopping the timers keeps ticks from starting transfers while the application exits.
            syncTimer?.Stop();
            uploadTimer?.Stop();
            autoSyncTimer?.Stop();
            if (_connected)
            {
                AHid_Deregister(_pipeOut);
                AHid_Deregister(_pipeIn);
            }
            Application.Current.Shutdown();
        }

        private async void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            // The window closes without asking when closing is already confirmed, when there are
            // no unsent changes, or when no unit is connected.
            if (closingConfirmed || !OpStatus.DATA_CHANGED || !_connected)
                return;

            // Cancel must be set before the await, because the handler returns to its caller at
            // the first await and a later change would come too late.
            e.Cancel = true;
            var settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = (string)TryFindResource("msgUploadNow"),
                NegativeButtonText = (string)TryFindResource("msgCloseNow"),
                FirstAuxiliaryButtonText = (string)TryFindResource("msgCancel")
            };
            MessageDialogResult result = await this.ShowMessageAsync((string)TryFindResource("msgTitle34"), (string)TryFindResource("msgContent34"),
                MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, settings);
            // Uploading goes ahead only if the upload button is enabled and no sync or upload is
            // running. Otherwise, as with the cancel button, the window simply stays open.
            if (result == MessageDialogResult.Affirmative && btnUpload.IsEnabled && OpStatus.Stage == -1 && UpStatus.Stage == -1)
            {
                // Records the request to close before uploadNow starts.
                closeAfterProcessing = true;
                uploadNow();
            }
            else if (result == MessageDialogResult.Negative)
            {
                closeThisApplication();
            }
        }

        /// <summary>
        /// Live status: while on, asks the unit for its sync data whenever the last reply has been processed.
        /// </summary>
        internal void btnAutoSync_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // The timer is created once and reused by later toggles.
            if (autoSyncTimer == null)
            {
                autoSyncTimer = new DispatcherTimer();
                autoSyncTimer.Interval = TimeSpan.FromMilliseconds(250);
                autoSyncTimer.Tick += autoSyncTimer_Tick;
            }
            // Marked processed so the first tick after switching on sends a request right away;
            // the miss counter restarts from zero.
            AutoSyncStatus.DATA_PROCESSED = true;
            HID_ATTEMPTS_COUNTER = 0;
            // The cast requires the event to come from a ToggleSwitch, whose IsOn state starts or
            // stops polling.
            autoSyncTimer.IsEnabled = ((ToggleSwitch)sender).IsOn;
        }

        private void autoSyncTimer_Tick(object sender, EventArgs e)
        {
            // While disconnected, or during a sync or upload, ticks do nothing and do not count as
            // misses.
            if (!_connected || OpStatus.Stage != -1 || UpStatus.Stage != -1)
                return;

            // Only one sync request is outstanding at a time: the flag is cleared when a request
            // is sent and must be set again elsewhere before the next one.
            if (AutoSyncStatus.DATA_PROCESSED)
            {
                AutoSyncStatus.DATA_PROCESSED = false;
                fetchElcentral(OpCodes.get_sync_data);
            }
            else if (++HID_ATTEMPTS_COUNTER > 20)
            {
                // no reply for a while: register the device again
                HID_ATTEMPTS_COUNTER = 0;
                // The counter counts misses since its last reset, so the 21st miss lands here,
                // about 5.25 s if those are consecutive 250 ms ticks. Setting the flag lets the
                // next tick send a fresh request after re-registering.
                AutoSyncStatus.DATA_PROCESSED = true;
                deRegisterAndReRegisterUSB();
            }
        }

        private void btnUpdateFirmware_Click(object sender, RoutedEventArgs e)
        {
            flyoutUpdtFirmware.IsOpen = true;
        }

        private void btnStartDfu_Click(object sender, RoutedEventArgs e)
        {
            fetchElcentral(OpCodes.start_dfu_mode);
        }

        private void btnSimOutput_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton button = (ToggleButton)sender;
            // Tag holds the output number as a string; a checked button sends 1, and an unchecked
            // or indeterminate one sends 0.
            turnIO(int.Parse((string)button.Tag), button.IsChecked == true ? 1 : 0);
        }

        private void btnDebugTerminal_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens another non-modal terminal owned by this window and given the
            // string dictionary.
            new DebugTerminal(this, dict) { Owner = this }.Show();
        }
    }
}
