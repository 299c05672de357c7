/*
 * Reads a connected device's configuration back into the window's data objects through a staged
 * state machine driven by a WPF DispatcherTimer. synchronizeNow may first ask to discard unsaved
 * edits, then clears the per-item processed flags, opens a cancelable progress dialog and starts
 * the timer. Each syncTimer_Tick refreshes the dialog, makes at most one fetchElcentral or
 * writeElcentral call for the current OpStatus.Stage, and moves on once that stage's items are
 * flagged processed or after 50 ticks without progress. OpStatus.Stage == -1 means idle; cancel,
 * stopSyncController, the final stage and tick exceptions all return to it, re-enable btnSync and
 * close the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;


using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Win32;
using SmartSwitch.Profile;

namespace Smart_Switch
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Starts a sync only when idle (Stage -1) and connected. While a sync runs, Stage is 0 or
        /// more, so further clicks do nothing.
        /// </summary>
        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            if ((OpStatus.Stage == -1) && _connected)
            {
                synchronizeNow();
            }
        }

        /// <summary>
        /// waitLong selects a 4000 ms pause instead of 1000 ms before the timer starts. The method
        /// is async void, so callers do not wait for the sync. Any exception while setting up is
        /// shown in a dialog and not rethrown.
        /// </summary>
        private async void synchronizeNow(bool waitLong = false)
        {
            string tmpTitle = "";
            string tmpMsg = "";

            try
            {
                MetroDialogSettings tmpDialogSettings;
                // The confirmation appears only when edits are pending (DATA_CHANGED) and no sync
                // is running. The dialog texts come from the resource keys msgTitle24 and
                // msgContent24.
                if (_connected && OpStatus.DATA_CHANGED && (OpStatus.Stage == -1))
                {
                    // If showing the confirmation throws, the inner catch shows the message and
                    // setup continues below as if the user had chosen Continue.
                    try
                    {
                        tmpMsg = ((string)this.TryFindResource(string.Format("msgContent{0}", 24)));
                        tmpTitle = ((string)this.TryFindResource(string.Format("msgTitle{0}", 24)));
                        MetroDialogSettings tmpConfirmSettings = new MetroDialogSettings()
                        {
                            AffirmativeButtonText = string.Format("{0}", (string)this.TryFindResource("msgContinue")),
                            NegativeButtonText = string.Format("{0}", (string)this.TryFindResource("msgCancel")),
                            ColorScheme = MetroDialogColorScheme.Inverted
                        };

                        var result = await this.ShowMessageAsync(tmpTitle, tmpMsg, MessageDialogStyle.AffirmativeAndNegative, tmpConfirmSettings);
                        // Continue clears every changed flag before the read. Cancel returns
                        // before btnSync, the flags or Stage are touched, so the window stays
                        // idle.
                        if (result == MessageDialogResult.Affirmative)
                        {
                            ignoreAllChanges();
                        }
                        else if (result == MessageDialogResult.Negative)
                        {
                            return;
                        }
                    }
                    catch (Exception innerEx)
                    {
                        await this.ShowMessageAsync("Exception", innerEx.Message);
                    }
                }
                // Starts with a newline so it can be appended directly after the stage text. Each
                // stage that times out adds one "[X] -- " line, and the whole string later becomes
                // part of the final error message.
                syncErrorStages = Environment.NewLine;
                // Disabled for the whole run. It is re-enabled by the cancel handler,
                // stopSyncController, the final stage or the tick's exception handler.
                btnSync.IsEnabled = false;
                tmpDialogSettings = new MetroDialogSettings()
                {
                    NegativeButtonText = (string)this.TryFindResource("msgCancel"),
                    AnimateShow = false,
                    AnimateHide = false,
                };
                tmpTitle = (string)this.TryFindResource("msgTitle17");
                tmpMsg = (string)this.TryFindResource("msgContent17b");
                // The dialog is created non-cancelable and then made cancelable. Its controller is
                // kept in a field so that the tick and the teardown code can update and close it.
                syncController = await this.ShowProgressAsync(tmpTitle, tmpMsg, false, tmpDialogSettings);
                syncController.SetIndeterminate();
                syncController.SetCancelable(true);
                // A new handler is attached to each new controller. Cancelling runs
                // SyncController_Canceled, which stops the timer.
                syncController.Canceled += SyncController_Canceled;
                syncController.Minimum = 0;
                // The range 0–22 matches the stage numbers: stages 0 to 21 do work, and stage 22
                // ends the run. The tick passes Stage as the progress value.
                syncController.Maximum = 22;
                // Clears the processed flags so the looping stages request every item again.
                // Without this, items already read in an earlier run would be skipped and their
                // stages would finish at once. Null slots are skipped, except in the sensor flag
                // array, which has no null check.
                for (int i = 0; i < OUTPUTS_DATA.Length; i++) if (OUTPUTS_DATA[i] != null) OUTPUTS_DATA[i].IS_PROCESSED = false;
                for (int i = 0; i < VOUTPUTS_DATA.Length; i++)
                {
                    if (VOUTPUTS_DATA[i] != null)
                    {
                        VOUTPUTS_DATA[i].IS_PROCESSED = false;
                        VOUTPUTS_DATA[i].IS_EXT_PROCESSED = false;
                    }
                }
                for (int i = 0; i < CANBUS_IU_DATA.Length; i++) if (CANBUS_IU_DATA[i] != null) CANBUS_IU_DATA[i].IS_PROCESSED = false;
                for (int i = 0; i < SWITCH_PANEL_DATA.Length; i++) if (SWITCH_PANEL_DATA[i] != null) SWITCH_PANEL_DATA[i].IS_PROCESSED = false;
                for (int i = 0; i < SENSOR_MODULE_DATA.DATA_SET_PROCESSED.Length; i++) SENSOR_MODULE_DATA.DATA_SET_PROCESSED[i] = false;
                // Stage 9 requests part 1 and then part 2 of the communication options, each until
                // its own flag is set.
                COMCONTROL_DATA.IS_PART1_PROCESSED = false;
                COMCONTROL_DATA.IS_PART2_PROCESSED = false;
                // Setting Stage to 0 marks the sync as running, which also blocks btnSync_Click
                // and btnIgnoreChanges_Click. ERROR collects whether any stage timed out during
                // this run.
                OpStatus.Stage = 0;
                OpStatus.ERROR = false;
                // The progress dialog is already showing during this pause, but no tick runs until
                // the timer below starts.
                if (waitLong)
                {
                    await Task.Delay(4000);
                }
                else
                {
                    await Task.Delay(1000);
                }
                // A fresh timer is created for each run. The 50 ms interval applies only to the
                // first tick, because every tick then resets it to 100 or 200 ms.
                syncTimer = new DispatcherTimer();
                syncTimer.Interval = TimeSpan.FromMilliseconds(50);
                syncTimer.Tick += syncTimer_Tick;
                syncTimer.Start();
            }
            catch (Exception ex)
            {
                await this.ShowMessageAsync((string)this.TryFindResource("msgExceptionOccured"), ex.Message);
            }
        }

        /// <summary>
        /// Stops and drops the timer before closing the dialog, so no tick can use syncController
        /// after it is set to null. Resetting Stage to -1 and Attempts to 0 makes the window idle
        /// again.
        /// </summary>
        private async void SyncController_Canceled(object sender, EventArgs e)
        {
            if (syncTimer != null)
            {
                syncTimer.Stop();
                syncTimer = null;
            }
            OpStatus.Stage = -1;
            OpStatus.Attempts = 0;
            btnSync.IsEnabled = true;
            await syncController.CloseAsync();
            syncController = null;
        }

        /// <summary>
        /// Has the same teardown as the cancel handler, but it also works when no dialog is open.
        /// Being protected, it can be called from other members of MainWindow to abort a running
        /// sync.
        /// </summary>
        protected async void stopSyncController()
        {
            if (syncTimer != null)
            {
                syncTimer.Stop();
                syncTimer = null;
            }
            OpStatus.Stage = -1;
            OpStatus.Attempts = 0;
            btnSync.IsEnabled = true;
            if (syncController != null)
            {
                await syncController.CloseAsync();
            }
            syncController = null;
        }

        /// <summary>
        /// Each tick shows progress, sets the next interval, counts attempts and then runs the case
        /// for the current stage. A stage that has sent a request is resent on every tick until a
        /// processed flag changes or the attempt limit is hit.
        /// </summary>
        private async void syncTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                syncController.SetProgress(OpStatus.Stage);
                string tmpState = ((string)this.TryFindResource("msgContent17b"));
                // The line under the main text comes from the resource key syncStage followed by
                // the stage number, for example syncStage13. The accumulated list of failed stages
                // is added after it.
                tmpState += Environment.NewLine + Environment.NewLine + ((string)this.TryFindResource(string.Format("syncStage{0}", OpStatus.Stage)));
                tmpState += syncErrorStages;
                syncController.SetMessage(tmpState);
                // HW_FAMILY_ID values below 50 tick every 200 ms, and all others every 100 ms.
                if (DEVICE_PROPERTIES.HW_FAMILY_ID < 50)
                {
                    syncTimer.Interval = TimeSpan.FromMilliseconds(200);
                }
                else
                {
                    syncTimer.Interval = TimeSpan.FromMilliseconds(100);
                }
                // Attempts counts ticks spent in the current stage, and every stage change resets
                // it. At 50 ticks (about 10 s at 200 ms, or 5 s at 100 ms) the stage is listed as
                // failed, ERROR is set and the stage advances. The switch below then runs the next
                // stage in the same tick.
                ++OpStatus.Attempts;
                if (OpStatus.Attempts >= 50)
                {
                    syncErrorStages += Environment.NewLine + "[X] -- " + ((string)this.TryFindResource(string.Format("syncStage{0}", OpStatus.Stage)));
                    OpStatus.ERROR = true;
                    ++OpStatus.Stage;
                    OpStatus.Attempts = 0;
                }
                byte[] tmpBuff;
                // The case labels are not in numeric order, but execution follows the stage number
                // from 0 to 21. The single-request stages call fetchElcentral once and advance
                // immediately without waiting for a reply.
                switch (OpStatus.Stage)
                {
                    // Skipped for families below 20, and for families above 50 on 4.x firmware
                    // below 4.7. For example, family 60 on 4.6 skips, while 4.7 fetches.
                    case 0: //##
                            //-----------------------
                            //fetch serial number
                        if ((DEVICE_PROPERTIES.HW_FAMILY_ID < 20) ||
                            ((DEVICE_PROPERTIES.FW_VER_MAJ == 4) && (DEVICE_PROPERTIES.FW_VER_MIN < 7) && (DEVICE_PROPERTIES.HW_FAMILY_ID > 50)))
                        {
                            OpStatus.Stage++;
                            OpStatus.Attempts = 0;
                            return;
                        }
                        // Clearing the serial number first means a value from an earlier sync is
                        // not kept if no reply arrives.
                        STATUS_DATA.SERIAL_NUMBER = null;
                        btnUpload.IsEnabled = true;
                        fetchElcentral(OpCodes.get_serial_number);
                        OpStatus.Stage++;
                        OpStatus.Attempts = 0;
                        break;

                    case 1: //##
                            //-----------------------
                            //fetch firmware info
                        fetchElcentral(OpCodes.get_firmware);
                        OpStatus.Stage++;
                        OpStatus.Attempts = 0;
                        break;

                    case 2: //##
                            //-----------------------
                            //fetch friendly id
                        fetchElcentral(OpCodes.get_friendly_id);
                        OpStatus.Stage++;
                        OpStatus.Attempts = 0;
                        break;

                    // The loop runs one step past the last output (i == TOTAL_OUTPUTS), and that
                    // extra step is the completion check. The first output that has a control and
                    // is not yet processed gets one request, and the break keeps it to one per
                    // tick. For example, with 4 outputs where 0 and 1 are processed, output 2 is
                    // requested with byte 3 = 3.
                    case 13: //##
                             //-----------------------
                             //fetch outputs basic information 
                        for (int i = 0; i <= DEVICE_PROPERTIES.TOTAL_OUTPUTS; i++)
                        {
                            if (i >= DEVICE_PROPERTIES.TOTAL_OUTPUTS)
                            {
                                OpStatus.Stage++;
                                // On completion the flags of outputs 0–7 are reset, so stage 14
                                // can reuse IS_PROCESSED for its own replies.
                                for (int j = 0; j <= 7; j++) if (CONTROLS[j] != null) OUTPUTS_DATA[j].IS_PROCESSED = false;
                                OpStatus.Attempts = 0;
                                return;
                            }
                            else if (((i < DEVICE_PROPERTIES.TOTAL_OUTPUTS) && (CONTROLS[i] != null)) && !OUTPUTS_DATA[i].IS_PROCESSED)
                            {
                                // The buffer is _repSize bytes and zero-filled. Bytes 0–2 are
                                // fixed for this stage, and byte 3 carries the 1-based output
                                // number.
                                tmpBuff = new byte[_repSize];
                                tmpBuff[0] = 0x24; tmpBuff[1] = 0x33; tmpBuff[2] = 0x05; tmpBuff[3] = (byte)(i + 1);
                                writeElcentral(tmpBuff);
                                break;
                            }
                        }
                        break;

                    // Same loop as stage 13, with a different byte 2. It depends on stage 13
                    // having reset IS_PROCESSED on completion, or every output would already count
                    // as done.
                    case 14: //##
                             //-----------------------
                             //fetch outputs advanced information 
                        for (int i = 0; i <= DEVICE_PROPERTIES.TOTAL_OUTPUTS; i++)
                        {
                            if (i >= DEVICE_PROPERTIES.TOTAL_OUTPUTS)
                            {
                                OpStatus.Stage++;
                                for (int j = 0; j <= 7; j++) if (CONTROLS[j] != null) OUTPUTS_DATA[j].IS_PROCESSED = false;
                                OpStatus.Attempts = 0;
                                return;
                            }
                            else if (((i < DEVICE_PROPERTIES.TOTAL_OUTPUTS) && (CONTROLS[i] != null)) && !OUTPUTS_DATA[i].IS_PROCESSED)
                            {
                                    tmpBuff = new byte[_repSize];
                                    tmpBuff[0] = 0x24; tmpBuff[1] = 0x33; tmpBuff[2] = 0x16; tmpBuff[3] = (byte)(i + 1);
                                    writeElcentral(tmpBuff);
                                    break;
                            }
                        }
                        break;

                    // Skipped for families below 20, and for families above 50 on 4.x firmware
                    // below 4.8. Otherwise it runs the same per-output loop with its own byte 2.
                    case 15: //##
                             //-----------------------
                             //fetch outputs advanced information 
                        if ((DEVICE_PROPERTIES.HW_FAMILY_ID < 20) ||
                        ((DEVICE_PROPERTIES.FW_VER_MAJ == 4) && (DEVICE_PROPERTIES.FW_VER_MIN < 8) && (DEVICE_PROPERTIES.HW_FAMILY_ID > 50)))
                        {
                            OpStatus.Stage++;
                            OpStatus.Attempts = 0;
                            return;
                        }
                        for (int i = 0; i <= DEVICE_PROPERTIES.TOTAL_OUTPUTS; i++)
                        {
                            if ((i >= DEVICE_PROPERTIES.TOTAL_OUTPUTS)||(DEVICE_PROPERTIES.HW_FAMILY_ID < 20))
                            {
                                OpStatus.Stage++;
                                OpStatus.Attempts = 0;
                                return;
                            }
                            else if (((i < DEVICE_PROPERTIES.TOTAL_OUTPUTS) && (CONTROLS[i] != null)) && !OUTPUTS_DATA[i].IS_PROCESSED)
                            {
                                tmpBuff = new byte[_repSize];
                                tmpBuff[0] = 0x24; tmpBuff[1] = 0x33; tmpBuff[2] = 0x18; tmpBuff[3] = (byte)(i + 1);
                                writeElcentral(tmpBuff);
                                break;
                            }
                        }
                        break;

                    // Like the other single-request stages, it advances right after the request,
                    // so the reply is not awaited here.
                    case 3: //##
                            //-----------------------
                            //fetch restart time data
                        fetchElcentral(OpCodes.get_restart_data);
                        OpStatus.Stage++;
                        OpStatus.Attempts = 0;
                        break;

                    case 16: //##
                             //fetch sync time data
                        fetchElcentral(OpCodes.get_sync_data);
                        OpStatus.Stage++;
                        OpStatus.Attempts = 0;
                        break;


                    // Stage 4 runs before stage 5. Both send a request only when the device has
                    // on-board CAN; otherwise they pass with no request.
                    case 5: //##
                            //-----------------------
                            //fetch control unit data (General)
                        if (DEVICE_PROPERTIES.ON_BOARD_CAN)
                        {
                            fetchElcentral(OpCodes.get_HC_gen_data);
                        }
                        OpStatus.Stage++;
                        OpStatus.Attempts = 0;
                        break;

                    case 4: //##
                            //-----------------------
                            //fetch control unit data (Extended)
                        if (DEVICE_PROPERTIES.ON_BOARD_CAN)
                        {
                            fetchElcentral(OpCodes.get_HC_ext_data);
                        }
                        OpStatus.Stage++;
                        OpStatus.Attempts = 0;
                        break;

                    // Stages 6 and 7 send a request only when ON_BOARD_BT is set, and they advance
                    // either way.
                    case 6: //##
                            //-----------------------
                            //fetch control unit data (General)
                        if (DEVICE_PROPERTIES.ON_BOARD_BT)
                        {
                            fetchElcentral(OpCodes.get_BT_gen_data);
                        }
                        OpStatus.Stage++;
                        OpStatus.Attempts = 0;
                        break;

                    case 7: //##
                            //-----------------------
                            //fetch control unit data (Buttons)
                        if (DEVICE_PROPERTIES.ON_BOARD_BT)
                        {
                            fetchElcentral(OpCodes.get_BT_buttons_data);
                        }
                        OpStatus.Stage++;
                        OpStatus.Attempts = 0;
                        break;


                    // Every CANBUS_IU_DATA slot is checked. When ON_BOARD_CAN is false no slot
                    // qualifies, so the first tick reaches i == Length and advances. The
                    // completion branch resets the flags of all non-null units.
                    case 8: //##
                            //-----------------------
                            //fetch canbus input units
                        for (int i = 0; i <= CANBUS_IU_DATA.Length; i++)
                        {
                            if (i >= CANBUS_IU_DATA.Length)
                            {
                                OpStatus.Stage++;
                                for (int j = 0; j < CANBUS_IU_DATA.Length; j++) if (CANBUS_IU_DATA[j] != null) CANBUS_IU_DATA[j].IS_PROCESSED = false;
                                OpStatus.Attempts = 0;
                                return;
                            }
                            else if (DEVICE_PROPERTIES.ON_BOARD_CAN && (CANBUS_IU_DATA[i] != null) && !CANBUS_IU_DATA[i].IS_PROCESSED)
                            {
                                tmpBuff = new byte[_repSize];
                                tmpBuff[0] = 0x24; tmpBuff[1] = 0x33; tmpBuff[2] = 0x22; tmpBuff[3] = (byte)(i + 1);
                                writeElcentral(tmpBuff);
                                break;
                            }
                        }
                        break;

                    // Same pattern as stage 8 for the switch panel slots, with its own byte 2. It
                    // also requires ON_BOARD_CAN.
                    case 10: //##
                             //-----------------------
                             //fetch switch panel modules
                        for (int i = 0; i <= SWITCH_PANEL_DATA.Length; i++)
                        {
                            if (i >= SWITCH_PANEL_DATA.Length)
                            {
                                OpStatus.Stage++;
                                for (int j = 0; j < SWITCH_PANEL_DATA.Length; j++) if (SWITCH_PANEL_DATA[j] != null) SWITCH_PANEL_DATA[j].IS_PROCESSED = false;
                                OpStatus.Attempts = 0;
                                return;
                            }
                            else if (DEVICE_PROPERTIES.ON_BOARD_CAN && (SWITCH_PANEL_DATA[i] != null) && !SWITCH_PANEL_DATA[i].IS_PROCESSED)
                            {
                                tmpBuff = new byte[_repSize];
                                tmpBuff[0] = 0x24; tmpBuff[1] = 0x33; tmpBuff[2] = 0x26; tmpBuff[3] = (byte)(i + 1);
                                writeElcentral(tmpBuff);
                                break;
                            }
                        }
                        break;

                    // Sensor data sets are requested only for families 21–34 or above 50. Other
                    // families pass through every index and advance on the first tick. Byte 3 is
                    // the 1-based data set number.
                    case 11: //##
                             //-----------------------
                             //fetch sensor module data
                        for (int i = 0; i <= SENSOR_MODULE_DATA.DATA_SET_PROCESSED.Length; i++)
                        {
                            if (i >= SENSOR_MODULE_DATA.DATA_SET_PROCESSED.Length)
                            {
                                OpStatus.Stage++;
                                for (int j = 0; j < SENSOR_MODULE_DATA.DATA_SET_PROCESSED.Length; j++) SENSOR_MODULE_DATA.DATA_SET_PROCESSED[j] = false;
                            }
                            else if ((DEVICE_PROPERTIES.HW_FAMILY_ID >= 21 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 34) || DEVICE_PROPERTIES.HW_FAMILY_ID > 50)
                            {
                                if (!SENSOR_MODULE_DATA.DATA_SET_PROCESSED[i])
                                {
                                    tmpBuff = new byte[_repSize];
                                    tmpBuff[0] = 0x24; tmpBuff[1] = 0x33; tmpBuff[2] = 0x28; tmpBuff[3] = (byte)(i + 1);
                                    writeElcentral(tmpBuff);
                                    break;
                                }
                            }
                        }
                        break;

                    // Requires on-board CAN and a first CAN input unit. Part 1 is sent on each
                    // tick until IS_PART1_PROCESSED is set, then part 2 until IS_PART2_PROCESSED
                    // is set, and only then does the stage advance. Byte 3 selects the part.
                    case 9: //##
                            //-----------------------
                            //fetch communication options
                        if (DEVICE_PROPERTIES.ON_BOARD_CAN && (CANBUS_IU_DATA[0] != null))
                        {
                            if (!COMCONTROL_DATA.IS_PART1_PROCESSED)
                            {
                                tmpBuff = new byte[_repSize];
                                tmpBuff[0] = 0x24; tmpBuff[1] = 0x33; tmpBuff[2] = 0x24; tmpBuff[3] = 0x01;
                                writeElcentral(tmpBuff);
                            }
                            else if (!COMCONTROL_DATA.IS_PART2_PROCESSED)
                            {
                                tmpBuff = new byte[_repSize];
                                tmpBuff[0] = 0x24; tmpBuff[1] = 0x33; tmpBuff[2] = 0x24; tmpBuff[3] = 0x02;
                                writeElcentral(tmpBuff);
                            }
                            else
                            {
                                OpStatus.Stage++;
                                OpStatus.Attempts = 0;
                            }
                        }
                        else
                        {
                            OpStatus.Stage++;
                            OpStatus.Attempts = 0;
                        }
           
                        break;

                    // Has the same firmware gate as stage 15 (below 4.8 on families above 50, or
                    // families below 20). Past the gate, only families above 50 or 21–34 are
                    // asked; family 20 or 35–50 advance without a request.
                    case 17: //##
                             //-----------------------
                             //fetch power management data
                        if ((DEVICE_PROPERTIES.HW_FAMILY_ID < 20) ||
                        ((DEVICE_PROPERTIES.FW_VER_MAJ == 4) && (DEVICE_PROPERTIES.FW_VER_MIN < 8) && (DEVICE_PROPERTIES.HW_FAMILY_ID > 50)))
                        {
                            OpStatus.Stage++;
                            OpStatus.Attempts = 0;
                            return;
                        }
                        if ((DEVICE_PROPERTIES.HW_FAMILY_ID > 50) || ((DEVICE_PROPERTIES.HW_FAMILY_ID >= 21) && (DEVICE_PROPERTIES.HW_FAMILY_ID <= 34)))
                        {
                            fetchElcentral(OpCodes.get_pwr_mngmnt_data);
                        }
                        OpStatus.Stage++;
                        OpStatus.Attempts = 0;
                        break;

                    // The firmware gate is 4.10. Past it, only families 100 and up or 22–34 are
                    // asked. For example, family 60 on firmware 4.12 passes the gate but sends
                    // nothing, because 60 is below 100.
                    case 18: //##
                             //-----------------------
                             //fetch motor management data
                        if ((DEVICE_PROPERTIES.HW_FAMILY_ID < 20) ||
                        ((DEVICE_PROPERTIES.FW_VER_MAJ == 4) && (DEVICE_PROPERTIES.FW_VER_MIN < 10) && (DEVICE_PROPERTIES.HW_FAMILY_ID > 50)))
                        {
                            OpStatus.Stage++;
                            OpStatus.Attempts = 0;
                            return;
                        }
                        if ((DEVICE_PROPERTIES.HW_FAMILY_ID >= 100) || ((DEVICE_PROPERTIES.HW_FAMILY_ID >= 22) && (DEVICE_PROPERTIES.HW_FAMILY_ID <= 34)))
                        {
                            fetchElcentral(OpCodes.get_m_ctrl_data);
                        }
                        OpStatus.Stage++;
                        OpStatus.Attempts = 0;
                        break;

                    // Gated at firmware 4.11. Only virtual outputs whose VIRTUALOUTPUTS control
                    // exists are requested. Byte 3 is fixed at 0x01 here (0x02 in stage 21), and
                    // the 1-based index moves to byte 4.
                    case 20: //##
                             //-----------------------
                             //fetch virtual outputs data
                        if ((DEVICE_PROPERTIES.HW_FAMILY_ID < 20) ||
                        ((DEVICE_PROPERTIES.FW_VER_MAJ == 4) && (DEVICE_PROPERTIES.FW_VER_MIN < 11) && (DEVICE_PROPERTIES.HW_FAMILY_ID > 50)))
                        {
                            OpStatus.Stage++;
                            OpStatus.Attempts = 0;
                            return;
                        }
                        for (int i = 0; i <= VOUTPUTS_DATA.Length; i++)
                        {
                            if (i >= VOUTPUTS_DATA.Length)
                            {
                                OpStatus.Stage++;
                                for (int j = 0; j < VOUTPUTS_DATA.Length; j++) if (VIRTUALOUTPUTS[j] != null) VOUTPUTS_DATA[j].IS_PROCESSED = false;
                                OpStatus.Attempts = 0;
                                return;
                            }
                            else if (((i < VOUTPUTS_DATA.Length) && (VIRTUALOUTPUTS[i] != null)) && !VOUTPUTS_DATA[i].IS_PROCESSED)
                            {
                                tmpBuff = new byte[_repSize];
                                tmpBuff[0] = 0x24; tmpBuff[1] = 0x33; tmpBuff[2] = 0x20; tmpBuff[3] = 0x01; tmpBuff[4] = (byte)(i + 1);
                                writeElcentral(tmpBuff);
                                break;
                            }
                        }
                        break;

                    // Uses IS_EXT_PROCESSED rather than IS_PROCESSED, so it is not affected by the
                    // reset at the end of stage 20.
                    case 21: //##
                             //-----------------------
                             //fetch virtual outputs extended data
                        if ((DEVICE_PROPERTIES.HW_FAMILY_ID < 20) ||
                        ((DEVICE_PROPERTIES.FW_VER_MAJ == 4) && (DEVICE_PROPERTIES.FW_VER_MIN < 11) && (DEVICE_PROPERTIES.HW_FAMILY_ID > 50)))
                        {
                            OpStatus.Stage++;
                            OpStatus.Attempts = 0;
                            return;
                        }
                        for (int i = 0; i <= VOUTPUTS_DATA.Length; i++)
                        {
                            if (i >= VOUTPUTS_DATA.Length)
                            {
                                OpStatus.Stage++;
                                for (int j = 0; j < VOUTPUTS_DATA.Length; j++) if (VIRTUALOUTPUTS[j] != null) VOUTPUTS_DATA[j].IS_EXT_PROCESSED = false;
                                OpStatus.Attempts = 0;
                                return;
                            }
                            else if (((i < VOUTPUTS_DATA.Length) && (VIRTUALOUTPUTS[i] != null)) && !VOUTPUTS_DATA[i].IS_EXT_PROCESSED)
                            {
                                tmpBuff = new byte[_repSize];
                                tmpBuff[0] = 0x24; tmpBuff[1] = 0x33; tmpBuff[2] = 0x20; tmpBuff[3] = 0x02; tmpBuff[4] = (byte)(i + 1);
                                writeElcentral(tmpBuff);
                                break;
                            }
                        }
                        break;

                    // Has the same 4.11 gate as stages 20 and 21, then makes a single request and
                    // advances.
                    case 19: //##
                             //-----------------------
                             //fetch inputs control data
                        if ((DEVICE_PROPERTIES.HW_FAMILY_ID < 20) ||
                        ((DEVICE_PROPERTIES.FW_VER_MAJ == 4) && (DEVICE_PROPERTIES.FW_VER_MIN < 11) && (DEVICE_PROPERTIES.HW_FAMILY_ID > 50)))
                        {
                            OpStatus.Stage++;
                            OpStatus.Attempts = 0;
                            return;
                        }
                        fetchElcentral(OpCodes.get_inputs_data);
                        OpStatus.Stage++;
                        OpStatus.Attempts = 0;
                        break;

                    // A local step with no device request; it always advances on the next tick.
                    case 12: //##
                             //-----------------------
                             //update hand controller on childs
                        update_HC_button_list_on_childs();
                        OpStatus.Stage++;
                        OpStatus.Attempts = 0;
                        break;

                    // Every stage from 0 to 21 has its own case, so this branch runs when Stage
                    // reaches 22 after the last stage (or is -1). The timer is stopped before the
                    // awaits, so no tick runs while the dialog closes.
                    default:
                        if ((OpStatus.Stage >= (22)) || (OpStatus.Stage == -1))
                        {
                            syncTimer.Stop();
                            syncTimer = null;
                            OpStatus.Stage = -1;
                            OpStatus.Attempts = 0;
                            btnSync.IsEnabled = true;
                            await syncController.CloseAsync();
                            syncController = null;
                            // The error dialog appears only if at least one stage hit the 50-tick
                            // limit, and it lists those stages.
                            if (OpStatus.ERROR)
                            {
                                await this.ShowMessageAsync((string)this.TryFindResource("msgTitle18"), ((string)this.TryFindResource("msgContent18b") + syncErrorStages));
                            }
                            // Clears the changed flags after a full read, so the values just
                            // loaded are not treated as pending edits.
                            ignoreAllChanges();
                        }
                        else OpStatus.Stage++;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception in a tick ends the whole sync with the same teardown as a normal
                // finish, then shows the message. The changed flags are not cleared on this path.
                syncTimer.Stop();
                syncTimer = null;
                OpStatus.Stage = -1;
                OpStatus.Attempts = 0;
                btnSync.IsEnabled = true;
                await syncController.CloseAsync();
                syncController = null;
                await this.ShowMessageAsync((string)this.TryFindResource("msgExceptionOccured"), ex.Message);
            }
        }
        /// <summary>
        /// Clears DATA_CHANGED and every per-object changed flag. Outputs 0–7, motor controls 0–1
        /// and switch panels 0–3 are walked with fixed counts, while CAN units and virtual outputs
        /// use their array lengths. There is no await before the catch, so the body runs to
        /// completion before the call returns, even though the method is async void.
        /// </summary>
        private async void ignoreAllChanges()
        {
            try
            {
                OpStatus.DATA_CHANGED = false;


                for (int i = 0; i <= 7; i++)
                {
                    if (OUTPUTS_DATA[i] != null)
                    {
                        OUTPUTS_DATA[i].IS_VALUE_CHANGED = false;
                        OUTPUTS_DATA[i].IS_EXT_VALUE_CHANGED = false;
                        OUTPUTS_DATA[i].IS_EXT2_VALUE_CHANGED = false;
                    }
                }
                for (int i = 0; i < 2; i++)
                {
                    if (MCONTROL_DATA[i] != null)
                    {
                        MCONTROL_DATA[i].IS_VALUE_CHANGED = false;
                        MCONTROL_DATA[i].IS_EXT_VALUE_CHANGED = false;
                    }
                }
                if (STATUS_DATA != null)
                {
                    STATUS_DATA.IS_VALUE_CHANGED = false;
                }
                if (HCONTROL_DATA != null)
                {
                    HCONTROL_DATA.IS_VALUE_CHANGED = false;
                    HCONTROL_DATA.IS_EXT_VALUE_CHANGED = false;
                }
                if (BCONTROL_DATA != null)
                {
                    BCONTROL_DATA.IS_VALUE_CHANGED = false;
                    BCONTROL_DATA.IS_BUTTONS_CHANGED = false;
                }
                for (int i = 0; i < CANBUS_IU_DATA.Length; i++)
                {
                    if (CANBUS_IU_DATA[i] != null)
                    {
                        CANBUS_IU_DATA[i].IS_INPUTS_CHANGED = false;
                    }
                }

                if (SENSOR_MODULE_DATA != null)
                {
                    SENSOR_MODULE_DATA.IS_VALUE_CHANGED = false;
                    // Marks the three sensor data sets as processed. synchronizeNow clears these
                    // flags again before a new run starts.
                    SENSOR_MODULE_DATA.DATA_SET_PROCESSED[0] = true;
                    SENSOR_MODULE_DATA.DATA_SET_PROCESSED[1] = true;
                    SENSOR_MODULE_DATA.DATA_SET_PROCESSED[2] = true;
                }

                for (int i = 0; i < 4; i++) if (SWITCH_PANEL_DATA[i] != null) SWITCH_PANEL_DATA[i].IS_VALUE_CHANGED = false;

                if (PWRCONTROL_DATA != null)
                {
                    PWRCONTROL_DATA.IS_VALUE_CHANGED = false;
                }
                if (TEMPCONTROL_DATA != null)
                {
                    TEMPCONTROL_DATA.IS_VALUE_CHANGED = false;
                }
                if (VOLTCONTROL_DATA != null)
                {
                    VOLTCONTROL_DATA.IS_VALUE_CHANGED = false;
                }
                if (COMCONTROL_DATA != null)
                {
                    COMCONTROL_DATA.IS_VALUE_CHANGED = false;
                    COMCONTROL_DATA.IS_EXT_VALUE_CHANGED = false;
                }
                for (int i = 0; i < VOUTPUTS_DATA.Length; i++)
                {
                    if (VOUTPUTS_DATA[i] != null)
                    {
                        VOUTPUTS_DATA[i].IS_VALUE_CHANGED = false;
                        VOUTPUTS_DATA[i].IS_EXT_VALUE_CHANGED = false;
                    }
                }
                if (INPUTSCONTROL_DATA != null)
                {
                    INPUTSCONTROL_DATA.IS_VALUE_CHANGED = false;
                }
            }
            catch (Exception ex)
            {
                await this.ShowMessageAsync((string)this.TryFindResource("msgExceptionOccured"), ex.Message);
            }
        }

        /// <summary>
        /// Clears the changed flags first, so synchronizeNow finds DATA_CHANGED false and starts
        /// reading without the confirmation dialog.
        /// </summary>
        private void btnIgnoreChanges_Click(object sender, RoutedEventArgs e)
        {
            if (_connected && OpStatus.Stage == -1)
            {
                ignoreAllChanges();
                synchronizeNow();
            }
        }
    }
}
