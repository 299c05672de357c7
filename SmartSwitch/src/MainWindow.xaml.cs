/*
 * Builds the main window's device panels and runs USB HID traffic through the native AHid library.
 * createUserControls creates one WPF user control per output, peripheral and module, and binds
 * each to its own data object; the null checks let most blocks skip work that has already been
 * done. OnSourceInitialized loads AHid.dll, hooks WndProc into the window's message loop, and
 * registers the out-pipe and then the in-pipe. WndProc sends device-change messages to
 * Dlg_OnDeviceChange and data messages to Dlg_OnDataReceived, which passes each report to
 * updateElements. Requests are built by fetchElcentral and turnIO and sent by writeElcentral,
 * which only writes while _connected; the connect and disconnect paths share _connected,
 * _attached, _pipeOut, _pipeIn and cancelSyncRequest_cts.
 */
using System;
using System.Runtime.InteropServices; // for dll libraries
using System.Windows; //for windows classes
using System.Windows.Controls; //for wpf controls classes
using System.Windows.Media; //for wpf graphical classes
using MahApps.Metro.Controls; //for metro wpf classes
using MahApps.Metro.Controls.Dialogs;
using System.IO;
using System.Windows.Interop;
using System.Text;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Linq;
using System.Diagnostics.Eventing.Reader;
using System.Xml.XPath;
using System.Xml.Schema;
using Microsoft.Win32;
using Smart_Switch.UserControls;

namespace Smart_Switch
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Create the user controls.
        /// </summary>
        private void createUserControls()
        {
            // Classic Elcentral Outputs
            for (int i = 0; i <= 5; i++)
            {
                // The loop covers indices 0 to 5 but skips 2 and 3, so it builds outputs 1, 2, 5
                // and 6 (output number = index + 1). Outputs 3 and 4 are laid out separately in
                // the nano grid below. The null check means a second call leaves existing output
                // controls and data objects in place.
                if (i != 2 && i != 3)
                {
                    if (CONTROLS[i] == null)
                    {
                        // The control and the data object get the same 1-based output number; for
                        // example, index 4 gives output 5.
                        OUTPUTS_DATA[i] = new clOutput(this, (byte)(i + 1));
                        CONTROLS[i] = new OutputControl(this, i + 1);
                        gridClassic.Children.Add(CONTROLS[i]);

                        //set the postion at the grid
                        if (i < 4)
                        {
                            // Indices below 4 go on row 0 at column i, and higher ones wrap to row
                            // 1 at column i - 4. With 2 and 3 skipped, index 0 goes to column 0,
                            // row 0; 1 to column 1, row 0; 4 to column 0, row 1; and 5 to column
                            // 1, row 1, which forms a 2×2 block.
                            Grid.SetColumn(CONTROLS[i], i);
                            Grid.SetRow(CONTROLS[i], 0);
                        }
                        else
                        {
                            Grid.SetColumn(CONTROLS[i], i - 4);
                            Grid.SetRow(CONTROLS[i], 1);
                        }

                        // The binding is made only after the control is added and placed, and
                        // OWNER is set to -1 once the DataContext is assigned.
                        CONTROLS[i].DataContext = OUTPUTS_DATA[i];
                        OUTPUTS_DATA[i].OWNER = -1;
                    }
                }
            }
            // Nano Elcentral Outputs
            if (CONTROLS[2] == null)
            {
                // Outputs 3 and 4 each get a normal output control in row 0 and an
                // MDirOutputReplacement in row 1 of the same column. Both are bound to the same
                // clOutput, so the two controls show one output's state. CONTROLS_REP_NANO index 0
                // pairs with output 3 and index 1 with output 4.
                OUTPUTS_DATA[2] = new clOutput(this, 3);
                CONTROLS[2] = new OutputControl(this, 3);
                CONTROLS_REP_NANO[0] = new MDirOutputReplacement();

                gridClassicChildNano.Children.Add(CONTROLS[2]);

                Grid.SetColumn(CONTROLS[2], 0);
                Grid.SetRow(CONTROLS[2], 0);

                gridClassicChildNano.Children.Add(CONTROLS_REP_NANO[0]);
                Grid.SetColumn(CONTROLS_REP_NANO[0], 0);
                Grid.SetRow(CONTROLS_REP_NANO[0], 1);

                CONTROLS[2].DataContext = OUTPUTS_DATA[2];
                CONTROLS_REP_NANO[0].DataContext = OUTPUTS_DATA[2];
                OUTPUTS_DATA[2].OWNER = -1;
            }
            if (CONTROLS[3] == null)
            {
                OUTPUTS_DATA[3] = new clOutput(this, 4);
                CONTROLS[3] = new OutputControl(this, 4);
                CONTROLS_REP_NANO[1] = new MDirOutputReplacement();

                gridClassicChildNano.Children.Add(CONTROLS[3]);

                Grid.SetColumn(CONTROLS[3], 1);
                Grid.SetRow(CONTROLS[3], 0);

                gridClassicChildNano.Children.Add(CONTROLS_REP_NANO[1]);
                Grid.SetColumn(CONTROLS_REP_NANO[1], 1);
                Grid.SetRow(CONTROLS_REP_NANO[1], 1);

                CONTROLS[3].DataContext = OUTPUTS_DATA[3];
                CONTROLS_REP_NANO[1].DataContext = OUTPUTS_DATA[3];
                OUTPUTS_DATA[3].OWNER = -1;
            }

            // Child Elctrentral outputs Creator
            // Nano Elcentral Outputs Replacement
            if (CONTROLS[6] == null)
            {
                // Outputs 7 and 8 use the same two-row pattern in gridClassicChild, with
                // CONTROLS_REP[0] and CONTROLS_REP[1] as their replacement controls.
                OUTPUTS_DATA[6] = new clOutput(this, 7);
                CONTROLS[6] = new OutputControl(this, 7);
                CONTROLS_REP[0] = new MDirOutputReplacement();

                gridClassicChild.Children.Add(CONTROLS[6]);

                Grid.SetColumn(CONTROLS[6], 0);
                Grid.SetRow(CONTROLS[6], 0);

                gridClassicChild.Children.Add(CONTROLS_REP[0]);
                Grid.SetColumn(CONTROLS_REP[0], 0);
                Grid.SetRow(CONTROLS_REP[0], 1);

                CONTROLS[6].DataContext = OUTPUTS_DATA[6];
                CONTROLS_REP[0].DataContext = OUTPUTS_DATA[6];
                OUTPUTS_DATA[6].OWNER = -1;
            }
            if (CONTROLS[7] == null)
            {
                OUTPUTS_DATA[7] = new clOutput(this, 8);
                CONTROLS[7] = new OutputControl(this, 8);
                CONTROLS_REP[1] = new MDirOutputReplacement();

                gridClassicChild.Children.Add(CONTROLS[7]);

                Grid.SetColumn(CONTROLS[7], 1);
                Grid.SetRow(CONTROLS[7], 0);

                gridClassicChild.Children.Add(CONTROLS_REP[1]);
                Grid.SetColumn(CONTROLS_REP[1], 1);
                Grid.SetRow(CONTROLS_REP[1], 1);

                CONTROLS[7].DataContext = OUTPUTS_DATA[7];
                CONTROLS_REP[1].DataContext = OUTPUTS_DATA[7];
                OUTPUTS_DATA[7].OWNER = -1;
            }
            // Status
            if (STATUS_PAGE == null)
            {
                // The status control and its data object are created together, and only while
                // STATUS_PAGE is still null; the binding is set after the control is in its grid.
                STATUS_PAGE = new StatusControl(this);
                STATUS_DATA = new clStatus(this);
                gridStatus.Children.Add(STATUS_PAGE);
                STATUS_PAGE.DataContext = STATUS_DATA;
            }
            // Hand Control
            if (HCONTROL == null)
            {
                HCONTROL = new HandController();
                gridHandControlPeripheral.Children.Add(HCONTROL);
                Grid.SetColumn(HCONTROL, 0);

                HCONTROL_DATA = new clHandController(this);
                HCONTROL.DataContext = HCONTROL_DATA;
            }
            // Bluetooth
            if (BCONTROL == null)
            {
                // In this block and most blocks below, OWNER is set to +1 before the DataContext
                // is assigned and to -1 after it, so the binding is made while OWNER is +1.
                BCONTROL = new BLEControl();
                gridBluetoothPeripheral.Children.Add(BCONTROL);
                Grid.SetColumn(BCONTROL, 0);
                BCONTROL_DATA = new clBLEControl(this);
                BCONTROL_DATA.OWNER = +1;
                BCONTROL.DataContext = BCONTROL_DATA;
                BCONTROL_DATA.OWNER = -1;
            }
            //Canbus I/O Units creator
            for (int i = 0; i < CANBUS_IU_CONTROL.Length; i++)
            {
                // One control and data pair is created per CANBUS_IU_CONTROL slot, numbered from
                // 1. CANBUS_IU_DATA must be at least as long as CANBUS_IU_CONTROL, or the indexing
                // throws.
                if (CANBUS_IU_CONTROL[i] == null)
                {
                    CANBUS_IU_CONTROL[i] = new CANbusInputsUnit();
                    CANBUS_IU_DATA[i] = new clCANbusInputsUnit(this, (byte)(i + 1));
                    CANBUS_IU_DATA[i].OWNER = +1;
                    CANBUS_IU_CONTROL[i].DataContext = CANBUS_IU_DATA[i];
                    CANBUS_IU_DATA[i].OWNER = -1;
                }
            }
            // The four host grids are filled by fixed index, so CANBUS_IU_CONTROL needs at least
            // four entries. These Add calls sit outside the null check and run on each call of
            // this method.
            gridCanbusIU1.Children.Add(CANBUS_IU_CONTROL[0]);
            gridCanbusIU2.Children.Add(CANBUS_IU_CONTROL[1]);
            gridCanbusIU3.Children.Add(CANBUS_IU_CONTROL[2]);
            gridCanbusIU4.Children.Add(CANBUS_IU_CONTROL[3]);

            // Switch Panel
            for (int i = 0; i < SWITCH_PANEL_CONTROL.Length; i++)
            {
                if (SWITCH_PANEL_CONTROL[i] == null)
                {
                    // Switch panels follow the same pattern and are numbered 1 to
                    // SWITCH_PANEL_CONTROL.Length. Only the first four are placed, in the fixed
                    // grids below.
                    SWITCH_PANEL_CONTROL[i] = new SwitchPanel(this, i + 1);
                    SWITCH_PANEL_DATA[i] = new clSwitchPanel(this, (byte)(i + 1));
                    SWITCH_PANEL_DATA[i].OWNER = +1;
                    SWITCH_PANEL_CONTROL[i].DataContext = SWITCH_PANEL_DATA[i];
                    SWITCH_PANEL_DATA[i].OWNER = -1;
                }
            }
            gridSwitchPanel1.Children.Add(SWITCH_PANEL_CONTROL[0]);
            gridSwitchPanel2.Children.Add(SWITCH_PANEL_CONTROL[1]);
            gridSwitchPanel3.Children.Add(SWITCH_PANEL_CONTROL[2]);
            gridSwitchPanel4.Children.Add(SWITCH_PANEL_CONTROL[3]);

            //Sensors Module
            SENSOR_MODULE_CONTROL = new SensorModuleControl();
            // The sensor module is bound before it is added to its grid, which is the reverse of
            // the management blocks below.
            SENSOR_MODULE_DATA = new clSensorModule(this);
            SENSOR_MODULE_DATA.OWNER = +1;
            SENSOR_MODULE_CONTROL.DataContext = SENSOR_MODULE_DATA;
            SENSOR_MODULE_DATA.OWNER = -1;
            gridSensorsPeripheral.Children.Add(SENSOR_MODULE_CONTROL);

            // Power Managaement
            if (PWRCONTROL == null)
            {
                PWRCONTROL = new PowerManagement();
                gridPowerManagement.Children.Add(PWRCONTROL);
                Grid.SetColumn(PWRCONTROL, 0);

                // DEV_PROPERTIES is assigned DEVICE_PROPERTIES after the binding and before OWNER
                // returns to -1. The temperature, voltage and communication blocks repeat exactly
                // this order.
                PWRCONTROL_DATA = new clPowerManagement(this);
                PWRCONTROL_DATA.OWNER = +1;
                PWRCONTROL.DataContext = PWRCONTROL_DATA;
                PWRCONTROL_DATA.DEV_PROPERTIES = DEVICE_PROPERTIES;
                PWRCONTROL_DATA.OWNER = -1;
            }

            //Temperature Management
            if (TEMPCONTROL == null)
            {
                TEMPCONTROL = new TempControl();
                gridTempManagement.Children.Add(TEMPCONTROL);
                Grid.SetColumn(TEMPCONTROL, 0);

                TEMPCONTROL_DATA = new clTempManagement(this);
                TEMPCONTROL_DATA.OWNER = +1;
                TEMPCONTROL.DataContext = TEMPCONTROL_DATA;
                TEMPCONTROL_DATA.DEV_PROPERTIES = DEVICE_PROPERTIES;
                TEMPCONTROL_DATA.OWNER = -1;
            }

            //Voltage Management
            if (VOLTCONTROL == null)
            {
                VOLTCONTROL = new VoltageControl();
                gridVoltManagement.Children.Add(VOLTCONTROL);
                Grid.SetColumn(VOLTCONTROL, 0);

                VOLTCONTROL_DATA = new clVoltManagement(this);
                VOLTCONTROL_DATA.OWNER = +1;
                VOLTCONTROL.DataContext = VOLTCONTROL_DATA;
                VOLTCONTROL_DATA.DEV_PROPERTIES = DEVICE_PROPERTIES;
                VOLTCONTROL_DATA.OWNER = -1;
            }
            //Communication Management
            if (COMCONTROL == null)
            {
                COMCONTROL = new COMControl();
                gridComManagement.Children.Add(COMCONTROL);
                Grid.SetColumn(COMCONTROL, 0);

                COMCONTROL_DATA = new clComManagement(this);
                COMCONTROL_DATA.OWNER = +1;
                COMCONTROL.DataContext = COMCONTROL_DATA;
                COMCONTROL_DATA.DEV_PROPERTIES = DEVICE_PROPERTIES;
                COMCONTROL_DATA.OWNER = -1;
            }
            //Motor Control
            if (MOTORCONTROL == null)
            {
                MOTORCONTROL = new MotorControl(this);

                // MOTORCONTROL_DATA is created with 1 but is not bound here. The two
                // MDirectionControls placed in the motor control's gridMControl1 and gridMControl2
                // are bound to data objects created with 7 and 8.
                MOTORCONTROL_DATA = new clMDirectionControl(this, 1);

                gridMotorControl.Children.Add(MOTORCONTROL);
                Grid.SetColumn(MOTORCONTROL, 0);
                MDIRCONTROL[0] = new MDirectionControl();
                MOTORCONTROL.gridMControl1.Children.Add(MDIRCONTROL[0]);
                MCONTROL_DATA[0] = new clMDirectionControl(this, 7);
                MDIRCONTROL[0].DataContext = MCONTROL_DATA[0];
                MDIRCONTROL[1] = new MDirectionControl();
                MOTORCONTROL.gridMControl2.Children.Add(MDIRCONTROL[1]);
                MCONTROL_DATA[1] = new clMDirectionControl(this, 8);
                MDIRCONTROL[1].DataContext = MCONTROL_DATA[1];
            }
            if (INPUTSCONTROL == null)
            {
                INPUTSCONTROL = new InputsControl();
                gridInputsManagement.Children.Add(INPUTSCONTROL);
                Grid.SetColumn(INPUTSCONTROL, 0);

                INPUTSCONTROL_DATA = new clInputsControl(this);
                INPUTSCONTROL_DATA.OWNER = +1;
                INPUTSCONTROL.DataContext = INPUTSCONTROL_DATA;
                INPUTSCONTROL_DATA.OWNER = -1;

            }
            for (int i = 0; i < VIRTUALOUTPUTS.Length; i++)
            {
                if (VIRTUALOUTPUTS[i] == null)
                {
                    // Virtual outputs fill a four-column grid at column i % 4 and row i / 4. For
                    // example, index 5 lands at column 1, row 1, and index 8 starts row 2.
                    // VOUTPUTS_DATA must be at least as long as VIRTUALOUTPUTS.
                    VIRTUALOUTPUTS[i] = new VirtualOutput();
                    VOUTPUTS_DATA[i] = new clVirtualOutput(this, (byte)(i + 1));
                    VOUTPUTS_DATA[i].OWNER = +1;
                    VIRTUALOUTPUTS[i].DataContext = VOUTPUTS_DATA[i];
                    VOUTPUTS_DATA[i].OWNER = -1;
                    gridVirtualOutputs.Children.Add(VIRTUALOUTPUTS[i]);
                    Grid.SetColumn(VIRTUALOUTPUTS[i], i % 4);
                    Grid.SetRow(VIRTUALOUTPUTS[i], i / 4);
                }
            }
            // CAN master control
            if (CAN_MASTER_CONTROL == null)
            {
                CAN_MASTER_CONTROL = new CANmaster();
                gridCanMasterControl.Children.Add(CAN_MASTER_CONTROL);
                Grid.SetColumn(CAN_MASTER_CONTROL, 0);

                // Here the DataContext is assigned before OWNER is set to +1 and then -1; the
                // sensor IO block below uses the same order.
                CAN_MASTER_DATA = new clCANmaster(this);
                CAN_MASTER_CONTROL.DataContext = CAN_MASTER_DATA;
                CAN_MASTER_DATA.OWNER = +1;
                CAN_MASTER_DATA.OWNER = -1;
            }
            // Sensor IO unit
            if (SENSOR_IO_CONTROL == null)
            {
                SENSOR_IO_CONTROL = new SensorIOControl();
                gridSensorIOControl.Children.Add(SENSOR_IO_CONTROL);
                Grid.SetColumn(SENSOR_IO_CONTROL, 0);

                SENSOR_IO_DATA = new clSensorIOUnit(this);
                SENSOR_IO_CONTROL.DataContext = SENSOR_IO_DATA;
                SENSOR_IO_DATA.OWNER = +1;
                SENSOR_IO_DATA.OWNER = -1;
            }
        }

        /// <summary>
        /// Strart the DLL functionality
        /// </summary>
        protected override void OnSourceInitialized
            (System.EventArgs e)
        {
            // Runs when the window gets its native handle. It hooks the message loop, loads and
            // initialises AHid, and tries to connect once, syncing straight away if the device is
            // found. Any exception, including a failed DLL load, is shown in a message box and
            // ends the method.
            try
            {
                // The base call must come first, because PresentationSource.FromVisual returns an
                // HwndSource only after the window's source exists, and AddHook needs that source.
                base.OnSourceInitialized(e);
                Debug.Print("OnSourceInitialized");

                //Set hook for processing the Windows messages
                ((HwndSource)PresentationSource.FromVisual(this)).AddHook(WndProc);

                // Load the needed dll - AHid.dll
                string arch = Environment.Is64BitProcess ? "x64\\" : "x86\\";
                // Path.Combine("", "x64\\", "AHid.dll") gives the relative path x64\AHid.dll, or
                // x86\AHid.dll for a 32-bit process, so the process architecture picks the DLL
                // build. A zero handle means the load failed.
                IntPtr module_pointer = LoadLibrary(Path.Combine(@"", arch, "AHid.dll"));
                if (module_pointer == IntPtr.Zero)
                {
                    Debug.Print("ERROR: Cannot load DLL!");
                    // This throw skips the rest of the method. The catch below reports it, and the
                    // window stays open without USB.
                    throw new Win32Exception();
                }
                //init dll with window handle and authentication token
                byte[] cptkn = System.Text.Encoding.ASCII.GetBytes("YOUR_AHID_AUTH_TOKEN");
                // AHid_Init receives the window handle and the token bytes. A non-zero return only
                // shows a message box, and registration below is still attempted.
                if (AHid_Init((new WindowInteropHelper(this)).Handle.ToInt32(), cptkn) != 0)
                {
                    Debug.Print("INIT ERROR!");
                    MessageBox.Show("Unable to Load USB HID drivers", "Drivers Error:");
                }

                // register to the dlll
                // out-pipe
                _register = AHid_Register(ref _pipeOut, 1003u, 9218u, -1, 0, (byte)_repSize, 1);
                // The out-pipe is registered first (last argument 1), and AHid_Find on it decides
                // whether the device is present; results 0 and 1 both count as found. Only after
                // that is the in-pipe registered, with last argument 0.
                if (AHid_Find(_pipeOut) == 0 || AHid_Find(_pipeOut) == 1)
                {
                    _register = AHid_Register(ref _pipeIn, 1003u, 9218u, -1, 0, (byte)_repSize, 0);
                    Debug.Print("Register succesfull");
                    _connected = true;
                    _attached = true;
                    lblConStatus.Text = TryFindResource("strDevConnected") as string;
                    // At startup synchronizeNow(false) runs directly, whereas a later plug-in goes
                    // through askUserForSync in Dlg_OnDeviceChange.
                    synchronizeNow(false);
                }
                else
                {
                    Debug.Print("Warning: Device not Found");
                    _connected = false;
                    _attached = false;
                    // Only the out-pipe has been registered at this point, so only it is
                    // deregistered, and zeroing both pipe fields resets them. Cancelling
                    // cancelSyncRequest_cts closes any open sync dialog, because askUserForSync
                    // passes that token to the dialog.
                    _deregister = AHid_Deregister(_pipeOut);
                    _pipeOut = 0;
                    _pipeIn = 0;
                    lblConStatus.Text = TryFindResource("strNotConnected") as string;
                    lblDevRole.Text = "| Device Role: \"Unknown\" |";
                    if (syncController != null) stopSyncController();
                    if (cancelSyncRequest_cts != null) cancelSyncRequest_cts.Cancel();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.ToString(), "Source Initialization Error");
            }
        }

        /// <summary>
        /// Acts only while _connected and does nothing otherwise. It deregisters both pipes and
        /// registers them again in the same order as OnSourceInitialized. On success it requests
        /// the firmware and the serial number, then syncs without asking; if the device is not
        /// found it falls back to the disconnected state.
        /// </summary>
        protected void deRegisterAndReRegisterUSB()
        {
            try
            {
                if (_connected)
                {
                    //deregister AHid dll
                    int hresult = AHid_Deregister(_pipeOut);
                    if (hresult != 0) Debug.Print("DEREGISTER ERROR for PipeOut");
                    hresult = AHid_Deregister(_pipeIn);
                    if (hresult != 0) Debug.Print("DEREGISTER ERROR for PipeIn");
                    //register again when the device is plugged in
                    _register = AHid_Register(ref _pipeOut, 1003u, 9218u, -1, 0, (byte)_repSize, 1);
                    if (AHid_Find(_pipeOut) == 0 || AHid_Find(_pipeOut) == 1)
                    {
                        _register = AHid_Register(ref _pipeIn, 1003u, 9218u, -1, 0, (byte)_repSize, 0);
                        Debug.Print("Register succesfull");
                        //initialization succesfull
                        _connected = true;
                        _attached = true;
                        lblConStatus.Text = TryFindResource("strDevConnected") as string;
                        // The 50 ms sleeps separate the three requests. They run on the calling
                        // thread, so a UI-thread caller is blocked for about 100 ms.
                        fetchElcentral(OpCodes.get_firmware);
                        Thread.Sleep(50);
                        fetchElcentral(OpCodes.get_serial_number);
                        Thread.Sleep(50);
                        synchronizeNow(false);
                    }
                    else
                    {
                        //device not found, something wrong happens
                        Debug.Print("Warning: Device not Found");
                        _connected = false;
                        _attached = false;
                        _deregister = AHid_Deregister(_pipeOut);
                        _pipeOut = 0;
                        _pipeIn = 0;
                        lblConStatus.Text = TryFindResource("strNotConnected") as string;
                        lblDevRole.Text = "| Device Role: \"Unknown\" |";
                        if (syncController != null) stopSyncController();
                        if (cancelSyncRequest_cts != null) cancelSyncRequest_cts.Cancel();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "USB Deregister Error");
            }
        }

        /// <summary>
        /// Asks the user whether to pull the device's data (sync) or push the local data (upload).
        /// It returns at once while the firmware-update flyout is open. Because the method is async
        /// void, exceptions are caught here and shown in a dialog instead of reaching the caller.
        /// </summary>
        protected async void askUserForSync()
        {
            if (this.flyoutUpdtFirmware.IsOpen) return;
            try
            {
                // The resource keys are built as msgContent15 and msgTitle15, and TryFindResource
                // yields null if a key is missing.
                string msgContent = TryFindResource(string.Format("msgContent{0}", 15)) as string;
                string msgTitle = TryFindResource(string.Format("msgTitle{0}", 15)) as string;
                // The token source is kept in a field so that the detach and not-found paths in
                // this class can close the dialog by cancelling it.
                cancelSyncRequest_cts = new System.Threading.CancellationTokenSource();
                // The dialog will be created and shown asynchronously and it's closed by the user.
                var mysettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = FindResource("msgSyncNow") as string,
                    NegativeButtonText = FindResource("msgUploadNow") as string,
                    FirstAuxiliaryButtonText = FindResource("msgCancel") as string,
                    CancellationToken = cancelSyncRequest_cts.Token
                };

                MessageDialogResult result = await this.ShowMessageAsync(msgTitle, msgContent,
                    MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, mysettings);

                // Affirmative discards pending local edits through ignoreAllChanges before pulling
                // from the device. Negative uploads only if the token was not cancelled, so a
                // dialog closed by a disconnect never starts an upload. The auxiliary button does
                // nothing.
                if (result == MessageDialogResult.Affirmative)
                {
                    ignoreAllChanges();
                    synchronizeNow(false);
                }
                else if (result == MessageDialogResult.Negative && !cancelSyncRequest_cts.IsCancellationRequested)
                {
                    uploadNow();
                }
                // The field is reset after the dialog ends, so the disconnect paths, which check
                // for null, no longer try to cancel it.
                cancelSyncRequest_cts = null;
            }
            catch (Exception ex)
            {
                await this.ShowMessageAsync("Exception in Ask User Sync", ex.Message);
            }

        }
        /// <summary>
        /// Method for processing the device states
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        protected void Dlg_OnDeviceChange(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // While disconnected, any message routed here triggers a registration attempt; on
            // success the firmware and serial number are requested and the user is asked how to
            // sync. While connected, AHid_Attached interprets wParam and lParam: 1 marks the
            // device attached, 2 tears the connection down, and other results are ignored.
            if (!_connected)
            {
                try
                {
                    _register = AHid_Register(ref _pipeOut, 1003u, 9218u, -1, 0, (byte)_repSize, 1);
                    if (AHid_Find(_pipeOut) == 0 || AHid_Find(_pipeOut) == 1)
                    {
                        _register = AHid_Register(ref _pipeIn, 1003u, 9218u, -1, 0, (byte)_repSize, 0);
                        Debug.Print("Register succesfull");
                        //initialization succesfull
                        _connected = true;
                        _attached = true;
                        lblConStatus.Text = TryFindResource("strDevConnected") as string;
                        fetchElcentral(OpCodes.get_firmware);
                        Thread.Sleep(50);
                        fetchElcentral(OpCodes.get_serial_number);
                        Thread.Sleep(50);
                        // After a plug-in the user chooses between sync and upload instead of
                        // getting an automatic sync. Since askUserForSync is async void, this call
                        // returns before the dialog closes.
                        askUserForSync();
                    }
                    else
                    {
                        //device not found, something wrong happens
                        Debug.Print("Warning: Device not Found");
                        _connected = false;
                        _attached = false;
                        _deregister = AHid_Deregister(_pipeOut);
                        _pipeOut = 0;
                        _pipeIn = 0;
                        lblConStatus.Text = TryFindResource("strNotConnected") as string;
                        lblDevRole.Text = "| Device Role: \"Unknown\" |";
                        if (syncController != null) stopSyncController();
                        if (cancelSyncRequest_cts != null) cancelSyncRequest_cts.Cancel();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\n" + ex.ToString(), "USB Comm Error1");
                }
            }
            else
            {
                try
                {
                    // The out-pipe handle is what AHid_Attached checks the device-change
                    // parameters against.
                    int lres = AHid_Attached(_pipeOut, wParam, lParam);
                    if (lres == 1)
                    {
                        Debug.Print("Device Attached!");
                        _attached = true;
                    }
                    else if (lres == 2)
                    {
                        Debug.Print("Device Detached event!");
                        _attached = false;
                        // On detach both pipes are deregistered, unlike the not-found branch where
                        // only the out-pipe exists. Then the labels are reset and sync work is
                        // stopped, just as on the other disconnect paths.
                        _connected = false;
                        _deregister = AHid_Deregister(_pipeOut);
                        _deregister = AHid_Deregister(_pipeIn);
                        _pipeOut = 0;
                        _pipeIn = 0;
                        lblConStatus.Text = TryFindResource("strNotConnected") as string;
                        lblDevRole.Text = "| Device Role: \"Unknown\" |";

                        if (syncController != null) stopSyncController();
                        if (cancelSyncRequest_cts != null) cancelSyncRequest_cts.Cancel();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\n" + ex.ToString(), "USB Comm Error2");
                }
            }
        }
        /// <summary>
        /// Method for processing the data
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        protected void Dlg_OnDataReceived(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Reads one report of _repSize bytes from the in-pipe into a freshly zeroed buffer and
            // passes the whole buffer to updateElements. lengthtoread receives the count read but
            // is not used, so any unread tail stays zero.
            try
            {
                byte[] bytebuffer = new byte[_repSize];
                UInt32 lengthtoread = 0;

                AHid_Read(_pipeIn, bytebuffer, _repSize, ref lengthtoread);
                Debug.Print("D -> " + BitConverter.ToString(bytebuffer));
                updateElements(bytebuffer);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Data Receive Error");
            }
        }


        /// <summary>
        /// This hook is installed in OnSourceInitialized. It routes message 537 to
        /// Dlg_OnDeviceChange and 1125 to Dlg_OnDataReceived, and ignores all others except 1. It
        /// always returns IntPtr.Zero and never sets handled, so WPF still processes every message
        /// normally.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                switch (msg)
                {
                    case 1:
                        MessageBox.Show("Window is now Created");
                        break;
                    case 537:
                        Dlg_OnDeviceChange(hwnd, msg, wParam, lParam, ref handled);
                        break;
                    case 1125:
                        Dlg_OnDataReceived(hwnd, msg, wParam, lParam, ref handled);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Window Process Error");
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Sends one report of _repSize bytes on the out-pipe and keeps the library's result in
        /// _write. When not connected the buffer is dropped without any error, and write exceptions
        /// go only to debug output.
        /// </summary>
        internal void writeElcentral(byte[] buffer)
        {
            if (_connected)
            {
                try
                {
                    uint lengthToWrite = 0;
                    _write = AHid_Write(_pipeOut, buffer, _repSize, ref lengthToWrite);
                }
                catch (Exception e)
                {
                    Debug.Print("Write Error: " + e.Message);
                }
            }
        }

        /// <summary>
        /// This method fech the Elcentral Synchronization Data
        /// </summary>
        /// <param name="type"></param>
        private void fetchElcentral(OpCodes type = OpCodes.get_sync_data)
        {
            // _DATA_PROCESSED is cleared before each request. The new buffer is zero-filled, so
            // any byte a case does not set is sent as 0; for example, get_firmware sets two bytes
            // and the rest stay zero. The default branch covers get_sync_data and any opcode not
            // listed, so an unlisted type sends the sync request.
            _DATA_PROCESSED = false;
            byte[] buffer = new byte[_repSize]; // Create a buffer closer to the endpoint
            switch (type)
            {
                case OpCodes.start_dfu_mode: //$6 >> device restarts in Teensyduino bootloader mode
                    buffer[0] = 0x24; buffer[1] = 0x36; break;
                case OpCodes.get_firmware: //$5 >> device returns firmware version
                    buffer[0] = 0x24; buffer[1] = 0x35; break;
                case OpCodes.get_serial_number: //$3e >> device return serial number
                    buffer[0] = 0x24; buffer[1] = 0x33; buffer[2] = 0x65; break;
                case OpCodes.get_friendly_id: //$3>7 >> device returns friendly id
                    buffer[0] = 0x24; buffer[1] = 0x33; buffer[2] = 0x07; break;
                case OpCodes.get_uv_protection_data: //$3>0 || $3>1 >> device returns UV data (level=0 or status=1)
                    buffer[0] = 0x24; buffer[1] = 0x33; buffer[2] = 0x00; break;
                case OpCodes.get_restart_data: //$3>11 >> devices return the auto-restart info
                    buffer[0] = 0x24; buffer[1] = 0x33; buffer[2] = 0x0B; break;
                case OpCodes.get_BT_gen_data: //$3>13 >> BLE General Data
                    buffer[0] = 0x24; buffer[1] = 0x33; buffer[2] = 0x0D; break;
                case OpCodes.get_BT_buttons_data: //$3>15 >> BLE Buttons Mode
                    buffer[0] = 0x24; buffer[1] = 0x33; buffer[2] = 0x0F; break;
                case OpCodes.get_HC_gen_data: //$3>17 >> Hand Control General Data
                    buffer[0] = 0x24; buffer[1] = 0x33; buffer[2] = 0x11; break;
                case OpCodes.get_HC_ext_data: //$3>19 >> Hand Control Extented Data (Group A & B)
                    buffer[0] = 0x24; buffer[1] = 0x33; buffer[2] = 0x13; break;
                case OpCodes.get_pwr_mngmnt_data: //$3>26 >> Power Management Module Data
                    buffer[0] = 0x24; buffer[1] = 0x33; buffer[2] = 0x1A; break;
                case OpCodes.get_m_ctrl_data: //$3>28 >> Motor Control Module Data
                    buffer[0] = 0x24; buffer[1] = 0x33; buffer[2] = 0x1C; break;
                case OpCodes.get_inputs_data: //$3>30 >> Inputs Data (Enabled, Mode & State)
                    buffer[0] = 0x24; buffer[1] = 0x33; buffer[2] = 0x1E; break;
                case OpCodes.get_voutput_data: //$3>32 >> Virtual Outputs Data
                    buffer[0] = 0x24; buffer[1] = 0x33; buffer[2] = 0x20; break;
                case OpCodes.get_sync_data:
                default:
                    buffer[0] = 0x24; buffer[1] = 0x31; buffer[2] = 0x31; buffer[3] = 0x00; break;
            }
            // The buffer is logged after the write, whereas turnIO logs before writing; nothing is
            // sent while disconnected, but the log line still appears.
            writeElcentral(buffer); //Write on the USB
            Debug.Print("S -> " + BitConverter.ToString(buffer));
        }

        /// <summary>
        /// Method for turning Elcentral Outputs on or OFF from admin tool
        /// </summary>
        /// <param name="_id"></param>
        /// <param name="_outputState"></param>
        private void turnIO(int _id = 0, int _outputState = 0)
        {
            // Builds an output on/off command with the state in byte 2 and the id in byte 3, both
            // cast to byte so only the low 8 bits are kept; for example, _id 257 is sent as 1.
            // Both arguments default to 0, and the command is dropped by writeElcentral when not
            // connected.
            byte[] buffer = new byte[_repSize]; // Create a buffer closer to the endpoint
            buffer[0] = 0x24; buffer[1] = 0x32; buffer[2] = (byte)_outputState; buffer[3] = (byte)_id;
            Debug.Print("S -> " + BitConverter.ToString(buffer));
            writeElcentral(buffer); //Write on the USB
        }

    }
}
