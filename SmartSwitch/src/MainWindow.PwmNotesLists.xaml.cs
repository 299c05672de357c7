/*
 * Part of the main window that keeps the per-output editor data in step with device state and with
 * user choices, and that manages the user's notes file. overridePWMOutputs either hides two
 * physical outputs as motor-control outputs or shows them again, depending on the motor-control
 * toggle, the hardware family and the firmware version. The DEVICE_ROLE setter pushes the device
 * properties to every output and rewrites the role label. The notes handlers store one note per
 * tab under keys shaped "parent:child" in userNotesFile. They clear those notes, switch
 * userNotesFile to another file, or copy every key into eProfile when saving. Each
 * update_*_on_childs method builds a fresh list of buttons or CAN inputs that starts with an "NA"
 * entry of id 0, and hands that same list instance to every output, motor-control unit and virtual
 * output.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Smart_Switch.Print_Doc;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Windows.Threading;
using static SignalsMonitor.clStandardLists;
using Smart_Switch.UserControls;

namespace Smart_Switch
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        //toggle between motor control interger and nullable bool states
        internal void overridePWMOutputs(int? senderID = null, int newOwner = -1)
        {
            // check for null motor control UI; job done
            if (MOTORCONTROL == null)
                return;

            /// if we reach here, it means that the UI has been initialized 
            /// and is not null. so, carry on
            if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 22 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 34)
                MControlEnabled = MOTORCONTROL.tglBtnEnablePWM.IsOn;
            else if (DEVICE_PROPERTIES.FW_VER_MAJ < 4 || (DEVICE_PROPERTIES.FW_VER_MAJ == 4 && DEVICE_PROPERTIES.FW_VER_MIN <= 7))
            {
                // force disable MControl output sharing if firmware version is
                // less than or equal to 4.7.x
                MControlEnabled = false;
                // The toggle is switched off as well, so the UI matches the forced state. Firmware
                // 3.9 or 4.7 lands here, while 4.8 or 5.0 takes the toggle's value. Hardware
                // family 22 to 34 skips the firmware test entirely.
                MOTORCONTROL.tglBtnEnablePWM.IsOn = false;
            }
            else
                MControlEnabled = MOTORCONTROL.tglBtnEnablePWM.IsOn;

            // ------------------------
            if (MControlEnabled.HasValue && MControlEnabled == true)
            {
                // With motor control on, family 22 to 34 uses output indices 2 and 3, and family
                // 100 or above uses indices 6 and 7. Each of these outputs is hidden and given the
                // MOTOR_CONTROL function. Families below 22 and from 35 to 99 change no output and
                // no border in this branch.
                if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 22 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 34)
                {
                    if (OUTPUTS_DATA[2] != null)
                    {
                        // OWNER holds newOwner only while the visibility and function setters run,
                        // and is then put back. The stored owner is therefore unchanged once the
                        // block ends.
                        int temp = OUTPUTS_DATA[2].OWNER;
                        OUTPUTS_DATA[2].OWNER = newOwner;
                        OUTPUTS_DATA[2].CONTROL_VISIBILITY = Visibility.Collapsed;
                        OUTPUTS_DATA[2].FUNCTION_ID_1 = (int)clOutput.FunctionId.MOTOR_CONTROL;
                        OUTPUTS_DATA[2].OWNER = temp;
                    }

                    if (OUTPUTS_DATA[3] != null)
                    {
                        int temp = OUTPUTS_DATA[3].OWNER;
                        OUTPUTS_DATA[3].OWNER = newOwner;
                        OUTPUTS_DATA[3].CONTROL_VISIBILITY = Visibility.Collapsed;
                        OUTPUTS_DATA[3].FUNCTION_ID_1 = (int)clOutput.FunctionId.MOTOR_CONTROL;
                        OUTPUTS_DATA[3].OWNER = temp;
                    }

                    // Only one override border shows here: the Nano border for family 22 to 34.
                    // The other border is shown for family 100 and above further down.
                    brMotorOverride.Visibility = Visibility.Collapsed;
                    brMotorOverrideNano.Visibility = Visibility.Visible;
                }
                else if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 100)
                {
                    if (OUTPUTS_DATA[6] != null)
                    {
                        int temp = OUTPUTS_DATA[6].OWNER;
                        OUTPUTS_DATA[6].OWNER = newOwner;
                        OUTPUTS_DATA[6].CONTROL_VISIBILITY = Visibility.Collapsed;
                        OUTPUTS_DATA[6].FUNCTION_ID_1 = (int)clOutput.FunctionId.MOTOR_CONTROL;
                        OUTPUTS_DATA[6].OWNER = temp;
                    }

                    if (OUTPUTS_DATA[7] != null)
                    {
                        int temp = OUTPUTS_DATA[7].OWNER;
                        OUTPUTS_DATA[7].OWNER = newOwner;
                        OUTPUTS_DATA[7].CONTROL_VISIBILITY = Visibility.Collapsed;
                        OUTPUTS_DATA[7].FUNCTION_ID_1 = (int)clOutput.FunctionId.MOTOR_CONTROL;
                        OUTPUTS_DATA[7].OWNER = temp;
                    }

                    brMotorOverride.Visibility = Visibility.Visible;
                    brMotorOverrideNano.Visibility = Visibility.Collapsed;
                }
            }
            else if (MControlEnabled.HasValue && MControlEnabled == false)
            {

                // With motor control off, the outputs are shown again. Any output still carrying
                // MOTOR_CONTROL falls back to LIGHT_CONTROL, except the output whose 1-based
                // number equals senderID.
                if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 22 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 34)
                {
                    if (OUTPUTS_DATA[2] != null)
                    {
                        int temp = OUTPUTS_DATA[2].OWNER;
                        OUTPUTS_DATA[2].OWNER = newOwner;
                        OUTPUTS_DATA[2].CONTROL_VISIBILITY = Visibility.Visible;
                        // The test reduces to senderID != 3, because index 2 is output number 3.
                        // If that output raised the call itself, its function is left as it is.
                        // With senderID 3, index 2 keeps its function while index 3 is still
                        // reset; with a null senderID, both are reset.
                        if (((senderID != null) && (senderID != 3)) || (senderID == null))
                            if (OUTPUTS_DATA[2].FUNCTION_ID_1 == (int)clOutput.FunctionId.MOTOR_CONTROL)
                                OUTPUTS_DATA[2].FUNCTION_ID_1 = (int)clOutput.FunctionId.LIGHT_CONTROL;
                        OUTPUTS_DATA[2].OWNER = temp;
                    }

                    if (OUTPUTS_DATA[3] != null)
                    {
                        int temp = OUTPUTS_DATA[3].OWNER;
                        OUTPUTS_DATA[3].OWNER = newOwner;
                        OUTPUTS_DATA[3].CONTROL_VISIBILITY = Visibility.Visible;
                        // Index 3 is output number 4, so a senderID of 4 leaves its function
                        // untouched.
                        if (((senderID != null) && (senderID != 4)) || (senderID == null))
                            if (OUTPUTS_DATA[3].FUNCTION_ID_1 == (int)clOutput.FunctionId.MOTOR_CONTROL)
                                OUTPUTS_DATA[3].FUNCTION_ID_1 = (int)clOutput.FunctionId.LIGHT_CONTROL;
                        OUTPUTS_DATA[3].OWNER = temp;
                    }
                }
                else if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 100)
                {
                    if (OUTPUTS_DATA[6] != null)
                    {
                        int temp = OUTPUTS_DATA[6].OWNER;
                        OUTPUTS_DATA[6].OWNER = newOwner;
                        OUTPUTS_DATA[6].CONTROL_VISIBILITY = Visibility.Visible;
                        // Index 6 is output number 7, so a senderID of 7 leaves its function as it
                        // is.
                        if (((senderID != null) && (senderID != 7)) || (senderID == null))
                            if (OUTPUTS_DATA[6].FUNCTION_ID_1 == (int)clOutput.FunctionId.MOTOR_CONTROL)
                                OUTPUTS_DATA[6].FUNCTION_ID_1 = (int)clOutput.FunctionId.LIGHT_CONTROL;
                        OUTPUTS_DATA[6].OWNER = temp;
                    }

                    if (OUTPUTS_DATA[7] != null)
                    {
                        int temp = OUTPUTS_DATA[7].OWNER;
                        OUTPUTS_DATA[7].OWNER = newOwner;
                        OUTPUTS_DATA[7].CONTROL_VISIBILITY = Visibility.Visible;
                        // Index 7 is output number 8, so a senderID of 8 leaves its function as it
                        // is.
                        if (((senderID != null) && (senderID != 8)) || (senderID == null))
                            if (OUTPUTS_DATA[7].FUNCTION_ID_1 == (int)clOutput.FunctionId.MOTOR_CONTROL)
                                OUTPUTS_DATA[7].FUNCTION_ID_1 = (int)clOutput.FunctionId.LIGHT_CONTROL;
                        OUTPUTS_DATA[7].OWNER = temp;
                    }
                }

                // Both override borders are hidden for every hardware family once motor control is
                // off. This includes families whose outputs were left untouched above.
                brMotorOverride.Visibility = Visibility.Collapsed;
                brMotorOverrideNano.Visibility = Visibility.Collapsed;
            }
        }

        private void btnJumpToMotorControl_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Advanced tab is selected first, then the Motor Control tab inside it. Any
                // exception is shown in full in a message box.
                tiAdvanced.IsSelected = true;
                tiMotorControl.IsSelected = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "MC Error");
            }
        }

        /// <summary>
        /// The getter returns the stored array itself, so callers can change its elements without
        /// running the setter. The setter needs value to have at least two elements and deviceRole
        /// to already hold two. Element 0 is the role and element 1 picks the slave label.
        /// </summary>
        internal int[] DEVICE_ROLE
        {
            get { return deviceRole; }
            set
            {
                // The role goes into DEVICE_PROPERTIES before that object is reassigned to each
                // output below, so every output receives the updated role.
                DEVICE_PROPERTIES.DEVICE_ROLE = value[0];
                deviceRole[0] = value[0];
                deviceRole[1] = value[1];
                // as the outputs data objects already have been initialized
                // as soon as the main-window constructor is called, the device 
                // properties object needs to be refreshed to update the functions list
                if (OUTPUTS_DATA != null)
                {
                    // iterate through the entire outputs data objects
                    for (int i = 0; i < OUTPUTS_DATA.Length; i++)
                    {
                        // Assigning the same object again still runs each output's DEV_PROPERTIES
                        // setter. Every element must be non-null here, because this loop has no
                        // null check.
                        OUTPUTS_DATA[i].DEV_PROPERTIES = DEVICE_PROPERTIES;
                    }
                }
                if (VOUTPUTS_DATA != null)
                {
                    // iterate through the entire virtual outputs data objects
                    for (int i = 0; i < VOUTPUTS_DATA.Length; i++)
                    {
                        VOUTPUTS_DATA[i].DEV_PROPERTIES = DEVICE_PROPERTIES;
                    }
                }
                // Role 0 shows the master label. Role 1 shows the slave label plus resource
                // cmbSlave{value[1] - 10}; for example, a value[1] of 12 looks up cmbSlave2. Any
                // other role shows the master label followed by (Locked).
                if (value[0] == 0)
                    lblDevRole.Text = $"| {this.TryFindResource("lblComDevRole")} \"{this.TryFindResource("cmbComItemMaster")}\" |";
                else if (value[0] == 1)
                    lblDevRole.Text = $"| {this.TryFindResource("lblComDevRole")} \"{this.TryFindResource("cmbComItemSlave")} {this.TryFindResource($"cmbSlave{value[1] - 10}")}\" |";
                else
                    lblDevRole.Text = $"| {this.TryFindResource("lblComDevRole")} \"{this.TryFindResource("cmbComItemMaster")} (Locked)\" |";
            }
        }

        //print
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintPreviewWindow ppw;
            try
            {
                // The preview opens modally with this window, DEVICE_PROPERTIES and dict. An error
                // shows only its message text.
                ppw = new PrintPreviewWindow(this, DEVICE_PROPERTIES, dict);
                ppw.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Print click error");
            }
        }

        private void btnTestOnly_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The path is built from the process's current working directory, not from the
                // executable's folder. The target is archive\GalneTia.exe beneath that directory.
                string location = Directory.GetCurrentDirectory();
                var p = new System.Diagnostics.Process();
                p.StartInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = location + "\\archive\\GalneTia.exe"
                };
                p.EnableRaisingEvents = true;
                p.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Print click error");
            }
        }

        void initNotesStartupDefaults()
        {
            try
            {
                // Both inner tab controls start on their first page.
                this.tcPeripheralsContent.SelectedIndex = 0;
                this.tcAdvancedContent.SelectedIndex = 0;

                // The notes file is bound to the default path, and the status data shows only its
                // file name.
                userNotesFile.Name = userNotesFilePath;
                this.STATUS_DATA.ACTIVE_PROFILE_NAME = Path.GetFileName(userNotesFile.Name);
                //get current tab content
                TabItem parent = this.tabContentViewer.SelectedItem as TabItem;
                // With a selected header of Home, TAB_IN_VIEW ends as ->Home->Home. If no tab is
                // selected, parent is null and the empty catch swallows the exception, so the note
                // text is left as it was.
                this.STATUS_DATA.TAB_IN_VIEW = $"->{parent.Header}";
                this.STATUS_DATA.TAB_IN_VIEW += $"->{parent.Header}";
                // A note key is the parent tab index followed by that tab's child index; 1:3 is
                // the fourth child of tab 1. A missing key gives an empty note.
                if (userNotesFile.HasEntry("notes", $"{parentTabIndex}:{childTabIndex[parentTabIndex]}"))
                    this.STATUS_DATA.NOTES_DATA = userNotesFile.GetValue("notes", $"{parentTabIndex}:{childTabIndex[parentTabIndex]}", "");
                else
                    this.STATUS_DATA.NOTES_DATA = "";
            }
            catch
            {
            }
        }

        private async void BtnNewNote_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string message = null;
                string title = null;
                // The prompt has three outcomes. Affirmative clears every note in the default
                // file. Negative switches back to the default file and keeps its notes. Cancel or
                // the auxiliary button leaves everything as it is.
                MessageDialogResult result = MessageDialogResult.Affirmative;
                MetroDialogSettings dialogConfig = new MetroDialogSettings()
                {
                    AffirmativeButtonText = (string)this.FindResource("msgAffirmative"),
                    NegativeButtonText = (string)this.FindResource("msgNegative"),
                    FirstAuxiliaryButtonText = (string)this.TryFindResource("msgCancel")
                };

                message = (string)this.FindResource("msgContent33");
                title = (string)this.FindResource("msgTitle33");

                result = await DialogManager.ShowMessageAsync(this, title, message, MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, dialogConfig);
                if (result == MessageDialogResult.Canceled || result == MessageDialogResult.FirstAuxiliary)
                    return;
                else if (result == MessageDialogResult.Affirmative)
                {
                    // These keys follow the layout used throughout this class: 0:0 for the main
                    // tab, 1:i for each peripherals child and 2:i for each advanced child. With 8
                    // peripheral tabs, that is 1:0 to 1:7.
                    userNotesFile.Name = userNotesFilePath;
                    this.STATUS_DATA.ACTIVE_PROFILE_NAME = Path.GetFileName(userNotesFile.Name);
                    // set main tab notes
                    userNotesFile.SetValue("notes", "0:0", "");

                    // set peripherals notes
                    for (int i = 0; i < this.tcPeripheralsContent.Items.Count; i++)
                        userNotesFile.SetValue("notes", $"1:{i}", "");

                    // set advanced notes
                    for (int i = 0; i < this.tcAdvancedContent.Items.Count; i++)
                        userNotesFile.SetValue("notes", $"2:{i}", "");

                }
                else
                {
                    userNotesFile.Name = userNotesFilePath;
                    this.STATUS_DATA.ACTIVE_PROFILE_NAME = Path.GetFileName(userNotesFile.Name);
                }

                // The editor is refreshed from whichever file is now active, so after clearing it
                // shows an empty note for the current tab.
                this.STATUS_DATA.NOTES_DATA = userNotesFile.GetValue("notes", $"{parentTabIndex}:{childTabIndex[parentTabIndex]}", "");
            }
            catch (Exception ex)
            {
                // Any failure is reported in a Metro dialog, and the notes file keeps whatever
                // state it had reached.
                await DialogManager.ShowMessageAsync(this, (string)this.TryFindResource("msgExceptionOccured"), ex.Message);
            }
        }

        private async void BtnSaveNotes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog saveDialog = new SaveFileDialog();
                saveDialog.Filter = "Elcentral Profiles|*.epf|All files|*.*";
                //default file name
                if (this.STATUS_DATA != null)
                {
                    // The default name is the first option that fits. A friendly name plus serial
                    // ("Kitchen" and "123" give Kitchen_123.epf), then the name alone, then
                    // Smart_Switch_ plus the serial, and otherwise today's date as yyyy-MM-dd.
                    if (!String.IsNullOrEmpty(this.STATUS_DATA.UNIT_FRIENDLY_NAME) && !String.IsNullOrEmpty(this.STATUS_DATA.SERIAL_NUMBER))
                        saveDialog.FileName = $"{this.STATUS_DATA.UNIT_FRIENDLY_NAME}_{this.STATUS_DATA.SERIAL_NUMBER}.epf";
                    else if (!String.IsNullOrEmpty(this.STATUS_DATA.UNIT_FRIENDLY_NAME))
                        saveDialog.FileName = $"{this.STATUS_DATA.UNIT_FRIENDLY_NAME}.epf";
                    else if (!String.IsNullOrEmpty(this.STATUS_DATA.SERIAL_NUMBER))
                        saveDialog.FileName = $"Smart_Switch_{this.STATUS_DATA.SERIAL_NUMBER}.epf";
                    else
                        saveDialog.FileName = $"{DateTime.Now.ToString("yyyy-MM-dd")}.epf";
                }

                if (saveDialog.ShowDialog() == true)
                {
                    // eProfile now points at the chosen file, and every note key is copied into it
                    // below.
                    eProfile.Name = saveDialog.FileName;
                    MetroDialogSettings progSettings = new MetroDialogSettings()
                    {
                        NegativeButtonText = (string)this.TryFindResource("msgCancel"),
                        AnimateShow = false,
                        AnimateHide = false
                    };
                    string title = (string)this.TryFindResource("msgTitle31");
                    string message = (string)this.TryFindResource("msgContent31");
                    // Progress runs from 0 to 20. It is 1 after the first pause and 2 after the
                    // main tab, then 3+i for peripheral child i and 11+i for advanced child i, and
                    // 20 at the end. With 8 peripheral tabs, the first loop reaches 10 and the
                    // advanced loop then starts at 11.
                    profileController = await DialogManager.ShowProgressAsync(this, title, message, false, progSettings);
                    profileController.SetIndeterminate();
                    profileController.SetCancelable(true);
                    profileController.Minimum = 0;
                    profileController.Maximum = 20;
                    try
                    {
                        // The pauses add up to 1.5 s plus 100 ms per child tab and 0.5 s at the
                        // end. With 8 peripheral and 5 advanced tabs, that is 1000 + 500 + 1300 +
                        // 500 = 3.3 s.
                        await Task.Delay(1000);
                        profileController.SetProgress(1);
                        try
                        {
                            // The editor text for the current tab is written into userNotesFile
                            // first, so the note still being edited is included in the copy.
                            this.userNotesFile.SetValue("notes", $"{parentTabIndex}:{childTabIndex[parentTabIndex]}", STATUS_PAGE.tbNotes.Text);
                            string value;
                            // main tab
                            value = this.userNotesFile.GetValue("notes", "0:0", "");
                            this.eProfile.SetValue("notes", "0:0", value);
                            profileController.SetProgress(2);
                            await Task.Delay(500);
                            // peripherals
                            for (int i = 0; i < tcPeripheralsContent.Items.Count; i++)
                            {
                                value = this.userNotesFile.GetValue("notes", $"1:{i}", "");
                                this.eProfile.SetValue("notes", $"1:{i}", value);
                                profileController.SetProgress(3 + i);
                                await Task.Delay(100);
                            }
                            // advanced
                            for (int i = 0; i < tcAdvancedContent.Items.Count; i++)
                            {
                                value = this.userNotesFile.GetValue("notes", $"2:{i}", "");
                                this.eProfile.SetValue("notes", $"2:{i}", value);
                                profileController.SetProgress(11 + i);
                                await Task.Delay(100);
                            }
                        }
                        catch
                        {
                            // The exception is rethrown so the handler below closes the progress
                            // dialog and reports the error.
                            throw;
                        }
                        profileController.SetProgress(profileController.Maximum);
                        await Task.Delay(500);
                        await profileController.CloseAsync();
                        this.profileController = null;

                        // The notes file switches to the saved file only after a full copy, so
                        // later edits go to it. If the copy fails, the previous file stays active.
                        userNotesFile.Name = saveDialog.FileName;
                        this.STATUS_DATA.ACTIVE_PROFILE_NAME = Path.GetFileName(saveDialog.FileName);
                    }
                    catch (Exception ex)
                    {
                        // The progress dialog is closed only if it is still open; the success path
                        // clears profileController after closing it.
                        if (this.profileController != null)
                        {
                            await profileController.CloseAsync();
                            this.profileController = null;
                        }
                        await DialogManager.ShowMessageAsync(this, (string)this.TryFindResource("msgExceptionOccured"), ex.Message);
                        closeAfterProcessing = false;
                    }

                }
            }
            catch
            {
            }
        }

        private void BtnOpenNotes_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Filter = "Elcentral Profiles|*.epf|All files|*.*";
            // Cancelling the dialog changes nothing. Choosing a file only rebinds userNotesFile to
            // that file and reloads the current tab's note; unlike saving, nothing is copied.
            if (openDialog.ShowDialog() == true)
            {
                try
                {
                    userNotesFile.Name = openDialog.FileName;
                    this.STATUS_DATA.ACTIVE_PROFILE_NAME = Path.GetFileName(openDialog.FileName);
                    this.STATUS_DATA.NOTES_DATA = userNotesFile.GetValue("notes", $"{parentTabIndex}:{childTabIndex[parentTabIndex]}", "");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, (string)this.TryFindResource("msgExceptionOccured"));
                }
            }
        }

        internal void update_HC_button_list_on_childs()
        {
            try
            {
                // Nothing happens until HCONTROL_DATA exists and the window has loaded; until then
                // the children keep their current lists. SWITCH_PANEL_DATA[0] must also be present
                // once this guard passes.
                if ((HCONTROL_DATA != null) && this.IsLoaded)
                {
                    System.Windows.Media.Brush bBorderBrush = System.Windows.Media.Brushes.Transparent;

                    // A new collection is built on each call. The same instance is handed to every
                    // child below, so all of them show identical entries.
                    ObservableCollection<hcButtonsList> HC_BUTTONS_LIST = new ObservableCollection<hcButtonsList>();

                    // The NA entry with id 0 always comes first, so the list is never empty.
                    HC_BUTTONS_LIST.Add(new hcButtonsList()
                    {
                        bName = "NA",
                        bBorderBrush = bBorderBrush,
                        bID = 0
                    });

                    // Hand-control slots 0 to 12 give ids 1 to 13. Only functions 1 and 2 are
                    // listed; 0 and values of 3 or more are left out. For example, slot 4 with
                    // function 2 becomes id 5, named by resource HCBtn5.
                    for (int i = 0; i <= 12; i++)
                    {
                        // button control value `1` indicates that the button action is momentary!
                        // button control value `2` stands for toggled button action.
                        if (HCONTROL_DATA.HC_BUTTONS_FUNCTION[i] > 0 && HCONTROL_DATA.HC_BUTTONS_FUNCTION[i] < 3)
                        {
                            HC_BUTTONS_LIST.Add(new hcButtonsList()
                            {
                                bName = (String)this.TryFindResource($"HCBtn{i + 1}"),
                                bBorderBrush = bBorderBrush,
                                bID = (i + 1),
                            });
                        }
                    }
                    // Buttons 0 to 7 of switch panel 0 follow with ids 14 to 21, right after the
                    // last hand-control id of 13. Their names read as the tag resource followed by
                    // a two-digit number, such as "| 01".
                    for (int i = 0; i < 8; i++)
                    {
                        // button control value `1` indicates that the button action is momentary!
                        // button control value `2` stands for toggled button action.
                        if (SWITCH_PANEL_DATA[0].SPL_BUTTONS_FUNCTION[i] > 0 && SWITCH_PANEL_DATA[0].SPL_BUTTONS_FUNCTION[i] < 3)
                        {
                            HC_BUTTONS_LIST.Add(new hcButtonsList
                            {
                                bName = string.Format("{0} | {1:00}", this.TryFindResource("lblSPInputsTag1"), i + 1),
                                bBorderBrush = bBorderBrush,
                                bID = (14 + i),
                            });
                        }
                    }
                    // Each child goes through the same sequence: its extended data bytes are
                    // saved, OWNER is set to FEEDBACK_PRIMARY_INPUTS, the list is assigned and the
                    // bytes are written back. OWNER then ends as DATA_SOURCE_NA rather than its
                    // earlier value. Writing the saved bytes back undoes any change the list
                    // assignment made to them.
                    for (int i = 0; i < this.OUTPUTS_DATA.Length; i++)
                    {
                        if (this.OUTPUTS_DATA[i] != null)
                        {
                            var temp = OUTPUTS_DATA[i].EXTENDED_DATA_BYTES;
                            OUTPUTS_DATA[i].OWNER = (int)myGlobals.EDataSource.FEEDBACK_PRIMARY_INPUTS;
                            this.OUTPUTS_DATA[i].HC_BUTTONS_LIST = HC_BUTTONS_LIST;
                            this.OUTPUTS_DATA[i].EXTENDED_DATA_BYTES = temp;
                            OUTPUTS_DATA[i].OWNER = (int)myGlobals.EDataSource.DATA_SOURCE_NA;
                        }
                    }
                    // Only motor-control units MC_UNIT_0 through MC_UNIT_1, inclusive, are
                    // updated.
                    for (int i = (int)myGlobals.EMControlUnitID.MC_UNIT_0; i <= (int)myGlobals.EMControlUnitID.MC_UNIT_1; i++)
                    {
                        if (this.MCONTROL_DATA[i] != null)
                        {
                            var temp = MCONTROL_DATA[i].EXTENDED_DATA_BYTES;
                            MCONTROL_DATA[i].OWNER = (int)myGlobals.EDataSource.FEEDBACK_PRIMARY_INPUTS;
                            this.MCONTROL_DATA[i].HC_BUTTONS_LIST = HC_BUTTONS_LIST;
                            this.MCONTROL_DATA[i].EXTENDED_DATA_BYTES = temp;
                            MCONTROL_DATA[i].OWNER = (int)myGlobals.EDataSource.DATA_SOURCE_NA;
                        }
                    }
                    // Virtual outputs get the same sequence of save, assign and restore.
                    for (int i = 0; i < this.VOUTPUTS_DATA.Length; i++)
                    {
                        if (this.VOUTPUTS_DATA[i] != null)
                        {
                            var temp = VOUTPUTS_DATA[i].EXTENDED_DATA_BYTES;
                            VOUTPUTS_DATA[i].OWNER = (int)myGlobals.EDataSource.FEEDBACK_PRIMARY_INPUTS;
                            this.VOUTPUTS_DATA[i].HC_BUTTONS_LIST = HC_BUTTONS_LIST;
                            this.VOUTPUTS_DATA[i].EXTENDED_DATA_BYTES = temp;
                            VOUTPUTS_DATA[i].OWNER = (int)myGlobals.EDataSource.DATA_SOURCE_NA;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown in full, and children not yet reached keep their old list.
                MessageBox.Show(ex.ToString(), "HC buttons update error");
            }
        }

        internal void update_SP_button_list_on_childs()
        {
            try
            {
                // The guard is the same as in the hand-control update: HCONTROL_DATA must exist
                // and the window must be loaded.
                if ((HCONTROL_DATA != null) && this.IsLoaded)
                {
                    System.Windows.Media.Brush bBorderBrush = System.Windows.Media.Brushes.Transparent;

                    ObservableCollection<hcButtonsList> HC_BUTTONS_LIST = new ObservableCollection<hcButtonsList>();

                    HC_BUTTONS_LIST.Add(new hcButtonsList()
                    {
                        bName = "NA",
                        bBorderBrush = bBorderBrush,
                        bID = 0
                    });
                    // No switch panel entries are added here, so the list holds only NA and
                    // hand-control ids 1 to 13. It replaces HC_BUTTONS_LIST on every child,
                    // dropping any switch panel entries an earlier update_HC_button_list_on_childs
                    // call had placed there.
                    for (int i = 0; i <= 12; i++)
                    {
                        // button control value `1` indicates that the button action is momentary!
                        // button control value `2` stands for toggled button action.
                        if (HCONTROL_DATA.HC_BUTTONS_FUNCTION[i] > 0 && HCONTROL_DATA.HC_BUTTONS_FUNCTION[i] < 3)
                        {
                            HC_BUTTONS_LIST.Add(new hcButtonsList()
                            {
                                bName = (string)this.TryFindResource($"HCBtn{i + 1}"),
                                bBorderBrush = bBorderBrush,
                                bID = (i + 1),
                            });
                        }
                    }
                    // The owner handling and the restoring of extended bytes match the
                    // hand-control update.
                    for (int i = 0; i < this.OUTPUTS_DATA.Length; i++)
                    {
                        if (this.OUTPUTS_DATA[i] != null)
                        {
                            var temp = OUTPUTS_DATA[i].EXTENDED_DATA_BYTES;
                            OUTPUTS_DATA[i].OWNER = (int)myGlobals.EDataSource.FEEDBACK_PRIMARY_INPUTS;
                            this.OUTPUTS_DATA[i].HC_BUTTONS_LIST = HC_BUTTONS_LIST;
                            this.OUTPUTS_DATA[i].EXTENDED_DATA_BYTES = temp;
                            OUTPUTS_DATA[i].OWNER = (int)myGlobals.EDataSource.DATA_SOURCE_NA;
                        }
                    }
                    for (int i = (int)myGlobals.EMControlUnitID.MC_UNIT_0; i <= (int)myGlobals.EMControlUnitID.MC_UNIT_1; i++)
                    {
                        if (this.MCONTROL_DATA[i] != null)
                        {
                            var temp = MCONTROL_DATA[i].EXTENDED_DATA_BYTES;
                            MCONTROL_DATA[i].OWNER = (int)myGlobals.EDataSource.FEEDBACK_PRIMARY_INPUTS;
                            this.MCONTROL_DATA[i].HC_BUTTONS_LIST = HC_BUTTONS_LIST;
                            this.MCONTROL_DATA[i].EXTENDED_DATA_BYTES = temp;
                            MCONTROL_DATA[i].OWNER = (int)myGlobals.EDataSource.DATA_SOURCE_NA;
                        }
                    }
                    for (int i = 0; i < this.VOUTPUTS_DATA.Length; i++)
                    {
                        if (this.VOUTPUTS_DATA[i] != null)
                        {
                            var temp = VOUTPUTS_DATA[i].EXTENDED_DATA_BYTES;
                            VOUTPUTS_DATA[i].OWNER = (int)myGlobals.EDataSource.FEEDBACK_PRIMARY_INPUTS;
                            this.VOUTPUTS_DATA[i].HC_BUTTONS_LIST = HC_BUTTONS_LIST;
                            this.VOUTPUTS_DATA[i].EXTENDED_DATA_BYTES = temp;
                            VOUTPUTS_DATA[i].OWNER = (int)myGlobals.EDataSource.DATA_SOURCE_NA;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "HC buttons update error");
            }
        }

        internal void update_BT_button_list_on_childs()
        {
            try
            {
                // This runs only once BCONTROL_DATA exists and the window has loaded.
                if ((BCONTROL_DATA != null) && this.IsLoaded)
                {
                    System.Windows.Media.Brush bBorderBrush = System.Windows.Media.Brushes.Transparent;

                    ObservableCollection<hcButtonsList> BT_BUTTONS_LIST = new ObservableCollection<hcButtonsList>();

                    BT_BUTTONS_LIST.Add(new hcButtonsList()
                    {
                        bName = "NA",
                        bBorderBrush = bBorderBrush,
                        bID = 0,
                    });
                    // There is one entry per nonzero BLE symbol, with id i+1 and a two-digit name
                    // such as textButton 02. Symbols {0, 7, 3} yield ids 2 and 3 after NA.
                    for (int i = 0; i < this.BCONTROL_DATA.BLE_BTN_SYMBOLS.Count; i++)
                    {
                        // button control value `0` indicates that the button is not configured.
                        // button control value `> 0` stands for configured button.
                        if (BCONTROL_DATA.BLE_BTN_SYMBOLS[i] > 0)
                        {
                            BT_BUTTONS_LIST.Add(new hcButtonsList()
                            {
                                bName = string.Format("{0} {1:00}", this.TryFindResource("textButton"), i + 1),
                                bBorderBrush = bBorderBrush,
                                bID = (i + 1),
                            });
                        }
                    }
                    // The list goes into BT_BUTTONS_LIST of each child, with the same handling of
                    // owner and extended bytes as the hand-control update.
                    for (int i = 0; i < this.OUTPUTS_DATA.Length; i++)
                    {
                        if (this.OUTPUTS_DATA[i] != null)
                        {
                            var temp = OUTPUTS_DATA[i].EXTENDED_DATA_BYTES;
                            OUTPUTS_DATA[i].OWNER = (int)myGlobals.EDataSource.FEEDBACK_PRIMARY_INPUTS;
                            this.OUTPUTS_DATA[i].BT_BUTTONS_LIST = BT_BUTTONS_LIST;
                            this.OUTPUTS_DATA[i].EXTENDED_DATA_BYTES = temp;
                            OUTPUTS_DATA[i].OWNER = (int)myGlobals.EDataSource.DATA_SOURCE_NA;
                        }
                    }
                    for (int i = (int)myGlobals.EMControlUnitID.MC_UNIT_0; i <= (int)myGlobals.EMControlUnitID.MC_UNIT_1; i++)
                    {
                        if (this.MCONTROL_DATA[i] != null)
                        {
                            var temp = MCONTROL_DATA[i].EXTENDED_DATA_BYTES;
                            MCONTROL_DATA[i].OWNER = (int)myGlobals.EDataSource.FEEDBACK_PRIMARY_INPUTS;
                            this.MCONTROL_DATA[i].BT_BUTTONS_LIST = BT_BUTTONS_LIST;
                            this.MCONTROL_DATA[i].EXTENDED_DATA_BYTES = temp;
                            MCONTROL_DATA[i].OWNER = (int)myGlobals.EDataSource.DATA_SOURCE_NA;
                        }
                    }
                    for (int i = 0; i < this.VOUTPUTS_DATA.Length; i++)
                    {
                        if (this.VOUTPUTS_DATA[i] != null)
                        {
                            var temp = VOUTPUTS_DATA[i].EXTENDED_DATA_BYTES;
                            VOUTPUTS_DATA[i].OWNER = (int)myGlobals.EDataSource.FEEDBACK_PRIMARY_INPUTS;
                            this.VOUTPUTS_DATA[i].BT_BUTTONS_LIST = BT_BUTTONS_LIST;
                            this.VOUTPUTS_DATA[i].EXTENDED_DATA_BYTES = temp;
                            VOUTPUTS_DATA[i].OWNER = (int)myGlobals.EDataSource.DATA_SOURCE_NA;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "BT buttons update error");
            }
        }

        internal void update_22ch_canbus_inputs_list_on_childs()
        {
            try
            {
                // CANBUS_IU_DATA[0] must be present and the window loaded; otherwise no child list
                // changes.
                if ((this.CANBUS_IU_DATA[0] != null) && this.IsLoaded)
                {
                    System.Windows.Media.Brush bBorderBrush = System.Windows.Media.Brushes.Transparent;

                    ObservableCollection<hcButtonsList> CAN_22CH_IU_LIST = new ObservableCollection<hcButtonsList>();

                    CAN_22CH_IU_LIST.Add(new hcButtonsList()
                    {
                        bName = "NA",
                        bBorderBrush = bBorderBrush,
                        bID = 0
                    });
                    // Bits 0 to 5 of DATA_BYTES[0] list inputs A1 to A6 with ids 1 to 6, and bits
                    // 6 and 7 are not read. A byte value of 5 (bits 0 and 2) lists A1 and A3.
                    for (byte i = 1; i <= 6; i++)
                    {
                        // button control value > 0 indicates that the input is activated/configured!
                        if ((CANBUS_IU_DATA[0].DATA_BYTES[0] & (1 << (i - 1))) > 0)
                        {
                            CAN_22CH_IU_LIST.Add(new hcButtonsList()
                            {
                                bName = $"A{i}",
                                bBorderBrush = bBorderBrush,
                                bID = (i),
                            });
                        }
                    }
                    // Bits 0 to 7 of DATA_BYTES[1] give B1 to B8 with ids 7 to 14. A value of 128
                    // lists only B8, with id 14.
                    for (byte i = 1; i <= 8; i++)
                    {
                        // button control value > 0 indicates that the input is activated/configured!
                        if ((CANBUS_IU_DATA[0].DATA_BYTES[1] & (1 << (i - 1))) > 0)
                        {
                            CAN_22CH_IU_LIST.Add(new hcButtonsList()
                            {
                                bName = $"B{i}",
                                bBorderBrush = bBorderBrush,
                                bID = (i + 6),
                            });
                        }
                    }
                    // DATA_BYTES[2] gives C1 to C8 with ids 15 to 22. Ids therefore run from 1 to
                    // 22 without gaps across the three groups.
                    for (byte i = 1; i <= 8; i++)
                    {
                        // button control value > 0 indicates that the input is activated/configured!
                        if ((CANBUS_IU_DATA[0].DATA_BYTES[2] & (1 << (i - 1))) > 0)
                        {
                            CAN_22CH_IU_LIST.Add(new hcButtonsList()
                            {
                                bName = $"C{i}",
                                bBorderBrush = bBorderBrush,
                                bID = (i + 14),
                            });
                        }
                    }
                    for (int i = 0; i < this.OUTPUTS_DATA.Length; i++)
                    {
                        if (this.OUTPUTS_DATA[i] != null)
                        {
                            var temp = OUTPUTS_DATA[i].EXTENDED_DATA_BYTES;
                            OUTPUTS_DATA[i].OWNER = (int)myGlobals.EDataSource.FEEDBACK_PRIMARY_INPUTS;
                            this.OUTPUTS_DATA[i].CAN_22CH_IU_LIST = CAN_22CH_IU_LIST;
                            this.OUTPUTS_DATA[i].EXTENDED_DATA_BYTES = temp;
                            OUTPUTS_DATA[i].OWNER = (int)myGlobals.EDataSource.DATA_SOURCE_NA;
                        }
                        // Output positions LOUT7 and LOUT8 map to motor-control units 0 and 1 by
                        // subtracting LOUT7. This check runs even when the output at that position
                        // is null.
                        if ((i >= (int)clOutput.OutputGroup.LOUT7 && i <= (int)clOutput.OutputGroup.LOUT8) && this.MCONTROL_DATA[i - (int)clOutput.OutputGroup.LOUT7] != null)
                        {
                            var temp = MCONTROL_DATA[i - (int)clOutput.OutputGroup.LOUT7].EXTENDED_DATA_BYTES;
                            MCONTROL_DATA[i - (int)clOutput.OutputGroup.LOUT7].OWNER = (int)myGlobals.EDataSource.FEEDBACK_PRIMARY_INPUTS;
                            this.MCONTROL_DATA[i - (int)clOutput.OutputGroup.LOUT7].CAN_22CH_IU_LIST = CAN_22CH_IU_LIST;
                            this.MCONTROL_DATA[i - (int)clOutput.OutputGroup.LOUT7].EXTENDED_DATA_BYTES = temp;
                            MCONTROL_DATA[i - (int)clOutput.OutputGroup.LOUT7].OWNER = (int)myGlobals.EDataSource.DATA_SOURCE_NA;
                        }
                    }
                    for (int i = 0; i < this.VOUTPUTS_DATA.Length; i++)
                    {
                        if (this.VOUTPUTS_DATA[i] != null)
                        {
                            // Virtual outputs save and restore EXTENDED_DATA_BYTES_P2 around the
                            // assignment, instead of EXTENDED_DATA_BYTES.
                            var temp = VOUTPUTS_DATA[i].EXTENDED_DATA_BYTES_P2;
                            VOUTPUTS_DATA[i].OWNER = (int)myGlobals.EDataSource.FEEDBACK_PRIMARY_INPUTS;
                            this.VOUTPUTS_DATA[i].CAN_22CH_IU_LIST = CAN_22CH_IU_LIST;
                            this.VOUTPUTS_DATA[i].EXTENDED_DATA_BYTES_P2 = temp;
                            VOUTPUTS_DATA[i].OWNER = (int)myGlobals.EDataSource.DATA_SOURCE_NA;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown in full, and children not yet reached keep their previous
                // input list.
                MessageBox.Show(ex.ToString(), "CAN bus inputs list update error");
            }
        }
    }
}
