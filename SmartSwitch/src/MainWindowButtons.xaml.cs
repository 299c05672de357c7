/*
 * Loads a saved device profile chosen by the user into the window's in-memory configuration
 * objects, as part of the main window class. The click handler opens a file dialog and points the
 * shared eProfile reader at the chosen file. It reads the VER, FIRMWARE and HW_FAMILY header
 * entries to choose between a current format (VER 2 or higher) and a legacy format that uses other
 * section and key names. Hardware-family and firmware checks against the device state can stop the
 * load or ask the user first. An accepted load walks a fixed sequence of sections under a progress
 * dialog held in the profileController field, copying values into the shared *_DATA objects, then
 * reads notes from the same file through userNotesFile; errors close the dialog, show a message
 * and clear closeAfterProcessing.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.Resources;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using MahApps.Metro.Controls.Dialogs;


namespace Smart_Switch
{
    public partial class MainWindow
    {

        /// <summary>
        /// Handles the open-profile button. It is async void, so it returns to the dispatcher at
        /// the first await while the dialogs and paced loading keep running on the UI thread. It
        /// catches its own exceptions so none escape the event handler. Every value it loads is
        /// written straight into shared window state (STATUS_DATA, OUTPUTS_DATA, the control data
        /// objects and others), so a load that fails midway leaves the sections already read
        /// applied and the later ones untouched.
        /// </summary>
        private async void btnOpenProfile_Click(object sender, RoutedEventArgs e)
        {
            // The file dialog is created fresh on each click, so the last chosen folder or file is
            // not kept in this handler between calls.
            OpenFileDialog openDialog = new OpenFileDialog();
            // The first filter entry limits the list to .epf profile files; the second lets the
            // user pick a file with any extension, which is then parsed the same way.
            openDialog.Filter = "Elcentral Profiles|*.epf|All files|*.*";
            // ShowDialog returns a nullable bool, and only an explicit true (the user confirmed a
            // file) starts the load; cancelling or closing the dialog gives false or null and the
            // handler does nothing.
            if (openDialog.ShowDialog() == true)
            {
                // This outer try covers everything up to the progress dialog: reading the header,
                // the compatibility dialogs and the resource lookups. The inner try blocks handle
                // failures during the actual section loading on their own, so exceptions reaching
                // this catch come from the early steps or from the inner catch blocks' own awaits.
                try
                {
                    // Setting Name on the shared profile reader retargets every later GetValue,
                    // HasEntry and HasSection call in this handler to the selected file. The field
                    // is shared with the rest of the window, so after this line the reader stays
                    // pointed at this file even if loading is refused or fails.
                    eProfile.Name = openDialog.FileName;
                    // VER picks the format branch below. The -1 default marks a file with no VER
                    // entry, and such files fall into the legacy branch together with VER 0 and 1.
                    int eVer = eProfile.GetValue("Elcentral_Profile", "VER", -1);
                    // FIRMWARE defaults to null when absent. Null skips the firmware-mismatch
                    // prompt below, and the same string is later taken apart by character position
                    // to seed firmware version numbers when no device is connected.
                    string eFirmware = eProfile.GetValue("Elcentral_Profile", "FIRMWARE", null);
                    // HW_FAMILY defaults to -1 when missing. Each family comparison below first
                    // tests for -1, so a profile without this entry skips both family-mismatch
                    // checks and the offline device-property setup.
                    int eHwFamily = eProfile.GetValue("Elcentral_Profile", "HW_FAMILY", -1);
                    // Starting at Affirmative means a current-format profile that passes every
                    // compatibility check loads with no confirmation prompt; only the mismatch
                    // branches below change this value.
                    MessageDialogResult dResult = MessageDialogResult.Affirmative;
                    // Button captions come from FindResource, which throws when a key is missing
                    // from the window's resources. That exception lands in the outer catch before
                    // any profile data is applied.
                    var dialogSettings = new MetroDialogSettings()
                    {
                        AffirmativeButtonText = (string)FindResource("msgAffirmative"),
                        NegativeButtonText = (string)FindResource("msgNegative"),
                    };
                    string content = null;
                    string title = null;
                    // Current-format path for VER 2 and above; the -1 test is also covered by the
                    // >= 2 comparison. Everything else (missing VER, 0 or 1) goes to the legacy
                    // branch further down, which always asks the user before loading and reads
                    // older key names.
                    if (eVer != -1 && eVer >= 2)
                    {
                        // Family gate, first direction: a device family of 0x33 or higher combined
                        // with a profile family of 0x32 or lower. Example: device 0x40, profile
                        // 0x20 gives a refusal. The user only sees an OK-style message, and
                        // dResult is forced to Negative, so nothing from the file is applied.
                        if (eHwFamily != -1 && DEVICE_PROPERTIES.HW_FAMILY_ID >= 0x33 && eHwFamily <= 0x32)
                        {
                            content = (string)FindResource(String.Format("msgContent{0}", 9));
                            title = (string)FindResource(String.Format("msgTitle{0}", 9));
                            await DialogManager.ShowMessageAsync(this, title, content, MessageDialogStyle.Affirmative);
                            dResult = MessageDialogResult.Negative;
                        }
                        else if (eHwFamily != -1 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 0x32 && eHwFamily >= 0x33)
                        {
                            // Family gate, opposite direction: a device family of 0x32 or lower
                            // with a profile family of 0x33 or higher, for example device 0x16 and
                            // profile 0x65. As above, the message allows only acknowledgement, and
                            // the forced Negative result skips the entire load.
                            content = (string)FindResource(String.Format("msgContent{0}", 10));
                            title = (string)FindResource(String.Format("msgTitle{0}", 10));
                            await DialogManager.ShowMessageAsync(this, title, content, MessageDialogStyle.Affirmative);
                            dResult = MessageDialogResult.Negative;
                        }
                        else if (eFirmware != null && !eFirmware.Contains(STATUS_DATA.FIRMWARE))
                        {
                            // Reached only when neither family gate matched. The profile's
                            // firmware string must contain the device's firmware string; otherwise
                            // the user is asked whether to continue. Example: a profile value of
                            // "3.1.4" containing a device value of "3.1.4" passes silently, while
                            // a device value of "3.2.0" triggers the question.
                            content = (string)FindResource(String.Format("msgContent{0}", 8));
                            title = (string)FindResource(String.Format("msgTitle{0}", 8));
                            // With the two-button style the user's choice becomes dResult, so
                            // answering No here skips the whole load in the same way as the family
                            // refusals.
                            dResult = await DialogManager.ShowMessageAsync(this, title, content, MessageDialogStyle.AffirmativeAndNegative, dialogSettings);
                        }

                        // Loading runs only when no check changed the initial Affirmative, or when
                        // the user confirmed the firmware prompt. Both family refusals set
                        // Negative and so never enter this block.
                        if (dResult == MessageDialogResult.Affirmative)
                        {
                            // Offline seeding: when no device is connected and the profile names a
                            // hardware family, the device properties are filled in from the
                            // profile so the rest of the window can act as if that hardware were
                            // attached. When a device is connected, its own reported properties
                            // are kept.
                            if (eHwFamily != -1 && !_connected)
                            {
                                // The firmware string is read by fixed character positions: index
                                // 0 gives the major number, and indexes 2 and 4 give the two minor
                                // digits. Subtracting '0' turns a digit character into its value.
                                // Example: "3.1.4" gives major 3 and minor 1*10+4 = 14. The string
                                // needs at least five characters for this to work, or indexing
                                // throws into the inner-free path and is caught by the outer
                                // catch.
                                DEVICE_PROPERTIES.FW_VER_MAJ = (eFirmware[0] - '0');
                                DEVICE_PROPERTIES.FW_VER_MIN = (eFirmware[2] - '0') * 10 + (eFirmware[4] - '0');

                                // Onboard features are derived from family ranges. Families
                                // 0x16–0x17, or 0x65 and above, get CAN and BT; of those, only
                                // 0x65 and above also get LEDs. Every other family gets all four
                                // features off, and LCD is set false in both branches. Example:
                                // 0x70 gives CAN, BT and LEDs on with LCD off; 0x16 gives CAN and
                                // BT on with LEDs off.
                                if ((eHwFamily >= 0x16 && eHwFamily <= 0x17) || eHwFamily >= 0x65)
                                {
                                    DEVICE_PROPERTIES.ON_BOARD_CAN = true;
                                    DEVICE_PROPERTIES.ON_BOARD_BT = true;
                                    DEVICE_PROPERTIES.ON_BOARD_LCD = false;
                                    if (eHwFamily >= 0x65)
                                    {
                                        DEVICE_PROPERTIES.ON_BOARD_LEDS = true;
                                    }
                                    else
                                    {
                                        DEVICE_PROPERTIES.ON_BOARD_LEDS = false;
                                    }
                                }
                                else
                                {
                                    DEVICE_PROPERTIES.ON_BOARD_CAN = false;
                                    DEVICE_PROPERTIES.ON_BOARD_BT = false;
                                    DEVICE_PROPERTIES.ON_BOARD_LCD = false;
                                    DEVICE_PROPERTIES.ON_BOARD_LEDS = false;
                                }
                                // The family ID is stored only after the feature flags are set, so
                                // whatever updateHwFamilyID does sees flags that already match the
                                // new family. The cast to byte keeps only the low 8 bits of the
                                // int read from the file.
                                updateHwFamilyID((byte)eHwFamily);
                            }


                            // The progress dialog opens and closes without animation, so the fixed
                            // delays below control what the user sees. The Cancel caption uses
                            // TryFindResource, which returns null instead of throwing when the key
                            // is missing.
                            var progressDialogSettings = new MetroDialogSettings()
                            {
                                NegativeButtonText = (string)TryFindResource("msgCancel"),
                                AnimateShow = false,
                                AnimateHide = false,
                            };

                            title = (string)TryFindResource("msgTitle29");
                            content = (string)TryFindResource("msgContent29");
                            // The controller goes into the profileController field, not a local
                            // variable, so the catch block below can tell whether a dialog is
                            // still open (non-null) and close it. It is set back to null after
                            // every close.
                            profileController = await DialogManager.ShowProgressAsync(this, title, content, false, progressDialogSettings);
                            // The bar starts indeterminate and switches to determinate at the
                            // first SetProgress call. The range 0–20 is wider than the 16 steps
                            // reported below; the final step jumps straight to Maximum.
                            profileController.SetIndeterminate();
                            profileController.SetCancelable(true);
                            profileController.Minimum = 0;
                            profileController.Maximum = 20;

                            // From here on, each numbered step reads one area of the profile and
                            // awaits a short delay before reporting progress. Because WPF awaits
                            // resume on the UI thread, the UI stays responsive between steps and
                            // all shared objects are still written from that one thread.
                            try
                            {
                                // The one-second wait before the first step, and the 100 ms waits
                                // between steps, only pace the progress display; no profile data
                                // depends on them.
                                await Task.Delay(1000);
                                profileController.SetProgress(1);
                                // The unit name is replaced only when the UNIT_ID key exists. The
                                // current name is also passed as the default, so a missing key
                                // leaves the name unchanged either way.
                                if (eProfile.HasEntry("Elcentral_Profile", "UNIT_ID"))
                                {
                                    STATUS_DATA.UNIT_FRIENDLY_NAME = eProfile.GetValue("Elcentral_Profile", "UNIT_ID", STATUS_DATA.UNIT_FRIENDLY_NAME);
                                }
                                await Task.Delay(100);
                                profileController.SetProgress(2);
                                // Restart settings load only when the section exists, and each key
                                // falls back to the current value. A partially filled section
                                // therefore changes only the keys it contains.
                                if (eProfile.HasSection("Restart_Data"))
                                {
                                    STATUS_DATA.RESTART_INPUT = (byte)eProfile.GetValue("Restart_Data", "EX_INPUT", STATUS_DATA.RESTART_INPUT);
                                    STATUS_DATA.RESTART_CLICKS = (byte)eProfile.GetValue("Restart_Data", "CLICKS", STATUS_DATA.RESTART_CLICKS);
                                    STATUS_DATA.RESTART_DURATION = (byte)eProfile.GetValue("Restart_Data", "DURATION", STATUS_DATA.RESTART_DURATION);
                                }
                                await Task.Delay(100);
                                profileController.SetProgress(3);
                                // Global voltage limits go into the 24 V or the 12 V pair
                                // depending on the profile's family. A family above 0x96 picks 24
                                // V, and everything else, including a missing entry read as 0,
                                // picks 12 V. Example: family 0x99 writes MIN/MAX_VOLTAGE_24V,
                                // family 0x33 writes the 12 V pair.
                                if (eProfile.HasSection("Global_V_Limit"))
                                {
                                    // Any exception while reading the limits is swallowed here, so
                                    // a bad entry leaves both voltage pairs as they were and
                                    // loading continues with the next step instead of aborting.
                                    try
                                    {
                                        if ((byte)eProfile.GetValue("Elcentral_Profile", "HW_FAMILY", 0) > 0x96)
                                        {
                                            STATUS_DATA.MIN_VOLTAGE_24V = (byte)eProfile.GetValue("Global_V_Limit", "Min", STATUS_DATA.MIN_VOLTAGE_24V);
                                            STATUS_DATA.MAX_VOLTAGE_24V = (byte)eProfile.GetValue("Global_V_Limit", "Max", STATUS_DATA.MAX_VOLTAGE_24V);
                                        }
                                        else
                                        {
                                            STATUS_DATA.MIN_VOLTAGE_12V = (byte)eProfile.GetValue("Global_V_Limit", "Min", STATUS_DATA.MIN_VOLTAGE_12V);
                                            STATUS_DATA.MAX_VOLTAGE_12V = (byte)eProfile.GetValue("Global_V_Limit", "Max", STATUS_DATA.MAX_VOLTAGE_12V);
                                        }
                                    }
                                    catch { }
                                }
                                await Task.Delay(100);
                                profileController.SetProgress(4);
                                // Hand-controller settings load only when the section exists and
                                // the hand-controller object has been created. Brightness type
                                // defaults to 0 and brightness level to 30 when their keys are
                                // missing, so the current values are not kept for these two.
                                if (eProfile.HasSection("HAND_CTRL") && HCONTROL_DATA != null)
                                {
                                    HCONTROL_DATA.CMB_BRIGHTNESS_TYPE = (byte)eProfile.GetValue("HAND_CTRL", "BR_TYPE", 0);
                                    HCONTROL_DATA.BRIGHTNESS_LEVEL_NUD = (byte)eProfile.GetValue("HAND_CTRL", "BR_LEVEL", 30);
                                    // TRICKLE_DOWN is cleared first and raised again only on the
                                    // last pass of the loop. Buttons 1 to 14 are therefore written
                                    // with the flag false, and button 15 with it true.
                                    HCONTROL_DATA.TRICKLE_DOWN = false;
                                    for (int i = 0; i < 15; i++)
                                    {
                                        if (i == 14)
                                        {
                                            HCONTROL_DATA.TRICKLE_DOWN = true;
                                        }
                                        // Profile keys number buttons from 1 while the arrays are
                                        // zero-based, so array slot i reads key B{i+1}_...
                                        // Example: i = 0 reads B1_FUNC and i = 14 reads B15_FUNC.
                                        // Missing keys write 0 rather than keeping the current
                                        // value.
                                        HCONTROL_DATA.HC_BUTTONS_FUNCTION[i] = (byte)eProfile.GetValue("HAND_CTRL", String.Format("B{0}_FUNC", i + 1), 0);
                                        // Only the first eight buttons (i from 0 to 7) have a
                                        // backlight-function entry. Buttons 9 to 15 keep whatever
                                        // HC_B_LEDS_FUNCTION already holds, and that array is
                                        // never indexed past 7 here.
                                        if (i <= 7)
                                        {
                                            HCONTROL_DATA.HC_B_LEDS_FUNCTION[i] = (byte)eProfile.GetValue("HAND_CTRL", String.Format("B{0}_BL_FUNC", i + 1), 0);
                                        }
                                        HCONTROL_DATA.HC_BUTTONS_COLOR[i] = (byte)eProfile.GetValue("HAND_CTRL", String.Format("B{0}_COLOR", i + 1), 0);
                                        HCONTROL_DATA.HC_BUTTONS_COLOR2[i] = (byte)eProfile.GetValue("HAND_CTRL", String.Format("B{0}_COLOR2", i + 1), 0);
                                    }

                                }
                                await Task.Delay(100);
                                profileController.SetProgress(5);
                                // BLE controller settings follow the same pattern as the hand
                                // controller: a section-and-null gate, TRICKLE_DOWN cleared at the
                                // start, and missing keys writing fixed defaults (0 for the button
                                // type, symbols and colors; literal fallbacks for name and
                                // password) instead of the current values.
                                if (eProfile.HasSection("BLE_CTRL") && BCONTROL_DATA != null)
                                {
                                    BCONTROL_DATA.TRICKLE_DOWN = false;
                                    BCONTROL_DATA.BUTTONS_FUNCTION_BYTE = (byte)eProfile.GetValue("BLE_CTRL", "BUTTONS_TYPE", 0);
                                    BCONTROL_DATA.BLE_NAME = eProfile.GetValue("BLE_CTRL", "BLE_NAME", "SYSTEM-1");
                                    BCONTROL_DATA.BLE_PASS = eProfile.GetValue("BLE_CTRL", "BLE_PASS", "123456");
                                    // Eight BLE buttons, keys numbered B1 to B8. TRICKLE_DOWN is
                                    // raised just before the eighth button (i == 7) is written, in
                                    // the same way as the 15-button hand-controller loop.
                                    for(int i =0; i<8; i++)
                                    {
                                        if (i == 7)
                                        {
                                            BCONTROL_DATA.TRICKLE_DOWN = true;
                                        }
                                        BCONTROL_DATA.BLE_BTN_SYMBOLS[i] = (byte)eProfile.GetValue("BLE_CTRL", String.Format("B{0}_SYMBOL", i+1), 0);
                                        BCONTROL_DATA.BT_BUTTONS_COLOR[i] = (byte)eProfile.GetValue("BLE_CTRL", String.Format("B{0}_COLOR", i + 1), 0);
                                    }
                                }
                                await Task.Delay(100);
                                profileController.SetProgress(6);
                                // Each CAN-bus interface unit has its own section, numbered from 0
                                // (CANBUS_IU_CONTROL0, CANBUS_IU_CONTROL1, ...), unlike the
                                // 1-based switch-panel and motor sections. Units with no section
                                // in the file, or with no object, are left alone.
                                for (int i = 0; i < CANBUS_IU_DATA.Length; i++)
                                {
                                    if (eProfile.HasSection(String.Format("CANBUS_IU_CONTROL{0}", i)) && CANBUS_IU_DATA[i] != null)
                                    {
                                        // The new bytes go into a separate array sized from the
                                        // existing DATA_BYTES. It is assigned in one step after
                                        // every key is read, so the unit's data is replaced by one
                                        // full array, not altered byte by byte. Missing
                                        // DATASET_BYTE{a} keys keep their old byte.
                                        byte[] bytes = new byte[CANBUS_IU_DATA[i].DATA_BYTES.Length];
                                        for (int a = 0; a < CANBUS_IU_DATA[i].DATA_BYTES.Length; a++)
                                        {
                                            bytes[a] = (byte)eProfile.GetValue(String.Format("CANBUS_IU_CONTROL{0}", i), String.Format("DATASET_BYTE{0}", a), CANBUS_IU_DATA[i].DATA_BYTES[a]);
                                        }
                                        CANBUS_IU_DATA[i].DATA_BYTES = bytes;
                                        // TRICKLE_DOWN is set only after the whole byte array has
                                        // been assigned, and only for units whose section was
                                        // found.
                                        CANBUS_IU_DATA[i].TRICKLE_DOWN = true;
                                    }
                                }
                                await Task.Delay(100);
                                profileController.SetProgress(7);
                                // Each existing switch-panel object reads section
                                // SWITCH_PANEL_{p+1}, so index 0 maps to SWITCH_PANEL_1. There is
                                // no HasSection test: a panel whose section is missing still runs
                                // through the block, but every key falls back to the panel's
                                // current value, so only the flags and the refresh call below have
                                // any effect.
                                for (int p = 0; p < SWITCH_PANEL_DATA.Length; p++)
                                {
                                    if (SWITCH_PANEL_DATA[p] != null)
                                    {
                                        // OWNER is set to 1 before the edits and back to -1
                                        // afterwards, and IS_VALUE_CHANGED is raised last. The
                                        // same bracket is used for outputs, inputs, virtual
                                        // outputs, motor controllers and sensors, so a new loaded
                                        // field should go inside the bracket.
                                        SWITCH_PANEL_DATA[p].OWNER = 1;
                                        // Eight buttons per panel, with keys B1 to B8. Function,
                                        // backlight function and both colours all default to the
                                        // panel's current values, unlike the hand-controller loop,
                                        // which writes 0 for missing keys.
                                        for (int i = 0; i < 8; i++)
                                        {
                                            SWITCH_PANEL_DATA[p].SPL_BUTTONS_FUNCTION[i] = (byte)eProfile.GetValue(String.Format("SWITCH_PANEL_{0}", p+1), String.Format("B{0}_FUNC", i + 1), SWITCH_PANEL_DATA[p].SPL_BUTTONS_FUNCTION[i]);

                                            SWITCH_PANEL_DATA[p].SPL_B_LEDS_FUNCTION[i] = (byte)eProfile.GetValue(String.Format("SWITCH_PANEL_{0}", p+1), String.Format("B{0}_BL_FUNC", i + 1), SWITCH_PANEL_DATA[p].SPL_B_LEDS_FUNCTION[i]);


                                            SWITCH_PANEL_DATA[p].SPL_BUTTONS_COLOR[i] = (byte)eProfile.GetValue(String.Format("SWITCH_PANEL_{0}", p+1), String.Format("B{0}_COLOR", i + 1), SWITCH_PANEL_DATA[p].SPL_BUTTONS_COLOR[i]);


                                            SWITCH_PANEL_DATA[p].SPL_BUTTONS_COLOR2[i] = (byte)eProfile.GetValue(String.Format("SWITCH_PANEL_{0}", p+1), String.Format("B{0}_COLOR2", i + 1), SWITCH_PANEL_DATA[p].SPL_BUTTONS_COLOR2[i]);


                                        }
                                        // MERGED_ID fills PARALLEL_PANEL_CMB_IDX. The buzzer and
                                        // light-sensor flags are read with their current values as
                                        // defaults and without a byte cast, unlike the numeric
                                        // entries above.
                                        SWITCH_PANEL_DATA[p].PARALLEL_PANEL_CMB_IDX = (byte)eProfile.GetValue(String.Format("SWITCH_PANEL_{0}", p+1), "MERGED_ID", SWITCH_PANEL_DATA[p].PARALLEL_PANEL_CMB_IDX);
                                        SWITCH_PANEL_DATA[p].IS_BUZZER_ENABLED = eProfile.GetValue(String.Format("SWITCH_PANEL_{0}", p+1), "BUZZER_ENABLED", SWITCH_PANEL_DATA[p].IS_BUZZER_ENABLED);
                                        SWITCH_PANEL_DATA[p].BUZZER_TRIG_SOURCE = (byte)eProfile.GetValue(String.Format("SWITCH_PANEL_{0}", p+1), "BUZZER_TRIG_SRC", SWITCH_PANEL_DATA[p].BUZZER_TRIG_SOURCE);
                                        SWITCH_PANEL_DATA[p].BEEP_ON_KEYPRESS = eProfile.GetValue(String.Format("SWITCH_PANEL_{0}", p+1), "BUZZER_BEEP_ONKEY", SWITCH_PANEL_DATA[p].BEEP_ON_KEYPRESS);
                                        SWITCH_PANEL_DATA[p].IS_LIGHTSENSOR_ENABLED = eProfile.GetValue(String.Format("SWITCH_PANEL_{0}", p+1), "LIGHT_SENSOR_ENABLED", SWITCH_PANEL_DATA[p].IS_LIGHTSENSOR_ENABLED);
                                        SWITCH_PANEL_DATA[p].OWNER = -1;
                                        SWITCH_PANEL_DATA[p].IS_VALUE_CHANGED = true;
                                        // The hand-controller button lists on child views are
                                        // refreshed once per loaded panel, inside the loop. With
                                        // several panels present this call runs several times
                                        // during one load.
                                        update_HC_button_list_on_childs();
                                    }
                                }
                                await Task.Delay(100);
                                profileController.SetProgress(8);
                                // Exactly eight physical outputs are walked (indexes 0 to 7)
                                // without a null check on OUTPUTS_DATA[i]. Each one's section is
                                // named from its OUTPUT_ID, not from the loop index. Example: an
                                // output with ID 3 reads section "U3" whatever its position in the
                                // array.
                                for (int i = 0; i <= 7; i++)
                                {
                                    if (eProfile.HasSection(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID)))
                                    {
                                        OUTPUTS_DATA[i].OWNER = 1;
                                        OUTPUTS_DATA[i].FRIENDLY_NAME = eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "FNAME", OUTPUTS_DATA[i].FRIENDLY_NAME);
                                        OUTPUTS_DATA[i].MIN_VOLTAGE = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "UVD_MIN", OUTPUTS_DATA[i].MIN_VOLTAGE);
                                        OUTPUTS_DATA[i].MAX_VOLTAGE = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "UVD_MAX", OUTPUTS_DATA[i].MAX_VOLTAGE);


                                        // For each even-index output that has a section, the next
                                        // output's fuse size is set to 0 under its own OWNER
                                        // bracket. Example: loading index 2 zeroes index 3's fuse;
                                        // if index 3 has its own section, its fuse is read again
                                        // later in the loop, otherwise it stays 0. The try
                                        // swallows a failure when i + 1 has no usable entry.
                                        if (i % 2 == 0)
                                        {
                                            try
                                            {
                                                //U2
                                                OUTPUTS_DATA[i + 1].OWNER = 1;
                                                OUTPUTS_DATA[i + 1].FUSE_SIZE = 0;
                                                OUTPUTS_DATA[i + 1].OWNER = -1;
                                            }
                                            catch { }
                                        }
                                        // Profiles newer than VER 2 store the fuse size directly.
                                        // VER 2 profiles store an older code that is converted
                                        // below according to the profile's family; for any code
                                        // not listed, FUSE_SIZE stays as it was. Because the
                                        // current FUSE_SIZE is also the default, a missing FUSE
                                        // key is itself run through the conversion.
                                        if (eVer > 2)
                                        {
                                            OUTPUTS_DATA[i].FUSE_SIZE = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "FUSE", OUTPUTS_DATA[i].FUSE_SIZE);
                                        }
                                        else
                                        {
                                            // Code conversion for families 0x33 and above: 0→2,
                                            // 1→4, 2→6, 3→8, 4→9, 5→10. Example: a VER 2 profile
                                            // with family 0x40 and FUSE=3 loads FUSE_SIZE 8;
                                            // FUSE=7 matches no case and keeps the output's
                                            // previous size.
                                            if (eHwFamily >= 0x33)
                                            {
                                                switch ((byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "FUSE", OUTPUTS_DATA[i].FUSE_SIZE))
                                                {
                                                    case 0: OUTPUTS_DATA[i].FUSE_SIZE = 2; break;
                                                    case 1: OUTPUTS_DATA[i].FUSE_SIZE = 4; break;
                                                    case 2: OUTPUTS_DATA[i].FUSE_SIZE = 6; break;
                                                    case 3: OUTPUTS_DATA[i].FUSE_SIZE = 8; break;
                                                    case 4: OUTPUTS_DATA[i].FUSE_SIZE = 9; break;
                                                    case 5: OUTPUTS_DATA[i].FUSE_SIZE = 10; break;
                                                }
                                            }
                                            else if (eHwFamily > 0x14 && eHwFamily < 0x19)
                                            {
                                                // Code conversion for families 0x15 to 0x18 only:
                                                // 0→1, 1→3, 3→5, and code 2 is not mapped. Example:
                                                // family 0x16 and FUSE=1 gives 3. VER 2 families
                                                // outside both ranges get no fuse update at all.
                                                switch ((byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "FUSE", OUTPUTS_DATA[i].FUSE_SIZE))
                                                {
                                                    case 0: OUTPUTS_DATA[i].FUSE_SIZE = 1; break;
                                                    case 1: OUTPUTS_DATA[i].FUSE_SIZE = 3; break;
                                                    case 3: OUTPUTS_DATA[i].FUSE_SIZE = 5; break;
                                                }

                                            }
                                        }

                                        // Input sources, inversion flags, function IDs and the six
                                        // timers all fall back to the output's current value. The
                                        // file's FUNCTION_ID key fills FUNCTION_ID_1, while the
                                        // second and third use keys ending in _2 and _3.
                                        OUTPUTS_DATA[i].EX_INPUT_1 = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "EX_INPUT_1", OUTPUTS_DATA[i].EX_INPUT_1);
                                        OUTPUTS_DATA[i].EX_INPUT_2 = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "EX_INPUT_2", OUTPUTS_DATA[i].EX_INPUT_2);
                                        OUTPUTS_DATA[i].EX_INPUT_3 = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "EX_INPUT_3", OUTPUTS_DATA[i].EX_INPUT_3);
                                        OUTPUTS_DATA[i].IN1_INVERTED = eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "IN1_INVERTED", OUTPUTS_DATA[i].IN1_INVERTED);
                                        OUTPUTS_DATA[i].IN2_INVERTED = eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "IN2_INVERTED", OUTPUTS_DATA[i].IN2_INVERTED);
                                        OUTPUTS_DATA[i].IN3_INVERTED = eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "IN3_INVERTED", OUTPUTS_DATA[i].IN3_INVERTED);
                                        OUTPUTS_DATA[i].FUNCTION_ID_1 = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "FUNCTION_ID", OUTPUTS_DATA[i].FUNCTION_ID_1);
                                        OUTPUTS_DATA[i].FUNCTION_ID_2 = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "FUNCTION_ID_2", OUTPUTS_DATA[i].FUNCTION_ID_2);
                                        OUTPUTS_DATA[i].FUNCTION_ID_3 = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "FUNCTION_ID_3", OUTPUTS_DATA[i].FUNCTION_ID_3);
                                        OUTPUTS_DATA[i].TIMER_1_0 = (uint)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "TIMER_1_0", OUTPUTS_DATA[i].TIMER_1_0);
                                        OUTPUTS_DATA[i].TIMER_2_0 = (uint)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "TIMER_2_0", OUTPUTS_DATA[i].TIMER_2_0);
                                        OUTPUTS_DATA[i].TIMER_1_1 = (uint)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "TIMER_1_1", OUTPUTS_DATA[i].TIMER_1_1);
                                        OUTPUTS_DATA[i].TIMER_2_1 = (uint)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "TIMER_2_1", OUTPUTS_DATA[i].TIMER_2_1);
                                        OUTPUTS_DATA[i].TIMER_1_2 = (uint)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "TIMER_1_2", OUTPUTS_DATA[i].TIMER_1_2);
                                        OUTPUTS_DATA[i].TIMER_2_2 = (uint)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "TIMER_2_2", OUTPUTS_DATA[i].TIMER_2_2);
                                        // From here on, every output entry defaults to 0 instead
                                        // of the current value: slow-fuse settings, polarity (key
                                        // EN_NEG_POLARIT), fades and every extended array. An
                                        // output section missing any of these keys therefore gets
                                        // that setting cleared.
                                        OUTPUTS_DATA[i].SLOW_FUSE = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "SLOW_FUSE_EN", 0);
                                        OUTPUTS_DATA[i].SLOW_FUSE_SIZE = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "SLOW_FUSE_SIZE", 0);
                                        OUTPUTS_DATA[i].SLOW_FUSE_DURATION = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "SLOW_FUSE_DURATION", 0);
                                        OUTPUTS_DATA[i].NEG_POLARITY = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "EN_NEG_POLARIT", 0);
                                        // The extended arrays take their slots from numbered keys:
                                        // LED_ON and LED_OFF go to LED slots 0 and 1, and the
                                        // _1/_2/_3 keys for BT, hand controller, CAN-bus unit and
                                        // inputs bank go to slots 0 to 2.
                                        OUTPUTS_DATA[i].EXTENDED_DATA_LED[0] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "LED_ON", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_LED[1] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "LED_OFF", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_BT[0] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "BT_BTN_1", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_BT[1] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "BT_BTN_2", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_BT[2] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "BT_BTN_3", 0);

                                        OUTPUTS_DATA[i].EXTENDED_DATA_HC[0] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "HC_BTN_1", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_HC[1] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "HC_BTN_2", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_HC[2] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "HC_BTN_3", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_CAN_IU[0] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "CANBUS_IU_1", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_CAN_IU[1] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "CANBUS_IU_2", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_CAN_IU[2] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "CANBUS_IU_3", 0);

                                        OUTPUTS_DATA[i].EXTENDED_DATA_IB[0] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "INPUTS_BANK_SRC_1", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_IB[1] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "INPUTS_BANK_SRC_2", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_IB[2] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "INPUTS_BANK_SRC_3", 0);

                                        OUTPUTS_DATA[i].FADE_IN_LEVEL = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "FADE_IN_VAL", 0);
                                        OUTPUTS_DATA[i].FADE_OUT_LEVEL = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "FADE_OUT_VAL", 0);
                                        // All three change flags are raised before OWNER is
                                        // released, so the normal, extended and second extended
                                        // data groups all count as changed for every output loaded
                                        // from the file.
                                        OUTPUTS_DATA[i].IS_VALUE_CHANGED = true;
                                        OUTPUTS_DATA[i].IS_EXT_VALUE_CHANGED = true;
                                        OUTPUTS_DATA[i].IS_EXT2_VALUE_CHANGED = true;
                                        OUTPUTS_DATA[i].OWNER = -1;
                                        // A 10 ms pause after each loaded output spreads the
                                        // updates across dispatcher turns; outputs without a
                                        // section skip it.
                                        await Task.Delay(10);
                                    }
                                }
                                await Task.Delay(100);
                                profileController.SetProgress(9);
                                // Power-management bytes load only when the section exists. As
                                // with the CAN-bus units, a new array the size of the current one
                                // is filled (missing PM_DATA_BYTE{i} keys keep their old byte) and
                                // assigned in one step.
                                if (eProfile.HasSection("PWR_MANAGEMENT"))
                                {
                                    byte[] bytes = new byte[PWRCONTROL_DATA.PM_DATA_BYTES.Length];
                                    for (int i = 0; i < PWRCONTROL_DATA.PM_DATA_BYTES.Length; i++)
                                    {
                                        bytes[i] = (byte)eProfile.GetValue("PWR_MANAGEMENT", String.Format("PM_DATA_BYTE{0}", i), PWRCONTROL_DATA.PM_DATA_BYTES[i]);
                                    }
                                    PWRCONTROL_DATA.PM_DATA_BYTES = bytes;
                                }
                                await Task.Delay(100);
                                profileController.SetProgress(10);
                                // Temperature management reads two arrays, then applies them
                                // channel by channel through SET_PARAMETERS. The values array is
                                // sized from TEMP_DATA_INT16 and the settings array from
                                // TEMP_SETTING_BYTES; missing keys keep the current entries.
                                // Values are cast to short, settings to byte.
                                if (eProfile.HasSection("TEMP_MANAGEMENT"))
                                {
                                    short[] tempValues = new short[TEMPCONTROL_DATA.TEMP_DATA_INT16.Length];
                                    for (int i = 0; i < tempValues.Length; i++)
                                    {
                                        tempValues[i] = (short)eProfile.GetValue("TEMP_MANAGEMENT", String.Format("TEMP_DATA_INT{0}", i), TEMPCONTROL_DATA.TEMP_DATA_INT16[i]);
                                    }
                                    byte[] settingBytes = new byte[TEMPCONTROL_DATA.TEMP_SETTING_BYTES.Length];
                                    for (int i = 0; i < settingBytes.Length; i++)
                                    {
                                        settingBytes[i] = (byte)eProfile.GetValue("TEMP_MANAGEMENT", String.Format("TEMP_SET_BYTE{0}", i), TEMPCONTROL_DATA.TEMP_SETTING_BYTES[i]);

                                    }
                                    // Each setting index picks two values: indexes 0–8 use
                                    // values[i] and values[i+9], and later indexes use values[i+9]
                                    // and values[i+21]. Example: i = 0 gives 0 and 9, i = 8 gives
                                    // 8 and 17, i = 9 gives 18 and 30, i = 10 gives 19 and 31. The
                                    // values array must be at least settings length + 21 long, or
                                    // indexing throws into the catch.
                                    for(byte i =0; i<settingBytes.Length; i++)
                                    {
                                        if (i <= 8)
                                            TEMPCONTROL_DATA.SET_PARAMETERS(i, tempValues[i], tempValues[i + 9], settingBytes[i]);
                                        else
                                            TEMPCONTROL_DATA.SET_PARAMETERS(i, tempValues[i + 9], tempValues[i + 21], settingBytes[i]);
                                    }
                                }
                                await Task.Delay(100);
                                profileController.SetProgress(11);
                                // Voltage management uses the same two-array layout and index
                                // pairing as temperature management, but with byte values: indexes
                                // 0–8 use voltBytes[i] and [i+9], and higher indexes use [i+9] and
                                // [i+21]. Example: i = 9 pairs voltBytes[18] with voltBytes[30].
                                if (eProfile.HasSection("VOLT_MANAGEMENT"))
                                {
                                    byte[] voltBytes = new byte[VOLTCONTROL_DATA.VOLTAGE_DATA_BYTES.Length];
                                    for (int i = 0; i < voltBytes.Length; i++)
                                    {
                                        voltBytes[i] = (byte)eProfile.GetValue("VOLT_MANAGEMENT", String.Format("VOLT_DATA_BYTE{0}", i), VOLTCONTROL_DATA.VOLTAGE_DATA_BYTES[i]);
                                    }
                                    byte[] settingBytes = new byte[VOLTCONTROL_DATA.VOLT_SETTING_BYTES.Length];
                                    for (int i = 0; i < settingBytes.Length; i++)
                                    {
                                        settingBytes[i] = (byte)eProfile.GetValue("VOLT_MANAGEMENT", String.Format("VOLT_SET_BYTE{0}", i), VOLTCONTROL_DATA.VOLT_SETTING_BYTES[i]);
                                    }
                                    for(byte i=0; i< settingBytes.Length; i++)
                                    {
                                        if (i <= 8)
                                        {
                                            VOLTCONTROL_DATA.SET_PARAMETERS(i, voltBytes[i], voltBytes[i + 9], settingBytes[i]);
                                        }
                                        else
                                        {
                                            VOLTCONTROL_DATA.SET_PARAMETERS(i, voltBytes[i+9], voltBytes[i + 21], settingBytes[i]);
                                        }
                                    }
                                }
                                await Task.Delay(100);
                                profileController.SetProgress(12);
                                // Input management is gated only on the object existing, not on
                                // the section. Every INPUTS_DATA_BYTE{i} key defaults to 0, so a
                                // profile without an INPUTS_MANAGEMENT section clears all input
                                // bytes. The new array is assigned whole inside the OWNER bracket.
                                if (INPUTSCONTROL_DATA!= null)
                                {
                                    INPUTSCONTROL_DATA.OWNER = 1;
                                    byte[] bytes = new byte[INPUTSCONTROL_DATA.INPUT_DATA_BYTES.Length];
                                    for (int i = 0; i < INPUTSCONTROL_DATA.INPUT_DATA_BYTES.Length; i++)
                                    {
                                        bytes[i] = (byte)eProfile.GetValue("INPUTS_MANAGEMENT", String.Format("INPUTS_DATA_BYTE{0}", i), 0);
                                    }
                                    INPUTSCONTROL_DATA.INPUT_DATA_BYTES = bytes;
                                    INPUTSCONTROL_DATA.OWNER = -1;
                                    INPUTSCONTROL_DATA.IS_VALUE_CHANGED = true;
                                }
                                await Task.Delay(100);
                                profileController.SetProgress(13);
                                // Each existing virtual output reads section VU{VOUTPUT_ID},
                                // without a HasSection test. Inputs, inversions, function, both
                                // timers, BT and hand-controller slots keep their current values
                                // when a key is missing, while the CAN-bus and inputs-bank slots
                                // default to 0 and are cleared.
                                for (int i = 0; i < VOUTPUTS_DATA.Length; i++)
                                {
                                    if (VOUTPUTS_DATA[i] != null)
                                    {
                                        VOUTPUTS_DATA[i].OWNER = 1;
                                        VOUTPUTS_DATA[i].EX_INPUT_1 = (byte)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "EX_INPUT_1", VOUTPUTS_DATA[i].EX_INPUT_1);
                                        VOUTPUTS_DATA[i].EX_INPUT_2 = (byte)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "EX_INPUT_2", VOUTPUTS_DATA[i].EX_INPUT_2);
                                        VOUTPUTS_DATA[i].EX_INPUT_3 = (byte)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "EX_INPUT_3", VOUTPUTS_DATA[i].EX_INPUT_3);
                                        VOUTPUTS_DATA[i].IN1_INVERTED = eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "IN1_INVERTED", VOUTPUTS_DATA[i].IN1_INVERTED);
                                        VOUTPUTS_DATA[i].IN2_INVERTED = eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "IN2_INVERTED", VOUTPUTS_DATA[i].IN2_INVERTED);
                                        VOUTPUTS_DATA[i].IN3_INVERTED = eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "IN3_INVERTED", VOUTPUTS_DATA[i].IN3_INVERTED);
                                        VOUTPUTS_DATA[i].FUNCTION_ID_1 = (byte)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "FUNCTION_ID", VOUTPUTS_DATA[i].FUNCTION_ID_1);
                                        VOUTPUTS_DATA[i].TIMER_1 = (uint)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "TIMER_1", VOUTPUTS_DATA[i].TIMER_1);
                                        VOUTPUTS_DATA[i].TIMER_2 = (uint)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "TIMER_2", VOUTPUTS_DATA[i].TIMER_2);
                                        VOUTPUTS_DATA[i].EXTENDED_DATA_BT[0] = (byte)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "BT_BTN_1", VOUTPUTS_DATA[i].EXTENDED_DATA_BT[0]);
                                        VOUTPUTS_DATA[i].EXTENDED_DATA_BT[1] = (byte)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "BT_BTN_2", VOUTPUTS_DATA[i].EXTENDED_DATA_BT[1]);
                                        VOUTPUTS_DATA[i].EXTENDED_DATA_BT[2] = (byte)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "BT_BTN_3", VOUTPUTS_DATA[i].EXTENDED_DATA_BT[2]);

                                        VOUTPUTS_DATA[i].EXTENDED_DATA_HC[0] = (byte)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "HC_BTN_1", VOUTPUTS_DATA[i].EXTENDED_DATA_HC[0]);
                                        VOUTPUTS_DATA[i].EXTENDED_DATA_HC[1] = (byte)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "HC_BTN_2", VOUTPUTS_DATA[i].EXTENDED_DATA_HC[1]);
                                        VOUTPUTS_DATA[i].EXTENDED_DATA_HC[2] = (byte)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "HC_BTN_3", VOUTPUTS_DATA[i].EXTENDED_DATA_HC[2]);
                                        VOUTPUTS_DATA[i].EXTENDED_DATA_CAN_IU[0] = (byte)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "CANBUS_IU_1", 0);
                                        VOUTPUTS_DATA[i].EXTENDED_DATA_CAN_IU[1] = (byte)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "CANBUS_IU_2", 0);
                                        VOUTPUTS_DATA[i].EXTENDED_DATA_CAN_IU[2] = (byte)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "CANBUS_IU_3", 0);

                                        VOUTPUTS_DATA[i].EXTENDED_DATA_IB[0] = (byte)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "INPUTS_BANK_SRC_1", 0);
                                        VOUTPUTS_DATA[i].EXTENDED_DATA_IB[1] = (byte)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "INPUTS_BANK_SRC_2", 0);
                                        VOUTPUTS_DATA[i].EXTENDED_DATA_IB[2] = (byte)eProfile.GetValue(String.Format("VU{0}", VOUTPUTS_DATA[i].VOUTPUT_ID), "INPUTS_BANK_SRC_3", 0);

                                        VOUTPUTS_DATA[i].OWNER = -1;
                                        // Only the value and extended change flags are raised for
                                        // virtual outputs; they have no second extended group in
                                        // this code.
                                        VOUTPUTS_DATA[i].IS_VALUE_CHANGED = true;
                                        VOUTPUTS_DATA[i].IS_EXT_VALUE_CHANGED = true;

                                    }
                                }
                                await Task.Delay(100);
                                profileController.SetProgress(14);
                                // COM settings load only when the section exists. The role index
                                // is read without a byte cast and defaults to 0; the device ID
                                // defaults to 11. Neither keeps its current value when its key is
                                // missing.
                                if (eProfile.HasSection("COM_MANAGEMENT"))
                                {
                                    COMCONTROL_DATA.COM_ROLE_INDEX = eProfile.GetValue("COM_MANAGEMENT", "DEVICE_ROLE", 0);
                                    COMCONTROL_DATA.COM_SLAVE_ID = (byte)eProfile.GetValue("COM_MANAGEMENT", "DEVICE_ID", 11);
                                    // The inputs-bank sources are split over two arrays that share
                                    // one key sequence. Part one reads INPUTS_BANK_SRC0 onward;
                                    // part two starts at INPUTS_BANK_SRC24, whatever the length of
                                    // part one. Example: part two slot 0 reads INPUTS_BANK_SRC24
                                    // and slot 3 reads INPUTS_BANK_SRC27. Missing keys write 0.
                                    byte[] bytes = new byte[COMCONTROL_DATA.INPUTS_BANK_DATA_PART1.Length];
                                    for (int i = 0; i < COMCONTROL_DATA.INPUTS_BANK_DATA_PART1.Length; i++)
                                    {
                                        bytes[i] = (byte)eProfile.GetValue("COM_MANAGEMENT", String.Format("INPUTS_BANK_SRC{0}", i), 0);


                                    }
                                    COMCONTROL_DATA.INPUTS_BANK_DATA_PART1 = bytes;
                                    bytes = new byte[COMCONTROL_DATA.INPUTS_BANK_DATA_PART2.Length];
                                    for (int i = 0; i < COMCONTROL_DATA.INPUTS_BANK_DATA_PART2.Length; i++)
                                    {
                                        bytes[i] = (byte)eProfile.GetValue("COM_MANAGEMENT", String.Format("INPUTS_BANK_SRC{0}", (i+24)), 0);


                                    }
                                    COMCONTROL_DATA.INPUTS_BANK_DATA_PART2 = bytes;
                                }
                                await Task.Delay(100);
                                profileController.SetProgress(15);
                                // Each existing motor controller reads section
                                // MOTOR_CONTROL_{i+1}. Fuse, inputs, inversions, toggle, timers
                                // and slow-fuse fields keep their current values when a key is
                                // missing, while the LED, BT, hand-controller, CAN-bus and
                                // inputs-bank entries default to 0. Only slot 0 of the CAN-bus and
                                // inputs-bank arrays is loaded.
                                for (int i = 0; i < MCONTROL_DATA.Length; i++)
                                {
                                    if (MCONTROL_DATA[i] != null)
                                    {
                                        MCONTROL_DATA[i].OWNER = 1;
                                        MCONTROL_DATA[i].FUSE_SIZE = eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i+1), "FUSE_SIZE", MCONTROL_DATA[i].FUSE_SIZE);
                                        MCONTROL_DATA[i].EX_INPUT_1 = (byte)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i+1), "EX_INPUT_1", MCONTROL_DATA[i].EX_INPUT_1);
                                        MCONTROL_DATA[i].IN1_INVERTED = eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i + 1), "IN1_INVERTED", MCONTROL_DATA[i].IN1_INVERTED);
                                        MCONTROL_DATA[i].IN1_TOGGLE = eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i + 1), "IN1_TOGGLE", MCONTROL_DATA[i].IN1_TOGGLE);
                                        MCONTROL_DATA[i].EX_INPUT_2 = (byte)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i + 1), "EX_INPUT_2", MCONTROL_DATA[i].EX_INPUT_2);
                                        MCONTROL_DATA[i].IN2_INVERTED = eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i + 1), "IN2_INVERTED", MCONTROL_DATA[i].IN2_INVERTED);
                                        MCONTROL_DATA[i].TIMER_1_0 = (uint)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i+1), "TIMER_1_0", MCONTROL_DATA[i].TIMER_1_0);
                                        MCONTROL_DATA[i].TIMER_2_0 = (uint)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i+1), "TIMER_2_0", MCONTROL_DATA[i].TIMER_2_0);
                                        MCONTROL_DATA[i].SLOW_FUSE = (byte)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i+1), "SLOW_FUSE_EN", MCONTROL_DATA[i].SLOW_FUSE);
                                        MCONTROL_DATA[i].SLOW_FUSE_SIZE = (byte)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i+1), "SLOW_FUSE_SIZE", MCONTROL_DATA[i].SLOW_FUSE_SIZE);
                                        MCONTROL_DATA[i].SLOW_FUSE_DURATION = (byte)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i+1), "SLOW_FUSE_DURATION", MCONTROL_DATA[i].SLOW_FUSE_DURATION);
                                        MCONTROL_DATA[i].EXTENDED_DATA_LED[0] = (byte)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i+1), "LED_ON", 0);
                                        MCONTROL_DATA[i].EXTENDED_DATA_LED[1] = (byte)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i+1), "LED_OFF", 0);
                                        MCONTROL_DATA[i].EXTENDED_DATA_BT[0] = (byte)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i+1), "BT_BTN_1", 0);
                                        MCONTROL_DATA[i].EXTENDED_DATA_BT[1] = (byte)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i+1), "BT_BTN_2", 0);
                                        MCONTROL_DATA[i].EXTENDED_DATA_BT[2] = (byte)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i+1), "BT_BTN_3", 0);

                                        MCONTROL_DATA[i].EXTENDED_DATA_HC[0] = (byte)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i+1), "HC_BTN_1", 0);
                                        MCONTROL_DATA[i].EXTENDED_DATA_HC[1] = (byte)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i+1), "HC_BTN_2", 0);
                                        MCONTROL_DATA[i].EXTENDED_DATA_HC[2] = (byte)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i+1), "HC_BTN_3", 0);

                                        MCONTROL_DATA[i].EXTENDED_DATA_CAN_IU[0] = (byte)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i + 1), "CANBUS_IU_1", 0);

                                        MCONTROL_DATA[i].EXTENDED_DATA_IB[0] = (byte)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i + 1), "INPUTS_BANK_SRC_1", 0);

                                        // PWM configuration entries come from keys PWM_CONF_BYTE0
                                        // onward. The loop count is taken from the first motor
                                        // controller's list and applied to every controller, and
                                        // missing keys keep the current byte.
                                        for (int j = 0; j < MCONTROL_DATA[0].PWM_CONFIG_DATA.Count; j++)
                                        {
                                            MCONTROL_DATA[i].PWM_CONFIG_DATA[j] = (byte)eProfile.GetValue(String.Format("MOTOR_CONTROL_{0}", i + 1), String.Format("PWM_CONF_BYTE{0}", j), MCONTROL_DATA[i].PWM_CONFIG_DATA[j]);
                                        }

                                        MCONTROL_DATA[i].OWNER = -1;
                                        MCONTROL_DATA[i].IS_VALUE_CHANGED = true;
                                        MCONTROL_DATA[i].IS_EXT_VALUE_CHANGED = true;

                                    }
                                }
                                await Task.Delay(100);
                                profileController.SetProgress(16);
                                // The sensor module loads twelve sensor slots from sections
                                // SENSOR_1 to SENSOR_12, again without a HasSection test, so
                                // missing entries keep their current values. The casts follow each
                                // field's type: byte for selection indexes, ushort for light and
                                // VOC limits, short for angle limits.
                                if (SENSOR_MODULE_DATA !=null)
                                {
                                    SENSOR_MODULE_DATA.OWNER = 1;
                                    // The profile stores the chosen digital sensor as the list
                                    // item's ID. The stored value is used as an index into this
                                    // six-entry table, and the table entry becomes the selection
                                    // index. A stored value outside 0–5 throws and ends the load
                                    // through the catch below.
                                    byte[] digSensorIndexById = new byte[] { 0, 1, 4, 5, 2, 3 };
                                    for (int i=0; i<12; i++)
                                    {
                                        SENSOR_MODULE_DATA.RAD_ANALOG_ARRAY[i] = eProfile.GetValue(String.Format("SENSOR_{0}", i+1), "RAD_ANALOG", SENSOR_MODULE_DATA.RAD_ANALOG_ARRAY[i]);
                                        SENSOR_MODULE_DATA.AIN_SENSORS_SELINDEX[i] = (byte)eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "SELECTED_SENSOR_AIN", SENSOR_MODULE_DATA.AIN_SENSORS_SELINDEX[i]);
                                        SENSOR_MODULE_DATA.AIN_VOLT_SELINDEX[i] = (byte)eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "AIN_VOLT_SRC", SENSOR_MODULE_DATA.AIN_VOLT_SELINDEX[i]);
                                        SENSOR_MODULE_DATA.AIN_TRIG_VOLT_MIN[i] = eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "AIN_TRIG_VOLT_MIN", SENSOR_MODULE_DATA.AIN_TRIG_VOLT_MIN[i]);
                                        SENSOR_MODULE_DATA.AIN_TRIG_VOLT_MAX[i] = eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "AIN_TRIG_VOLT_MAX", SENSOR_MODULE_DATA.AIN_TRIG_VOLT_MAX[i]);
                                        SENSOR_MODULE_DATA.AIN_CURR_SELINDEX[i] = (byte)eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "AIN_CURR_SRC", SENSOR_MODULE_DATA.AIN_CURR_SELINDEX[i]);
                                        SENSOR_MODULE_DATA.AIN_TRIG_CURR_MIN[i] = eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "AIN_TRIG_CURR_MIN", SENSOR_MODULE_DATA.AIN_TRIG_CURR_MIN[i]);
                                        SENSOR_MODULE_DATA.AIN_TRIG_CURR_MAX[i] = eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "AIN_TRIG_CURR_MAX", SENSOR_MODULE_DATA.AIN_TRIG_CURR_MAX[i]);
                                        SENSOR_MODULE_DATA.RAD_DIGITAL_ARRAY[i] = eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "RAD_DIGITAL", SENSOR_MODULE_DATA.RAD_DIGITAL_ARRAY[i]);
                                        // When the key is missing, the default is the ItemID of
                                        // the entry currently selected in DIG_SENSOR_LIST. That ID
                                        // is then passed through the same table, so a missing key
                                        // maps the current selection's ID back to an index instead
                                        // of keeping the index as it stands.
                                        SENSOR_MODULE_DATA.DIG_SENSORS_SELINDEX[i] = digSensorIndexById[(byte)eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "SELECTED_SENSOR_DIG", SENSOR_MODULE_DATA.DIG_SENSOR_LIST[SENSOR_MODULE_DATA.DIG_SENSORS_SELINDEX[i]].ItemID)];
                                        SENSOR_MODULE_DATA.DIG_TEMP_SELINDEX[i] = (byte)eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "DIG_TEMP_SRC", SENSOR_MODULE_DATA.DIG_TEMP_SELINDEX[i]);
                                        SENSOR_MODULE_DATA.DIG_TRIG_TEMP_MIN[i] = eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "DIG_TRIG_TEMP_MIN", SENSOR_MODULE_DATA.DIG_TRIG_TEMP_MIN[i]);
                                        SENSOR_MODULE_DATA.DIG_TRIG_TEMP_MAX[i] = eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "DIG_TRIG_TEMP_MAX", SENSOR_MODULE_DATA.DIG_TRIG_TEMP_MAX[i]);
                                        SENSOR_MODULE_DATA.DIG_LSEN_SELINDEX[i] = (byte)eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "DIG_LSEN_SRC", SENSOR_MODULE_DATA.DIG_LSEN_SELINDEX[i]);
                                        SENSOR_MODULE_DATA.DIG_TRIG_LSEN_MIN[i] = (ushort)eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "DIG_TRIG_LSEN_MIN", SENSOR_MODULE_DATA.DIG_TRIG_LSEN_MIN[i]);
                                        SENSOR_MODULE_DATA.DIG_TRIG_LSEN_MAX[i] = (ushort)eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "DIG_TRIG_LSEN_MAX", SENSOR_MODULE_DATA.DIG_TRIG_LSEN_MAX[i]);
                                        SENSOR_MODULE_DATA.DIG_A_AXIS_SELINDEX[i] = (byte)eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "DIG_A_AXIS_SRC", SENSOR_MODULE_DATA.DIG_A_AXIS_SELINDEX[i]);
                                        SENSOR_MODULE_DATA.DIG_TRIG_ANGLE_MIN[i] = (short)eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "DIG_TRIG_ANGLE_MIN", SENSOR_MODULE_DATA.DIG_TRIG_ANGLE_MIN[i]);
                                        SENSOR_MODULE_DATA.DIG_TRIG_ANGLE_MAX[i] = (short)eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "DIG_TRIG_ANGLE_MAX", SENSOR_MODULE_DATA.DIG_TRIG_ANGLE_MAX[i]);
                                        SENSOR_MODULE_DATA.DIG_HUM_SEN_SELINDEX[i] = (byte)eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "DIG_HUM_SEN_SRC", SENSOR_MODULE_DATA.DIG_HUM_SEN_SELINDEX[i]);
                                        SENSOR_MODULE_DATA.DIG_TRIG_HUM_MIN[i] = eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "DIG_TRIG_HUM_MIN", SENSOR_MODULE_DATA.DIG_TRIG_HUM_MIN[i]);
                                        SENSOR_MODULE_DATA.DIG_TRIG_HUM_MAX[i] = eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "DIG_TRIG_HUM_MAX", SENSOR_MODULE_DATA.DIG_TRIG_HUM_MAX[i]);
                                        SENSOR_MODULE_DATA.DIG_VOC_SELINDEX[i] = (byte)eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "DIG_VOC_SRC", SENSOR_MODULE_DATA.DIG_VOC_SELINDEX[i]);
                                        SENSOR_MODULE_DATA.DIG_TRIG_VOC_MIN[i] = (ushort)eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "DIG_TRIG_VOC_MIN", SENSOR_MODULE_DATA.DIG_TRIG_VOC_MIN[i]);
                                        SENSOR_MODULE_DATA.DIG_TRIG_VOC_MAX[i] = (ushort)eProfile.GetValue(String.Format("SENSOR_{0}", i + 1), "DIG_TRIG_VOC_MAX", SENSOR_MODULE_DATA.DIG_TRIG_VOC_MAX[i]);
                                    }
                                    SENSOR_MODULE_DATA.OWNER = -1;
                                    SENSOR_MODULE_DATA.IS_VALUE_CHANGED = true;
                                }

                                // The bar jumps from step 16 straight to Maximum (20) and stays
                                // full for one second before the dialog closes. The field is
                                // cleared after closing, so the catch below does not try to close
                                // it a second time.
                                profileController.SetProgress(profileController.Maximum);
                                await Task.Delay(1000);
                                await profileController.CloseAsync();
                                profileController = null;

                                // Notes come from the same file through the separate userNotesFile
                                // reader. Section "notes" is keyed by the current parent tab index
                                // and that tab's child index. Example: parent tab 2 with child tab
                                // 1 reads key "2:1"; a missing key gives an empty note.
                                userNotesFile.Name = openDialog.FileName;
                                STATUS_DATA.NOTES_DATA = userNotesFile.GetValue("notes", String.Format("{0}:{1}", parentTabIndex, childTabIndex[parentTabIndex]), "");
                                // Only the file name without its folder is stored as the active
                                // profile name, and this happens only after every section loaded
                                // without an exception.
                                STATUS_DATA.ACTIVE_PROFILE_NAME = System.IO.Path.GetFileName(openDialog.FileName);
                            }
                            catch (Exception ex)
                            {
                                // A failure in any step closes the progress dialog if it is still
                                // open before showing the error, so the message dialog does not
                                // appear while the progress dialog is still showing.
                                if (profileController != null)
                                {
                                    await profileController.CloseAsync();
                                    profileController = null;
                                }
                                // This path shows the whole exception text, including the stack
                                // trace, while the legacy path and the outer catch show only the
                                // message. Clearing closeAfterProcessing tells other code in the
                                // window that processing did not finish cleanly.
                                await DialogManager.ShowMessageAsync(this, (string)TryFindResource("msgExceptionOccured"), ex.ToString(), MessageDialogStyle.Affirmative);
                                closeAfterProcessing = false;

                            }
                        }
                    }
                    else
                    {
                        // Legacy profiles (no VER, or VER below 2) skip the family and firmware
                        // checks; instead the user is always asked to confirm. Only an Affirmative
                        // answer loads anything, and the device properties are never seeded
                        // offline on this path.
                        content = (string)FindResource(String.Format("msgContent{0}", 7));
                        title = (string)FindResource(String.Format("msgTitle{0}", 7));
                        dResult = await DialogManager.ShowMessageAsync(this, title, content, MessageDialogStyle.AffirmativeAndNegative, dialogSettings);
                        if (dResult == MessageDialogResult.Affirmative)
                        {
                            var progressDialogSettings = new MetroDialogSettings()
                            {
                                NegativeButtonText = (string)TryFindResource("msgCancel"),
                                AnimateShow = false,
                                AnimateHide = false,
                            };

                            title = (string)TryFindResource("msgTitle29");
                            content = (string)TryFindResource("msgContent29");
                            // The legacy load reuses the same progress setup but with a 0–10
                            // range, of which steps 1 to 4 are reported before the jump to
                            // Maximum.
                            profileController = await DialogManager.ShowProgressAsync(this, title, content, false, progressDialogSettings);
                            profileController.SetIndeterminate();
                            profileController.SetCancelable(true);
                            profileController.Minimum = 0;
                            profileController.Maximum = 10;

                            try
                            {
                                await Task.Delay(1000);
                                profileController.SetProgress(1);
                                // Legacy key names differ from the current format: UnitID instead
                                // of UNIT_ID, and Input, Clicks and Time in Restart_Data. Defaults
                                // keep the current values, as in the current path.
                                if (eProfile.HasEntry("Elcentral_Profile", "UnitID"))
                                {
                                    STATUS_DATA.UNIT_FRIENDLY_NAME = eProfile.GetValue("Elcentral_Profile", "UnitID", STATUS_DATA.UNIT_FRIENDLY_NAME);
                                }
                                await Task.Delay(100);
                                profileController.SetProgress(2);
                                if (eProfile.HasSection("Restart_Data"))
                                {
                                    STATUS_DATA.RESTART_INPUT = (byte)eProfile.GetValue("Restart_Data", "Input", STATUS_DATA.RESTART_INPUT);
                                    STATUS_DATA.RESTART_CLICKS = (byte)eProfile.GetValue("Restart_Data", "Clicks", STATUS_DATA.RESTART_CLICKS);
                                    STATUS_DATA.RESTART_DURATION = (byte)eProfile.GetValue("Restart_Data", "Time", STATUS_DATA.RESTART_DURATION);
                                }
                                await Task.Delay(100);
                                profileController.SetProgress(3);
                                if (eProfile.HasSection("Global_V_Limit"))
                                {
                                    try
                                    {
                                        // The global voltage limits are chosen by the same family
                                        // rule as the current path: above 0x96 sets the 24 V pair,
                                        // anything else sets the 12 V pair, and errors are
                                        // swallowed.
                                        if ((byte)eProfile.GetValue("Elcentral_Profile", "HW_FAMILY", 0) > 0x96)
                                        {
                                            STATUS_DATA.MIN_VOLTAGE_24V = (byte)eProfile.GetValue("Global_V_Limit", "Min", STATUS_DATA.MIN_VOLTAGE_24V);
                                            STATUS_DATA.MAX_VOLTAGE_24V = (byte)eProfile.GetValue("Global_V_Limit", "Max", STATUS_DATA.MAX_VOLTAGE_24V);
                                        }
                                        else
                                        {
                                            STATUS_DATA.MIN_VOLTAGE_12V = (byte)eProfile.GetValue("Global_V_Limit", "Min", STATUS_DATA.MIN_VOLTAGE_12V);
                                            STATUS_DATA.MAX_VOLTAGE_12V = (byte)eProfile.GetValue("Global_V_Limit", "Max", STATUS_DATA.MAX_VOLTAGE_12V);
                                        }
                                    }
                                    catch { }
                                }
                                await Task.Delay(100);
                                profileController.SetProgress(4);
                                // Legacy output sections are named "U - {OUTPUT_ID}" and use older
                                // keys (UVD, Fuse, ExInput_n, InvExInput_n, Function,
                                // Timer1/Timer2). The fuse value is stored as read, with no code
                                // conversion, and the timers go into TIMER_1 and TIMER_2, not the
                                // six-timer fields.
                                for (int i = 0; i <= 7; i++)
                                {
                                    // This block writes the outputs without the OWNER bracket and
                                    // without raising any change flags, unlike the current-format
                                    // path.
                                    if (eProfile.HasSection(String.Format("U - {0}", OUTPUTS_DATA[i].OUTPUT_ID)))
                                    {
                                        OUTPUTS_DATA[i].FRIENDLY_NAME = eProfile.GetValue(String.Format("U - {0}", OUTPUTS_DATA[i].OUTPUT_ID), "FNAME", OUTPUTS_DATA[i].FRIENDLY_NAME);
                                        OUTPUTS_DATA[i].MIN_VOLTAGE = (byte)eProfile.GetValue(String.Format("U - {0}", OUTPUTS_DATA[i].OUTPUT_ID), "UVD", OUTPUTS_DATA[i].MIN_VOLTAGE);
                                        OUTPUTS_DATA[i].MAX_VOLTAGE = (byte)eProfile.GetValue(String.Format("U - {0}", OUTPUTS_DATA[i].OUTPUT_ID), "UVD_MAX", OUTPUTS_DATA[i].MAX_VOLTAGE);
                                        OUTPUTS_DATA[i].FUSE_SIZE = (byte)eProfile.GetValue(String.Format("U - {0}", OUTPUTS_DATA[i].OUTPUT_ID), "Fuse", OUTPUTS_DATA[i].FUSE_SIZE);
                                        OUTPUTS_DATA[i].EX_INPUT_1 = (byte)eProfile.GetValue(String.Format("U - {0}", OUTPUTS_DATA[i].OUTPUT_ID), "ExInput_1", OUTPUTS_DATA[i].EX_INPUT_1);
                                        OUTPUTS_DATA[i].EX_INPUT_2 = (byte)eProfile.GetValue(String.Format("U - {0}", OUTPUTS_DATA[i].OUTPUT_ID), "ExInput_2", OUTPUTS_DATA[i].EX_INPUT_2);
                                        OUTPUTS_DATA[i].EX_INPUT_3 = (byte)eProfile.GetValue(String.Format("U - {0}", OUTPUTS_DATA[i].OUTPUT_ID), "ExInput_3", OUTPUTS_DATA[i].EX_INPUT_3);
                                        OUTPUTS_DATA[i].IN1_INVERTED = eProfile.GetValue(String.Format("U - {0}", OUTPUTS_DATA[i].OUTPUT_ID), "InvExInput_1", OUTPUTS_DATA[i].IN1_INVERTED);
                                        OUTPUTS_DATA[i].IN2_INVERTED = eProfile.GetValue(String.Format("U - {0}", OUTPUTS_DATA[i].OUTPUT_ID), "InvExInput_2", OUTPUTS_DATA[i].IN2_INVERTED);
                                        OUTPUTS_DATA[i].IN3_INVERTED = eProfile.GetValue(String.Format("U - {0}", OUTPUTS_DATA[i].OUTPUT_ID), "InvExInput_3", OUTPUTS_DATA[i].IN3_INVERTED);
                                        OUTPUTS_DATA[i].FUNCTION_ID_1 = (byte)eProfile.GetValue(String.Format("U - {0}", OUTPUTS_DATA[i].OUTPUT_ID), "Function", OUTPUTS_DATA[i].FUNCTION_ID_1);
                                        OUTPUTS_DATA[i].TIMER_1 = (uint)eProfile.GetValue(String.Format("U - {0}", OUTPUTS_DATA[i].OUTPUT_ID), "Timer1", OUTPUTS_DATA[i].TIMER_1);
                                        OUTPUTS_DATA[i].TIMER_2 = (uint)eProfile.GetValue(String.Format("U - {0}", OUTPUTS_DATA[i].OUTPUT_ID), "Timer2", OUTPUTS_DATA[i].TIMER_2);
                                        // From here the slow-fuse, LED, BT and hand-controller
                                        // entries are read from the current-style section
                                        // "U{OUTPUT_ID}", not the legacy "U - {OUTPUT_ID}" section
                                        // tested above, and missing keys default to 0.
                                        OUTPUTS_DATA[i].SLOW_FUSE = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "SLOW_FUSE_EN", 0);
                                        OUTPUTS_DATA[i].SLOW_FUSE_SIZE = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "SLOW_FUSE_SIZE", 0);
                                        OUTPUTS_DATA[i].SLOW_FUSE_DURATION = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "SLOW_FUSE_DURATION", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_LED[0] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "LED_ON", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_LED[1] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "LED_OFF", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_BT[0] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "BT_BTN_1", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_BT[1] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "BT_BTN_2", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_BT[2] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "BT_BTN_3", 0);

                                        OUTPUTS_DATA[i].EXTENDED_DATA_HC[0] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "HC_BTN_1", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_HC[1] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "HC_BTN_2", 0);
                                        OUTPUTS_DATA[i].EXTENDED_DATA_HC[2] = (byte)eProfile.GetValue(String.Format("U{0}", OUTPUTS_DATA[i].OUTPUT_ID), "HC_BTN_3", 0);
                                    }
                                }
                                await Task.Delay(100);
                                // After the outputs step the bar jumps to Maximum, and the dialog
                                // closes after one second. Notes and the active profile name are
                                // not updated on the legacy path.
                                profileController.SetProgress(profileController.Maximum);
                                await Task.Delay(1000);
                                await profileController.CloseAsync();
                                profileController = null;

                            }
                            catch (Exception ex)
                            {
                                // Same cleanup as the current-format catch, except that only the
                                // exception's message is shown to the user.
                                if (profileController != null)
                                {
                                    await profileController.CloseAsync();
                                    profileController = null;
                                }
                                await DialogManager.ShowMessageAsync(this, (string)TryFindResource("msgExceptionOccured"), ex.Message, MessageDialogStyle.Affirmative);
                                closeAfterProcessing = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures from before the progress dialog, such as a missing
                    // FindResource key, a bad header or firmware string, or an error while showing
                    // a dialog, as well as exceptions thrown by the inner catch blocks' own
                    // awaits. It shows only the message text and clears closeAfterProcessing.
                    await DialogManager.ShowMessageAsync(this, (string)TryFindResource("msgExceptionOccured"), ex.Message, MessageDialogStyle.Affirmative);
                    closeAfterProcessing = false;
                }
            }
        }
    }
}
