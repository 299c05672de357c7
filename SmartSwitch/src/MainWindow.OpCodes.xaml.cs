/*
 * Defines the operation codes, polling stage order and license result codes used by the main
 * window, together with two status structs, and handles two window events. The tab selection
 * handler saves the notes text under the tab pair being left, updates the current parent and child
 * tab indices, then loads the notes stored for the newly shown tab pair and updates the displayed
 * tab path. The firmware status click reads a remote XML document, shows the version it lists and
 * opens the listed download link in the default handler when that link is an absolute HTTPS
 * address.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using SmartSwitch.Profile;
using System.Xml;
using System.Xml.Serialization;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.IO;
using ControlzEx.Theming;
using System.Data;
using System.Windows.Xps;
using System.Printing;
using HelixToolkit.Wpf;
using Microsoft.Win32;

namespace Smart_Switch
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        //Op code of Stages of "operations"
        private enum OpCodes
        {
            get_sync_data,
            get_serial_number,
            get_firmware,
            get_friendly_id,
            get_uv_protection_data,
            get_restart_data,
            get_outputs_data,
            get_temperature_data,
            start_dfu_mode,
            get_BT_gen_data,
            get_BT_buttons_data,
            get_HC_gen_data,
            get_HC_ext_data,
            get_canbus_iu_data,
            get_canbus_ib_data,
            get_SPL_gen_data,
            get_sensors_data,
            get_outputs_ext_data,
            get_outputs_ext_data2,
            get_pwr_mngmnt_data,
            get_m_ctrl_data,
            get_inputs_data,
            get_voutput_data,
        }

        /// <summary>
        /// Stages start explicitly at 0 and run in declaration order, so END equals the number of
        /// real stages, 22 here.
        /// </summary>
        private enum OpStages
        {
            getSerialNumber = 0,
            getFirmware,
            getFriendlyID,
            getRestartData,
            getHCExtData,
            getHCGenData,
            getBTGenData,
            getBTBtnData,
            getCANBusIUData,
            getCANBusIBData,
            getSPGenData,
            getSensorsData,
            alignButtonsData,
            getOutputsData,
            getOutputsExtData,
            getOutputsExtData2,
            getSyncData,
            getPwrMngtData,
            getMCtrlData,
            getInputsData,
            getVOutputData,
            getVOutputExtData,
            END
        }

        /// <summary>
        /// END follows the six result codes, so its value is 6.
        /// </summary>
        private enum LicenseErrorCode
        {
            LICENSE_OK,
            LICENSE_NOT_FOUND,
            LICENSE_NOT_VALID,
            LICENSE_ON_WRONG_MACHINE,
            LICENSE_IS_EXPIRED,
            LICENSE_EXPIRES_SOON,
            END
        }

        /// <summary>
        /// Stage and Attempts are plain ints, so any stage number can be stored in them, not only
        /// values defined in OpStages.
        /// </summary>
        internal struct OpStatusStruct
        {
            public int Stage;
            public int Attempts;
            public bool DATA_PROCESSED;
            public bool DATA_CHANGED;
            public bool TEST_MODE;
            public bool ERROR;
            public bool IGNORE_CHANGES;
        }

        internal struct OpSyncStruct
        {
            public int Stage;
            public int Attempts;
            public bool START_SIMULATION;
            public bool STOP_SIMULATION;
            public bool DATA_PROCESSED;
            public bool TEST_MODE;
        }

        private void TabContentViewer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                TabControl tabOwner = sender as TabControl;
                // SelectionChanged is a routed event that also bubbles up from nested selectors
                // such as combo boxes, so only events raised by a TabControl are handled.
                if (e.Source is TabControl)
                {
                    // Changes are only handled while the tab control has keyboard focus or the
                    // mouse is over it, and selection changes raised at other times are ignored.
                    if ((tabOwner.IsKeyboardFocused) || tabOwner.IsMouseOver)
                    {
                        STATUS_DATA.ACTIVE_PROFILE_NAME = Path.GetFileName(userNotesFile.Name);
                        // Notes are saved under the key of the tab pair being left, built from the
                        // indices before they are updated below. For example, leaving parent 1
                        // with child 2 writes key "1:2".
                        userNotesFile.SetValue("notes", String.Format("{0}:{1}", parentTabIndex, childTabIndex[parentTabIndex]), STATUS_PAGE.tbNotes.Text);
                        TabControl parentTab = e.Source as TabControl;
                        TabItem childTab = parentTab.SelectedItem as TabItem;
                        //First Level event:
                        if (parentTab.Name == "tabContentViewer")
                        {
                            // Only the parent index changes here, and the child index remembered
                            // for that parent is kept, so returning to a parent restores its last
                            // child key.
                            parentTabIndex = parentTab.SelectedIndex;
                            //Index 0 is tab main:
                            if (parentTabIndex == 0)
                                childTabIndex[0] = 0;
                            else
                            {
                                //Index 1 = tabPeripherals:
                                if (parentTab.SelectedIndex == 1)
                                    childTab = tcPeripheralsContent.SelectedItem as TabItem;
                                //Index 2 = tabAdvanced:
                                if (parentTab.SelectedIndex == 2)
                                    childTab = tcAdvancedContent.SelectedItem as TabItem;
                            }
                        }
                        else
                        {
                            //Second Level event:
                            childTabIndex[parentTabIndex] = parentTab.SelectedIndex;
                            childTab = parentTab.SelectedItem as TabItem;
                        }

                        TabItem selectedTab = tabContentViewer.SelectedItem as TabItem;
                        // The status path is rebuilt from scratch as "->parent->child". childTab
                        // may be null, and the null-conditional keeps that case from throwing.
                        STATUS_DATA.TAB_IN_VIEW = String.Format("->{0}", selectedTab.Header);
                        STATUS_DATA.TAB_IN_VIEW += String.Format("->{0}", childTab?.Header);
                        // The notes key is rebuilt from the updated indices. A pair with no stored
                        // notes clears the text instead of keeping the old tab's notes.
                        if (userNotesFile.HasEntry("notes", String.Format("{0}:{1}", parentTabIndex, childTabIndex[parentTabIndex])))
                        {
                            STATUS_DATA.NOTES_DATA = userNotesFile.GetValue("notes", String.Format("{0}:{1}", parentTabIndex, childTabIndex[parentTabIndex]), "");
                        }
                        else
                            STATUS_DATA.NOTES_DATA = "";
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, (string)TryFindResource("msgExceptionOccured"));
            }
        }

        private void TbFwUpdateStatus_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            //open the process to launch the download link
            XmlTextReader textReader = new XmlTextReader("https://updates.vendor.example/updateFirmware.xml");
            // With no resolver, external references such as DTDs in the downloaded XML are not
            // fetched.
            textReader.XmlResolver = null;

            try
            {
                Version latestVersionFW = null;
                textReader.MoveToContent();
                string elementName = "";
                // The document is only processed when its root element has the expected name. Any
                // other root is ignored without a message.
                if ((textReader.NodeType == XmlNodeType.Element) && (textReader.Name == "Selrevan_DRB"))
                {
                    while (textReader.Read())
                    {
                        if (textReader.NodeType == XmlNodeType.Element)
                        {
                            // Each element's name is remembered, so the text node that follows is
                            // matched to that element in the switch below.
                            elementName = textReader.Name;
                        }
                        else
                        {
                            if ((textReader.NodeType == XmlNodeType.Text) && (textReader.HasValue))
                            {
                                switch (elementName)
                                {
                                    case "version":
                                        {
                                            // Version throws on text it cannot parse, and that
                                            // exception reaches the catch below and is shown in a
                                            // message box.
                                            latestVersionFW = new Version(textReader.Value);
                                            //Check latest firmware version:
                                            tbFwUpdateStatus.Text = string.Format("{0}: {1}v ", TryFindResource("textLatestFW"), latestVersionFW);
                                            break;
                                        }
                                    case "url":
                                        {
                                            Uri downloadUri;
                                            // The link is only opened when it is an absolute
                                            // address with the HTTPS scheme, and other values are
                                            // skipped without a message.
                                            if (Uri.TryCreate(textReader.Value, UriKind.Absolute, out downloadUri) &&
                                                downloadUri.Scheme == Uri.UriSchemeHttps)
                                                System.Diagnostics.Process.Start(downloadUri.AbsoluteUri);
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Network failures, malformed XML and bad version strings raised while reading all
                // end up here.
                MessageBox.Show(ex.Message, "FW read error");
            }
            finally
            {
                // The reader is closed whether or not reading succeeded.
                if (textReader != null)
                    textReader.Close();
            }
        }
    }
}
