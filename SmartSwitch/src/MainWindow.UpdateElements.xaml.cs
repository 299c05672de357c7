/*
 * Decodes one received device frame and copies its fields into the window's shared data objects
 * (outputs, modular panels, sensors, status, Bluetooth, handheld, power, inputs, virtual outputs,
 * CAN bus, COM and switch panels). The first byte, and for some frames the second byte or byte 31,
 * selects which layout applies; a frame that matches no layout changes nothing but the final
 * flags. Most writes sit between OWNER = 1 and OWNER = -1 on the target object and are skipped
 * while that object's *_CHANGED flag is set. After any branch, the first byte is zeroed and both
 * processed flags are raised. The firmware-version frame can also stop syncing and show a dialog.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Linq;
using System.Diagnostics;
using System.Text;
using ControlzEx.Theming;
using HelixToolkit.Wpf;

namespace Smart_Switch
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {

        /// <summary>
        /// Dispatches on buffer[0] through one if/else chain, so exactly one branch runs per call.
        /// Being async void, the caller is not awaited: when a branch awaits a dialog, the final
        /// buffer clear and processed flags are set only after that dialog closes. Multi-byte
        /// fields are read with BitConverter, which uses the platform byte order (little-endian on
        /// x86/x64). Most branches catch their own exceptions and show them in a dialog, so an
        /// out-of-range index from a short buffer or a bad ID ends that branch without ending the
        /// call.
        /// </summary>
        private async void updateElements(Byte[] buffer)//Action! If prefix is 0xFF it means that the frame contains Outputs Status Data. 
        {
            // Every frame that reaches this method resets the counter, whatever its type, before
            // any branch runs.
            HID_ATTEMPTS_COUNTER = 0;

            if (buffer[0] == 0xFF)//Quick Sync
            {
                try
                {
                    // Output IDs in the frame count from 1 and list indexes from 0. An ID of 0 is
                    // also mapped to index 0, so IDs 0 and 1 land in the same slot. Example:
                    // buffer[1] = 5 gives index 4.
                    Int32 out_list_index = 0;
                    if (buffer[1] > 0) { out_list_index = buffer[1] - 1; }

                        // The whole per-output block is skipped while IS_VALUE_CHANGED is set, so
                        // a value held with that flag keeps its current contents. The modular,
                        // temperature and voltage parts below are checked separately and can still
                        // be updated.
                        if (OUTPUTS_DATA[out_list_index] != null && !OUTPUTS_DATA[out_list_index].IS_VALUE_CHANGED)
                        {
                            OUTPUTS_DATA[out_list_index].OWNER = 1;

                            OUTPUTS_DATA[out_list_index].OUTPUT_ID = buffer[1];//Update Output ID

                            // An even index is the first output of a pair, so its partner (index +
                            // 1) gets FUSE_SIZE 0. Example: output ID 3 gives index 2, which
                            // zeroes index 3. Index 3 gets its own fuse size back only when the
                            // frame for ID 4 arrives. The empty catch covers a missing or null
                            // partner at the end of the list.
                            if ((out_list_index % 2) == 0)
                            {
                                try
                                {
                                    OUTPUTS_DATA[out_list_index + 1].OWNER = 1;
                                    OUTPUTS_DATA[out_list_index + 1].FUSE_SIZE = 0;//Reset paired secondary output instantly;
                                    OUTPUTS_DATA[out_list_index + 1].OWNER = -1;
                                }
                                catch { }
                            }

                            // Frame layout for this branch: [2] fuse, [4..6] extended inputs, [7]
                            // inverted bits, [8] function, [9..12] and [13..16] timers, [17..19]
                            // slow fuse, [20..24] temperature settings, [25..27] voltage settings,
                            // [28] fade nibbles. Byte 3 is not read here.
                            OUTPUTS_DATA[out_list_index].FUSE_SIZE = buffer[2];//Update Fuse size(hex Value)
                            // The name is reset to the decimal ID text, e.g. ID 12 gives "12". A
                            // friendly name arrives separately in the 0xFE frame.
                            OUTPUTS_DATA[out_list_index].OUTPUT_NAME = string.Format("{0}", buffer[1]);//Update Output Name - Always numeric at this stage!!!
                            OUTPUTS_DATA[out_list_index].EX_INPUT_1 = buffer[4];//Update Extended Input 1;
                            OUTPUTS_DATA[out_list_index].EX_INPUT_2 = buffer[5];//Update Extended Input 2;
                            OUTPUTS_DATA[out_list_index].EX_INPUT_3 = buffer[6];//Update Extended Input 3;
                            OUTPUTS_DATA[out_list_index].INVERTED_BYTE = buffer[7];//Update Inverted Outputs and Inputs byte;
                            OUTPUTS_DATA[out_list_index].FUNCTION_ID_1 = buffer[8];//Update Function ID;
                            OUTPUTS_DATA[out_list_index].TIMER_1_0 = BitConverter.ToUInt32(buffer, 9);//Update Timer 1;
                            OUTPUTS_DATA[out_list_index].TIMER_2_0 = BitConverter.ToUInt32(buffer, 13);//Update Timer 2;
                            OUTPUTS_DATA[out_list_index].SLOW_FUSE = buffer[17];//Update Pulse On-Off byte;
                            OUTPUTS_DATA[out_list_index].SLOW_FUSE_SIZE = buffer[18];//Update Pulse On-Off byte;
                            OUTPUTS_DATA[out_list_index].SLOW_FUSE_DURATION = buffer[19];//Update Pulse On-Off byte;
                            // Byte 28 packs two 4-bit values: the low nibble goes to fade-in and
                            // the high nibble to fade-out. Example: 0x5A gives FADE_IN_LEVEL 10
                            // and FADE_OUT_LEVEL 5.
                            OUTPUTS_DATA[out_list_index].FADE_IN_LEVEL = (byte)(buffer[28] & 0x0F);//Update Fade in and out parameters
                            OUTPUTS_DATA[out_list_index].FADE_OUT_LEVEL = (byte)((buffer[28] & 0xF0) >> 4);//Update Fade in and out parameters

                            OUTPUTS_DATA[out_list_index].OWNER = -1;
                        }
                    //Modular outputs Update for M+ devices
                    if ((DEVICE_PROPERTIES.HW_FAMILY_ID >= 32 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 34) && out_list_index >= 2 && MCONTROL_DATA[(out_list_index - 2)] != null && !MCONTROL_DATA[(out_list_index - 2)].IS_VALUE_CHANGED)
                    {
                        // For hardware families 32–34, modular panel entries start at output index
                        // 2. Example: output ID 4 gives index 3, which gives MCONTROL_DATA[1].
                        int m_out_index = out_list_index - 2;

                        MCONTROL_DATA[m_out_index].OWNER = 1;

                        // OUTPUT_ID is written on the OUTPUTS_DATA entry while the OWNER bracket
                        // is held on the MCONTROL_DATA entry. The modular copy takes a subset of
                        // the output fields: it has no name, no third extended input and no
                        // function ID.
                        OUTPUTS_DATA[out_list_index].OUTPUT_ID = buffer[1];//Update Output ID

                        MCONTROL_DATA[m_out_index].FUSE_SIZE = buffer[2];//Update Fuse size(hex Value)

                        MCONTROL_DATA[m_out_index].EX_INPUT_1 = buffer[4];//Update Extended Input 1;
                        MCONTROL_DATA[m_out_index].EX_INPUT_2 = buffer[5];//Update Extended Input 2;
                        MCONTROL_DATA[m_out_index].INVERTED_BYTE = buffer[7];//Update Inverted Outputs and Inputs byte;
                        MCONTROL_DATA[m_out_index].TIMER_1_0 = BitConverter.ToUInt32(buffer, 9);//Update Timer 1;
                        MCONTROL_DATA[m_out_index].TIMER_2_0 = BitConverter.ToUInt32(buffer, 13);//Update Timer 2;
                        MCONTROL_DATA[m_out_index].SLOW_FUSE = buffer[17];//Update Pulse On-Off byte;
                        MCONTROL_DATA[m_out_index].SLOW_FUSE_SIZE = buffer[18];//Update Pulse On-Off byte;
                        MCONTROL_DATA[m_out_index].SLOW_FUSE_DURATION = buffer[19];//Update Pulse On-Off byte;

                        MCONTROL_DATA[m_out_index].OWNER = -1;
                    }
                    //Modular outputs Update for M+ 6-16 Channel Devices
                    else if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 101 && out_list_index >= 6 && MCONTROL_DATA[(out_list_index - 6)] != null && !MCONTROL_DATA[(out_list_index - 6)].IS_VALUE_CHANGED)
                    {
                        // For family 101 and above, modular entries start at output index 6.
                        // Example: output ID 9 gives index 8, which gives MCONTROL_DATA[2]. The
                        // family 32–34 branch is tested first, so the two branches cannot both
                        // run.
                        int m_out_index = out_list_index - 6;

                        MCONTROL_DATA[m_out_index].OWNER = 1;

                        OUTPUTS_DATA[out_list_index].OUTPUT_ID = buffer[1];//Update Output ID

                        MCONTROL_DATA[m_out_index].FUSE_SIZE = buffer[2];//Update Fuse size(hex Value)
                        MCONTROL_DATA[m_out_index].EX_INPUT_1 = buffer[4];//Update Extended Input 1;
                        MCONTROL_DATA[m_out_index].EX_INPUT_2 = buffer[5];//Update Extended Input 2;
                        MCONTROL_DATA[m_out_index].INVERTED_BYTE = buffer[7];//Update Inverted Outputs and Inputs byte;
                        MCONTROL_DATA[m_out_index].TIMER_1_0 = BitConverter.ToUInt32(buffer, 9);//Update Timer 1;
                        MCONTROL_DATA[m_out_index].TIMER_2_0 = BitConverter.ToUInt32(buffer, 13);//Update Timer 2;
                        MCONTROL_DATA[m_out_index].SLOW_FUSE = buffer[17];//Update Pulse On-Off byte;
                        MCONTROL_DATA[m_out_index].SLOW_FUSE_SIZE = buffer[18];//Update Pulse On-Off byte;
                        MCONTROL_DATA[m_out_index].SLOW_FUSE_DURATION = buffer[19];//Update Pulse On-Off byte;

                        MCONTROL_DATA[m_out_index].OWNER = -1;
                    }
                        if ( TEMPCONTROL_DATA != null && !TEMPCONTROL_DATA.IS_VALUE_CHANGED )
                        {
                        // Temperature limits are signed 16-bit values at bytes 21–22 and 23–24.
                        // Byte 20 is passed as the fourth argument. The raw output ID (buffer[1]),
                        // not the list index, selects the target.
                        short new_min_value = BitConverter.ToInt16(buffer, 21);
                        short new_max_value = BitConverter.ToInt16(buffer, 23);

                        TEMPCONTROL_DATA.OWNER = 1;

                        TEMPCONTROL_DATA.SET_PARAMETERS(buffer[1], new_min_value, new_max_value, buffer[20]);

                        TEMPCONTROL_DATA.OWNER = -1;
                        }
                        if (VOLTCONTROL_DATA != null && !VOLTCONTROL_DATA.IS_VALUE_CHANGED)
                        {
                            VOLTCONTROL_DATA.OWNER = 1;

                            // Voltage settings use byte 25 as the fourth argument and bytes 26 and
                            // 27 as the limits, keyed by the raw output ID.
                            VOLTCONTROL_DATA.SET_PARAMETERS(buffer[1], buffer[26], buffer[27], buffer[25]);

                            VOLTCONTROL_DATA.OWNER = -1;
                        }

                    // Set even when the update above was skipped, so a frame for a changed output
                    // still counts as received. Index 0 is used when buffer[1] is 0.
                    OUTPUTS_DATA[out_list_index].IS_PROCESSED = true;//All is about processing which is done by another module;
                }
                catch (Exception ex) {await this.ShowMessageAsync("Elements Update Exception", "Error appeared while updating Output Windows.\nError code: 94\n" + ex.ToString());}
            }
            else if (buffer[0] == 0xFE && buffer[1] > 0 && buffer[1] < 9)//Quick Sync - Extended part 1
            {
                try
                {
                    // Only IDs 1–8 reach this point (checked in the condition above), so the
                    // fallback to index 0 never applies here.
                    Int32 out_list_index = 0;
                    if (buffer[1] > 0) { out_list_index = buffer[1] - 1; }

                    if (OUTPUTS_DATA[out_list_index] != null && !OUTPUTS_DATA[out_list_index].IS_EXT_VALUE_CHANGED)
                    {
                        OUTPUTS_DATA[out_list_index].OWNER = 1;
                        // Builds a new array instead of writing into the existing one, so the
                        // property setter receives a fresh reference. Only bytes 0–7 are replaced,
                        // from frame bytes 2–9. Any further bytes keep their current values.
                        Byte[] new_extended_bytes = new byte[OUTPUTS_DATA[out_list_index].EXTENDED_DATA_BYTES.Length];

                        Array.Copy(OUTPUTS_DATA[out_list_index].EXTENDED_DATA_BYTES, new_extended_bytes, OUTPUTS_DATA[out_list_index].EXTENDED_DATA_BYTES.Length);

                        Array.Copy(buffer, 2, new_extended_bytes, 0, 8);

                        OUTPUTS_DATA[out_list_index].EXTENDED_DATA_BYTES = new_extended_bytes;

                        // The friendly name is 16 bytes of UTF-8 at offset 12, with NUL padding
                        // removed. Example: "Lights" followed by ten zero bytes becomes "Lights".
                        OUTPUTS_DATA[out_list_index].FRIENDLY_NAME = Encoding.UTF8.GetString(buffer, 12, 16).Replace("\0", string.Empty);

                        OUTPUTS_DATA[out_list_index].OWNER = -1;
                    }

                    if ((DEVICE_PROPERTIES.HW_FAMILY_ID >= 32 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 34) && out_list_index >= 2 && MCONTROL_DATA[(out_list_index - 2)] != null && !MCONTROL_DATA[(out_list_index - 2)].IS_EXT_VALUE_CHANGED)
                    {
                        // Starts from the output's array, which already holds the new first 8
                        // bytes if the output was updated above. The modular entry therefore gets
                        // the same content in its own array instance, mapped with the same offset
                        // of 2 used for families 32–34.
                        Byte[] new_extended_bytes = new byte[OUTPUTS_DATA[out_list_index].EXTENDED_DATA_BYTES.Length];

                        Array.Copy(OUTPUTS_DATA[out_list_index].EXTENDED_DATA_BYTES, new_extended_bytes, OUTPUTS_DATA[out_list_index].EXTENDED_DATA_BYTES.Length);

                        Array.Copy(buffer, 2, new_extended_bytes, 0, 8);

                        //Update modular data
                        MCONTROL_DATA[(out_list_index - 2)].OWNER = 1;

                        MCONTROL_DATA[(out_list_index - 2)].EXTENDED_DATA_BYTES = new_extended_bytes;

                        MCONTROL_DATA[(out_list_index - 2)].OWNER = -1;
                    }
                    else if (out_list_index >= 6 && MCONTROL_DATA[(out_list_index - 6)] != null && !MCONTROL_DATA[(out_list_index - 6)].IS_EXT_VALUE_CHANGED)
                    {
                        Byte[] new_extended_bytes = new byte[OUTPUTS_DATA[out_list_index].EXTENDED_DATA_BYTES.Length];

                        Array.Copy(OUTPUTS_DATA[out_list_index].EXTENDED_DATA_BYTES, new_extended_bytes, OUTPUTS_DATA[out_list_index].EXTENDED_DATA_BYTES.Length);

                        Array.Copy(buffer, 2, new_extended_bytes, 0, 8);

                        //Update modular data
                        MCONTROL_DATA[(out_list_index - 6)].OWNER = 1;

                        MCONTROL_DATA[(out_list_index - 6)].EXTENDED_DATA_BYTES = new_extended_bytes;

                        MCONTROL_DATA[(out_list_index - 6)].OWNER = -1;
                    }

                    OUTPUTS_DATA[out_list_index].IS_PROCESSED = true;//All is about processing which is done by another module;
                }
                catch (Exception ex) {await this.ShowMessageAsync("Elements Update Exception", "Error appeared while updating extended 1 Output Windows\n" + ex.Message);}
            }
            else if (buffer[0] == 0xFD && (buffer[1] > 0))//Quick Sync - Extended part 2
            {
                try
                {
                    Int32 out_list_index = 0;
                    if (buffer[1] > 0) { out_list_index = buffer[1] - 1; }

                    if (OUTPUTS_DATA[out_list_index] != null && !OUTPUTS_DATA[out_list_index].IS_EXT2_VALUE_CHANGED)
                    {
                        OUTPUTS_DATA[out_list_index].OWNER = 1;

                        // Layout for this branch: [2] and [3] function IDs 2 and 3, [4..19] four
                        // 32-bit timers in the order 1_1, 2_1, 1_2, 2_2, [20] negative polarity
                        // (any non-zero value means true), [21..26] extended bytes.
                        OUTPUTS_DATA[out_list_index].FUNCTION_ID_2 = buffer[2];
                        OUTPUTS_DATA[out_list_index].FUNCTION_ID_3 = buffer[3];
                        OUTPUTS_DATA[out_list_index].TIMER_1_1 = BitConverter.ToUInt32(buffer, 4);
                        OUTPUTS_DATA[out_list_index].TIMER_2_1 = BitConverter.ToUInt32(buffer, 8);
                        OUTPUTS_DATA[out_list_index].TIMER_1_2 = BitConverter.ToUInt32(buffer, 12);
                        OUTPUTS_DATA[out_list_index].TIMER_2_2 = BitConverter.ToUInt32(buffer, 16);
                        OUTPUTS_DATA[out_list_index].NEG_POLARITY_ENABLED = ((buffer[20] > 0) ? true : false);

                        Byte[] new_extended_bytes = new byte[OUTPUTS_DATA[out_list_index].EXTENDED_DATA_BYTES.Length];

                        Array.Copy(OUTPUTS_DATA[out_list_index].EXTENDED_DATA_BYTES, new_extended_bytes, OUTPUTS_DATA[out_list_index].EXTENDED_DATA_BYTES.Length);

                        // The six bytes go to extended-data positions 8–13. Positions 0–7 come
                        // from the 0xFE frame and are kept. The two frame types fill separate
                        // parts of one array, in either order.
                        Array.Copy(buffer, 21, new_extended_bytes, 8, 6);

                        OUTPUTS_DATA[out_list_index].EXTENDED_DATA_BYTES = new_extended_bytes;

                        OUTPUTS_DATA[out_list_index].OWNER = -1;
                    }

                    // Marked even when the update was skipped. This branch accepts any ID above 0,
                    // so an ID beyond the list raises an exception that the catch reports.
                    OUTPUTS_DATA[out_list_index].IS_PROCESSED = true;//All is about processing which is done by another module;
                }
                catch (Exception ex) {await this.ShowMessageAsync("Elements Update Exception", "Error appeared while updating extended 2 Output Windows.\n" + ex.Message);}
            }
            //Sensors stage
            else if (buffer[0] == 'R')//Sensor Data - This is MASTER device 
            {
                try
                {
                    // Byte 31 selects the sensor sub-layout: 7/8, 6, 5, 4, 3 and 2 are specific
                    // boards. Any other value falls to the default fast sync of device-wide
                    // values.
                    if (buffer[31] == 7 || buffer[31] == 8)//Sync CLSU/USB Sensor Data
                    {
                        if (SENSOR_MODULE_DATA != null)
                        {

                            Byte[] sensors_clsu_data = new byte[30];

                            // Byte 31 minus 7 gives slot 0 for value 7 and slot 1 for value 8. The
                            // slot number is stored in element 0, ahead of the copied data.
                            sensors_clsu_data[0] = (byte)(buffer[31] - 7);//where in list should these data go [0] for CLSU or [1] for USB

                            // Copies buffer.Length - 3 bytes into positions 1 onward of a 30-byte
                            // array. With a 32-byte frame that is bytes 1–29. A frame longer than
                            // 32 bytes makes Array.Copy throw, and the outer catch reports it.
                            Array.Copy(buffer, 1, sensors_clsu_data, 1, buffer.Length - 3);

                            SENSOR_MODULE_DATA.OWNER = 1;

                            SENSOR_MODULE_DATA.SENSORS_SYNC_CLSU_DATA = sensors_clsu_data;

                            SENSOR_MODULE_DATA.OWNER = -1;
                        }
                        //End of CLSU Quick Sync
                    }
                    else if (buffer[31] == 6)//Sync SIOU-12 Sensor Data
                    {
                        if (SENSOR_MODULE_DATA != null)
                        {
                                Byte[] sensors_sync_siou_data = new byte[30];

                                // Copies buffer.Length - 2 bytes starting at position 0, so with a
                                // 32-byte frame, bytes 1–30 fill the whole 30-byte array.
                                Array.Copy(buffer, 1, sensors_sync_siou_data, 0, buffer.Length - 2);

                                SENSOR_MODULE_DATA.OWNER = 1;

                                SENSOR_MODULE_DATA.SENSORS_SYNC_SIOU_DATA = sensors_sync_siou_data;

                                SENSOR_MODULE_DATA.OWNER = -1;
                        }

                        if (SENSOR_IO_DATA != null)
                        {
                            SENSOR_IO_DATA.OWNER = 1;

                            SENSOR_IO_DATA.TEMP_SENSORS_COUNT = buffer[1];

                            // Four temperatures are signed 16-bit values spaced 3 bytes apart, at
                            // offsets 3, 6, 9 and 12. The temperature at offset 12 overlaps byte
                            // 13, which is read before the first accelerometer value at 14.
                            SENSOR_IO_DATA.TEMPERATURE_DATA[0] = BitConverter.ToInt16(buffer, 3);
                            SENSOR_IO_DATA.TEMPERATURE_DATA[1] = BitConverter.ToInt16(buffer, 6);
                            SENSOR_IO_DATA.TEMPERATURE_DATA[2] = BitConverter.ToInt16(buffer, 9);
                            SENSOR_IO_DATA.TEMPERATURE_DATA[3] = BitConverter.ToInt16(buffer, 12);

                            // The control is given the change since the last frame, so this call
                            // must come before the stored angle is overwritten on the next line.
                            // Otherwise the difference would always be 0. Example: stored 30, new
                            // 45 gives setRotation(15).
                            SENSOR_IO_CONTROL.setRotation((short)(BitConverter.ToInt16(buffer, 14) - SENSOR_IO_DATA.ACC_DEGS_DATA[0]));
                            SENSOR_IO_DATA.ACC_DEGS_DATA[0] = BitConverter.ToInt16(buffer, 14);
                            SENSOR_IO_DATA.ACC_DEGS_DATA[1] = BitConverter.ToInt16(buffer, 16);
                            SENSOR_IO_DATA.ACC_DEGS_DATA[2] = BitConverter.ToInt16(buffer, 18);

                            // Four unsigned 16-bit extended-input values at offsets 21, 23, 25 and
                            // 27. Byte 20 is not read in this sub-layout.
                            SENSOR_IO_DATA.EXT_INPUTS_DATA[0] = BitConverter.ToUInt16(buffer, 21);
                            SENSOR_IO_DATA.EXT_INPUTS_DATA[1] = BitConverter.ToUInt16(buffer, 23);
                            SENSOR_IO_DATA.EXT_INPUTS_DATA[2] = BitConverter.ToUInt16(buffer, 25);
                            SENSOR_IO_DATA.EXT_INPUTS_DATA[3] = BitConverter.ToUInt16(buffer, 27);


                            SENSOR_IO_DATA.OWNER = -1;

                        }
                        //End of SIOU-12 Quick Sync
                    }
                    else if (buffer[31] == 5)//Sync CAN MASTER Sensor board Data
                    {
                        if (CAN_MASTER_DATA != null)
                        {
                            // Only frame bytes 4–7 are used. A new four-byte array replaces the
                            // old one each time. No OWNER bracket is taken for this object.
                            CAN_MASTER_DATA.SIGNALS_DATA = new[] { buffer[4], buffer[5], buffer[6], buffer[7] };
                        }
                        //End of CAN MASTER SENSORS Quick Sync

                    }
                    else if (buffer[31] == 4)//Sync SDM MASTER Sensor board Digital Data
                    {
                        try
                        {
                        if (SENSOR_MODULE_DATA != null)
                        {
                                //Part 0
                                Byte[] sensors_sync_din_data = new byte[30];

                                // Same 30-byte copy as the SIOU frame: a 32-byte frame fills the
                                // array from bytes 1–30.
                                Array.Copy(buffer, 1, sensors_sync_din_data, 0, buffer.Length - 2);

                                SENSOR_MODULE_DATA.OWNER = 1;

                                SENSOR_MODULE_DATA.SENSORS_SYNC_DIN_DATA = sensors_sync_din_data;

                                SENSOR_MODULE_DATA.OWNER = -1;
                            }

                            // Four switch-panel slots, each reading a 2-byte stride: temperature
                            // at 9+2i, firmware byte at 21+2i, clicks at 22+2i, and a single byte
                            // at 17+i for the sensor value. Null slots are skipped.
                            for (int i = 0; i < 4; i++)
                            {
                                if (SWITCH_PANEL_DATA[i] != null)
                                {
                                    // Raw temperature is in quarter degrees. Example: raw 101
                                    // gives 25.25 and the text "25.25".
                                    SWITCH_PANEL_DATA[i].SPL_TEMPERATURE = string.Format("{0:0.00}", (BitConverter.ToInt16(buffer, i * 2 + 9) * 0.25));
                                    SWITCH_PANEL_DATA[i].SENSOR_VALUE = buffer[i+17];//Attention - this value is transferred through variable structure
                                    //Byte Firmware contains HIGH and LOW nibble codes Example: [2][2] - FW 2.2 or 0xAB - FW 10.11.
                                    SWITCH_PANEL_DATA[i].SPL_FIRMWARE = new byte[] { (byte)((buffer[i * 2 + 21] & 0xF0) >> 4), (byte)(buffer[i * 2 + 21] & 0x0F) };
                                    // Clicks for slot i sit right after that slot's firmware byte.
                                    // Example: slot 1 reads firmware from byte 23 and clicks from
                                    // byte 24.
                                    SWITCH_PANEL_DATA[i].SPL_CLICKS = buffer[i * 2 + 22];
                                }
                            }
                        }
                        catch (Exception ex) {await this.ShowMessageAsync("Sensors Digital data error", ex.Message);}
                        //End of SDM MASTER Digital data Quick Sync

                    }
                    else if (buffer[31] == 3)//Sync SDM MASTER Sensor board Analog Data Part1 - master ONLY
                    {
                        try
                        { 
                        if (SENSOR_MODULE_DATA != null)
                        {
                                //Part 1 - Attention STEP 1 - Sensors first data in conf version - for settings hold off 60 sec at start
                                Byte[] sensors_sync_ain_data = new byte[30];

                                // The analog frame uses the same 30-byte copy from byte 1 as the
                                // digital one, but is stored in its own property.
                                Array.Copy(buffer, 1, sensors_sync_ain_data, 0, buffer.Length - 2);

                                SENSOR_MODULE_DATA.OWNER = 1;

                                SENSOR_MODULE_DATA.SENSORS_SYNC_AIN_DATA = sensors_sync_ain_data;

                                SENSOR_MODULE_DATA.OWNER = -1;
                            }
                        }
                        catch (Exception ex) {await this.ShowMessageAsync("Sensors Analog data error", ex.Message);}
                        //End of SDM MASTER Analog data Quick Sync
                    }
                    else if (buffer[31] == 2)//Sync CANBUS Data
                    {   //Processing Data part 2a - CANBUS Data

                        if (CANBUS_IU_DATA[0] != null)
                        {
                            // Each CAN bus unit takes 5 frame bytes starting at 1 + i*5: three
                            // input-status bytes, then a signed 16-bit temperature. Only element 0
                            // is checked for null before the loop, and every element is written.
                            for (int i = 0; i < CANBUS_IU_DATA.Length; i++)
                            {
                                int can_data_pos = i * 5;

                                CANBUS_IU_DATA[i].INPUTS_STATUS = new byte[] { buffer[can_data_pos + 1], buffer[can_data_pos + 2], buffer[can_data_pos + 3] };

                                short processed_temperature = BitConverter.ToInt16(buffer, can_data_pos + 4);
                                // Temperature is in quarter degrees. Example: raw -20 gives -5 and
                                // the text "-5.00°C".
                                CANBUS_IU_DATA[i].UNIT_TEMPERATURE = string.Format("{0:0.00}°C", (Single)(processed_temperature * 0.25));
                            }
                        }


                        //Processing Data part 2b - COM DATA settings and inputs if COM panel available
                        if (COMCONTROL_DATA != null)
                        {
                            // Eight bytes from offset 21 form one 64-bit value. With a 32-byte
                            // frame this spans bytes 21–28.
                            COMCONTROL_DATA.setActiveStatus = BitConverter.ToUInt64(buffer, 21);
                        }
                        //End of Processing Data part 2b - COM DATA settings and inputs
                        //END OF SYNC CANBUS and COM DATA
                    }
                    else//Sync FAST - DEFAULT SYNC - USED FOR DEVICE BASIC DATA SYNC (ALL DEVICES)
                    {
                        Int32 totalCurrent = 0;
                        
                        // Frame bytes 1..TOTAL_OUTPUTS hold one raw load value per output. They
                        // are summed into totalCurrent for the status page, even for outputs whose
                        // entry is null.
                        for (int i = 0; i < DEVICE_PROPERTIES.TOTAL_OUTPUTS; i++)
                        {
                            totalCurrent += buffer[i+1];

                            if (OUTPUTS_DATA[i] != null)
                            {
                                OUTPUTS_DATA[i].OWNER = 1;

                                // Every output receives the same minimum-voltage byte 14 and the
                                // same status bytes 17 and 18, each as its own new array.
                                OUTPUTS_DATA[i].MIN_VOLTAGE = buffer[14];
                                //================ Output load Calculation according to DC models
                                if (DEVICE_PROPERTIES.HW_FAMILY_ID > 150)//24v systems
                                {
                                    // Load scale depends on the family: 0.245 above 150, 0.099 for
                                    // 21–23, and 0.499 otherwise. Example: raw 20 gives "4.9",
                                    // "2.0" or "10.0" respectively.
                                    OUTPUTS_DATA[i].OUTPUT_LOAD = string.Format("{0:0.0}", (Single)(buffer[i + 1] * 0.245));
                                }
                                else if(DEVICE_PROPERTIES.HW_FAMILY_ID >= 21 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 23)
                                {
                                    OUTPUTS_DATA[i].OUTPUT_LOAD = string.Format("{0:0.0}", (Single)(buffer[i + 1] * 0.099));
                                    // For families 21–23, outputs at index 2 and 3 also feed
                                    // MCONTROL_DATA_NANO[0] and [1] with the same load text and
                                    // shared status bytes.
                                    if (i>=2 && i <= 3 && MCONTROL_DATA_NANO[(i - 2)] != null)
                                    {
                                            //Update modular data
                                            MCONTROL_DATA_NANO[(i - 2)].OWNER = 1;

                                        //Extra handling for Nano IO boards
                                        if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 21 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 23)
                                        {
                                            MCONTROL_DATA_NANO[(i - 2)].OUTPUT_LOAD = string.Format("{0:0.0}", (Single)(buffer[i + 1] * 0.099));
                                        }
                                        MCONTROL_DATA_NANO[(i - 2)].OUTPUTS_STATUS = new byte[] { buffer[17], buffer[18] };

                                            MCONTROL_DATA_NANO[(i - 2)].OWNER = -1;
                                        
                                    }
                                }
                                else if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 32 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 34)
                                {
                                    OUTPUTS_DATA[i].OUTPUT_LOAD = string.Format("{0:0.0}", (Single)(buffer[i + 1] * 0.499));
                                    // For families 32–34, indexes 2 and 3 mirror into
                                    // MCONTROL_DATA[0] and [1] with the 0.499 scale.
                                    if (i>=2 && i <= 3 && MCONTROL_DATA[(i - 2)] != null)
                                    {
                                            //Update modular data
                                            MCONTROL_DATA[(i - 2)].OWNER = 1;

                                        if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 32 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 34)
                                        {
                                            MCONTROL_DATA[(i - 2)].OUTPUT_LOAD = string.Format("{0:0.0}", (Single)(buffer[i + 1] * 0.499));
                                        }
                                        MCONTROL_DATA[(i - 2)].OUTPUTS_STATUS = new byte[] { buffer[17], buffer[18] };

                                            MCONTROL_DATA[(i - 2)].OWNER = -1;
                                        
                                    }
                                }
                                
                                else
                                {
                                    // Families not matched above, including 24–31, 35–150 and
                                    // below 21, use the 0.499 scale.
                                    OUTPUTS_DATA[i].OUTPUT_LOAD = string.Format("{0:0.0}", (Single)(buffer[i + 1] * 0.499));
                                }
                                //================
                                OUTPUTS_DATA[i].OUTPUTS_STATUS = new byte[] { buffer[17], buffer[18] };

                                OUTPUTS_DATA[i].OWNER = -1;

                            }

                            // For family 100 and above, outputs from index 6 mirror into
                            // MCONTROL_DATA[i - 6]. Families above 150 use the 0.245 scale and
                            // others use 0.499. This runs even when the OUTPUTS_DATA entry itself
                            // is null.
                            if (i >= 6 && DEVICE_PROPERTIES.HW_FAMILY_ID >= 100 && MCONTROL_DATA[i - 6] != null)
                            {
                                //Update modular data
                                MCONTROL_DATA[i - 6].OWNER = 1;

                                if (DEVICE_PROPERTIES.HW_FAMILY_ID > 150)//24v systems
                                {
                                    MCONTROL_DATA[i - 6].OUTPUT_LOAD = string.Format("{0:0.0}", (Single)(buffer[i + 1] * 0.245));
                                }
                                else
                                {
                                    MCONTROL_DATA[i - 6].OUTPUT_LOAD = string.Format("{0:0.0}", (Single)(buffer[i + 1] * 0.499));
                                }

                                MCONTROL_DATA[i - 6].OUTPUTS_STATUS = new byte[] { buffer[17], buffer[18] };

                                MCONTROL_DATA[i - 6].OWNER = -1;
                            }
                        }

                        // Only STATUS_PAGE is checked for null here, while the fields below are
                        // written on STATUS_DATA.
                        if (STATUS_PAGE != null)
                        {
                            STATUS_DATA.OWNER = 1;
                            //Processing Data part 3 - Device parser from Quick Sync
                            if ((DEVICE_PROPERTIES.HW_FAMILY_ID >= 21 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 34))
                            {
                                // Families 21–34 use linear scales: voltage is byte 9 × 0.134 and
                                // current is the summed load × 0.099. Example: byte 9 = 100 gives
                                // "13.4", and a total of 50 gives "5.0".
                                STATUS_DATA.VOLTAGE = string.Format("{0:0.0}", (buffer[9] * 0.134));
                                STATUS_DATA.CURRENT = string.Format("{0:0.0}", (Single)(totalCurrent * 0.099));
                            }
                            else
                            {
                                //Old non linear correction - dedicated HACK to match less linear data of prototypes - Sparta 12V targeted.
                                //new Selrevan products - switching places
                                if ((DEVICE_PROPERTIES.HW_REV >= 5) && (buffer[9] > 128))
                                {
                                    // From hardware revision 5, readings above 128 are looked up
                                    // in a table instead. HW_REV is set by the 0x45 serial frame,
                                    // so before that frame arrives this path depends on its
                                    // initial value.
                                    Byte[] voltageLevel = new Byte[] { 41, 43, 45, 47, 49, 51, 53, 55, 57, 59, 61, 63, 65, 67, 69, 71, 73, 75, 77, 79, 81, 83, 85, 87, 89, 91, 93, 95, 97, 99, 101, 103, 105, 107, 109, 111, 113, 115, 117, 119, 121, 123, 125, 127, 128, 129, 131, 133, 135, 137, 139, 140, 142, 143, 145, 146, 148, 149, 151, 152, 153, 155, 156, 158, 159, 160, 161, 163, 164, 165, 166, 167, 168, 169, 170, 171, 172, 173, 174, 175, 176, 177, 178, 179, 180, 181, 182, 183, 184, 185, 186, 187, 188, 189, 190, 191, 192, 193, 194 };
                                    String[] voltageReadingsArray = new String[] { "5.0", "5.25", "5.5", "5.75", "6.0", "6.25", "6.5", "6.75", "7.0", "7.25", "7.5", "7.75", "8.0", "8.25", "8.5", "8.75", "9.0", "9.25" ,"9.5" ,"9.75", "10", "10.25", "10.5", "10.75", "11.0", "11.25", "11.5", "11.75", "12.0", "12.25", "12.5", "12.75", "13.0", "13.25", "13.5", "13.75", "14.0", "14.25", "14.5", "14.75", "15.0", "15.25", "15.5", "15.75", "16.0", "16.25", "16.5", "16.75", "17.0", "17.25", "17.5", "17.75", "18.0", "18.25", "18.5", "18.75", "19.0", "19.25", "19.5", "19.75", "20.0", "20.25", "20.5", "20.75", "21.0", "21.25", "21.5", "21.75", "22.0", "22.25", "22.5", "22.75", "23.0", "23.25", "23.5", "23.75", "24.0", "24.25", "24.5", "24.75", "25.0", "25.25", "25.5", "25.75", "26.0", "26.5", "26.75", "27.0", "27.5", "27.75", "28.0", "28.5", "28.75", "29.0", "29.5", "30.0", "30.5", "31.0", "32.0" };
                                    // Takes the first threshold that is greater than or equal to
                                    // the reading and shows the text at the same position. A
                                    // reading above the last threshold matches nothing and leaves
                                    // VOLTAGE at its previous value.
                                    for (int ic = 0; ic < voltageLevel.Length; ic++)
                                    {
                                        if (buffer[9] <= voltageLevel[ic])
                                        {
                                            STATUS_DATA.VOLTAGE = voltageReadingsArray[ic];
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Linear scale for other cases. Example: byte 9 = 100 gives
                                    // "12.4".
                                    STATUS_DATA.VOLTAGE = string.Format("{0:0.0}", (buffer[9] * 0.124));
                                }
                                //=========
                                if (DEVICE_PROPERTIES.HW_FAMILY_ID > 150)//24v systems
                                {
                                    // Total current uses the same per-family scale as the
                                    // individual loads. Example: total 40 gives "9.8" above family
                                    // 150 and "20.0" otherwise.
                                    STATUS_DATA.CURRENT = string.Format("{0:0.0}", (Single)(totalCurrent * 0.245));
                                }
                                else
                                {
                                    STATUS_DATA.CURRENT = string.Format("{0:0.0}", (Single)(totalCurrent * 0.499));
                                }
                            }

                            //Temperature
                            if (buffer[13] == 0xFF)//High Resolution
                            {
                                // Byte 13 = 0xFF marks high resolution. Bytes 10–11 then form a
                                // signed value in quarter degrees, e.g. 90 gives "22.50".
                                // Otherwise only byte 10 is shown as whole degrees.
                                Int16 temp = BitConverter.ToInt16(buffer, 10);//due to binary complient these variables are merged in buffer. 
                                STATUS_DATA.TEMPERATURE = string.Format("{0:0.00}", (temp * 0.25));
                            }
                            else//Low resolution
                            {
                                STATUS_DATA.TEMPERATURE = string.Format("{0}", buffer[10]);
                            }
                            STATUS_DATA.EX_INPUTS = buffer[12];
                            // Byte 12 is both stored as the extended-input state and passed to the
                            // page to set its indicator LEDs.
                            STATUS_PAGE.bindLEDs(buffer[12]);
                            // The protection limits from bytes 14 and 15 are kept only while no
                            // change is pending. The family decides whether the 24 V or the 12 V
                            // pair is written.
                            if (STATUS_DATA.IS_VALUE_CHANGED == false)
                            {
                                if (DEVICE_PROPERTIES.HW_FAMILY_ID > 150)
                                {
                                    STATUS_DATA.MIN_VOLTAGE_24V = buffer[14];
                                    STATUS_DATA.MAX_VOLTAGE_24V = buffer[15];
                                }
                                else
                                {
                                    STATUS_DATA.MIN_VOLTAGE_12V = buffer[14];
                                    STATUS_DATA.MAX_VOLTAGE_12V = buffer[15];
                                }
                            }

                            STATUS_DATA.OWNER = -1;
                        }

                        if (HCONTROL_DATA != null)
                        {
                            // Handheld click and identity bytes are used only when byte 21 carries
                            // this marker value. The same marker at byte 21 is checked in the 0x23
                            // frame.
                            if (buffer[21] == 0x2A)
                            {
                                HCONTROL_DATA.HC_CLICKS = new Byte[] { buffer[22], buffer[23] };

                                if (buffer[30] != 0)
                                {
                                    // The ID and firmware are updated only when byte 30 is
                                    // non-zero. Firmware is stored with byte 30 first and byte 29
                                    // second.
                                    HCONTROL_DATA.HDC_ID_STRING = string.Format("{0}", buffer[26]);
                                    HCONTROL_DATA.HDC_FIRMWARE = new Byte[] { buffer[30], buffer[29] };
                                }
                            }

                            // Uses the same high-resolution flag (byte 13) as the device
                            // temperature, reading the handheld value from bytes 27–28 in quarter
                            // degrees.
                            if (buffer[13] == 0xFF)
                            {
                                Int16 hdc_temperature = BitConverter.ToInt16(buffer, 27);//temperature precission 0.25 degree
                                HCONTROL_DATA.HDC_TEMPERATURE = string.Format("{0:0.00}°C", (hdc_temperature * 0.25));
                            }
                            else
                            {
                                HCONTROL_DATA.HDC_TEMPERATURE = "[-]°C";
                            }
                        }//End of Handheld Parser


                        if(BCONTROL_DATA != null)
                        {
                            // Bluetooth clicks from byte 25 are taken only when byte 24 holds the
                            // marker value. Otherwise the previous value stays.
                            if(buffer[24] == 0x2A)
                            {
                                BCONTROL_DATA.BLE_CLICKS = (buffer[25]);
                            }
                        }


                        //Processing Data part 5 - General Data - Device Temperature

                        if (TEMPCONTROL_DATA != null)
                        {
                            if (buffer[13] == 0xFF)
                            {
                                // Same decoding as the status page temperature, repeated for the
                                // temperature control. It also takes the handheld temperature from
                                // bytes 27–28.
                                Int16 dev_temperature = BitConverter.ToInt16(buffer, 10);//high resolution - Built in temp. sensor 0.25 degree
                                TEMPCONTROL_DATA.DEV_TEMPERATURE = string.Format("{0:0.00}°C", (dev_temperature * 0.25));

                                dev_temperature = BitConverter.ToInt16(buffer, 27);//temperature precission 0.25 degree
                                TEMPCONTROL_DATA.HDC_TEMPERATURE = string.Format("{0:0.00}°C", (dev_temperature * 0.25));
                            }
                            else
                            {
                                // In low resolution only whole degrees from byte 10 are shown, and
                                // the handheld reading is replaced by the placeholder text.
                                TEMPCONTROL_DATA.DEV_TEMPERATURE = string.Format("{0}°C", buffer[10]);
                                TEMPCONTROL_DATA.HDC_TEMPERATURE = "[-]°C";
                            }
                        }


                        for (int i = 0; i < VOUTPUTS_DATA.Length; i++)
                        {
                            if (VOUTPUTS_DATA[i] != null)
                            {
                                // Every virtual output gets the same two status bytes, 19 and 20,
                                // each as its own new array.
                                VOUTPUTS_DATA[i].VOUTPUTS_STATUS = new byte[] { buffer[19], buffer[20] };
                            }
                        }

                    }
                    // Set inside the try, so it is skipped when an exception occurs. The same flag
                    // is also set unconditionally at the end of the method.
                    AutoSyncStatus.DATA_PROCESSED = true;

                }
                catch (Exception ex) {await this.ShowMessageAsync("Quick Sync Exception", ex.Message);}
                
            }
            else if (buffer[0] == 0x23)//Reads Firmware version reply and reply to check should not go into a flow
            {

                //New method for FW detection - HidDevice reported string in buffer is completely reliable from various reasons
                if (buffer[21]==0x2A)
                {
                    // When the marker is present, bytes 22–26 give the family ID and four
                    // capability flags. Each capability is on only for the value 0xF0.
                    DEVICE_PROPERTIES.HW_FAMILY_ID = buffer[22];
                    DEVICE_PROPERTIES.ON_BOARD_LEDS = (buffer[23] == 0xF0 ? true : false);
                    DEVICE_PROPERTIES.ON_BOARD_CAN = (buffer[24] == 0xF0 ? true : false);
                    //On-board Bluetooth report is buggy due to TYPE2 variant, for now only BT modules are allowed on multi channel DX-RR
                    DEVICE_PROPERTIES.ON_BOARD_BT = ((buffer[25] == 0xF0) || buffer[22] > 100 || buffer[22] == 22 || buffer[22] == 23 ? true : false);
                    DEVICE_PROPERTIES.ON_BOARD_LCD = (buffer[26] == 0xF0 ? true : false);
                }
                else
                {
                    // Without the marker, the device is treated as family 1 with no on-board
                    // capabilities.
                    DEVICE_PROPERTIES.HW_FAMILY_ID = 1;
                    DEVICE_PROPERTIES.ON_BOARD_LEDS = false;
                    DEVICE_PROPERTIES.ON_BOARD_CAN = false;
                    DEVICE_PROPERTIES.ON_BOARD_BT = false;
                    DEVICE_PROPERTIES.ON_BOARD_LCD = false;
                }
                // Subtracting 48 turns an ASCII digit into its number, e.g. '4' gives 4.
                DEVICE_PROPERTIES.FW_VER_MAJ = (buffer[1] -48);
                // The minor version is built from ASCII digits at bytes 3 and 5, plus 8 when byte
                // 6 is also a digit. Example: '4','2' with a non-digit at byte 6 gives 42; with a
                // digit at byte 6 it gives 50.
                DEVICE_PROPERTIES.FW_VER_MIN = (buffer[3] - 48) * 10 + (buffer[5] - 48) + ((buffer[6] >= 0x30 && buffer[6] <= 0x39) ? 8 : 0);//think this is not necessary to use "DEVICE_PROPERTIES.ON_BOARD_LEDS" for fw below 40, but keep it safe

                //AVAILABLE HW_FAMILY_ID's - Dynamically calculated MAX OUTPUTS

                updateHwFamilyID(buffer[22]);


                if (STATUS_DATA != null && STATUS_DATA.IS_VALUE_CHANGED == false)
                {
                    STATUS_DATA.OWNER = 1;
                    //Aqusition of the Firmware string
                    STATUS_DATA.FIRMWARE = Encoding.UTF8.GetString(buffer, 1, 20);
                    STATUS_DATA.DEV_PROPERTIES = DEVICE_PROPERTIES;

                    STATUS_DATA.OWNER = -1;

                }

                //Bug hack - if Firmware is below 4.4 inform user to update fw. At 4.4+ we have stable HW_FAMILY_ID query and no need for the HACK
                if
                (
                        ((DEVICE_PROPERTIES.HW_FAMILY_ID >= 51) && ((DEVICE_PROPERTIES.FW_VER_MAJ < 4) || ((DEVICE_PROPERTIES.FW_VER_MAJ == 4) && ((DEVICE_PROPERTIES.FW_VER_MIN < 40) || (DEVICE_PROPERTIES.FW_VER_MIN >= 60)))))
                        || 
                        ((DEVICE_PROPERTIES.HW_FAMILY_ID >= 21) && ((DEVICE_PROPERTIES.FW_VER_MAJ < 4) || ((DEVICE_PROPERTIES.FW_VER_MAJ == 4) && (DEVICE_PROPERTIES.FW_VER_MIN < 40))))
                )
                {

                    if (syncController != null)
                    {
                        // Sync is stopped before the dialog, so no further frames are requested
                        // while the user decides. Nothing in this method restarts it.
                        stopSyncController();
                        Int32 returnStatus = 0;

                        string msgTitle = string.Format("{0}", TryFindResource("msgTitle28"));
                        string msgContent = string.Format("{0}", TryFindResource("msgContent28"));

                        //Update Firmware and old GUI buttons

                        MetroDialogSettings mySettingsUpdate = new MetroDialogSettings
                        {
                            AffirmativeButtonText = string.Format(" {0} ", TryFindResource("textUpdateFirmware")),
                            NegativeButtonText = string.Format(" {0} ", TryFindResource("msgCancel")),
                            FirstAuxiliaryButtonText = string.Format(" {0}", TryFindResource("textGetOldGUI")),
                            SecondAuxiliaryButtonText = string.Format(" {0}", TryFindResource("textRunOldGUI"))
                            ,ColorScheme = MetroDialogColorScheme.Inverted
                        };
                        MessageDialogResult result = MessageDialogResult.Negative;
                        // Before major version 4 the dialog has one auxiliary button, so only the
                        // download choice is offered, not the older-program launch.
                        if (DEVICE_PROPERTIES.FW_VER_MAJ < 4)
                        {
                            result = await this.ShowMessageAsync(msgTitle, msgContent, MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, mySettingsUpdate);
                        }
                        else
                        {
                            result = await this.ShowMessageAsync(msgTitle, msgContent, MessageDialogStyle.AffirmativeAndNegativeAndDoubleAuxiliary, mySettingsUpdate);
                        }
                        if (result == MessageDialogResult.Affirmative)
                        {
                            returnStatus = 1;
                        }
                        else if (result == MessageDialogResult.FirstAuxiliary)
                        {
                            returnStatus = 2;
                        }
                        else if (result == MessageDialogResult.SecondAuxiliary)
                        {
                            // The older program is started from a subfolder of the current working
                            // directory, not the executable's folder. Versions 4.37 and above pick
                            // one build; all others pick the other.
                            string appPath = Directory.GetCurrentDirectory();
                            System.Diagnostics.Process proc = new System.Diagnostics.Process();
                            proc.EnableRaisingEvents = true;

                            if (DEVICE_PROPERTIES.FW_VER_MAJ == 4 && DEVICE_PROPERTIES.FW_VER_MIN > 36)
                            {
                                proc.StartInfo.FileName = appPath + "\\archive\\Selrevan CC 2.4.0.14\\Selrevan_CC_24014.exe";
                            }
                            else
                            {
                                proc.StartInfo.FileName = appPath + "\\archive\\Selrevan CC 2.3.4\\Selrevan_CC_234.exe";
                            }
                            proc.Start();
                            // Closes this application right after starting the other process.
                            // Process.Start throws if the file is missing, and this branch has no
                            // catch.
                            closeThisApplication();

                        }
                        else if (result == MessageDialogResult.Negative)
                        {
                            returnStatus = 0;
                        }

                        if (returnStatus == 1)
                        {
                            // Reuses the firmware-update button handler directly, passing null
                            // event arguments.
                            btnUpdateFirmware_Click(this, null);
                        }
                        else if (returnStatus == 2)
                        {
                            // Passing a web address to Process.Start opens it through the shell's
                            // default browser on .NET Framework.
                            Process.Start("http://downloads.example/Selrevan_CC_Download_Links.html");
                        }
                    }
                }

            }
            else if (buffer[0] == 0x45)//Reads Serial number and processes vendor lock
            {
                try
                {
                    if (buffer[1] == 0xFF)
                    {
                        // Byte 1 = 0xFF means no serial number. The upload button is disabled in
                        // that case.
                        STATUS_DATA.SERIAL_NUMBER = null;
                        btnUpload.IsEnabled = false;

                    }
                    else
                    {
                        // Byte 2 gives the length of the UTF-8 serial text that starts at byte 3.
                        // NUL bytes are removed.
                        string scannedVendorID = Encoding.UTF8.GetString(buffer, 3, buffer[2]).Replace("\0", string.Empty); // temporary using it for serial numbers
                        STATUS_DATA.SERIAL_NUMBER = scannedVendorID ?? "";
                        // Example: byte 19 = 5 and byte 21 = 1 give "[Rev.5-T1]". Any other value
                        // of byte 21 gives "[Rev.5]".
                        STATUS_DATA.REVISION_NUMBER = "[Rev." + buffer[19] + ((buffer[21]==1) ? "-T1" : "") + "]";
                        // Stored here and later used by the voltage-table choice in the fast sync
                        // branch.
                        DEVICE_PROPERTIES.HW_REV = buffer[19];

                        if (!string.IsNullOrEmpty(vendorSuffix))
                        {
                            // Upload is allowed when the upper-cased ID contains vendorSuffix,
                            // when one is set, or "DX". Only the scanned ID is upper-cased, so the
                            // suffix is compared exactly as stored.
                            if (scannedVendorID.ToUpper().Contains(vendorSuffix) || scannedVendorID.ToUpper().Contains("DX"))
                            {
                                btnUpload.IsEnabled = true;
                            }
                            else
                            {
                                btnUpload.IsEnabled = false;
                            }
                        }
                        else
                        {
                            //Vendor lock verification
                            if (scannedVendorID.ToUpper().Contains(fixedVendor) || scannedVendorID.ToUpper().Contains("DX"))
                            {
                                btnUpload.IsEnabled = true;
                            }
                            else
                            {
                                btnUpload.IsEnabled = false;
                            }
                        }
                    }
                }
                catch (Exception ex) {await this.ShowMessageAsync("Serial number read Exception", ex.Message);}
            }
            else if (buffer[0] == 0x54 && buffer[1] == 0x34)//Reads test mode settings from device
            {
                try
                {
                    // Only 0x01 and 0x00 change TEST_MODE. Any other byte leaves it as it was.
                    if (buffer[2] == 0x01)//Test mode true
                    {
                        TEST_MODE = true;
                    }
                    else if (buffer[2] == 0x00)//Test mode false
                    {
                        TEST_MODE = false;
                    }
                }
                catch (Exception ex) {await this.ShowMessageAsync("Exception at Test mode", ex.Message);}
            }
            else if (buffer[0] == 0x46)//Reads FID
            {
                try {

                    STATUS_DATA.OWNER = 1;

                    // Byte 1 gives the length of the UTF-8 name that starts at byte 2. This branch
                    // does not check IS_VALUE_CHANGED.
                    STATUS_DATA.UNIT_FRIENDLY_NAME = Encoding.UTF8.GetString(buffer, 2, buffer[1]).Replace("\0", string.Empty);

                    STATUS_DATA.OWNER = -1;

                }
                catch (Exception ex) {await this.ShowMessageAsync("Friendly ID read Exception", ex.Message);}
            }
            else if (buffer[0] == 0x56)//Sync Voltage protection only
            {

                try
                {
                    if (STATUS_DATA != null && STATUS_DATA.IS_VALUE_CHANGED == false)
                    {

                        // Limits come from bytes 1 and 2 and go to the 24 V pair above family 150,
                        // otherwise to the 12 V pair. Errors are swallowed silently.
                        if (DEVICE_PROPERTIES.HW_FAMILY_ID > 150)//24v system
                        {
                            STATUS_DATA.MIN_VOLTAGE_24V = buffer[1];
                            STATUS_DATA.MAX_VOLTAGE_24V = buffer[2];
                        }
                        else
                        {
                            STATUS_DATA.MIN_VOLTAGE_12V = buffer[1];
                            STATUS_DATA.MAX_VOLTAGE_12V = buffer[2];
                        }
                    }
                }
                catch { }

            }
            else if (buffer[0] == 0x53)//Reads time elapsed and total time last restart happened
            {

                if (STATUS_DATA != null && STATUS_DATA.IS_VALUE_CHANGED == false)
                {

                    STATUS_DATA.OWNER = 1;
                    // Only bytes 3–5 are kept. Bytes 1–2 are not read.
                    STATUS_DATA.RESTART_DATA = new byte[] { buffer[3], buffer[4], buffer[5] };

                    STATUS_DATA.OWNER = -1;
                }
            }
            else if (buffer[0] == 0x42 && buffer[1] != 0x33)//BLE settings buffer - NAME + ID + PASSWORD + PINCODE
            {
                try
                {
                    // Sub-type 0x0F carries the button layout. Any other sub-type (except 0x33,
                    // excluded above) carries the name, password and address texts.
                    if (buffer[1] != 0x0F && BCONTROL_DATA != null && BCONTROL_DATA.IS_VALUE_CHANGED == false)
                    {
                        BCONTROL_DATA.OWNER = 1;
                        // Fixed-width UTF-8 fields: name at 2–9, password at 10–15, address text
                        // at 16–27. Padding bytes stay in the strings.
                        BCONTROL_DATA.BLE_NAME = Encoding.UTF8.GetString(buffer, 2, 8);
                        BCONTROL_DATA.BLE_PASS = Encoding.UTF8.GetString(buffer, 10, 6);
                        BCONTROL_DATA.BLE_MAC = Encoding.UTF8.GetString(buffer, 16, 12);
                        BCONTROL_DATA.OWNER = -1;
                    }
                    else if (buffer[1] == 0x0F && BCONTROL_DATA != null && BCONTROL_DATA.IS_BUTTONS_CHANGED == false)
                    {
                        try
                        {
                            BCONTROL_DATA.OWNER = 1;
                            for (int i = 0; i < BCONTROL_DATA.BLE_BTN_SYMBOLS.Count; i++)
                            {
                                    // Finds the symbol whose ID equals frame byte i+2 and stores
                                    // its list position. If no ID matches, IndexOf returns -1, and
                                    // the unchecked byte cast turns that into 255.
                                    BCONTROL_DATA.BLE_BTN_SYMBOLS[i] = (byte)BCONTROL_DATA.SYMBOLS_LIST.IndexOf(BCONTROL_DATA.SYMBOLS_LIST.Where(X => X.ID == buffer[i+2]).FirstOrDefault());

                                    // Button colors start at byte 19, one per button.
                                    BCONTROL_DATA.BT_BUTTONS_COLOR[i] = buffer[i + 19];
                                
                            }
                            //BT buttons special functions byte
                            BCONTROL_DATA.BUTTONS_FUNCTION_BYTE = buffer[10];
                            // Child views are refreshed while OWNER is still 1. An exception
                            // anywhere in this block is swallowed, and then OWNER stays at 1.
                            update_BT_button_list_on_childs();

                            BCONTROL_DATA.OWNER = -1;
                        }
                        catch { }
                    }
                }
                catch (Exception ex) {await this.ShowMessageAsync("BLE update Exception", ex.Message);}

            }
            else if (buffer[0] == 0x48 && buffer[1] == 0x11)//Handheld Controller data update
            {
                try
                {
                    if (HCONTROL_DATA != null && HCONTROL_DATA.IS_VALUE_CHANGED == false)
                    {
                        // The frame is copied from byte 2 into an array of _repSize bytes.
                        // _repSize must be at least buffer.Length - 2, or Array.Copy throws and
                        // the catch reports it.
                        Byte[] sensors_hcontrol_data = new byte[_repSize];
                        Array.Copy(buffer, 2, sensors_hcontrol_data, 0, buffer.Length - 2);

                        HCONTROL_DATA.OWNER = 1;

                        HCONTROL_DATA.GENERAL_DATA = sensors_hcontrol_data;

                        HCONTROL_DATA.OWNER = -1;
                    }
                }
                catch (Exception ex) {await this.ShowMessageAsync("Hand Controller Exception", ex.Message);}
            }
            else if (buffer[0] == 0x48 && buffer[1] == 0x13)//Handheld Controller data update
            {
                try
                {
                    if (HCONTROL_DATA != null && HCONTROL_DATA.IS_EXT_VALUE_CHANGED == false)
                    {
                        // Same copy as the 0x11 frame, but stored in the extended property and
                        // gated by the extended change flag.
                        Byte[] sensors_hcontrol_data = new byte[_repSize];
                        Array.Copy(buffer, 2, sensors_hcontrol_data, 0, buffer.Length - 2);

                        HCONTROL_DATA.OWNER = 1;

                        HCONTROL_DATA.GENERAL_DATA_EXT = sensors_hcontrol_data;

                        HCONTROL_DATA.OWNER = -1;
                    }
                }
                catch (Exception ex) {await this.ShowMessageAsync("Hand Controller Exception", ex.Message);}
            }
            else if (buffer[0] == 0x50)//C14 Power Management update
            {
                try
                {
                    if (PWRCONTROL_DATA != null && PWRCONTROL_DATA.IS_VALUE_CHANGED == false)
                    {
                        PWRCONTROL_DATA.OWNER = 1;

                        // The target is always 20 bytes, filled with PM_DATA_BYTES.Length bytes
                        // from offset 3. A shorter current array leaves the tail zero; a longer
                        // one than 20 throws.
                        Byte[] new_pm_bytes = new byte[20];
                        Array.Copy(buffer, 3, new_pm_bytes, 0, PWRCONTROL_DATA.PM_DATA_BYTES.Length);
                        PWRCONTROL_DATA.PM_DATA_BYTES = new_pm_bytes;

                        PWRCONTROL_DATA.OWNER = -1;
                    }
                    if (TEMPCONTROL_DATA != null && TEMPCONTROL_DATA.IS_VALUE_CHANGED == false)
                    {
                        // Temperature limits are signed 16-bit values at 18–19 and 20–21, with
                        // byte 17 as the fourth argument. Target 0 is used instead of an output
                        // ID.
                        short new_min_value = BitConverter.ToInt16(buffer, 18);
                        short new_max_value = BitConverter.ToInt16(buffer, 20);

                        TEMPCONTROL_DATA.OWNER = 1;

                        TEMPCONTROL_DATA.SET_PARAMETERS(0, new_min_value, new_max_value, buffer[17]);

                        TEMPCONTROL_DATA.OWNER = -1;
                    }
                    if (VOLTCONTROL_DATA != null && VOLTCONTROL_DATA.IS_VALUE_CHANGED == false)
                    {
                        VOLTCONTROL_DATA.OWNER = 1;

                        // Only byte 22 carries voltage data here. Both limits are passed as 0.
                        VOLTCONTROL_DATA.SET_PARAMETERS(0, 0, 0, buffer[22]);

                        VOLTCONTROL_DATA.OWNER = -1;
                    }
                    if (COMCONTROL_DATA != null)
                    {
                        COMCONTROL_DATA.OWNER = 1;
                        //MASTER/SLAVE 
                        COMCONTROL_DATA.COM_ROLE_INDEX = (buffer[23]);
                        COMCONTROL_DATA.COM_SLAVE_ID = (buffer[24]);
                        COMCONTROL_DATA.OWNER = -1;
                        //Label show update action
                        try
                        {
                            if (buffer[23] == 0)//Master
                            {
                                lblDevRole.Text = String.Format("| {0} \"{1}\" |", TryFindResource("lblComDevRole"), TryFindResource("cmbComItemMaster"));
                            }
                            else if (buffer[23] == 1)//Slave
                            {
                                // The slave label resource key is built from byte 24 minus 10.
                                // Example: 12 gives "cmbSlave2". A missing resource formats as
                                // empty text, and errors are swallowed.
                                lblDevRole.Text = String.Format("| {0} \"{1} {2}\" |", TryFindResource("lblComDevRole"), TryFindResource("cmbComItemSlave"), TryFindResource(String.Format("cmbSlave{0}", (buffer[24] - 10))));
                            }
                            else//Hybrid or locked to Master (3)
                            {
                                lblDevRole.Text = String.Format("| {0} \"{1} (Locked)\" |", TryFindResource("lblComDevRole"), TryFindResource("cmbComItemMaster"));
                            }
                        }
                        catch { }
                    }
                }
                catch (Exception ex) {await this.ShowMessageAsync("Power Management Exception", ex.Message);}
            }
            else if (buffer[0] == 0x4D)//SYNC M - Means this is PWM-C2 modular versions M panel. Attention to use specific crafted indexes to sync output variables correct way
            {
                if (MCONTROL_DATA[0] != null && MCONTROL_DATA[0].IS_VALUE_CHANGED == false)
                {
                    MCONTROL_DATA[0].OWNER = 1;
                    // Two modular entries each take 10 configuration bytes: entry 0 from bytes
                    // 1–10 and entry 1 from bytes 11–20.
                    for (int i = 0; i < 10; i++)
                    {
                        MCONTROL_DATA[0].PWM_CONFIG_DATA[i] = buffer[i + 1];
                    }

                    MCONTROL_DATA[0].OWNER = -1;
                }

                if (MCONTROL_DATA[1] != null && MCONTROL_DATA[1].IS_VALUE_CHANGED == false)
                {
                    MCONTROL_DATA[1].OWNER = 1;
                    for (int i = 0; i < 10; i++)
                    {
                        MCONTROL_DATA[1].PWM_CONFIG_DATA[i] = buffer[i + 11];
                    }

                    MCONTROL_DATA[1].OWNER = -1;
                }
            }
            else if (buffer[0] == 0xFC)//Inputs Settings
            {
                try
                {
                    // The null check is on INPUTSCONTROL while the data written is
                    // INPUTSCONTROL_DATA.
                    if (INPUTSCONTROL != null && INPUTSCONTROL_DATA.IS_VALUE_CHANGED == false)
                    {
                        INPUTSCONTROL_DATA.OWNER = 1;

                        byte[] new_input_bytes = new byte[INPUTSCONTROL_DATA.DATA_BYTES_COUNT];
                        // DATA_BYTES_COUNT bytes from offset 1 replace the input settings as a new
                        // array.
                        Array.Copy(buffer, 1, new_input_bytes, 0, INPUTSCONTROL_DATA.DATA_BYTES_COUNT);

                        INPUTSCONTROL_DATA.INPUT_DATA_BYTES = new_input_bytes;

                        INPUTSCONTROL_DATA.OWNER = -1;
                    }


                    if (STATUS_DATA!=null)
                    {
                        // Six pull-up indicators. Family above 50 uses bytes 9–12 for indexes 0–3.
                        // Families 32–34 use bytes 9–10 for indexes 0–1. Families 21–24 use bytes
                        // 9–10 for indexes 4–5. Example: family 22, index 4 reads byte 9. All
                        // other combinations are transparent.
                        for (int i = 0; i < 6; i++)
                        {
                            if (i <= 3 && DEVICE_PROPERTIES.HW_FAMILY_ID > 50)
                            {
                                // A byte value of exactly 1 shows the accent brush. Any other
                                // value gives transparent.
                                STATUS_DATA.BG_PU_EXIN[i] = (buffer[i + 9] == 1) ? (Brush)TryFindResource("MahApps.Brushes.Accent3") : (Brushes.Transparent);
                            }
                            else if (i <= 1 && (DEVICE_PROPERTIES.HW_FAMILY_ID >= 32 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 34))
                            {
                                STATUS_DATA.BG_PU_EXIN[i] = (buffer[i + 9] == 1) ? (Brush)TryFindResource("MahApps.Brushes.Accent3") : (Brushes.Transparent);
                            }
                            else if (i >= 4 && (DEVICE_PROPERTIES.HW_FAMILY_ID >= 21 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 24))
                            {
                                STATUS_DATA.BG_PU_EXIN[i] = (buffer[i + 5] == 1) ? (Brush)TryFindResource("MahApps.Brushes.Accent3") : (Brushes.Transparent);
                            }
                            else
                            {
                                STATUS_DATA.BG_PU_EXIN[i] = Brushes.Transparent;
                            }
                        }
                    }
                }
                catch (Exception ex) { await this.ShowMessageAsync("Inputs Settings Exception", ex.Message); }
                //End
            }
            else if (buffer[0] == 0xFB && buffer[1] > 0 && buffer[1] <= VOUTPUTS_DATA.Length)//Virtual Outputs
            {
                try
                {
                    // Only IDs 1..VOUTPUTS_DATA.Length reach this point, so the index is always in
                    // range.
                    Int32 vout_list_index = buffer[1] - 1;

                    if (VOUTPUTS_DATA[vout_list_index] != null && !VOUTPUTS_DATA[vout_list_index].IS_VALUE_CHANGED)
                    {
                        VOUTPUTS_DATA[vout_list_index].OWNER = 1;

                        // Layout: [2..4] extended inputs, [5] inverted bits, [6] function, [7..10]
                        // and [11..14] timers, [15..20] extended bytes, [21..25] temperature
                        // settings, [26..28] voltage settings.
                        VOUTPUTS_DATA[vout_list_index].EX_INPUT_1 = buffer[2];//Update Extended Input 1;
                        VOUTPUTS_DATA[vout_list_index].EX_INPUT_2 = buffer[3];//Update Extended Input 2;
                        VOUTPUTS_DATA[vout_list_index].EX_INPUT_3 = buffer[4];//Update Extended Input 3;
                        VOUTPUTS_DATA[vout_list_index].INVERTED_BYTE = buffer[5];//Update Inverted Outputs and Inputs byte;
                        VOUTPUTS_DATA[vout_list_index].FUNCTION_ID_1 = buffer[6];//Update Function ID;
                        VOUTPUTS_DATA[vout_list_index].TIMER_1 = BitConverter.ToUInt32(buffer, 7);//Update Timer 1;
                        VOUTPUTS_DATA[vout_list_index].TIMER_2 = BitConverter.ToUInt32(buffer, 11);//Update Timer 2;
                        VOUTPUTS_DATA[vout_list_index].EXTENDED_DATA_BYTES = new byte[] { buffer[15], buffer[16], buffer[17], buffer[18], buffer[19], buffer[20] };

                        VOUTPUTS_DATA[vout_list_index].OWNER = -1;
                    }

                    if (TEMPCONTROL_DATA != null && TEMPCONTROL_DATA.IS_VALUE_CHANGED == false)
                    {
                        short new_min_value = BitConverter.ToInt16(buffer, 22);
                        short new_max_value = BitConverter.ToInt16(buffer, 24);

                        TEMPCONTROL_DATA.OWNER = 1;

                        // Virtual outputs are keyed as ID + 8 in the temperature and voltage
                        // controls. Example: virtual output 1 uses 9.
                        TEMPCONTROL_DATA.SET_PARAMETERS((Byte)(buffer[1] + 8), new_min_value, new_max_value, buffer[21]);

                        TEMPCONTROL_DATA.OWNER = -1;
                    }
                    if (VOLTCONTROL_DATA != null && VOLTCONTROL_DATA.IS_VALUE_CHANGED == false)
                    {
                        VOLTCONTROL_DATA.OWNER = 1;

                        VOLTCONTROL_DATA.SET_PARAMETERS((Byte)(buffer[1] + 8), buffer[27], buffer[28], buffer[26]);

                        VOLTCONTROL_DATA.OWNER = -1;
                    }

                    // Marked even when the update was skipped because a change was pending.
                    VOUTPUTS_DATA[vout_list_index].IS_PROCESSED = true;

                }
                catch (Exception ex) {await this.ShowMessageAsync("Virtual Outputs Settings Exception", ex.Message);}
            }
            else if (buffer[0] == 0xFA && buffer[1] > 0 && buffer[1] <= VOUTPUTS_DATA.Length)//Virtual Outputs - Extended part
            {
                try
                {
                    Int32 vout_list_index = buffer[1] - 1;

                    if (VOUTPUTS_DATA[vout_list_index] != null && !VOUTPUTS_DATA[vout_list_index].IS_EXT_VALUE_CHANGED)
                    {

                        VOUTPUTS_DATA[vout_list_index].OWNER = 1;

                        // Six bytes at 2–7 fill the second extended array. The remaining frame
                        // bytes are not read.
                        VOUTPUTS_DATA[vout_list_index].EXTENDED_DATA_BYTES_P2 = new byte[] { buffer[2], buffer[3], buffer[4], buffer[5], buffer[6], buffer[7] };

                        VOUTPUTS_DATA[vout_list_index].OWNER = -1;
                    }

                    VOUTPUTS_DATA[vout_list_index].IS_EXT_PROCESSED = true;//All is about processing which is done by another module;
                }
                catch (Exception ex) {MessageBox.Show(ex.Message, "Virtual Outputs error:");}
            }
            else if (buffer[0] == 0x43)//CANBUS settings//COM DATA
            {
                //CANBUS SETTINGS


                if (buffer[1] == 0x22 && CANBUS_IU_DATA != null )
                {
                    // Byte 2 is the unit ID from 1. An ID of 0 falls back to index 0, but the raw
                    // 0 is still stored as CANBUS_IU_ID below.
                    Int32 canbus_data_index = (buffer[2] > 0) ? buffer[2]-1 : 0;

                    try {

                        CANBUS_IU_DATA[canbus_data_index].OWNER = 1;

                        Byte[] new_canbus_bytes = new byte[CANBUS_IU_DATA[canbus_data_index].DATA_BYTES.Length];

                        CANBUS_IU_DATA[canbus_data_index].CANBUS_IU_ID = buffer[2];

                        // The unit's current DATA_BYTES length decides how many bytes are taken
                        // from offset 3. Errors, including an out-of-range ID, are swallowed.
                        Array.Copy(buffer, 3, new_canbus_bytes, 0, CANBUS_IU_DATA[canbus_data_index].DATA_BYTES.Length);

                        CANBUS_IU_DATA[canbus_data_index].DATA_BYTES = new_canbus_bytes;

                        CANBUS_IU_DATA[canbus_data_index].IS_PROCESSED = true;

                        // The child lists are refreshed for every received unit, while OWNER is
                        // still 1.
                        update_22ch_canbus_inputs_list_on_childs();

                        CANBUS_IU_DATA[canbus_data_index].OWNER = -1;

                    }
                    catch { }

                }
                else if (buffer[1] == 0x24 && COMCONTROL_DATA != null)//COM CONTROL SETTINGS
                {
                    // Both parts are sized by the length of PART1 and read from offset 3.
                    byte[] new_com_input_bytes = new byte[COMCONTROL_DATA.INPUTS_BANK_DATA_PART1.Length];

                    Array.Copy(buffer, 3, new_com_input_bytes, 0, COMCONTROL_DATA.INPUTS_BANK_DATA_PART1.Length);

                    // Byte 2 selects part 1 or 2. Any other value stores nothing. The processed
                    // flag is set before the data is assigned.
                    switch (buffer[2])
                    {
                        case 0x01:
                            {
                                COMCONTROL_DATA.IS_PART1_PROCESSED = true;

                                COMCONTROL_DATA.OWNER = 1;

                                COMCONTROL_DATA.INPUTS_BANK_DATA_PART1 = new_com_input_bytes;

                                COMCONTROL_DATA.OWNER = -1;
                                break;
                            }
                        case 0x02:
                            {
                                COMCONTROL_DATA.IS_PART2_PROCESSED = true;

                                COMCONTROL_DATA.OWNER = 1;

                                COMCONTROL_DATA.INPUTS_BANK_DATA_PART2 = new_com_input_bytes;

                                COMCONTROL_DATA.OWNER = -1;
                                break;
                            }
                    }
                    
                }else if(buffer[1] == 0x26 && SWITCH_PANEL_DATA != null)
                {
                    try
                    {
                        // Byte 2 is the panel number from 1, with 0 falling back to index 0. The
                        // panel's own DATA_BYTES_COUNT sets how many bytes are copied from offset
                        // 3.
                        Int32 spl_data_index = (buffer[2] > 0) ? buffer[2] - 1 : 0;

                        byte[] spl_bytes = new byte[SWITCH_PANEL_DATA[spl_data_index].DATA_BYTES_COUNT];

                        Array.Copy(buffer, 3, spl_bytes, 0, SWITCH_PANEL_DATA[spl_data_index].DATA_BYTES_COUNT);

                        SWITCH_PANEL_DATA[spl_data_index].OWNER = 1;

                        SWITCH_PANEL_DATA[spl_data_index].DATA_BYTES = spl_bytes;

                        SWITCH_PANEL_DATA[spl_data_index].IS_PROCESSED = true;

                        SWITCH_PANEL_DATA[spl_data_index].OWNER = -1;

                    }catch (Exception ex) { await this.ShowMessageAsync("Switch Panel Sync Exception", ex.Message); }
                }

            }
            else if (buffer[0] == 0xF9 && buffer[1] == 0x28 && buffer[2] > 0 && buffer[2] <= 3)//Sensors module configuration data settings
            {
                try
                {
                    // The condition limits byte 2 to 1–3, so the switch always matches one of the
                    // three sets.
                    Int32 sensor_data_set_index = buffer[2]-1;

                    Byte[] new_sensor_config = new byte[SENSOR_MODULE_DATA.DATA_SET_SIZE_EACH];
                    // Each set is DATA_SET_SIZE_EACH bytes from offset 3. SENSOR_MODULE_DATA is
                    // not null-checked, so a missing module goes to the catch.
                    Array.Copy(buffer, 3, new_sensor_config, 0, SENSOR_MODULE_DATA.DATA_SET_SIZE_EACH);

                    SENSOR_MODULE_DATA.OWNER = 1;

                    switch (sensor_data_set_index)
                    {
                        case 0:
                            {
                                SENSOR_MODULE_DATA.DATA_BYTES_SET_1 = new_sensor_config;
                                SENSOR_MODULE_DATA.DATA_SET_PROCESSED[0] = true;
                                break;
                            }
                        case 1:
                            {
                                SENSOR_MODULE_DATA.DATA_BYTES_SET_2 = new_sensor_config;
                                SENSOR_MODULE_DATA.DATA_SET_PROCESSED[1] = true;
                                break;
                            }
                        case 2:
                            {
                                SENSOR_MODULE_DATA.DATA_BYTES_SET_3 = new_sensor_config;
                                SENSOR_MODULE_DATA.DATA_SET_PROCESSED[2] = true;
                                break;
                            }
                    }

                    SENSOR_MODULE_DATA.OWNER = -1;
                }
                catch (Exception ex) { await this.ShowMessageAsync("Sensors Config Data Exception", ex.Message); }
            }
            // Zeroing byte 0 makes a second call with the same array match no branch. Because of
            // the awaits above, this can happen after a dialog has closed.
            buffer[0] = 0;//Clear buffer after use
            // Both flags are set after every call, including frames that matched no branch and
            // branches that failed.
            _DATA_PROCESSED = true;

            AutoSyncStatus.DATA_PROCESSED = true;
        } 
    }
}
