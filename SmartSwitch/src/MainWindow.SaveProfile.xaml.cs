/*
 * Builds a device configuration profile when the save-profile button is clicked, driven by the
 * state the main window already holds. The handler suggests a file name from the unit's status
 * data and asks for a path. If the user confirms, it shows a MahApps progress dialog and copies
 * each block of settings into eProfile as section/key/value entries: general data, outputs,
 * restart, voltage limits, hand control, Bluetooth, CAN bus, power, temperature, voltage, inputs,
 * virtual outputs, communication, motors, sensors, switch panels and user notes. After each block
 * it awaits a short delay and advances the progress value, so the dialog can repaint between
 * steps. Any exception closes the dialog, shows the message and clears the close-after-saving
 * flag. On success, that flag decides whether the application closes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Xml.Serialization;


//MAHAPPS
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.IO.Ports;
using Microsoft.Win32;
using System.IO;
using System.Resources;
using System.Reflection;




using System.Media;


using Microsoft.Win32.SafeHandles;
using System.Printing;

using System.Windows.Xps.Packaging;

//TRANSLATION

namespace Smart_Switch
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {

            /// <summary>
            /// Runs on the UI thread as an async void event handler, so every await returns here
            /// and all shared fields are read on that thread. The fields read are eProfile,
            /// userNotesFile, profileController, closeAfterProcessing and the *_DATA objects. The
            /// try/catch below is the only place its failures are handled.
            /// </summary>
            private async void btnSaveProfile_Click(object sender, RoutedEventArgs e)
            {
                SaveFileDialog saveDialog = new SaveFileDialog();

                // The first filter entry limits the dialog to .epf files; the second shows every
                // file.
                saveDialog.Filter = "Ixtalio Profiles|*.epf|All files|*.*";

                string profFilename;
                // When STATUS_DATA is null no name is suggested, and the dialog opens with its
                // default empty file name.
                if (STATUS_DATA != null)
                {
                    // The suggestion is chosen in order: friendly name plus serial, then friendly
                    // name alone, then device name plus serial, then today's date.
                    if (!String.IsNullOrEmpty(STATUS_DATA.UNIT_FRIENDLY_NAME) && !String.IsNullOrEmpty(STATUS_DATA.SERIAL_NUMBER))
                    {
                        profFilename = STATUS_DATA.UNIT_FRIENDLY_NAME + "_" + STATUS_DATA.SERIAL_NUMBER + ".epf";
                        // Spaces become underscores in the whole name. For example, friendly name
                        // "Van Main" and serial "A 1" give "Van_Main_A_1.epf".
                        profFilename = profFilename.Replace(" ", "_");
                        saveDialog.FileName = profFilename;
                    }
                    else if (!String.IsNullOrEmpty(STATUS_DATA.UNIT_FRIENDLY_NAME))
                    {
                        profFilename = STATUS_DATA.UNIT_FRIENDLY_NAME + ".epf";
                        profFilename = profFilename.Replace(" ", "_");
                        saveDialog.FileName = profFilename;
                    }
                    else if (!String.IsNullOrEmpty(STATUS_DATA.SERIAL_NUMBER))
                    {
                        // With no friendly name, the device type name from DEVICE_PROPERTIES takes
                        // its place, so serial "42" and device name "Smart X" give
                        // "Smart_X_42.epf".
                        profFilename = DEVICE_PROPERTIES.DEV_NAME + "_" + STATUS_DATA.SERIAL_NUMBER + ".epf";
                        profFilename = profFilename.Replace(" ", "_");
                        saveDialog.FileName = profFilename;
                    }
                    else
                    {
                        // The date fallback uses the yyyy-MM-dd pattern, which contains no spaces,
                        // so no replacement is needed.
                        saveDialog.FileName = DateTime.Now.ToString("yyyy-MM-dd") + ".epf";
                    }
                }

                // ShowDialog returns a nullable bool. Only an explicit true means the user picked
                // a path; false and null both end the handler with nothing written.
                bool? result = saveDialog.ShowDialog();

                if (result == true)
                {
                    // Animations are turned off so the progress dialog opens and closes at once.
                    // TryFindResource returns null when a key is missing, so the button text would
                    // then be null rather than an exception.
                    MetroDialogSettings settings = new MetroDialogSettings()
                    {
                        NegativeButtonText = (String)TryFindResource("msgCancel"),
                        AnimateShow = false,
                        AnimateHide = false
                    };

                    // Title and body text come from the window's resources, so they follow
                    // whatever resource dictionary is loaded.
                    String msgTitle = (String)TryFindResource("msgTitle30");
                    String msgContent = (String)TryFindResource("msgContent30");

                    //SHOW PROGRESS DIALOG
                    profileController = await DialogManager.ShowProgressAsync(this, msgTitle, msgContent, false, settings);

                    // The dialog starts indeterminate until the first SetProgress call gives it a
                    // value.
                    profileController.SetIndeterminate();
                    // The dialog offers a cancel button, but this handler never reads a cancel
                    // state, so pressing it does not stop the steps below.
                    profileController.SetCancelable(true);

                    profileController.Minimum = 0;
                    // The range 0 to 40 covers the fixed steps 1 to 17, then 18, then one step per
                    // note tab starting at 19 and at 30. The end step sets the value straight to
                    // this maximum.
                    profileController.Maximum = 40;

                    // Every step below runs inside this try. A failure in any block, including the
                    // rethrown note errors, jumps to the catch at the end and skips
                    // closeAfterProcessing.
                    try
                    {

                        // The first, longer pause lets the dialog finish appearing before work
                        // starts. Each later Task.Delay yields the UI thread so the new progress
                        // value is drawn.
                        await Task.Delay(1000);
                        profileController.SetProgress(1);

                        //SAVE FILE NAME      
                        eProfile.Name = saveDialog.FileName;

                        //GENERAL DATA
                        eProfile.SetValue("Elcentral_Profile", "VER", 3);

                        // The timestamp includes hours and minutes in 24-hour form. STATUS_DATA is
                        // dereferenced from here on without a null check.
                        eProfile.SetValue("Elcentral_Profile", "DATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));

                        eProfile.SetValue("Elcentral_Profile", "FIRMWARE", STATUS_DATA.FIRMWARE);

                        eProfile.SetValue("Elcentral_Profile", "UNIT_ID", STATUS_DATA.UNIT_FRIENDLY_NAME);

                        // HW_FAMILY_ID is stored with the profile and also selects the
                        // voltage-limit source further down.
                        eProfile.SetValue("Elcentral_Profile", "HW_FAMILY", DEVICE_PROPERTIES.HW_FAMILY_ID);

                        eProfile.SetValue("Elcentral_Profile", "GUI_VER", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3) );

                        await Task.Delay(50);
                        profileController.SetProgress(2);


                        //OUTPUTS
                        for (int i = 0; i < DEVICE_PROPERTIES.TOTAL_OUTPUTS; i++)
                        {
                            // An output is written only when its UI control slot is filled. The
                            // values still come from OUTPUTS_DATA at the same index, so both
                            // arrays must line up for the first TOTAL_OUTPUTS entries.
                            if (CONTROLS[i] != null)
                            {
                                // The section name uses the output's own OUTPUT_ID, not the loop
                                // index. An output with OUTPUT_ID 3 lands in section "U3" even if
                                // it sits at index 0.
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "FNAME", OUTPUTS_DATA[i].FRIENDLY_NAME);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "UVD_MIN", OUTPUTS_DATA[i].MIN_VOLTAGE);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "UVD_MAX", OUTPUTS_DATA[i].MAX_VOLTAGE);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "FUSE", OUTPUTS_DATA[i].FUSE_SIZE);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "EX_INPUT_1", OUTPUTS_DATA[i].EX_INPUT_1);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "EX_INPUT_2", OUTPUTS_DATA[i].EX_INPUT_2);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "EX_INPUT_3", OUTPUTS_DATA[i].EX_INPUT_3);

                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "IN1_INVERTED", OUTPUTS_DATA[i].IN1_INVERTED);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "IN2_INVERTED", OUTPUTS_DATA[i].IN2_INVERTED);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "IN3_INVERTED", OUTPUTS_DATA[i].IN3_INVERTED);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "FUNCTION_ID", OUTPUTS_DATA[i].FUNCTION_ID_1);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "FUNCTION_ID_2", OUTPUTS_DATA[i].FUNCTION_ID_2);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "FUNCTION_ID_3", OUTPUTS_DATA[i].FUNCTION_ID_3);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "TIMER_1_0", OUTPUTS_DATA[i].TIMER_1_0);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "TIMER_2_0", OUTPUTS_DATA[i].TIMER_2_0);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "TIMER_1_1", OUTPUTS_DATA[i].TIMER_1_1);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "TIMER_2_1", OUTPUTS_DATA[i].TIMER_2_1);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "TIMER_1_2", OUTPUTS_DATA[i].TIMER_1_2);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "TIMER_2_2", OUTPUTS_DATA[i].TIMER_2_2);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "SLOW_FUSE_EN", OUTPUTS_DATA[i].SLOW_FUSE);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "SLOW_FUSE_SIZE", OUTPUTS_DATA[i].SLOW_FUSE_SIZE);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "SLOW_FUSE_DURATION", OUTPUTS_DATA[i].SLOW_FUSE_DURATION);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "EN_NEG_POLARIT", OUTPUTS_DATA[i].NEG_POLARITY);

                                // The extended arrays are read by fixed index: LED needs 2
                                // entries, and BT, HC, CAN and inputs-bank need 3 each. Shorter
                                // arrays would throw and send control to the catch.
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "LED_ON", OUTPUTS_DATA[i].EXTENDED_DATA_LED[0]);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "LED_OFF", OUTPUTS_DATA[i].EXTENDED_DATA_LED[1]);

                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "BT_BTN_1", OUTPUTS_DATA[i].EXTENDED_DATA_BT[0]);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "BT_BTN_2", OUTPUTS_DATA[i].EXTENDED_DATA_BT[1]);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "BT_BTN_3", OUTPUTS_DATA[i].EXTENDED_DATA_BT[2]);

                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "HC_BTN_1", OUTPUTS_DATA[i].EXTENDED_DATA_HC[0]);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "HC_BTN_2", OUTPUTS_DATA[i].EXTENDED_DATA_HC[1]);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "HC_BTN_3", OUTPUTS_DATA[i].EXTENDED_DATA_HC[2]);

                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "CANBUS_IU_1", OUTPUTS_DATA[i].EXTENDED_DATA_CAN_IU[0]);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "CANBUS_IU_2", OUTPUTS_DATA[i].EXTENDED_DATA_CAN_IU[1]);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "CANBUS_IU_3", OUTPUTS_DATA[i].EXTENDED_DATA_CAN_IU[2]);

                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "INPUTS_BANK_SRC_1", OUTPUTS_DATA[i].EXTENDED_DATA_IB[0]);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "INPUTS_BANK_SRC_2", OUTPUTS_DATA[i].EXTENDED_DATA_IB[1]);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "INPUTS_BANK_SRC_3", OUTPUTS_DATA[i].EXTENDED_DATA_IB[2]);
                                // A fade value is stored only when the fade is enabled and its
                                // level is positive; otherwise 0 is written. Enabled with level 5
                                // gives 5; disabled with level 5 gives 0; enabled with level 0
                                // gives 0.
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "FADE_IN_VAL", OUTPUTS_DATA[i].IS_FADE_IN_ENABLED && OUTPUTS_DATA[i].FADE_IN_LEVEL > 0 ? OUTPUTS_DATA[i].FADE_IN_LEVEL : 0);
                                eProfile.SetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "FADE_OUT_VAL", OUTPUTS_DATA[i].IS_FADE_OUT_ENABLED && OUTPUTS_DATA[i].FADE_OUT_LEVEL > 0 ? OUTPUTS_DATA[i].FADE_OUT_LEVEL : 0);
                            }
                        }

                        await Task.Delay(50);
                        profileController.SetProgress(3);


                        //AUTO RESTART
                        eProfile.SetValue("Restart_Data", "EX_INPUT", STATUS_DATA.RESTART_INPUT);
                        eProfile.SetValue("Restart_Data", "CLICKS", STATUS_DATA.RESTART_CLICKS);
                        eProfile.SetValue("Restart_Data", "DURATION", STATUS_DATA.RESTART_DURATION);

                        await Task.Delay(50);
                        profileController.SetProgress(4);

                        //GLOBAL LOAD LIMITER VOLTAGE LIMITS
                        if ( DEVICE_PROPERTIES.HW_FAMILY_ID > 150 )
                        {
                            // Family IDs above 150 take the 24V limits and all others the 12V
                            // limits. ID 151 writes the 24V pair, and ID 150 writes the 12V pair,
                            // under the same Min and Max keys.
                            eProfile.SetValue("Global_V_Limit", "Min", STATUS_DATA.MIN_VOLTAGE_24V);
                            eProfile.SetValue("Global_V_Limit", "Max", STATUS_DATA.MAX_VOLTAGE_24V);
                        }
                        else
                        {
                            eProfile.SetValue("Global_V_Limit", "Min", STATUS_DATA.MIN_VOLTAGE_12V);
                            eProfile.SetValue("Global_V_Limit", "Max", STATUS_DATA.MAX_VOLTAGE_12V);
                        }

                        await Task.Delay(50);
                        profileController.SetProgress(5);

                        //HAND CONTROL SETTINGS
                        if (HCONTROL_DATA != null)
                        {
                            // Fifteen hand-control buttons are written as B1 to B15. The function
                            // and both colour arrays must each hold at least 15 entries.
                            for (int i = 0; i < 15; i++)
                            {
                                eProfile.SetValue("HAND_CTRL", String.Format("B{0}_FUNC", i + 1), HCONTROL_DATA.HC_BUTTONS_FUNCTION[i]);
                                // Only the first eight buttons, B1 to B8, get a backlight-function
                                // key, so HC_B_LEDS_FUNCTION needs just 8 entries. Keys B9_BL_FUNC
                                // to B15_BL_FUNC are never written.
                                if (i <= 7)
                                {
                                    eProfile.SetValue("HAND_CTRL", String.Format("B{0}_BL_FUNC", i + 1), HCONTROL_DATA.HC_B_LEDS_FUNCTION[i]);
                                }
                                eProfile.SetValue("HAND_CTRL", String.Format("B{0}_COLOR", i + 1), HCONTROL_DATA.HC_BUTTONS_COLOR[i]);
                                eProfile.SetValue("HAND_CTRL", String.Format("B{0}_COLOR2", i + 1), HCONTROL_DATA.HC_BUTTONS_COLOR2[i]);
                            }
                            // The brightness settings are written once per profile, after the
                            // button loop, and only when HCONTROL_DATA exists.
                            eProfile.SetValue("HAND_CTRL", "BR_TYPE", HCONTROL_DATA.CMB_BRIGHTNESS_TYPE);
                            eProfile.SetValue("HAND_CTRL", "BR_LEVEL", HCONTROL_DATA.BRIGHTNESS_LEVEL_NUD);
                        }

                        await Task.Delay(50);
                        profileController.SetProgress(6);

                        //BLUETOOTH CONTROL SETTINGS
                        if (BCONTROL_DATA != null)
                        {

                            // Name and password are stored as given in the profile's BLE_CTRL
                            // section.
                            eProfile.SetValue("BLE_CTRL", "BUTTONS_TYPE", BCONTROL_DATA.BUTTONS_FUNCTION_BYTE);
                            eProfile.SetValue("BLE_CTRL", "BLE_NAME", BCONTROL_DATA.BLE_NAME);
                            eProfile.SetValue("BLE_CTRL", "BLE_PASS", BCONTROL_DATA.BLE_PASS);

                            // Eight Bluetooth buttons are written as B1 to B8, so both the symbol
                            // and colour arrays need at least 8 entries.
                            for (int i = 0; i < 8; i++)
                            {
                                eProfile.SetValue("BLE_CTRL", String.Format("B{0}_SYMBOL", i + 1), BCONTROL_DATA.BLE_BTN_SYMBOLS[i]);
                                eProfile.SetValue("BLE_CTRL", String.Format("B{0}_COLOR", i + 1), BCONTROL_DATA.BT_BUTTONS_COLOR[i]);
                            }
                        }

                        await Task.Delay(50);
                        profileController.SetProgress(7);

                        //CANBUS UI
                        for (int i = 0; i < CANBUS_IU_DATA.Length; i++)
                        {
                            // Null slots are skipped, so no section is created for them. Section
                            // numbers stay zero-based and match the array index: entry 2 becomes
                            // "CANBUS_IU_CONTROL2".
                            if (CANBUS_IU_DATA[i] != null)
                            {
                                for (int k = 0; k < CANBUS_IU_DATA[i].DATA_BYTES.Length; k++)
                                {
                                    // One key per byte, numbered from zero: a 4-byte dataset gives
                                    // DATASET_BYTE0 to DATASET_BYTE3.
                                    eProfile.SetValue(String.Format("CANBUS_IU_CONTROL{0}", i), String.Format("DATASET_BYTE{0}", k), CANBUS_IU_DATA[i].DATA_BYTES[k]);
                                }
                            }
                        }

                        await Task.Delay(50);
                        profileController.SetProgress(8);

                        // POWER MANAGEMENT
                        if (PWRCONTROL_DATA != null)
                        {
                            // The whole byte array is written with zero-based keys. Its length
                            // decides how many PM_DATA_BYTE keys appear.
                            for (int i = 0; i < PWRCONTROL_DATA.PM_DATA_BYTES.Length; i++)
                            {
                                eProfile.SetValue("PWR_MANAGEMENT", String.Format("PM_DATA_BYTE{0}", i), PWRCONTROL_DATA.PM_DATA_BYTES[i]);
                            }
                        }

                        await Task.Delay(25);
                        profileController.SetProgress(9);

                        //TEMP MANAGEMENT
                        if (TEMPCONTROL_DATA != null)
                        {
                            // The 16-bit values and the setting bytes share one section but use
                            // different key prefixes, so their numbering cannot collide.
                            for (int i = 0; i < TEMPCONTROL_DATA.TEMP_DATA_INT16.Length; i++)
                            {
                                eProfile.SetValue("TEMP_MANAGEMENT", String.Format("TEMP_DATA_INT{0}", i), TEMPCONTROL_DATA.TEMP_DATA_INT16[i]);
                            }

                            for (int i = 0; i < TEMPCONTROL_DATA.TEMP_SETTING_BYTES.Length; i++)
                            {
                                eProfile.SetValue("TEMP_MANAGEMENT", String.Format("TEMP_SET_BYTE{0}", i), TEMPCONTROL_DATA.TEMP_SETTING_BYTES[i]);
                            }
                        }

                        await Task.Delay(25);
                        profileController.SetProgress(10);

                        //VOLTAGE MANAGEMENT
                        if (VOLTCONTROL_DATA != null)
                        {
                            // As with temperature, the data bytes and setting bytes sit in one
                            // section under separate key prefixes.
                            for (int i = 0; i < VOLTCONTROL_DATA.VOLTAGE_DATA_BYTES.Length; i++)
                            {
                                eProfile.SetValue("VOLT_MANAGEMENT", String.Format("VOLT_DATA_BYTE{0}", i), VOLTCONTROL_DATA.VOLTAGE_DATA_BYTES[i]);
                            }

                            for (int i = 0; i < VOLTCONTROL_DATA.VOLT_SETTING_BYTES.Length; i++)
                            {
                                eProfile.SetValue("VOLT_MANAGEMENT", String.Format("VOLT_SET_BYTE{0}", i), VOLTCONTROL_DATA.VOLT_SETTING_BYTES[i]);
                            }
                        }

                        await Task.Delay(50);
                        profileController.SetProgress(11);

                        //INPUTS MANAGEMENT
                        if (INPUTSCONTROL_DATA != null)
                        {
                            // Each input byte is written under a zero-based INPUTS_DATA_BYTE key.
                            // Nothing is written when INPUTS_CONTROL_DATA is null.
                            for (int i = 0; i < INPUTSCONTROL_DATA.INPUT_DATA_BYTES.Length; i++)
                            {
                                eProfile.SetValue("INPUTS_MANAGEMENT", String.Format("INPUTS_DATA_BYTE{0}", i), INPUTSCONTROL_DATA.INPUT_DATA_BYTES[i]);
                            }
                        }

                        await Task.Delay(50);
                        profileController.SetProgress(12);

                        //VOUTPUTS_DATA
                        for (int i = 0; i < VOUTPUTS_DATA.Length; i++)
                        {
                            // Virtual outputs are keyed by their VOUTPUT_ID in "VU" sections, and
                            // null entries are skipped. They carry a single function ID and two
                            // timers rather than the per-output sets above.
                            if (VOUTPUTS_DATA[i] != null)
                            {
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "EX_INPUT_1", VOUTPUTS_DATA[i].EX_INPUT_1);
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "EX_INPUT_2", VOUTPUTS_DATA[i].EX_INPUT_2);
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "EX_INPUT_3", VOUTPUTS_DATA[i].EX_INPUT_3);
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "IN1_INVERTED", VOUTPUTS_DATA[i].IN1_INVERTED);
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "IN2_INVERTED", VOUTPUTS_DATA[i].IN2_INVERTED);
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "IN3_INVERTED", VOUTPUTS_DATA[i].IN3_INVERTED);
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "FUNCTION_ID", VOUTPUTS_DATA[i].FUNCTION_ID_1);
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "TIMER_1", VOUTPUTS_DATA[i].TIMER_1);
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "TIMER_2", VOUTPUTS_DATA[i].TIMER_2);

                                //NEW BYTE DATA
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "BT_BTN_1", VOUTPUTS_DATA[i].EXTENDED_DATA_BT[0]);
                                // The extended arrays need 3 entries each, read by fixed index as
                                // for physical outputs.
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "BT_BTN_2", VOUTPUTS_DATA[i].EXTENDED_DATA_BT[1]);
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "BT_BTN_3", VOUTPUTS_DATA[i].EXTENDED_DATA_BT[2]);

                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "HC_BTN_1", VOUTPUTS_DATA[i].EXTENDED_DATA_HC[0]);
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "HC_BTN_2", VOUTPUTS_DATA[i].EXTENDED_DATA_HC[1]);
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "HC_BTN_3", VOUTPUTS_DATA[i].EXTENDED_DATA_HC[2]);

                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "CANBUS_IU_1", VOUTPUTS_DATA[i].EXTENDED_DATA_CAN_IU[0]);
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "CANBUS_IU_2", VOUTPUTS_DATA[i].EXTENDED_DATA_CAN_IU[1]);
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "CANBUS_IU_3", VOUTPUTS_DATA[i].EXTENDED_DATA_CAN_IU[2]);

                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "INPUTS_BANK_SRC_1", VOUTPUTS_DATA[i].EXTENDED_DATA_IB[0]);
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "INPUTS_BANK_SRC_2", VOUTPUTS_DATA[i].EXTENDED_DATA_IB[1]);
                                eProfile.SetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "INPUTS_BANK_SRC_3", VOUTPUTS_DATA[i].EXTENDED_DATA_IB[2]);
                            }
                        }

                        await Task.Delay(50);
                        profileController.SetProgress(13);


                        //COMMUNICATION MULTIPLE DEVICES
                        if (COMCONTROL_DATA != null)
                        {
                            // Role and device ID are written only when communication data exists.
                            eProfile.SetValue("COM_MANAGEMENT", "DEVICE_ROLE", COMCONTROL_DATA.COM_ROLE_INDEX);
                            eProfile.SetValue("COM_MANAGEMENT", "DEVICE_ID", COMCONTROL_DATA.COM_SLAVE_ID);

                            // The first part's entries are numbered from INPUTS_BANK_SRC0.
                            for (int i = 0; i < COMCONTROL_DATA.INPUTS_BANK_DATA_PART1.Length; i++)
                            {
                                eProfile.SetValue("COM_MANAGEMENT", String.Format("INPUTS_BANK_SRC{0}", i), COMCONTROL_DATA.INPUTS_BANK_DATA_PART1[i]);
                            }

                            for (int i = 0; i < COMCONTROL_DATA.INPUTS_BANK_DATA_PART2.Length; i++)
                            {
                                // The second part is offset by 24, so PART2[0] is stored as
                                // INPUTS_BANK_SRC24 and PART2[1] as INPUTS_BANK_SRC25.
                                eProfile.SetValue("COM_MANAGEMENT", String.Format("INPUTS_BANK_SRC{0}", i + 24), COMCONTROL_DATA.INPUTS_BANK_DATA_PART2[i]);
                            }
                        }
                        else
                        {
                            // Without communication data the profile still gets a DEVICE_ROLE key,
                            // set to 0, and no bank keys.
                            eProfile.SetValue("COM_MANAGEMENT", "DEVICE_ROLE", 0);
                        }

                        await Task.Delay(50);
                        profileController.SetProgress(14);

                        //MOTOR CONTROL SETTINGS
                        for (int j = 0; j < 2; j++)
                        {
                            // Exactly two motor slots are checked. Index j is shifted by one, so
                            // slot 0 becomes section MOTOR_CONTROL_1.
                            if (MCONTROL_DATA[j] != null)
                            {
                                // Motor sections store only the first entry of the CAN and
                                // inputs-bank arrays, but all three BT and HC entries.
                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "FUSE_SIZE", MCONTROL_DATA[j].FUSE_SIZE);

                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "EX_INPUT_1", MCONTROL_DATA[j].EX_INPUT_1);
                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "IN1_INVERTED", MCONTROL_DATA[j].IN1_INVERTED);
                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "IN1_TOGGLE", MCONTROL_DATA[j].IN1_TOGGLE);
                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "EX_INPUT_2", MCONTROL_DATA[j].EX_INPUT_2);
                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "IN2_INVERTED", MCONTROL_DATA[j].IN2_INVERTED);

                                //the data of other timers are not needed, but used as array afterwards
                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "TIMER_1_0", MCONTROL_DATA[j].TIMER_1_0);
                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "TIMER_2_0", MCONTROL_DATA[j].TIMER_2_0);

                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "SLOW_FUSE_EN", MCONTROL_DATA[j].SLOW_FUSE);
                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "SLOW_FUSE_SIZE", MCONTROL_DATA[j].SLOW_FUSE_SIZE);
                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "SLOW_FUSE_DURATION", MCONTROL_DATA[j].SLOW_FUSE_DURATION);

                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "LED_ON", MCONTROL_DATA[j].EXTENDED_DATA_LED[0]);
                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "LED_OFF", MCONTROL_DATA[j].EXTENDED_DATA_LED[1]);

                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "BT_BTN_1", MCONTROL_DATA[j].EXTENDED_DATA_BT[0]);
                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "BT_BTN_2", MCONTROL_DATA[j].EXTENDED_DATA_BT[1]);
                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "BT_BTN_3", MCONTROL_DATA[j].EXTENDED_DATA_BT[2]);

                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "HC_BTN_1", MCONTROL_DATA[j].EXTENDED_DATA_HC[0]);
                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "HC_BTN_2", MCONTROL_DATA[j].EXTENDED_DATA_HC[1]);
                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "HC_BTN_3", MCONTROL_DATA[j].EXTENDED_DATA_HC[2]);

                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "CANBUS_IU_1", MCONTROL_DATA[j].EXTENDED_DATA_CAN_IU[0]);

                                eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), "INPUTS_BANK_SRC_1", MCONTROL_DATA[j].EXTENDED_DATA_IB[0]);

                                //PWM CONTROL OUTPUTS
                                for(int i = 0; i < MCONTROL_DATA[j].PWM_CONFIG_DATA.Count; i++)
                                {
                                    // PWM_CONFIG_DATA is read through Count and an indexer, so its
                                    // entry count decides how many PWM_CONF_BYTE keys appear,
                                    // numbered from zero.
                                    eProfile.SetValue(String.Format("MOTOR_CONTROL_{0}", j + 1), String.Format("PWM_CONF_BYTE{0}", i), MCONTROL_DATA[j].PWM_CONFIG_DATA[i]);
                                }

                            }
                        }

                        await Task.Delay(50);
                        profileController.SetProgress(15);

                        //SENSOR MODULE
                        if(SENSOR_MODULE_DATA != null)
                        {
                            // All twelve sensor slots are written whenever the module data exists,
                            // so every per-sensor array must hold at least 12 entries.
                            for (int i = 0; i < 12; i++) //12: maximum number of sensors (3 expansion modules * 4 max sensor number)
                            {
                                // Sections are numbered from one, so slot 0 becomes SENSOR_1.
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "RAD_ANALOG", SENSOR_MODULE_DATA.RAD_ANALOG_ARRAY[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "SELECTED_SENSOR_AIN", SENSOR_MODULE_DATA.AIN_SENSORS_SELINDEX[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "AIN_VOLT_SRC", SENSOR_MODULE_DATA.AIN_VOLT_SELINDEX[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "AIN_TRIG_VOLT_MIN", SENSOR_MODULE_DATA.AIN_TRIG_VOLT_MIN[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "AIN_TRIG_VOLT_MAX", SENSOR_MODULE_DATA.AIN_TRIG_VOLT_MAX[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "AIN_CURR_SRC", SENSOR_MODULE_DATA.AIN_CURR_SELINDEX[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "AIN_TRIG_CURR_MIN", SENSOR_MODULE_DATA.AIN_TRIG_CURR_MIN[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "AIN_TRIG_CURR_MAX", SENSOR_MODULE_DATA.AIN_TRIG_CURR_MAX[i]);

                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "RAD_DIGITAL", SENSOR_MODULE_DATA.RAD_DIGITAL_ARRAY[i]);
                                // Unlike the analog selection, which stores a list index, the
                                // digital selection stores the ItemID of the chosen list entry.
                                // The selected index must therefore be a valid position in
                                // DIG_SENSOR_LIST.
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "SELECTED_SENSOR_DIG", 
                                    SENSOR_MODULE_DATA.DIG_SENSOR_LIST[SENSOR_MODULE_DATA.DIG_SENSORS_SELINDEX[i]].ItemID);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "DIG_TEMP_SRC", SENSOR_MODULE_DATA.DIG_TEMP_SELINDEX[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "DIG_TRIG_TEMP_MIN", SENSOR_MODULE_DATA.DIG_TRIG_TEMP_MIN[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "DIG_TRIG_TEMP_MAX", SENSOR_MODULE_DATA.DIG_TRIG_TEMP_MAX[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "DIG_LSEN_SRC", SENSOR_MODULE_DATA.DIG_LSEN_SELINDEX[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "DIG_TRIG_LSEN_MIN", SENSOR_MODULE_DATA.DIG_TRIG_LSEN_MIN[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "DIG_TRIG_LSEN_MAX", SENSOR_MODULE_DATA.DIG_TRIG_LSEN_MAX[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "DIG_A_AXIS_SRC", SENSOR_MODULE_DATA.DIG_A_AXIS_SELINDEX[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "DIG_TRIG_ANGLE_MIN", SENSOR_MODULE_DATA.DIG_TRIG_ANGLE_MIN[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "DIG_TRIG_ANGLE_MAX", SENSOR_MODULE_DATA.DIG_TRIG_ANGLE_MAX[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "DIG_HUM_SEN_SRC", SENSOR_MODULE_DATA.DIG_HUM_SEN_SELINDEX[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "DIG_TRIG_HUM_MIN", SENSOR_MODULE_DATA.DIG_TRIG_HUM_MIN[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "DIG_TRIG_HUM_MAX", SENSOR_MODULE_DATA.DIG_TRIG_HUM_MAX[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "DIG_VOC_SRC", SENSOR_MODULE_DATA.DIG_VOC_SELINDEX[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "DIG_TRIG_VOC_MIN", SENSOR_MODULE_DATA.DIG_TRIG_VOC_MIN[i]);
                                eProfile.SetValue(string.Format("SENSOR_{0}", i + 1), "DIG_TRIG_VOC_MAX", SENSOR_MODULE_DATA.DIG_TRIG_VOC_MAX[i]);
                            }
                        }

                        await Task.Delay(50);
                        profileController.SetProgress(16);

                        //SWITCH PANEL
                        for (int i = 0; i < 4; i++) //maximum number of switch panel is 4
                        {
                            // Four panel slots are checked, and each filled one gets a
                            // SWITCH_PANEL_n section numbered from one.
                            if (SWITCH_PANEL_DATA[i] != null)
                            {
                                // Each panel has eight buttons, and all four per-button arrays
                                // need at least 8 entries.
                                for (int j = 0; j < 8; j++)
                                {
                                    eProfile.SetValue(string.Format("SWITCH_PANEL_{0}", i + 1), string.Format("B{0}_FUNC", j + 1), SWITCH_PANEL_DATA[i].SPL_BUTTONS_FUNCTION[j]);
                                    eProfile.SetValue(string.Format("SWITCH_PANEL_{0}", i + 1), string.Format("B{0}_BL_FUNC", j + 1), SWITCH_PANEL_DATA[i].SPL_B_LEDS_FUNCTION[j]);
                                    eProfile.SetValue(string.Format("SWITCH_PANEL_{0}", i + 1), string.Format("B{0}_COLOR", j + 1), SWITCH_PANEL_DATA[i].SPL_BUTTONS_COLOR[j]);
                                    eProfile.SetValue(string.Format("SWITCH_PANEL_{0}", i + 1), string.Format("B{0}_COLOR2", j + 1), SWITCH_PANEL_DATA[i].SPL_BUTTONS_COLOR2[j]);
                                }
                                // The merged-panel value is the combo-box index itself, not an ID
                                // looked up from it.
                                eProfile.SetValue(string.Format("SWITCH_PANEL_{0}", i + 1), "MERGED_ID", SWITCH_PANEL_DATA[i].PARALLEL_PANEL_CMB_IDX);
                                eProfile.SetValue(string.Format("SWITCH_PANEL_{0}", i + 1), "BUZZER_ENABLED", SWITCH_PANEL_DATA[i].IS_BUZZER_ENABLED);
                                eProfile.SetValue(string.Format("SWITCH_PANEL_{0}", i + 1), "BUZZER_TRIG_SRC", SWITCH_PANEL_DATA[i].BUZZER_TRIG_SOURCE);
                                eProfile.SetValue(string.Format("SWITCH_PANEL_{0}", i + 1), "BUZZER_BEEP_ONKEY", SWITCH_PANEL_DATA[i].BEEP_ON_KEYPRESS);
                                eProfile.SetValue(string.Format("SWITCH_PANEL_{0}", i + 1), "LIGHT_SENSOR_ENABLED", SWITCH_PANEL_DATA[i].IS_LIGHTSENSOR_ENABLED);
                            }
                        }

                        await Task.Delay(50);
                        profileController.SetProgress(17);

                        //USER ENTRIES
                        try
                        {
                            // The note currently being edited is written into userNotesFile under
                            // "parent:child" first. The reads below then see the latest text,
                            // including when the open tab is 0:0.
                            userNotesFile.SetValue("notes", String.Format("{0}:{1}", parentTabIndex, childTabIndex[parentTabIndex]), STATUS_PAGE.tbNotes.Text);
                            // Notes are keyed by tab position. "0:0" is the status page, and "1:i"
                            // and "2:i" are the peripheral and advanced tabs. A missing key
                            // returns the empty default, so every tab still gets a key.
                            String userText = userNotesFile.GetValue("notes", "0:0", "");
                            eProfile.SetValue("notes","0:0", userText);

                            profileController.SetProgress(18);
                            await Task.Delay(100);

                            // The progress value climbs by one per peripheral tab from 19. Five
                            // tabs would show 19 to 23.
                            for (int i = 0; i < tcPeripheralsContent.Items.Count; i++)
                            {
                                userText = userNotesFile.GetValue("notes", String.Format("1:{0}", i), "");
                                eProfile.SetValue("notes", String.Format("1:{0}", i), userText);

                                profileController.SetProgress(19 + i);
                                await Task.Delay(100);
                            }

                            // Advanced tabs continue from 30, so three tabs show 30 to 32.
                            for (int i = 0; i < tcAdvancedContent.Items.Count; i++)
                            {
                                userText = userNotesFile.GetValue("notes", String.Format("2:{0}", i), "");
                                eProfile.SetValue("notes", String.Format("2:{0}", i), userText);

                                profileController.SetProgress(30 + i);
                                await Task.Delay(100);
                            }

                            // The notes store takes the same path as the profile, so both carry
                            // the chosen file name from now on.
                            userNotesFile.Name = saveDialog.FileName;
                            STATUS_DATA.ACTIVE_PROFILE_NAME = System.IO.Path.GetFileName(saveDialog.FileName); //using it to print the report
                        }
                        catch (Exception)
                        { throw; }
                        


                        // Jumping to Maximum fills the bar whatever value the note loops last
                        // reached.
                        profileController.SetProgress(profileController.Maximum);
                        await Task.Delay(500);
                        // The field is set to null only after closing, so the catch below can tell
                        // whether a dialog is still open.
                        await profileController.CloseAsync();
                        profileController = null;

                        // The close-after-saving request runs only after a save with no exception.
                        // The catch path resets it instead.
                        if (closeAfterProcessing)
                        {
                            closeThisApplication();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The null check avoids closing twice when the failure happens after the
                        // dialog was already closed and cleared.
                        if (profileController != null)
                        {
                            await profileController.CloseAsync();
                            profileController = null;
                        }

                        // Only the exception message is shown, under a localized title. The
                        // exception is not rethrown, so the failure ends here.
                        await DialogManager.ShowMessageAsync(this,
                            (String)TryFindResource("msgExceptionOccured"),
                            ex.Message);

                        // Clearing the flag drops any pending request to close after saving. After
                        // a failed save the window stays open with the error shown.
                        closeAfterProcessing = false;
                    }
                }
            }
        }
    } 
