/*
 * Runs a themed WPF window that talks to a USB HID device through a native HID library and shows
 * the device's signal states as coloured indicators and text readouts. Once the window has a Win32
 * handle, OnSourceInitialized loads the library, gives it that handle and opens an outgoing pipe;
 * if the device is found it also opens an incoming pipe and sends a first request, and later
 * WM_DEVICECHANGE messages repeat or undo that connection. Each data-received message sent to the
 * window makes the hook read one 32-byte report and decode it into brush collections and text
 * blocks, which are exposed for binding through DataContext. A '#' report stores the device family
 * and firmware version in DEVICE_PROPERTIES, and later 'R' reports choose their decoding branches
 * by that family, so the two report kinds share that state. The light or dark base theme and the
 * accent are read from an XML settings file at construction and written back on closing.
 */
using ControlzEx.Theming;
using MahApps.Metro.Controls;
using SmartSwitch.Profile;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
namespace SignalsMonitor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    ///
    public partial class MainWindow : MetroWindow
    {
        /* Local Variables */

        Profile settingsFile = new Xml();
        /// <summary>
        /// Settings are kept in a subfolder of the user's local application-data folder; the
        /// constructor creates that folder, if it is missing, before the first read.
        /// </summary>
        string settingsFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Addio_CC", "Settings.xml");
        ResourceDictionary dict = new ResourceDictionary();
        fwInfo firmwareInfo;

        #region Elcnentral USB-HID Comm and its Variables

        private const string msgStatusConnected = "Device connected";
        private const string msgStatusDisConnected = "Not connected";

        /// <summary>
        /// Standard Windows message IDs plus AHID_DATARECEIVED; WndProc sends WM_DEVICECHANGE to
        /// the plug and unplug logic and treats AHID_DATARECEIVED as a sign that a report is ready
        /// to read from the in-pipe.
        /// </summary>
        private const int WM_CREATE = 0x0001;
        private const int WM_DEVICECHANGE = 0x0219;
        private const int AHID_DATARECEIVED = 0x0465;

        /* report types */
        private const int AHID_REP_TYPE_INT_IN = 0;
        /// <summary>
        /// Report types passed as the last argument of AHid_Register: the out-pipe is registered as
        /// interrupt-out for commands and the in-pipe as interrupt-in for incoming reports.
        /// </summary>
        private const int AHID_REP_TYPE_INT_OUT = 1;
        private const int AHID_REP_TYPE_FEATURE = 2;

        /* return values */
        private const int AHID_OK = 0;
        /// <summary>
        /// Result codes of the library calls; the connect logic counts either AHID_OK or
        /// AHID_ATTACHED from AHid_Find as "device present", and the removal check compares
        /// AHid_Attached's result with AHID_ATTACHED and AHID_REMOVED.
        /// </summary>
        private const int AHID_ATTACHED = 1;
        private const int AHID_REMOVED = 2;
        private const int AHID_NOT_LISTED = 3;
        private const int AHID_IO_ERROR = 4;
        private const int AHID_NOT_INITIALIZED = 5;
        private const int AHID_LICENSE_ERROR = 6;
        private const int AHID_OTHER_ERROR = 7;
        private const int AHID_WRONG_PARAMETER = 8;

        /// <summary>
        /// Pipe handles filled in by AHid_Register through its ref argument; 0 marks "no pipe"
        /// after a disconnect or a failed connect.
        /// </summary>
        private int _pipeOut, _pipeIn; /* pipe handles */
        private byte _repID; /* report id */

        /* API return values */
        private int _register;
        /// <summary>
        /// Last results of the library calls; the write helper compares _write with AHID_OK and
        /// reports a failed write in a message box.
        /// </summary>
        private int _deregister;
        private int _write;

        /// <summary>
        /// _connected gates every write and decides whether Dlg_OnDeviceChange tries to connect or
        /// checks for removal; _attached is set and cleared together with it on connect and
        /// removal.
        /// </summary>
        private bool _connected;
        private bool _attached;

        private int licenseType;

        // Store Firmware version in 32-bit variable
        internal uint hwFirmwareVer;

        /// <summary>
        /// Sequential layout with Pack = 1: when marshaled, fields follow each other with no
        /// padding, so each fixed-size array (ByValArray with SizeConst) and each number sits at a
        /// fixed byte offset; for example, firmwareName starts 8 bytes in, right after
        /// startAddress.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct fwInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] startAddress;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
            public byte[] firmwareName;
            public char buildType;
            public byte buildNum;
            public byte verMajor;
            public byte verMinor;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] signature;
            public UInt32 flashSize_b;
            public UInt16 pageSize_b;
            public UInt32 eepromSize_b;
            public UInt16 eepromPageSize_b;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            public byte[] buildDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] buildTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] productType;
        }

        /// <summary>
        /// Native entry points, all cdecl. Each DllImport names only the bare file name, so the
        /// calls bind to the copy of the library already loaded by name in OnSourceInitialized.
        /// </summary>
        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_Init(int wnd, byte[] parm1);

        /// <summary>
        /// AHid_Register writes the new pipe handle into pipe; vid and pid select the device, mi is
        /// passed as -1 in every call here, and rep_len is the fixed report size.
        /// </summary>
        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_Register(ref int pipe, uint vid, uint pid, int mi, byte rep_id, byte rep_len, byte rep_type);

        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_Deregister(int pipe);

        /// <summary>
        /// Write and read each move one whole report; the number of bytes actually transferred
        /// comes back through the ref argument.
        /// </summary>
        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_Write(int pipe, byte[] buffer, UInt32 to_write, ref UInt32 written);

        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_Read(int pipe, byte[] buffer, UInt32 to_read, ref UInt32 read);

        /// <summary>
        /// AHid_Attached receives the raw WM_DEVICECHANGE parameters and reports whether the event
        /// attached or removed the device on that pipe.
        /// </summary>
        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_Attached(int pipe, IntPtr wparam, IntPtr lparam);

        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_Request(int pipe);

        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_Find(int pipe);

        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_Info();

        //http://www.pinvoke.net/default.aspx/kernel32/LoadLibrary.html
        [DllImport("kernel32.dll", EntryPoint = "LoadLibraryW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern IntPtr LoadLibrary(String path);

        #endregion Elcnetral USB-HID Comm and its Variables

        /* End - Local Variables */

        public List<AccentColorMenuData> AccentColors { get; set; }

        /// <summary>
        /// Runs once the window has a Win32 handle, which both the message hook and AHid_Init need,
        /// so device setup happens here and not in the constructor. Any exception, including a
        /// failed library load, ends the setup and is shown in a message box; the window stays open
        /// with no device.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            try
            {
                base.OnSourceInitialized(e);

                // The hook sends this window's native messages to WndProc, so device-change and
                // data-received notifications arrive on the UI thread, where the brushes and text
                // blocks can be changed directly.
                HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
                source.AddHook(new HwndSourceHook(WndProc));

                // Ensure to have the managed HidDLL locator engine loaded in order to avoid DllNotFoundExceptions caused by x86, x64, ..
                IntPtr load_hiddll = LoadLibrary(Path.Combine("", string.Concat(Environment.Is64BitProcess == true ? "x64\\" : "x86\\", "AHid.dll")));
                // The loaded path picks the x64 or x86 subfolder by process bitness. LoadLibrary
                // returns IntPtr.Zero on failure; Win32Exception's parameterless constructor takes
                // the last Win32 error, which SetLastError = true keeps, and the catch below shows
                // it.
                if (load_hiddll == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }

                // The string is sent as ASCII bytes as AHid_Init's second argument, together with
                // the window handle. If init does not return AHID_OK, only a message is shown and
                // registration is still attempted.
                byte[] pth = System.Text.Encoding.ASCII.GetBytes("<AHID-LICENSE-KEY>");

                /* "this" is a Window class, AHid_Init will get it's handle. */
                if (AHid_Init(new WindowInteropHelper(this).Handle.ToInt32(), pth) != AHID_OK)
                {
                    MessageBox.Show("Unable to Load USB HID drivers");
                }

                // The out-pipe is opened first because AHid_Find checks for the device through it;
                // the in-pipe is created only after the device is found.
                _register = AHid_Register(ref _pipeOut, _vid, _pid, -1, 0, (byte)_repSize, AHID_REP_TYPE_INT_OUT);

                // Either AHID_OK or AHID_ATTACHED counts as found; any other result rolls the
                // out-pipe back in the else branch.
                if (AHid_Find(_pipeOut) == AHID_OK || AHid_Find(_pipeOut) == AHID_ATTACHED)
                {
                    /* create the in-pipe to receive notifications, see AHid_Read() below */
                    _register = AHid_Register(ref _pipeIn, _vid, _pid, -1, 0, (byte)_repSize, AHID_REP_TYPE_INT_IN);

                    // Once connected, the first request is sent immediately; any reply arrives
                    // later through the data-received message and is decoded by updateElements.
                    _connected = true;
                    _attached = true;
                    lblConStatus.Text = "Device Connected.";

                    fetchInitialData();
                }
                else
                {
                    // Not found: the out-pipe is released and both handles are zeroed, so the next
                    // WM_DEVICECHANGE makes Dlg_OnDeviceChange start a fresh attempt.
                    _connected = false;
                    _attached = false;
                    _deregister = AHid_Deregister(_pipeOut);
                    _pipeOut = 0;
                    _pipeIn = 0;

                    lblConStatus.Text = "Device not Connected.";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.ToString(), "Source Initialization Error");
            }
        }

        /// <summary>
        /// Called for every WM_DEVICECHANGE, which Windows sends for any device arrival or removal,
        /// not only this device, so the method first checks its own state. While disconnected it
        /// repeats the startup connect sequence, so a device plugged in after launch gets
        /// connected; while connected it asks the library whether the event concerns its out-pipe.
        /// </summary>
        protected void Dlg_OnDeviceChange(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (_connected == false)
            {
                /* not connected yet, try to connect */
                try
                {
                    /* Try opening a pipe for output */
                    _register = AHid_Register(ref _pipeOut, _vid, _pid, -1, 0, (byte)_repSize, AHID_REP_TYPE_INT_OUT);

                    // Same found and not-found handling as in OnSourceInitialized; keep the two
                    // copies in step when changing either.
                    if (AHid_Find(_pipeOut) == AHID_OK || AHid_Find(_pipeOut) == AHID_ATTACHED)
                    {
                        /* create the in-pipe to receive notifications, see AHid_Read() below */
                        _register = AHid_Register(ref _pipeIn, _vid, _pid, -1, 0, (byte)_repSize, AHID_REP_TYPE_INT_IN);

                        _connected = true;
                        _attached = true;
                        lblConStatus.Text = "Device Connected.";

                        fetchInitialData();
                    }
                    else
                    {
                        _connected = false;
                        _attached = false;
                        lblConStatus.Text = "NA";
                        _deregister = AHid_Deregister(_pipeOut);
                        _pipeOut = 0;
                        _pipeIn = 0;

                        lblConStatus.Text = "Device not Connected.";
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\n" + ex.ToString(), "USB Comm Error1");
                }
            }
            else
            { /* already connected, check for removal */
                try
                {
                    // The raw wParam and lParam let the library match the event to its pipe; any
                    // result other than AHID_ATTACHED or AHID_REMOVED, such as AHID_NOT_LISTED,
                    // leaves the state unchanged.
                    int act = AHid_Attached(_pipeOut, wParam, lParam);

                    if (act == AHID_ATTACHED)
                    { /* attach event */
                        _attached = true;
                    }
                    else if (act == AHID_REMOVED)
                    { /* detach event */
                        // On removal, both pipes are released and zeroed and _connected is
                        // cleared, so writes stop and the next device-change event takes the
                        // connect path above.
                        _attached = false;
                        _connected = false;
                        _deregister = AHid_Deregister(_pipeOut);
                        _deregister = AHid_Deregister(_pipeIn);
                        _pipeOut = 0;
                        _pipeIn = 0;
                        lblConStatus.Text = "Device not Connected.";
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\n" + ex.ToString(), "USB Comm Error2");
                }
            }
        }

        /// <summary>
        /// Reads one report of _repSize bytes from the in-pipe and passes it to updateElements. The
        /// buffer is freshly allocated and starts zeroed, so any bytes the read does not fill are
        /// decoded as 0.
        /// </summary>
        protected void Dlg_OnDataReceived(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                byte[] buffer = new byte[_repSize];
                UInt32 bytesRead = 0;
                int read = AHid_Read(_pipeIn, buffer, _repSize, ref bytesRead);
                updateElements(buffer);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Data Receive Error");
            }
        }

        /// <summary>
        /// Hook for the window's native messages. It never sets handled and always returns
        /// IntPtr.Zero, so every message, including those it reacts to, still goes on to WPF's
        /// default processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_CREATE:
                    MessageBox.Show("Window is now Created");
                    break;

                case WM_DEVICECHANGE:
                    Dlg_OnDeviceChange(hwnd, msg, wParam, lParam, ref handled);
                    break;

                case AHID_DATARECEIVED:
                    Dlg_OnDataReceived(hwnd, msg, wParam, lParam, ref handled);
                    break;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Sends one command report. The buffer must hold at least _repSize bytes because exactly
        /// that many are written. When no device is connected the call does nothing, so commands
        /// issued while the device is unplugged are dropped without any message.
        /// </summary>
        private void writeElcentral(byte[] buffer)
        {
            if (_connected == true)
            {
                try
                {
                    UInt32 written = 0;
                    _write = AHid_Write(_pipeOut, buffer, _repSize, ref written);
                    if (_write != AHID_OK) MessageBox.Show("Unable to write to the device.", "USB Comm Error");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "USB Comm Error");
                }
            }
        }

        /// <summary>
        /// Builds the '$' '5' command, with all other bytes left at zero, and sends it. The 100 ms
        /// sleep blocks the UI thread right after the in-pipe is registered and before the first
        /// write.
        /// </summary>
        private void fetchInitialData()
        {
            byte[] buffer = new byte[_repSize];
            System.Threading.Thread.Sleep(100);

            buffer[0] = (byte)'$';
            buffer[1] = (byte)'5';

            writeElcentral(buffer);
        }

        /// <summary>
        /// Builds a '$' '2' command: byte 2 holds the requested output state and byte 3 the output
        /// number, and the remaining bytes stay zero. Both ints are cut to their low byte, so _id
        /// 257 is sent as 1.
        /// </summary>
        private void turnIO(int _id = 0, int _outputState = 0)
        {
            byte[] buffer = new byte[_repSize];
            buffer[0] = (byte)'$';
            buffer[1] = (byte)'2';
            buffer[2] = (byte)_outputState;
            buffer[3] = (byte)_id;

            writeElcentral(buffer);
        }

        /// <summary>
        /// Pairs numeric device IDs with display names.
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

        /// <summary>
        /// Device capabilities that select decoding branches in updateElements. These defaults
        /// apply until a '#' report replaces them: with HW_FAMILY_ID 101, 'R' reports take the
        /// branches that test for a family above 50 or 100. FW_VER_MAJ and FW_VER_MIN stay -1 until
        /// such a report arrives.
        /// </summary>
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
        /// Brushes for indicators that are on and off. The active brush is replaced with the
        /// theme's accent brush on every 'R' report, so it follows accent changes.
        /// </summary>
        private Brush BG_ACTIVE_BRUSH = Brushes.LimeGreen;
        private Brush BG_INACTIVE_BRUSH = Brushes.Black;

        public uint ElcentralVID = 0x3EB;
        public uint ElcentralPID = 0x2FE5;

        // Variables same as in HID Smart Connect
        private uint _vid = 0x3EB;
        /// <summary>
        /// Together with _vid above, selects the device in every AHid_Register call.
        /// </summary>
        private uint _pid = 0x2404;
        /// <summary>
        /// Fixed report length in bytes: every read and write moves 32 bytes, it is the rep_len
        /// given at registration, and updateElements reads up to byte 31, so the decoding depends
        /// on this staying 32.
        /// </summary>
        private uint _repSize = 32;

        /// <summary>
        /// One brush per indicator, indexed by signal number. updateElements replaces items in
        /// place, and each replacement raises a collection change that updates whatever is bound to
        /// that item.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Brush> BG_EX_INPUT { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<Brush> BG_PHY_OUT { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<Brush> BG_VIR_OUT { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<Brush> BG_SEN_SIG { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<Brush> BG_BLE_SIG { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<Brush> BG_HC_SIG { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<Brush> BG_IB_SIG { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<Brush> BG_SPL_1 { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<Brush> BG_SPL_2 { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<Brush> BG_SPL_3 { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<Brush> BG_SPL_4 { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<Brush> BG_CBIU_1 { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<Brush> BG_CBIU_2 { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<Brush> BG_CBIU_3 { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<Brush> BG_CBIU_4 { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<Brush> BG_CANMSTR_SIG { get; set; }

        /// <summary>
        /// Order matters here. The settings folder must exist before the settings object reads from
        /// it, InitializeComponent must run before cmbAccent is used, and the brush collections
        /// must be assigned before DataContext, because these auto-properties raise no change
        /// notification and bindings read them only once the context is set.
        /// </summary>
        public MainWindow()
        {
            try
            {
                // A failure to create the folder is only reported in a message box; construction
                // continues.
                if (!Directory.Exists(Path.GetDirectoryName(settingsFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(settingsFilePath));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Can not create user directory.\nError Description:\n{0}", ex), "Access Error");
            }

            InitializeComponent();

            // Builds one accent entry per colour scheme across all registered themes, sorted by
            // name. The first theme in each group supplies the preview brush, so the light and
            // dark variants of a scheme collapse into one entry.
            AccentColors = ThemeManager.Current.Themes
                                          .GroupBy(x => x.ColorScheme)
                                          .OrderBy(a => a.Key)
                                          .Select(a => new AccentColorMenuData()
                                          {
                                              ColorName = a.Key,
                                              ColorBrush = a.First().ShowcaseBrush
                                          }).ToList();
            cmbAccent.ItemsSource = AccentColors;

            settingsFile.Name = settingsFilePath;
            string theme = settingsFile.GetValue("SM_Theme", "Base", "Dark");
            string accent = settingsFile.GetValue("SM_Theme", "Accent", "Green");
            if (theme != null && accent != null)
            {
                // Normalises the base name: 'BaseLight' and 'BaseDark' map to 'Light' and 'Dark',
                // and any value other than those two falls back to 'Dark'. ChangeTheme therefore
                // always receives a name such as 'Dark.Green', with the accent used as stored.
                if (theme == "BaseLight")
                {
                    theme = "Light";
                }
                else if (theme == "BaseDark")
                {
                    theme = "Dark";
                }
                else if ((theme != "Light") && (theme != "Dark"))
                {
                    theme = "Dark";
                }

                ThemeManager.Current.ChangeTheme(this, theme + "." + accent);
            }

            // Every indicator starts black. The list lengths set how many indices updateElements
            // may write: 12 inputs, 16 physical outputs, 12 each for virtual outputs and sensor
            // signals, 22 per CBIU group, 8 for BLE and for each SPL group, 15 high-current slots,
            // 48 IB slots and 16 CAN-master slots.
            Brush bg = Brushes.Black;

            BG_EX_INPUT = new ObservableCollection<Brush>() { bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg };
            BG_PHY_OUT = new ObservableCollection<Brush>() { bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg };
            BG_VIR_OUT = new ObservableCollection<Brush>() { bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg };
            BG_SEN_SIG = new ObservableCollection<Brush>() { bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg };
            BG_CBIU_1 = new ObservableCollection<Brush>() { bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg };
            BG_CBIU_2 = new ObservableCollection<Brush>() { bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg };
            BG_CBIU_3 = new ObservableCollection<Brush>() { bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg };
            BG_CBIU_4 = new ObservableCollection<Brush>() { bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg };
            BG_BLE_SIG = new ObservableCollection<Brush>() { bg, bg, bg, bg, bg, bg, bg, bg };
            BG_HC_SIG = new ObservableCollection<Brush>() { bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg };
            BG_SPL_1 = new ObservableCollection<Brush>() { bg, bg, bg, bg, bg, bg, bg, bg };
            BG_SPL_2 = new ObservableCollection<Brush>() { bg, bg, bg, bg, bg, bg, bg, bg };
            BG_SPL_3 = new ObservableCollection<Brush>() { bg, bg, bg, bg, bg, bg, bg, bg };
            BG_SPL_4 = new ObservableCollection<Brush>() { bg, bg, bg, bg, bg, bg, bg, bg };
            BG_IB_SIG = new ObservableCollection<Brush>() { bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg };
            BG_CANMSTR_SIG = new ObservableCollection<Brush>() { bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg, bg };

            /* Data Context */
            DataContext = this;
        }

        /// <summary>
        /// Decodes one 32-byte report, chosen by byte 0. 'R' carries live signal states, and byte
        /// 31 then picks the layout: 0x02 to 0x05 each have their own, 0x06 to 0x08 are ignored,
        /// and any other value uses the main status layout. '#' carries the firmware version and
        /// device family. Within a signal group, bit n of a byte (lowest bit first) lights
        /// indicator n, and indices from 8 up continue into the next byte.
        /// </summary>
        private void updateElements(byte[] buffer)
        {
            if (buffer[0] == 'R')
            {
                // TryFindResource searches this window's resources and then the application's, so
                // each report picks up the accent that is currently applied.
                BG_ACTIVE_BRUSH = (Brush)this.TryFindResource("MahApps.Brushes.Accent");

                // An exception anywhere in the 'R' decoding is swallowed; indicators already set
                // keep their new values and the rest keep their previous ones.
                try
                {
                    if ((buffer[31] != 0x07) && (buffer[31] != 0x08) && (buffer[31] != 0x06))
                    {
                        // CAN Master Inputs
                        if (buffer[31] == 0x05)
                        {
                            // Sixteen CAN master signals: indices 0-7 come from byte 4 and 8-15
                            // from byte 5, so byte 5 = 0x01 lights index 8.
                            for (byte i = 0; i < 16; i++)
                            {
                                if ((i < 8) && ((1 << i) & buffer[4]) > 0)
                                    BG_CANMSTR_SIG[i] = BG_ACTIVE_BRUSH;
                                else if ((i >= 8) && ((1 << (i - 8)) & buffer[5]) > 0)
                                    BG_CANMSTR_SIG[i] = BG_ACTIVE_BRUSH;
                                else
                                    BG_CANMSTR_SIG[i] = BG_INACTIVE_BRUSH;
                            }
                        }
                        // Separation of all Diagnostic Responses
                        else if (buffer[31] == 0x04)
                        {
                            try
                            {
                                // Each SPL group takes its 8 bits from one even-numbered byte (22,
                                // 24, 26 or 28); the odd bytes between them are not read here.
                                for (byte i = 0; i < 8; i++)
                                {
                                    if ((1 << i & buffer[22]) > 0)
                                        BG_SPL_1[i] = BG_ACTIVE_BRUSH;
                                    else
                                        BG_SPL_1[i] = BG_INACTIVE_BRUSH;

                                    if ((1 << i & buffer[24]) > 0)
                                        BG_SPL_2[i] = BG_ACTIVE_BRUSH;
                                    else
                                        BG_SPL_2[i] = BG_INACTIVE_BRUSH;

                                    if ((1 << i & buffer[26]) > 0)
                                        BG_SPL_3[i] = BG_ACTIVE_BRUSH;
                                    else
                                        BG_SPL_3[i] = BG_INACTIVE_BRUSH;

                                    if ((1 << i & buffer[28]) > 0)
                                        BG_SPL_4[i] = BG_ACTIVE_BRUSH;
                                    else
                                        BG_SPL_4[i] = BG_INACTIVE_BRUSH;
                                }

                                // Temperatures are signed 16-bit values at offsets 9, 11, 13 and
                                // 15, read in the host's byte order (low byte first on x86 and
                                // x64), in quarter-degree steps: raw 100 shows '(25.00°C)' and raw
                                // -8 shows '(-2.00°C)'.
                                tbSPL1_temp.Text = String.Format("({0:0.00}°C)", (BitConverter.ToInt16(buffer, 9) * 0.25));
                                tbSPL2_temp.Text = String.Format("({0:0.00}°C)", (BitConverter.ToInt16(buffer, 11) * 0.25));
                                tbSPL3_temp.Text = String.Format("({0:0.00}°C)", (BitConverter.ToInt16(buffer, 13) * 0.25));
                                tbSPL4_temp.Text = String.Format("({0:0.00}°C)", (BitConverter.ToInt16(buffer, 15) * 0.25));
                            }
                            catch (Exception ex) { }
                        }
                        // Separation of all Diagnostic Responses
                        else if (buffer[31] == 0x03)
                        {
                            // Twelve sensor signals: indices 0-7 come from byte 29 and 8-11 from
                            // the low four bits of byte 30.
                            for (byte i = 0; i < 12; i++)
                            {
                                if ((i < 8) && (buffer[29] & (1 << i)) == (1 << i))
                                    BG_SEN_SIG[i] = BG_ACTIVE_BRUSH;
                                else if ((i >= 8) && (buffer[30] & (1 << (i - 8))) == (1 << (i - 8)))
                                    BG_SEN_SIG[i] = BG_ACTIVE_BRUSH;
                                else
                                    BG_SEN_SIG[i] = BG_INACTIVE_BRUSH;
                            }

                            // Families 0x15-0x17 (21-23) show two analog inputs, from offsets 11
                            // and 9, with divisor 32; all others show four, from offsets 21, 23,
                            // 25 and 27, with divisor 62. In both cases 190 is subtracted first:
                            // raw 254 gives (254-190)/32 = 2.0, shown as '02.0V', and a raw value
                            // below 190 shows a negative reading.
                            if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 0x15 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 0x17)
                            {
                                tb_EX_AIN1.Text = String.Format("{0:00.0}V", ((double)BitConverter.ToUInt16(buffer, 11) - 190) / 32);
                                tb_EX_AIN2.Text = String.Format("{0:00.0}V", ((double)BitConverter.ToUInt16(buffer, 9) - 190) / 32);
                                tb_EX_AIN3.Text = String.Format("{0}V", "--.-");
                                tb_EX_AIN4.Text = String.Format("{0}V", "--.-");
                            }
                            else
                            {
                                tb_EX_AIN1.Text = String.Format("{0:00.0}V", ((double)BitConverter.ToUInt16(buffer, 21) - 190) / 62);
                                tb_EX_AIN2.Text = String.Format("{0:00.0}V", ((double)BitConverter.ToUInt16(buffer, 23) - 190) / 62);
                                tb_EX_AIN3.Text = String.Format("{0:00.0}V", ((double)BitConverter.ToUInt16(buffer, 25) - 190) / 62);
                                tb_EX_AIN4.Text = String.Format("{0:00.0}V", ((double)BitConverter.ToUInt16(buffer, 27) - 190) / 62);
                            }

                            try
                            {
                                if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 0x15 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 0x17)
                                {
                                    // Load currents are unsigned 16-bit values at offsets 1, 3,
                                    // ... 15. Readings at or below 192 count as zero; higher ones
                                    // have 192 subtracted and are divided by 134 here or by 34 in
                                    // the other branch, so raw 326 gives 1.0 here. The "- x %
                                    // 0.01" step truncates to hundredths before the format rounds
                                    // to one decimal: 1.237 becomes 1.23 and shows '01.2A'.
                                    double[] curr = new double[8];
                                    for (int i = 0; i < 8; i++)
                                    {
                                        curr[i] = BitConverter.ToUInt16(buffer, (i * 2) + 1);
                                        curr[i] = (curr[i] > 192) ? ((curr[i] - 192) / 134) : 0;
                                    }

                                    tb_PHY_OUT1.Text = String.Format("{0:00.0}A", curr[0] - curr[0] % 0.01);
                                    tb_PHY_OUT2.Text = String.Format("{0:00.0}A", curr[1] - curr[1] % 0.01);
                                    tb_PHY_OUT3.Text = String.Format("{0:00.0}A", curr[2] - curr[2] % 0.01);
                                    tb_PHY_OUT4.Text = String.Format("{0:00.0}A", curr[3] - curr[3] % 0.01);
                                    // Outputs 5-8 are not measured in this branch; a custom
                                    // numeric format has no effect on a string argument, so these
                                    // show the literal '00.0A'.
                                    tb_PHY_OUT5.Text = String.Format("{0:00.0}A", "00.0");
                                    tb_PHY_OUT6.Text = String.Format("{0:00.0}A", "00.0");
                                    tb_PHY_OUT7.Text = String.Format("{0:00.0}A", "00.0");
                                    tb_PHY_OUT8.Text = String.Format("{0:00.0}A", "00.0");
                                }
                                else
                                {
                                    double[] curr = new double[8];
                                    for (int i = 0; i < 8; i++)
                                    {
                                        curr[i] = BitConverter.ToUInt16(buffer, (i * 2) + 1);
                                        curr[i] = (curr[i] > 192) ? ((curr[i] - 192) / 34) : 0;
                                    }

                                    tb_PHY_OUT1.Text = String.Format("{0:00.0}A", curr[0] - curr[0] % 0.01);
                                    tb_PHY_OUT2.Text = String.Format("{0:00.0}A", curr[1] - curr[1] % 0.01);
                                    tb_PHY_OUT3.Text = String.Format("{0:00.0}A", curr[2] - curr[2] % 0.01);
                                    tb_PHY_OUT4.Text = String.Format("{0:00.0}A", curr[3] - curr[3] % 0.01);
                                    tb_PHY_OUT5.Text = String.Format("{0:00.0}A", curr[4] - curr[4] % 0.01);
                                    tb_PHY_OUT6.Text = String.Format("{0:00.0}A", curr[5] - curr[5] % 0.01);
                                    tb_PHY_OUT7.Text = String.Format("{0:00.0}A", curr[6] - curr[6] % 0.01);
                                    tb_PHY_OUT8.Text = String.Format("{0:00.0}A", curr[7] - curr[7] % 0.01);
                                }
                            }
                            catch { }
                        }
                        // Separation of all Diagnostic Responses
                        else if (buffer[31] == 0x02)
                        {
                            // Four groups of 22 signals, each packed into 3 bytes followed by a
                            // 2-byte temperature, so each group takes 5 bytes, starting at offsets
                            // 1, 6, 11 and 16. Indices 0-5 use the low six bits of the first byte,
                            // 6-13 the second byte and 14-21 the third; for the first group, byte
                            // 2 = 0x01 lights index 6.
                            for (byte i = 0; i < 22; i++)
                            {
                                if (i < 6 && (1 << i & buffer[1]) > 0)
                                    BG_CBIU_1[i] = BG_ACTIVE_BRUSH;
                                else if (i >= 6 && i < 14 && (1 << (i - 6) & buffer[2]) > 0)
                                    BG_CBIU_1[i] = BG_ACTIVE_BRUSH;
                                else if (i >= 14 && i < 22 && (1 << (i - 14) & buffer[3]) > 0)
                                    BG_CBIU_1[i] = BG_ACTIVE_BRUSH;
                                else
                                    BG_CBIU_1[i] = BG_INACTIVE_BRUSH;
                            }

                            // Same signed quarter-degree format as the SPL temperatures, here at
                            // offset 4, right after the group's signal bytes.
                            tbCBIU1_temp.Text = String.Format("({0:0.00}°C)", (BitConverter.ToInt16(buffer, 4) * 0.25));

                            for (byte i = 0; i < 22; i++)
                            {
                                if (i < 6 && (1 << i & buffer[6]) > 0)
                                    BG_CBIU_2[i] = BG_ACTIVE_BRUSH;
                                else if (i >= 6 && i < 14 && (1 << (i - 6) & buffer[7]) > 0)
                                    BG_CBIU_2[i] = BG_ACTIVE_BRUSH;
                                else if (i >= 14 && i < 22 && (1 << (i - 14) & buffer[8]) > 0)
                                    BG_CBIU_2[i] = BG_ACTIVE_BRUSH;
                                else
                                    BG_CBIU_2[i] = BG_INACTIVE_BRUSH;
                            }

                            tbCBIU2_temp.Text = String.Format("({0:0.00}°C)", (BitConverter.ToInt16(buffer, 9) * 0.25));

                            for (byte i = 0; i < 22; i++)
                            {
                                if (i < 6 && (1 << i & buffer[11]) > 0)
                                    BG_CBIU_3[i] = BG_ACTIVE_BRUSH;
                                else if (i >= 6 && i < 14 && (1 << (i - 6) & buffer[12]) > 0)
                                    BG_CBIU_3[i] = BG_ACTIVE_BRUSH;
                                else if (i >= 14 && i < 22 && (1 << (i - 14) & buffer[13]) > 0)
                                    BG_CBIU_3[i] = BG_ACTIVE_BRUSH;
                                else
                                    BG_CBIU_3[i] = BG_INACTIVE_BRUSH;
                            }

                            tbCBIU3_temp.Text = String.Format("({0:0.00}°C)", (BitConverter.ToInt16(buffer, 14) * 0.25));

                            for (byte i = 0; i < 22; i++)
                            {
                                if (i < 6 && (1 << i & buffer[16]) > 0)
                                    BG_CBIU_4[i] = BG_ACTIVE_BRUSH;
                                else if (i >= 6 && i < 14 && (1 << (i - 6) & buffer[17]) > 0)
                                    BG_CBIU_4[i] = BG_ACTIVE_BRUSH;
                                else if (i >= 14 && i < 22 && (1 << (i - 14) & buffer[18]) > 0)
                                    BG_CBIU_4[i] = BG_ACTIVE_BRUSH;
                                else
                                    BG_CBIU_4[i] = BG_INACTIVE_BRUSH;
                            }

                            tbCBIU4_temp.Text = String.Format("({0:0.00}°C)", (BitConverter.ToInt16(buffer, 19) * 0.25));

                            // Forty-eight IB signals from the six bytes 21-26, eight per byte:
                            // index i comes from bit i % 8 of byte 21 + i / 8, so index 42 is bit
                            // 2 of byte 26.
                            for (byte i = 0; i < 48; i++)
                            {
                                if (i < 8 && (1 << i & buffer[21]) > 0)
                                    BG_IB_SIG[i] = BG_ACTIVE_BRUSH;
                                else if (i >= 8 && i < 16 && (1 << (i - 8) & buffer[22]) > 0)
                                    BG_IB_SIG[i] = BG_ACTIVE_BRUSH;
                                else if (i >= 16 && i < 24 && (1 << (i - 16) & buffer[23]) > 0)
                                    BG_IB_SIG[i] = BG_ACTIVE_BRUSH;
                                else if (i >= 24 && i < 32 && (1 << (i - 24) & buffer[24]) > 0)
                                    BG_IB_SIG[i] = BG_ACTIVE_BRUSH;
                                else if (i >= 32 && i < 40 && (1 << (i - 32) & buffer[25]) > 0)
                                    BG_IB_SIG[i] = BG_ACTIVE_BRUSH;
                                else if (i >= 40 && i < 48 && (1 << (i - 40) & buffer[26]) > 0)
                                    BG_IB_SIG[i] = BG_ACTIVE_BRUSH;
                                else
                                    BG_IB_SIG[i] = BG_INACTIVE_BRUSH;
                            }
                        }
                        else
                        {
                            //Physical Outputs

                            int totalCurrent = 0;
                            // Adds up the eight per-output bytes 1-8 (a total from 0 to 2040),
                            // which is scaled into the unit's total current below.
                            for (int i = 0; i <= 7; i++)
                            {
                                totalCurrent += buffer[i + 1];
                            }

                            // Physical outputs 0-7 come straight from byte 17. Bits of byte 18
                            // (indices 8-15) count only for families 0x15-0x18, and then only
                            // indices 8-11, or for families above 50, where all eight count; in
                            // every other case those indices are shown off.
                            for (byte i = 0; i < 16; i++)
                            {
                                if ((i < 8) && ((1 << i) & buffer[17]) > 0)
                                {
                                    BG_PHY_OUT[i] = BG_ACTIVE_BRUSH;
                                }
                                else if ((i >= 8) && ((1 << (i - 8)) & buffer[18]) > 0)
                                {
                                    if (i < 12 && DEVICE_PROPERTIES.HW_FAMILY_ID >= 0x15 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 0x18)
                                    {
                                        BG_PHY_OUT[i] = BG_ACTIVE_BRUSH;
                                    }
                                    else if (DEVICE_PROPERTIES.HW_FAMILY_ID > 50)
                                    {
                                        BG_PHY_OUT[i] = BG_ACTIVE_BRUSH;
                                    }
                                    else
                                    {
                                        BG_PHY_OUT[i] = BG_INACTIVE_BRUSH;
                                    }
                                }
                                else
                                {
                                    BG_PHY_OUT[i] = BG_INACTIVE_BRUSH;
                                }
                            }

                            // Unit Parameters
                            if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 0x15 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 0x17)
                            {
                                // Families 0x15-0x17 scale both values linearly: buffer[9] = 90
                                // gives 12.06, shown as '12.1V', and a current sum of 20 gives
                                // 1.98, shown as '2.0A'.
                                tb_UnitInVolt.Text = String.Format("{0:0.0}V", (buffer[9] * 0.134));
                                tb_UnitTotalAmp.Text = String.Format("{0:0.0}A", (totalCurrent * 0.099));
                            }
                            else
                            {
                                // For other families, readings above 128 go through the lookup
                                // below, and lower ones scale linearly by 0.124, so 100 shows
                                // '12.4V'.
                                if (buffer[9] > 128)
                                {
                                    // Both arrays hold 99 entries and the loop reads them
                                    // together, so a change to one needs a matching change to the
                                    // other.
                                    byte[] rawVoltages = { 41, 43, 45, 47, 49, 51, 53, 55, 57, 59, 61, 63, 65, 67, 69, 71, 73, 75, 77, 79, 81, 83, 85, 87, 89, 91, 93, 95, 97, 99, 101, 103, 105, 107, 109, 111, 113, 115, 117, 119,
                                                121, 123, 125, 127, 128, 129, 131, 133, 135, 137, 139, 140, 142, 143, 145, 146, 148, 149, 151, 152, 153, 155, 156, 158, 159, 160, 161, 163, 164, 165, 166, 167, 168, 169, 170, 171, 172, 173, 174,
                                                175, 176, 177, 178, 179, 180, 181, 182, 183, 184, 185, 186, 187, 188, 189, 190, 191, 192, 193, 194};
                                    string[] voltageTexts = { "5.0", "5.25", "5.5", "5.75", "6.0", "6.25", "6.5", "6.75", "7.0", "7.25", "7.5", "7.75", "8.0", "8.25", "8.5", "8.75", "9.0", "9.25", "9.5", "9.75", "10", "10.25", "10.5", "10.75",
                                                  "11.0", "11.25", "11.5", "11.75", "12.0", "12.25", "12.5", "12.75", "13.0", "13.25", "13.5", "13.75",
                                                  "14.0", "14.25", "14.5", "14.75", "15.0", "15.25", "15.5", "15.75",
                                                  "16.0", "16.25", "16.5", "16.75", "17.0", "17.25", "17.5", "17.75",
                                                  "18.0", "18.25", "18.5", "18.75", "19.0", "19.25", "19.5", "19.75",
                                                  "20.0", "20.25", "20.5", "20.75", "21.0", "21.25", "21.5", "21.75",
                                                  "22.0", "22.25", "22.5", "22.75", "23.0", "23.25", "23.5", "23.75",
                                                  "24.0", "24.25", "24.5", "24.75", "25.0", "25.25", "25.5", "25.75",
                                                  "26.0", "26.5", "26.75", "27.0", "27.5", "27.75", "28.0", "28.5",
                                                  "28.75", "29.0", "29.5", "30.0", "30.5", "31.0", "32.0"};

                                    for (int i = 0; i < rawVoltages.Length; i++)
                                    {
                                        // Finds the first table entry at or above the reading and
                                        // shows the text one position earlier, or the first text
                                        // when the match is entry 0. A reading above the last
                                        // entry matches nothing, and the box keeps its previous
                                        // text.
                                        if (buffer[9] <= rawVoltages[i])
                                        {
                                            tb_UnitInVolt.Text = (i > 0) ? (voltageTexts[i - 1] + "V") : (voltageTexts[i] + "V");
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    tb_UnitInVolt.Text = String.Format("{0:0.0}V", (buffer[9] * 0.124));
                                }

                                // The total-current scale depends on the family: above 150, each
                                // unit of the byte sum counts 0.245 A, otherwise 0.499 A, so a sum
                                // of 20 shows '4.9A' or '10.0A'.
                                if (DEVICE_PROPERTIES.HW_FAMILY_ID > 150)
                                {
                                    tb_UnitTotalAmp.Text = String.Format("{0:0.0}A", (totalCurrent * 0.245));
                                }
                                else
                                {
                                    tb_UnitTotalAmp.Text = String.Format("{0:0.0}A", (totalCurrent * 0.499));
                                }
                            }

                            // SCR9012 external temperature sensor introduced late
                            if (buffer[13] == 0xFF)
                            {
                                // Byte 13 = 0xFF selects the extended temperature, a signed 16-bit
                                // quarter-degree value in bytes 10-11 (raw 100 shows '25.00°C');
                                // otherwise byte 10 alone is shown as whole degrees. The same flag
                                // also decides whether the high-current temperature is shown
                                // further down.
                                Int16 i16Temp = BitConverter.ToInt16(buffer, 10);
                                tb_UnitTemp.Text = String.Format("{0:0.00}°C", (float)(i16Temp * 0.25));
                            }
                            else
                            {
                                tb_UnitTemp.Text = String.Format("{0}°C", buffer[10]);
                            }

                            // DigIN
                            for (byte i = 0; i < 8; i++)
                            {
                                // Digital inputs 0-7 come from byte 12. Inputs 0-3 are also copied
                                // to indices 8-11 for families 50 and up, and inputs 0-1 to
                                // indices 8-9 for families 0x15-0x18. A copied slot that is off
                                // gets the theme's Accent4 brush instead of black, matching the
                                // colours set when a '#' report arrives.
                                if (((1 << i) & buffer[12]) > 0)
                                {
                                    BG_EX_INPUT[i] = BG_ACTIVE_BRUSH;
                                    if (i < 4 && DEVICE_PROPERTIES.HW_FAMILY_ID >= 50)
                                    {
                                        BG_EX_INPUT[i + 8] = BG_ACTIVE_BRUSH;
                                    }

                                    if (i < 2 && DEVICE_PROPERTIES.HW_FAMILY_ID >= 0x15 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 0x18)
                                    {
                                        BG_EX_INPUT[i + 8] = BG_ACTIVE_BRUSH;
                                    }
                                }
                                else
                                {
                                    BG_EX_INPUT[i] = BG_INACTIVE_BRUSH;
                                    if (i < 4 && DEVICE_PROPERTIES.HW_FAMILY_ID >= 50)
                                    {
                                        BG_EX_INPUT[i + 8] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");
                                    }

                                    if (i < 2 && DEVICE_PROPERTIES.HW_FAMILY_ID >= 0x15 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 0x18)
                                    {
                                        BG_EX_INPUT[i + 8] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");
                                    }
                                }
                            }

                            // HighCurrents
                            for (byte i = 0; i < 13; i++)
                            {
                                // Thirteen high-current signals: indices 0-7 come from byte 22 and
                                // 8-12 from the low five bits of byte 23; the last two of the 15
                                // brushes are not set here.
                                if ((i < 8) && ((1 << i) & buffer[22]) > 0)
                                    BG_HC_SIG[i] = BG_ACTIVE_BRUSH;
                                else if ((i >= 8) && ((1 << (i - 8)) & buffer[23]) > 0)
                                    BG_HC_SIG[i] = BG_ACTIVE_BRUSH;
                                else
                                    BG_HC_SIG[i] = BG_INACTIVE_BRUSH;
                            }

                            if (buffer[13] == 0xFF)
                            {
                                // Signed quarter-degree value at offsets 27-28, shown only when
                                // byte 13 selects the extended format.
                                tbHC_temp.Text = String.Format("({0:0.00}°C)", (BitConverter.ToInt16(buffer, 27) * 0.25));
                            }
                            else
                            {
                                tbHC_temp.Text = String.Format("([-]°C)");
                            }

                            // BLESignals
                            for (byte i = 0; i < 8; i++)
                            {
                                // Eight BLE signals: bit i of byte 25 lights index i.
                                if ((1 << i) == ((1 << i) & buffer[25]))
                                    BG_BLE_SIG[i] = BG_ACTIVE_BRUSH;
                                else
                                    BG_BLE_SIG[i] = BG_INACTIVE_BRUSH;
                            }

                            // VirtualOUT
                            for (byte i = 0; i < 12; i++)
                            {
                                // Twelve virtual outputs: indices 0-7 come from byte 19 and 8-11
                                // from the low four bits of byte 20.
                                if ((i < 8) && ((1 << i) & buffer[19]) > 0)
                                    BG_VIR_OUT[i] = BG_ACTIVE_BRUSH;
                                else if ((i >= 8) && ((1 << (i - 8)) & buffer[20]) > 0)
                                    BG_VIR_OUT[i] = BG_ACTIVE_BRUSH;
                                else
                                    BG_VIR_OUT[i] = BG_INACTIVE_BRUSH;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            else if (buffer[0] == '#')
            {
                /* FW Ver. Fix and HW Version update enhancement for providing more informaton */
                if (buffer[21] == '*')
                {
                    // A '*' at byte 21 marks the extended form: byte 22 is the family ID, and
                    // bytes 23-26 flag LEDs, CAN, Bluetooth and LCD, with 0xF0 meaning present.
                    // Bluetooth is also set for family IDs above 100 and for 22 and 23, whatever
                    // byte 25 holds. Without the marker, family 1 with none of these features is
                    // assumed.
                    DEVICE_PROPERTIES.HW_FAMILY_ID = buffer[22];
                    DEVICE_PROPERTIES.ON_BOARD_LEDS = (buffer[23] == 0xF0) ? true : false;
                    DEVICE_PROPERTIES.ON_BOARD_CAN = (buffer[24] == 0xF0) ? true : false;
                    DEVICE_PROPERTIES.ON_BOARD_BT = (buffer[25] == 0xF0 || buffer[22] > 100 || buffer[22] == 22 || buffer[22] == 23) ? true : false;
                    DEVICE_PROPERTIES.ON_BOARD_LCD = (buffer[26] == 0xF0) ? true : false;
                }
                else
                {
                    DEVICE_PROPERTIES.HW_FAMILY_ID = 1;
                    DEVICE_PROPERTIES.ON_BOARD_LEDS = false;
                    DEVICE_PROPERTIES.ON_BOARD_CAN = false;
                    DEVICE_PROPERTIES.ON_BOARD_BT = false;
                    DEVICE_PROPERTIES.ON_BOARD_LCD = false;
                }

                // Version digits arrive as ASCII: the major version comes from byte 1, and the
                // minor from byte 3 (tens) and byte 5 (units). For example, '2', '1' and '4' at
                // those bytes give major 2 and minor 14; non-digit bytes give values outside 0-9
                // without any error.
                DEVICE_PROPERTIES.FW_VER_MAJ = buffer[1] - 48;
                DEVICE_PROPERTIES.FW_VER_MIN = ((buffer[3] - 48) * 10) + buffer[5] - 48;

                #region Activate extra inputs based on the device

                // Recolours the extra indicator slots by family. Families 50 and up get the
                // Accent4 brush on inputs 8-11 and outputs 8-15; families 0x15-0x18 get it on
                // inputs 8-9 and outputs 8-11, with the rest black; all other families get black.
                // Later 'R' reports set these slots again.
                if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 50)
                {
                    BG_EX_INPUT[8] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");
                    BG_EX_INPUT[9] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");
                    BG_EX_INPUT[10] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");
                    BG_EX_INPUT[11] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");

                    BG_PHY_OUT[8] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");
                    BG_PHY_OUT[9] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");
                    BG_PHY_OUT[10] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");
                    BG_PHY_OUT[11] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");

                    BG_PHY_OUT[12] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");
                    BG_PHY_OUT[13] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");
                    BG_PHY_OUT[14] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");
                    BG_PHY_OUT[15] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");
                }
                else if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 0x15 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 0x18)
                {
                    BG_EX_INPUT[8] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");
                    BG_EX_INPUT[9] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");

                    BG_EX_INPUT[10] = Brushes.Black;
                    BG_EX_INPUT[11] = Brushes.Black;

                    BG_PHY_OUT[8] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");
                    BG_PHY_OUT[9] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");
                    BG_PHY_OUT[10] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");
                    BG_PHY_OUT[11] = (Brush)this.TryFindResource("MahApps.Brushes.Accent4");

                    BG_PHY_OUT[12] = Brushes.Black;
                    BG_PHY_OUT[13] = Brushes.Black;
                    BG_PHY_OUT[14] = Brushes.Black;
                    BG_PHY_OUT[15] = Brushes.Black;
                }
                else
                {
                    BG_EX_INPUT[8] = Brushes.Black;
                    BG_EX_INPUT[9] = Brushes.Black;
                    BG_EX_INPUT[10] = Brushes.Black;
                    BG_EX_INPUT[11] = Brushes.Black;

                    BG_PHY_OUT[8] = Brushes.Black;
                    BG_PHY_OUT[9] = Brushes.Black;
                    BG_PHY_OUT[10] = Brushes.Black;
                    BG_PHY_OUT[11] = Brushes.Black;

                    BG_PHY_OUT[12] = Brushes.Black;
                    BG_PHY_OUT[13] = Brushes.Black;
                    BG_PHY_OUT[14] = Brushes.Black;
                    BG_PHY_OUT[15] = Brushes.Black;
                }

                #endregion Activate extra inputs based on the device
            }
            // Clears the marker byte, so decoding the same array a second time changes nothing.
            buffer[0] = 0;
        }

        /// <summary>
        /// Sets both combo boxes to the theme now applied, then toggles the settings flyout.
        /// Changing SelectedValue can raise their SelectionChanged handlers, which then apply the
        /// same theme again. Any error is ignored.
        /// </summary>
        private void btnRWCSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Theme currTheme = ThemeManager.Current.DetectTheme(Application.Current.MainWindow);
                // The combo values are the display strings 'Light Theme' and 'Dark Theme', while
                // cmbTheme_SelectionChanged goes by index, so item 0 must be the light entry.
                cmbTheme.SelectedValue = (currTheme.BaseColorScheme == "Light" ? "Light Theme" : "Dark Theme");
                cmbAccent.SelectedValue = currTheme.ColorScheme;
                flyoutSettings.IsOpen = !flyoutSettings.IsOpen;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Changes only the accent colour scheme and keeps the light or dark base; any failure is
        /// ignored.
        /// </summary>
        private void cmbAccent_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                ThemeManager.Current.ChangeThemeColorScheme(this, cmbAccent.SelectedValue.ToString() ?? "");
            }
            catch
            {
            }
        }

        private void cmbTheme_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Index 0 means light and any other index means dark; only the base changes, and
                // the current accent stays.
                string theme = (cmbTheme.SelectedIndex == 0) ? "Light" : "Dark";

                ThemeManager.Current.ChangeThemeBaseColor(this, theme);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void flyoutSettings_ClosingFinished(object sender, RoutedEventArgs e)
        {
        }

        public ObservableCollection<float> ZOOM_VALUE { get; set; }

        /// <summary>
        /// Double-clicking the scale slider resets it to 1.
        /// </summary>
        private void uiScaleSlider2_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (sender as System.Windows.Controls.Slider).Value = 1;
        }

        /// <summary>
        /// Ctrl plus the wheel steps the UI scale slider by 0.1 per event, up for a positive Delta
        /// and down otherwise, and the slider keeps the value within its own range. The event is
        /// not marked handled, so it also goes on to the element under the pointer.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                uiScaleSlider2.Value += ((e.Delta) > 0 ? 0.1 : -0.1);
            }
        }

        /// <summary>
        /// Ctrl plus a middle-button press resets the scale to 1; the press is not marked handled
        /// and goes on as usual.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.MiddleButton == MouseButtonState.Pressed)
                {
                    uiScaleSlider2.Value = 1;
                }
            }
        }

        /// <summary>
        /// Stores the applied base and accent under the same 'SM_Theme' keys the constructor reads,
        /// so the next start restores them, then shuts down the whole application. An exception
        /// while saving is swallowed, and the Shutdown call after it is then skipped.
        /// </summary>
        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                Theme currTheme = ThemeManager.Current.DetectTheme(Application.Current.MainWindow);
                settingsFile.SetValue("SM_Theme", "Base", currTheme.BaseColorScheme);
                settingsFile.SetValue("SM_Theme", "Accent", currTheme.ColorScheme);

                Application.Current.Shutdown();
            }
            catch
            {
            }
        }
    }
}
