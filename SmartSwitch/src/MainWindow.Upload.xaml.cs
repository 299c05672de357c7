/*
 * Adapts the window to the connected device's hardware family and starts a full settings upload.
 * updateHwFamilyID stores the family ID, sets input and output counts, sets which motor, com and
 * simulation controls show or are enabled, looks up a device name, and hands the shared
 * DEVICE_PROPERTIES object to each data model. btnUpload_Click calls uploadNow only when connected
 * and UpStatus.Stage is -1. uploadNow flags the data models as changed, sets Stage to 0 and, after
 * a one-second pause, starts a 50 ms timer whose handler is uploadTimer_Tick. Cancelling the
 * progress dialog stops that timer and puts Stage back to -1, so another upload can start.
 */
using System;
using System.Configuration.Install;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using System.Media;
using System.Windows.Resources;
using Smart_Switch.UserControls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace Smart_Switch
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Family IDs fall into bands: 100 and up, and 51 to 99, get 8 inputs and 8 outputs; 11 to
        /// 50 get 6 inputs and 4 outputs; below 11 get 6 inputs and 8 outputs. For example, ID 33
        /// takes the middle band and the 32 to 34 sub-range, giving 4 inputs, 4 outputs, and
        /// enabled motor and com controls.
        /// </summary>
        private void updateHwFamilyID(byte familyId)
        {
            DEVICE_PROPERTIES.HW_FAMILY_ID = familyId;

            if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 51)
            {
                brMotorOverrideNano.Visibility = Visibility.Collapsed;
                MOTORCONTROL.lblMotorControlHead.Text = (string)TryFindResource("lblMotorControlHead");
                MOTORCONTROL.lblMDirectionA.Content = (string)TryFindResource("lblMDirectionA");
                MOTORCONTROL.lblMDirectionB.Content = (string)TryFindResource("lblMDirectionB");

                DEVICE_PROPERTIES.TOTAL_INPUTS = 8;
                DEVICE_PROPERTIES.TOTAL_OUTPUTS = 8;

                // From 51 to 99 the motor and com panels are disabled and the motor override is
                // hidden. At 100 and above both panels are enabled, and the override's visibility
                // is left unchanged.
                if (DEVICE_PROPERTIES.HW_FAMILY_ID < 100)
                {
                    MOTORCONTROL.IsEnabled = false;
                    COMCONTROL.IsEnabled = false;
                    brMotorOverride.Visibility = Visibility.Collapsed;
                }
                else
                {
                    MOTORCONTROL.IsEnabled = true;
                    COMCONTROL.IsEnabled = true;
                }

                // All eight output simulation buttons show, matching TOTAL_OUTPUTS of 8.
                btnSimOutput1.Visibility = Visibility.Visible;
                btnSimOutput2.Visibility = Visibility.Visible;
                btnSimOutput3.Visibility = Visibility.Visible;
                btnSimOutput4.Visibility = Visibility.Visible;
                btnSimOutput5.Visibility = Visibility.Visible;
                btnSimOutput6.Visibility = Visibility.Visible;
                btnSimOutput7.Visibility = Visibility.Visible;
                btnSimOutput8.Visibility = Visibility.Visible;
            }
            else if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 11)
            {
                brMotorOverride.Visibility = Visibility.Collapsed;

                DEVICE_PROPERTIES.TOTAL_INPUTS = 6;
                DEVICE_PROPERTIES.TOTAL_OUTPUTS = 4;
                MOTORCONTROL.lblMotorControlHead.Text = (string)TryFindResource("lblMotorControlHeadNano");
                MOTORCONTROL.lblMDirectionA.Content = (string)TryFindResource("lblMDirectionANano");
                MOTORCONTROL.lblMDirectionB.Content = (string)TryFindResource("lblMDirectionBNano");

                // Within 11 to 50, only 22 to 23 enable com alone, only 32 to 34 enable both motor
                // and com, and every other ID disables both.
                if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 22 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 23)
                {
                    MOTORCONTROL.IsEnabled = false;
                    COMCONTROL.IsEnabled = true;
                }
                else if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 32 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 34)
                {
                    // This replaces the 6 inputs set above; outputs stay at 4.
                    DEVICE_PROPERTIES.TOTAL_INPUTS = 4;

                    MOTORCONTROL.IsEnabled = true;
                    COMCONTROL.IsEnabled = true;
                }
                else
                {
                    MOTORCONTROL.IsEnabled = false;
                    COMCONTROL.IsEnabled = false;
                }

                btnSimOutput1.Visibility = Visibility.Visible;
                btnSimOutput2.Visibility = Visibility.Visible;
                btnSimOutput3.Visibility = Visibility.Visible;
                btnSimOutput4.Visibility = Visibility.Visible;
                // Buttons 5 to 8 are collapsed because this band has only 4 outputs.
                btnSimOutput5.Visibility = Visibility.Collapsed;
                btnSimOutput6.Visibility = Visibility.Collapsed;
                btnSimOutput7.Visibility = Visibility.Collapsed;
                btnSimOutput8.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Below 11 only the counts change; labels, visibilities and enabled states keep
                // whatever they held before.
                DEVICE_PROPERTIES.TOTAL_INPUTS = 6;
                DEVICE_PROPERTIES.TOTAL_OUTPUTS = 8;
            }

            try
            {
                // Any exception from this lookup, such as an index of -1 when no entry has a
                // matching devID, is swallowed, and DEV_NAME keeps its previous value.
                int index = HW_DEV_NAMES.IndexOf(HW_DEV_NAMES.Where(dev => dev.devID == DEVICE_PROPERTIES.HW_FAMILY_ID).FirstOrDefault());
                DEVICE_PROPERTIES.DEV_NAME = HW_DEV_NAMES[index].devName;
            }
            catch { }

            // Families up to 34 without on-board Bluetooth disable this control. This branch does
            // not reset CONTROL_VISIBILITY.
            if (DEVICE_PROPERTIES.HW_FAMILY_ID <= 34 && !DEVICE_PROPERTIES.ON_BOARD_BT)
            {
                BCONTROL_DATA.IS_CONTROL_ENABLED = false;
            }
            else
            {
                BCONTROL_DATA.IS_CONTROL_ENABLED = true;
                BCONTROL_DATA.CONTROL_VISIBILITY = Visibility.Visible;
            }

            // The H control and every CAN bus entry are enabled exactly when the device reports
            // on-board CAN.
            HCONTROL_DATA.IS_CONTROL_ENABLED = DEVICE_PROPERTIES.ON_BOARD_CAN;

            for (int i = 0; i < CANBUS_IU_DATA.Length; i++)
            {
                CANBUS_IU_DATA[i].IS_CONTROL_ENABLED = DEVICE_PROPERTIES.ON_BOARD_CAN;
            }

            // Each model receives the same DEVICE_PROPERTIES reference, so it sees the counts and
            // family ID set above. Models not yet created are skipped.
            if (MCONTROL_DATA[0] != null)
            {
                MCONTROL_DATA[0].DEV_PROPERTIES = this.DEVICE_PROPERTIES;
            }
            if (MCONTROL_DATA[1] != null)
            {
                MCONTROL_DATA[1].DEV_PROPERTIES = this.DEVICE_PROPERTIES;
            }

            for (int i = 0; i < OUTPUTS_DATA.Length; i++)
            {
                if (CONTROLS[i] != null)
                {
                    OUTPUTS_DATA[i].DEV_PROPERTIES = this.DEVICE_PROPERTIES;
                }
            }

            if (PWRCONTROL_DATA != null)
            {
                PWRCONTROL_DATA.DEV_PROPERTIES = this.DEVICE_PROPERTIES;
            }
            if (TEMPCONTROL_DATA != null)
            {
                TEMPCONTROL_DATA.DEV_PROPERTIES = this.DEVICE_PROPERTIES;
            }
            if (VOLTCONTROL_DATA != null)
            {
                // OWNER is 1 while DEV_PROPERTIES is assigned, so anything the setter runs sees
                // that value. OWNER is -1 again afterwards.
                VOLTCONTROL_DATA.OWNER = 1;
                VOLTCONTROL_DATA.DEV_PROPERTIES = this.DEVICE_PROPERTIES;
                VOLTCONTROL_DATA.OWNER = -1;
            }

            for (int i = 0; i < VOUTPUTS_DATA.Length; i++)
            {
                if (VOUTPUTS_DATA[i] != null)
                {
                    VOUTPUTS_DATA[i].DEV_PROPERTIES = this.DEVICE_PROPERTIES;
                }
            }

            if (INPUTSCONTROL_DATA != null)
            {
                INPUTSCONTROL_DATA.DEV_PROPERTIES = this.DEVICE_PROPERTIES;
            }
            if (COMCONTROL_DATA != null)
            {
                COMCONTROL_DATA.DEV_PROPERTIES = this.DEVICE_PROPERTIES;
            }
            if (SWITCH_PANEL_DATA != null)
            {
                for (int i = 0; i < SWITCH_PANEL_DATA.Length; i++)
                {
                    SWITCH_PANEL_DATA[i].DEV_PROPERTIES = this.DEVICE_PROPERTIES;
                }
            }
            if (SENSOR_MODULE_DATA != null)
            {
                SENSOR_MODULE_DATA.DEV_PROPERTIES = this.DEVICE_PROPERTIES;
            }
        }

        /// <summary>
        /// Stage -1 means no upload is running, so clicks during an upload are ignored.
        /// </summary>
        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            if (_connected && UpStatus.Stage == -1)
            {
                uploadNow();
            }
        }

        private async void uploadNow()
        {
            try
            {
                // The button is re-enabled by the cancel handler or the exception path below.
                btnUpload.IsEnabled = false;

                // The error-stage text starts as a single newline for each upload.
                uploadErrorStages= Environment.NewLine;

                var settings = new MetroDialogSettings();

                settings.NegativeButtonText = (string)TryFindResource("msgCancel");
                settings.AnimateShow = false;
                settings.AnimateHide = false;

                // The dialog starts indeterminate with a 0 to 18 range ready for stage progress.
                // Its cancel button routes to UploadController_Canceled.
                uploadController = await this.ShowProgressAsync((string)TryFindResource("msgTitle17"), (string)TryFindResource("msgContent17a"), false, settings);
                uploadController.SetIndeterminate();
                uploadController.SetCancelable(true);
                uploadController.Canceled += UploadController_Canceled;
                uploadController.Minimum = 0;
                uploadController.Maximum = 18;

                // The loop runs to TOTAL_OUTPUTS, so it depends on updateHwFamilyID having run.
                // For example, a family 11 to 50 device flags only outputs 1 to 4. The third
                // change flag is only set for family IDs above 20.
                for (int i = 0; i < DEVICE_PROPERTIES.TOTAL_OUTPUTS; i++)
                {
                    if (OUTPUTS_DATA[i] != null)
                    {
                        OUTPUTS_DATA[i].IS_VALUE_CHANGED = true;
                        OUTPUTS_DATA[i].IS_EXT_VALUE_CHANGED = true;
                        if (DEVICE_PROPERTIES.HW_FAMILY_ID > 20)
                        {
                            OUTPUTS_DATA[i].IS_EXT2_VALUE_CHANGED = true;
                        }
                    }
                }

                if (STATUS_DATA != null)
                {
                    STATUS_DATA.IS_VALUE_CHANGED = true;
                }

                // These flags are set only on CAN devices. Clearing both COM part flags makes both
                // parts count as unprocessed again.
                if (DEVICE_PROPERTIES.ON_BOARD_CAN && HCONTROL_DATA != null)
                {
                    HCONTROL_DATA.IS_VALUE_CHANGED = true;

                    COMCONTROL_DATA.IS_VALUE_CHANGED = true;
                    COMCONTROL_DATA.IS_EXT_VALUE_CHANGED = true;
                    COMCONTROL_DATA.IS_PART1_PROCESSED = false;
                    COMCONTROL_DATA.IS_PART2_PROCESSED = false;
                }

                if (DEVICE_PROPERTIES.ON_BOARD_BT && BCONTROL_DATA != null)
                {
                    BCONTROL_DATA.IS_VALUE_CHANGED = true;
                    BCONTROL_DATA.IS_BUTTONS_CHANGED = true;
                }

                for (int i = 0; i < CANBUS_IU_DATA.Length; i++)
                {
                    if (CANBUS_IU_DATA[i] != null)
                    {
                        CANBUS_IU_DATA[i].IS_INPUTS_CHANGED = true;
                    }
                }

                // Power settings are flagged only for family IDs above 50.
                if (PWRCONTROL_DATA != null && DEVICE_PROPERTIES.HW_FAMILY_ID > 50)
                {
                    PWRCONTROL_DATA.IS_VALUE_CHANGED = true;
                }

                // These are the same family ranges for which updateHwFamilyID enables
                // MOTORCONTROL: 32 to 34, and 100 and up.
                if ((DEVICE_PROPERTIES.HW_FAMILY_ID >= 32 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 34) || DEVICE_PROPERTIES.HW_FAMILY_ID >= 100)
                {
                    if (MCONTROL_DATA[0] != null)
                    {
                        MCONTROL_DATA[0].IS_VALUE_CHANGED = true;
                        MCONTROL_DATA[0].IS_EXT_VALUE_CHANGED = true;
                    }

                    if (MCONTROL_DATA[1] != null)
                    {
                        MCONTROL_DATA[1].IS_VALUE_CHANGED = true;
                        MCONTROL_DATA[1].IS_EXT_VALUE_CHANGED = true;
                    }
                }

                if (INPUTSCONTROL_DATA != null)
                {
                    INPUTSCONTROL_DATA.IS_VALUE_CHANGED = true;
                }

                for (int i = 0; i < VOUTPUTS_DATA.Length; i++)
                {
                    if (VOUTPUTS_DATA[i] != null)
                    {
                        VOUTPUTS_DATA[i].IS_VALUE_CHANGED = true;
                        VOUTPUTS_DATA[i].IS_EXT_VALUE_CHANGED = true;
                    }
                }

                for (int i=0;i<SWITCH_PANEL_DATA.Length;i++)
                {
                    if (SWITCH_PANEL_DATA[i] != null)
                    {
                        SWITCH_PANEL_DATA[i].IS_VALUE_CHANGED = true;
                    }
                }

                if (SENSOR_MODULE_DATA != null)
                {
                    SENSOR_MODULE_DATA.IS_VALUE_CHANGED = true;
                    // All three sensor data sets are marked unprocessed so each is handled again.
                    SENSOR_MODULE_DATA.DATA_SET_PROCESSED[0] = false;
                    SENSOR_MODULE_DATA.DATA_SET_PROCESSED[1] = false;
                    SENSOR_MODULE_DATA.DATA_SET_PROCESSED[2] = false;
                }

                // Setting Stage to 0 moves it off -1, which blocks further clicks, and clears any
                // error from an earlier upload.
                UpStatus.Stage = 0;
                UpStatus.ERROR = false;

                // The timer starts one second after the dialog appears and the flags are set.
                await Task.Delay(1000);

                // Each 50 ms tick runs uploadTimer_Tick on the UI dispatcher.
                uploadTimer = new System.Windows.Threading.DispatcherTimer();
                uploadTimer.Interval = TimeSpan.FromMilliseconds(50);
                uploadTimer.Tick += new EventHandler(uploadTimer_Tick);
                uploadTimer.Start();
            }
            catch (Exception ex)
            {
                // On failure the button comes back and the dialog closes before the exception
                // message is shown, and closeAfterProcessing is cleared.
                btnUpload.IsEnabled = true;
                if (uploadController != null)
                {
                    await uploadController.CloseAsync();
                    uploadController = null;
                }
                await this.ShowMessageAsync((string)TryFindResource("msgExceptionOccured"), ex.Message);
                closeAfterProcessing = false;
            }
        }

        /// <summary>
        /// Undoes what uploadNow set up, so the next click can start a fresh upload.
        /// </summary>
        private async  void UploadController_Canceled(object sender, EventArgs e)
        {
            btnUpload.IsEnabled = true;

            // Stopping the timer and dropping the reference ends further uploadTimer_Tick calls.
            if (uploadTimer != null)
            {
                uploadTimer.Stop();
                uploadTimer.IsEnabled = false;
                uploadTimer = null;
            }

            // Stage -1 marks the upload as idle again, and the attempt counter starts over.
            UpStatus.Stage = -1;
            UpStatus.Attempts = 0;

            await uploadController.CloseAsync();
            uploadController = null;

            closeAfterProcessing = false;
            // If OpStatus.DATA_CHANGED is set, triggerChange is called with this window after the
            // dialog closes.
            if (OpStatus.DATA_CHANGED)
            {
                triggerChange(this);
            }
        }
    }
}
