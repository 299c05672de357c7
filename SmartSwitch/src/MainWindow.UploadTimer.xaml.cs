/*
 * Uploads edited device settings to the connected unit one message at a time, driven by repeated
 * ticks of uploadTimer. UpStatus.Stage picks the settings group that the current tick handles, and
 * UpStatus.Attempts counts the ticks spent in that stage. Stages that cover many items send one
 * changed item per tick and advance once a scan finds nothing left. Each message is built in a
 * fresh buffer of _repSize bytes, framed with the same two header bytes and a command number, and
 * handed to writeElcentral, after which the matching change flag is cleared. The dialog in
 * uploadController shows progress and failures; after stage 17, or on any exception, the timer and
 * dialog are torn down and the upload button is enabled again.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Windows.Threading;
using MahApps.Metro.Controls.Dialogs;
using System.Security;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using HelixToolkit.Wpf;
using System.Windows.Media.Media3D;
using System.Printing;
using System.Windows.Markup;

namespace Smart_Switch
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Runs one step of the upload state machine per tick. It is async void so it can await
        /// dialog calls when the upload ends, while every numbered stage runs synchronously within
        /// the tick. Any exception from any stage, including a null data object, lands in the catch
        /// at the end, which aborts the whole upload rather than just that stage.
        /// </summary>
        private async void uploadTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // A new buffer is made on each tick, so every byte starts at zero and any field a
                // stage does not set goes out as zero. Indices up to 31 are written below, so
                // _repSize must be at least 32.
                byte[] ddata = new byte[_repSize];  

                // Progress is the raw stage number, so the bar moves once per stage, not once per
                // item sent. The message is a fixed header, then the text resource for the current
                // stage (uploadStage0, uploadStage1 and so on), then every failed stage recorded
                // so far.
                uploadController.SetProgress(UpStatus.Stage);
                string message = (string)TryFindResource("msgContent17a");
                message += Environment.NewLine + Environment.NewLine + (string)TryFindResource(string.Format("uploadStage{0}", UpStatus.Stage));
                message += uploadErrorStages;
                uploadController.SetMessage(message);

                // Check for endless loop.
                UpStatus.Attempts = UpStatus.Attempts + 1;
                // Attempts grows by one per tick and is reset only when a stage advances, so it
                // counts every tick spent in the current stage, including ticks that each send one
                // item. At 50 the stage is marked failed: its name is appended to
                // uploadErrorStages with an [X] prefix, ERROR is set for the final report, and the
                // switch below already runs the next stage in this same tick. For example, stage 3
                // with 60 changed outputs reaches 50 before it finishes and leaves the remaining
                // outputs unsent.
                if (UpStatus.Attempts >= 50)
                {
                    uploadErrorStages = uploadErrorStages + Environment.NewLine + "[X] -- " + (string)TryFindResource(string.Format("uploadStage{0}", UpStatus.Stage));
                    UpStatus.ERROR = true;
                    UpStatus.Stage = UpStatus.Stage + 1;
                    UpStatus.Attempts = 0;
                }

                // Stages run in numeric order: 0 to 13, then 15, 16 and 17. A stage number with no
                // case, such as 14, reaches default and is only incremented, and 18 or more, or
                // -1, ends the upload. Most stages either send at most one message and advance, or
                // skip themselves on hardware families and firmware that lack the command, still
                // clearing their change flags.
                switch (UpStatus.Stage)
                {
                    // Device name and restart settings go out under command 6, and only when
                    // STATUS_DATA reports a change. In the layout, byte 3 holds the name length,
                    // bytes 4 onward hold the UTF-8 name, and bytes 29 to 31 hold the restart
                    // input, clicks and duration.
                    case 0:
                        // Check for changes.
                        if (STATUS_DATA != null && STATUS_DATA.IS_VALUE_CHANGED)
                        {
                            // Clear Array.
                            Array.Clear(ddata, 0, ddata.Length);

                            // Device name.
                            // Set to user input or long model name if missing.
                            if (!string.IsNullOrEmpty(STATUS_DATA.UNIT_FRIENDLY_NAME))
                            {
                                // The name is UTF-8 encoded straight into the buffer from offset
                                // 4. The length byte at 3 is the encoded byte count, so "Té" gives
                                // 3 rather than 2.
                                Encoding.UTF8.GetBytes(STATUS_DATA.UNIT_FRIENDLY_NAME.ToCharArray(), 0, STATUS_DATA.UNIT_FRIENDLY_NAME.Length, ddata, 4);
                                ddata[3] = (byte)Encoding.UTF8.GetByteCount(STATUS_DATA.UNIT_FRIENDLY_NAME);
                            } else
                            {
                                // Without a friendly name, the model name from DEVICE_PROPERTIES
                                // is written instead, with its character count as the length byte.
                                Encoding.UTF8.GetBytes(DEVICE_PROPERTIES.DEV_NAME.ToCharArray(), 0, DEVICE_PROPERTIES.DEV_NAME.Length, ddata, 4);
                                ddata[3] = (byte)DEVICE_PROPERTIES.DEV_NAME.Length;
                            }

                            ddata[29] = STATUS_DATA.RESTART_INPUT;
                            ddata[30] = STATUS_DATA.RESTART_CLICKS;
                            ddata[31] = STATUS_DATA.RESTART_DURATION;

                            // Config Command.
                            ddata[0] = 0x24;
                            ddata[1] = 0x33;
                            ddata[2] = 6;

                            // If writeElcentral throws, the flag on the next line stays set and
                            // the catch at the end aborts the upload.
                            writeElcentral(ddata);
                            STATUS_DATA.IS_VALUE_CHANGED = false;
                        }
                        // Stage 0 advances on every tick whether or not anything was sent, so an
                        // unchanged status costs exactly one tick.
                        UpStatus.Stage = UpStatus.Stage + 1; UpStatus.Attempts = 0;
                        break;
                    case 1:
                        if (STATUS_DATA != null)
                        {
                            // As in every message built here, bytes 0 and 1 carry the fixed header
                            // and byte 2 the command number, here 10. The restart input, clicks
                            // and duration are packed again at bytes 3 to 5. Unlike stage 0, this
                            // message is sent whenever STATUS_DATA exists, changed or not.
                            ddata[0] = 0x24;
                            ddata[1] = 0x33;
                            ddata[2] = 10;
                            ddata[3] = STATUS_DATA.RESTART_INPUT;                               
                            ddata[4] = STATUS_DATA.RESTART_CLICKS;
                            ddata[5] = STATUS_DATA.RESTART_DURATION;


                            writeElcentral(ddata);
                        }
                            
                        // Proceed to the next upload stage.
                        UpStatus.Stage = UpStatus.Stage + 1; UpStatus.Attempts = 0;
                        break;
                    // Device-wide controls go out under command 3. The voltage limits sit at bytes
                    // 3 and 4, power options from byte 5, the device temperature setting at 19 to
                    // 23, the voltage setting at 24, and the communication role and slave ID at 25
                    // and 26. When the device supports the command, the message is sent on every
                    // upload, even if none of these groups changed.
                    case 2:
                        // Controls.
                        ddata[0] = 0x24;
                        ddata[1] = 0x33;
                        ddata[2] = 3;

                        if (STATUS_DATA != null)
                        {
                            // Families above 150 take the 24 V limits and all others the 12 V
                            // pair. For example, family 151 sends MIN/MAX_VOLTAGE_24V while family
                            // 150 sends MIN/MAX_VOLTAGE_12V.
                            if (DEVICE_PROPERTIES.HW_FAMILY_ID > 150)
                            {
                                ddata[3] = STATUS_DATA.MIN_VOLTAGE_24V;
                                ddata[4] = STATUS_DATA.MAX_VOLTAGE_24V;
                            }
                            else
                            {
                                ddata[3] = STATUS_DATA.MIN_VOLTAGE_12V;
                                ddata[4] = STATUS_DATA.MAX_VOLTAGE_12V;
                            }
                        }

                        // Check if this device supports this command.
                        if (DEVICE_PROPERTIES.HW_FAMILY_ID < 20 || (DEVICE_PROPERTIES.FW_VER_MAJ == 4 && DEVICE_PROPERTIES.FW_VER_MIN < 7 && DEVICE_PROPERTIES.HW_FAMILY_ID > 50))
                        {
                            // Proceed to the next upload stage.
                            UpStatus.Stage = UpStatus.Stage + 1;
                            // Reached for families below 20, or for firmware 4.0 to 4.6 on
                            // families above 50. For example, family 60 on 4.5 skips, while family
                            // 60 on 5.0 and family 40 on 4.5 both send. The change flags of the
                            // four groups are still cleared, so they read as uploaded.
                            UpStatus.Attempts = 0;

                            // Set indicators to false.
                            if (PWRCONTROL_DATA != null) PWRCONTROL_DATA.IS_VALUE_CHANGED = false;
                            if (TEMPCONTROL_DATA != null) TEMPCONTROL_DATA.IS_VALUE_CHANGED = false;
                            if (VOLTCONTROL_DATA != null) VOLTCONTROL_DATA.IS_VALUE_CHANGED = false;
                            if (COMCONTROL_DATA != null) COMCONTROL_DATA.IS_VALUE_CHANGED = false;

                            break;
                        }

                        // Power M options.
                        if (PWRCONTROL_DATA != null)
                        {
                            // The whole PM_DATA_BYTES array is copied from offset 5. Anything past
                            // its fourteenth byte would land on the temperature fields that start
                            // at 19 and be overwritten when TEMPCONTROL_DATA exists.
                            Array.Copy(PWRCONTROL_DATA.PM_DATA_BYTES, 0, ddata, 5, PWRCONTROL_DATA.PM_DATA_BYTES.Length);
                            PWRCONTROL_DATA.IS_VALUE_CHANGED = false;
                        }

                        // Temp control stuff.
                        if (TEMPCONTROL_DATA != null)
                        {
                            // Index 0 of the temperature and voltage-setting arrays holds the
                            // device-level values. Per-output values start at index 1 (stage 3)
                            // and virtual-output values at index 9 (stage 17).
                            ddata[19] = TEMPCONTROL_DATA.TEMP_SETTING_BYTES[0];
                            // GetBytes, reversed on big-endian hosts, always puts the low byte
                            // first, and only the first two bytes are copied, so only the low 16
                            // bits reach the device. For example, an integer minimum of 250
                            // becomes FA 00 at bytes 20 and 21.
                            byte[] minTempBytes = BitConverter.GetBytes(TEMPCONTROL_DATA.DEV_MIN_TEMP[0]);
                            byte[] maxTempBytes = BitConverter.GetBytes(TEMPCONTROL_DATA.DEV_MAX_TEMP[0]);
                            if (!BitConverter.IsLittleEndian)
                            {
                                Array.Reverse(minTempBytes);
                                Array.Reverse(maxTempBytes);
                            }
                            Array.Copy(minTempBytes, 0, ddata, 20, 2);
                            Array.Copy(maxTempBytes, 0, ddata, 22, 2);
                            TEMPCONTROL_DATA.IS_VALUE_CHANGED = false;
                        }

                        // Voltage control stuff.
                        if (VOLTCONTROL_DATA != null)
                        {
                            ddata[24] = VOLTCONTROL_DATA.VOLT_SETTING_BYTES[0];
                            VOLTCONTROL_DATA.IS_VALUE_CHANGED = false;
                        }

                        // COMS.
                        if (COMCONTROL_DATA != null)
                        {
                            // The role index and slave ID are cast to byte, so only their low
                            // eight bits are sent.
                            ddata[25] = (byte)COMCONTROL_DATA.COM_ROLE_INDEX;
                            ddata[26] = (byte)COMCONTROL_DATA.COM_SLAVE_ID;

                            COMCONTROL_DATA.IS_VALUE_CHANGED = false;
                        }

                        writeElcentral(ddata);
                        
                        // Proceed to the next upload stage.
                        UpStatus.Stage = UpStatus.Stage + 1;
                        UpStatus.Attempts = 0;
                        break;
                    // Per-output settings go out under command 4. Each tick scans the outputs from
                    // index 0, sends only the first one that has IS_VALUE_CHANGED set and no fuse
                    // error, and then breaks; clearing that output's flag lets the next tick find
                    // the next one. For example, with outputs 1 and 4 changed, tick one sends
                    // output 1, tick two sends output 4, and tick three finds none, reaches i ==
                    // TOTAL_OUTPUTS and advances.
                    case 3:
                        // Outputs and Timers For loop.
                        for (int i = 0; i <= DEVICE_PROPERTIES.TOTAL_OUTPUTS; i++)    // <= to ensure it gets called even when there is no outputs.
                        {
                            // Check for endless loop.
                            if (i >= DEVICE_PROPERTIES.TOTAL_OUTPUTS)
                            {
                                // Proceed to next state.
                                UpStatus.Stage = UpStatus.Stage + 1;
                                // The loop runs up to i == TOTAL_OUTPUTS inclusive so that this
                                // branch is reached on the scan where no changed output remains.
                                // It is also reached at once when the device has no outputs.
                                UpStatus.Attempts = 0;
                                break;
                            }

                            // Check if command should be executed for this output.
                            if (i < DEVICE_PROPERTIES.TOTAL_OUTPUTS && OUTPUTS_DATA[i] != null && OUTPUTS_DATA[i].IS_VALUE_CHANGED && !OUTPUTS_DATA[i].fuseError)
                            {

                                // Clear Array.
                                int arrayCount = 0;
                                foreach (byte dd in ddata)
                                {
                                    ddata[arrayCount] = 0x00;
                                    arrayCount++;
                                }

                                // voutput is dynamic because it holds either an output or an
                                // M-control entry, and the fields read from it below are resolved
                                // by name at run time. A field missing on the chosen object throws
                                // and aborts the upload.
                                dynamic voutput = null;

                                // For an output whose FUNCTION_ID_1 is 102, several settings come
                                // from an M-control entry instead. On families 32 to 34 the entry
                                // is i - 2, so output 3 uses MCONTROL_DATA[1]; on other families
                                // it is i - 6 from output 6 up, so output 7 uses MCONTROL_DATA[1].
                                // The output ID, minimum voltage, third external input and
                                // function always come from the output itself.
                                if ((DEVICE_PROPERTIES.HW_FAMILY_ID >= 32 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 34) && i >= 2 && OUTPUTS_DATA[i].FUNCTION_ID_1 == 102)
                                    voutput = MCONTROL_DATA[i - 2];
                                else if (i >= 6 && OUTPUTS_DATA[i].FUNCTION_ID_1 == 102) // If NTCDIFFVIEW, use options from M0
                                    voutput = MCONTROL_DATA[i - 6];
                                else
                                    voutput = OUTPUTS_DATA[i];

                                ddata[0] = 0x24;
                                ddata[1] = 0x33;
                                ddata[2] = 4;
                                ddata[3] = OUTPUTS_DATA[i].OUTPUT_ID;
                                // A fuse size of -1 is sent as 0; any other value is cast to byte.
                                ddata[4] = (byte)(voutput.FUSE_SIZE == -1 ? 0 : voutput.FUSE_SIZE);
                                ddata[5] = OUTPUTS_DATA[i].MIN_VOLTAGE;
                                ddata[6] = voutput.EX_INPUT_1;
                                ddata[7] = voutput.EX_INPUT_2;
                                ddata[8] = OUTPUTS_DATA[i].EX_INPUT_3;
                                ddata[9] = voutput.INVERTED_BYTE;
                                ddata[10] = OUTPUTS_DATA[i].FUNCTION_ID_1;

                                // Both timers are 4-byte values written low byte first, at 11 to
                                // 14 and at 15 to 18. For example, an integer timer of 1000
                                // becomes E8 03 00 00.
                                byte[] Timer1 = BitConverter.GetBytes(voutput.TIMER_1_0);
                                byte[] Timer2 = BitConverter.GetBytes(voutput.TIMER_2_0);
                                if (!BitConverter.IsLittleEndian)
                                {
                                    Array.Reverse(Timer1);
                                    Array.Reverse(Timer2);
                                }
                                Array.Copy(Timer1, 0, ddata, 11, 4);
                                Array.Copy(Timer2, 0, ddata, 15, 4);
                                ddata[19] = voutput.SLOW_FUSE;
                                ddata[20] = voutput.SLOW_FUSE_SIZE;
                                ddata[21] = voutput.SLOW_FUSE_DURATION;

                                // Per-output temperature and voltage settings come from the shared
                                // control arrays at index i + 1, which skips the device-level
                                // entry at 0. TEMPCONTROL_DATA and VOLTCONTROL_DATA must be
                                // non-null here, or the upload aborts in the catch.
                                ddata[22] = TEMPCONTROL_DATA.TEMP_SETTING_BYTES[i + 1];
                                // Min Temp 23-24     
                                // Max Temp 25-26     
                                byte[] minTempBytes = BitConverter.GetBytes(TEMPCONTROL_DATA.DEV_MIN_TEMP[i + 1]);
                                byte[] maxTempBytes = BitConverter.GetBytes(TEMPCONTROL_DATA.DEV_MAX_TEMP[i + 1]);
                                if (!BitConverter.IsLittleEndian)
                                {
                                    Array.Reverse(minTempBytes);
                                    Array.Reverse(maxTempBytes);
                                }
                                Array.Copy(minTempBytes, 0, ddata, 23, 2);
                                Array.Copy(maxTempBytes, 0, ddata, 25, 2);

                                // VOLTAGE_DATA_BYTES is read at i + 1 and i + 10, so output 2 uses
                                // entries 3 and 12.
                                ddata[27] = VOLTCONTROL_DATA.VOLT_SETTING_BYTES[i + 1];
                                ddata[28] = VOLTCONTROL_DATA.VOLTAGE_DATA_BYTES[i + 1];
                                ddata[29] = VOLTCONTROL_DATA.VOLTAGE_DATA_BYTES[i + 10];
                            
                                // Fade IN/OUT.
                                if(OUTPUTS_DATA[i].IS_FADE_IN_ENABLED && OUTPUTS_DATA[i].FADE_IN_LEVEL > 0)
                                    ddata[30] = (byte)(0x0F & OUTPUTS_DATA[i].FADE_IN_LEVEL);
                                else
                                    ddata[30] = 0x00;

                                // Byte 30 packs both fades, with the fade-in level in the low four
                                // bits and the fade-out level in the high four. For example,
                                // fade-in 3 and fade-out 5 give 0x53. Levels above 15 keep only
                                // their low four bits, so 18 is sent as 2, and a disabled fade
                                // leaves its half zero.
                                if(OUTPUTS_DATA[i].IS_FADE_OUT_ENABLED && OUTPUTS_DATA[i].FADE_OUT_LEVEL > 0)
                                    ddata[30] |= (byte)(0xF0 & (OUTPUTS_DATA[i].FADE_OUT_LEVEL << 4));
                                else
                                    ddata[30] &= 0x0F;
                                
                                writeElcentral(ddata);
                                OUTPUTS_DATA[i].IS_VALUE_CHANGED = false;
                                // After sending, the extended-change flag of the M-control entry
                                // at the same i - 2 or i - 6 offset is cleared, without checking
                                // the output's function.
                                if (i >= 2 && (DEVICE_PROPERTIES.HW_FAMILY_ID >= 32 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 34) && MCONTROL_DATA[i - 2] != null)
                                    MCONTROL_DATA[i - 2].IS_EXT_VALUE_CHANGED = false;
                                else if(i >= 6 && MCONTROL_DATA[i - 6] != null)
                                    MCONTROL_DATA[i - 6].IS_EXT_VALUE_CHANGED = false;

                                // Breaking here sends one output per tick, and Attempts keeps
                                // counting until the stage finishes.
                                break;
                            }
                        }
                        break;
                    // Output names and extended data go out under command 21, one changed output
                    // per tick as in stage 3, gated on IS_EXT_VALUE_CHANGED and a non-null
                    // CONTROLS entry. In the layout, the output ID is at byte 3, eight extended
                    // bytes at 4 to 11, and the UTF-8 name from 14.
                    case 4:
                        // Outputs M connections.
                        for (int i = 0; i <= DEVICE_PROPERTIES.TOTAL_OUTPUTS; i++)    // <= to ensure it gets called even when there is no outputs.
                        {
                            // Check for endless loop.
                            if (i >= DEVICE_PROPERTIES.TOTAL_OUTPUTS)
                            {
                                // Proceed to next state.
                                UpStatus.Stage = UpStatus.Stage + 1;
                                UpStatus.Attempts = 0;
                                // On families below 30, the extended flags of the first two
                                // M-control entries are cleared when the stage ends. The empty
                                // catch passes over a null or too-short MCONTROL_DATA.
                                if (DEVICE_PROPERTIES.HW_FAMILY_ID < 30)
                                {
                                    try
                                    {
                                        // Set indicator to false.
                                        MCONTROL_DATA[0].IS_EXT_VALUE_CHANGED = false;
                                        MCONTROL_DATA[1].IS_EXT_VALUE_CHANGED = false;
                                    }
                                    catch { }
                                }
                                break;
                            }

                            // Check if command should be executed for this output.
                            if (i < DEVICE_PROPERTIES.TOTAL_OUTPUTS && CONTROLS[i] != null && OUTPUTS_DATA[i].IS_EXT_VALUE_CHANGED)
                            {
                                // Clear Array.
                                Array.Clear(ddata, 0, ddata.Length);

                                // For a function-102 output, the extended bytes come from the
                                // mapped M-control entry as in stage 3. Here the i - 6 mapping
                                // also requires family 100 or higher, and the entry's flag is
                                // cleared as soon as its bytes are copied.
                                if ((DEVICE_PROPERTIES.HW_FAMILY_ID >= 32 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 34) && i >= 2 && OUTPUTS_DATA[i].FUNCTION_ID_1 == 102 && MCONTROL_DATA[i - 2] != null)
                                {
                                    Array.Copy(MCONTROL_DATA[i - 2].EXTENDED_DATA_BYTES, 0, ddata, 4, 8);
                                    MCONTROL_DATA[i - 2].IS_EXT_VALUE_CHANGED = false;
                                }
                                else if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 100 && i >= 6 && OUTPUTS_DATA[i].FUNCTION_ID_1 == 102 && MCONTROL_DATA[i - 6] != null)
                                {
                                    Array.Copy(MCONTROL_DATA[i - 6].EXTENDED_DATA_BYTES, 0, ddata, 4, 8);
                                    MCONTROL_DATA[i - 6].IS_EXT_VALUE_CHANGED = false;
                                }
                                else
                                    Array.Copy(OUTPUTS_DATA[i].EXTENDED_DATA_BYTES, 0, ddata, 4, 8);

                                // The friendly name, or the output name when the friendly name is
                                // empty, is written without a length byte, and the bytes after it
                                // stay zero.
                                if (!string.IsNullOrEmpty(OUTPUTS_DATA[i].FRIENDLY_NAME))
                                    Encoding.UTF8.GetBytes(OUTPUTS_DATA[i].FRIENDLY_NAME.ToCharArray(), 0, OUTPUTS_DATA[i].FRIENDLY_NAME.Length, ddata, 14);
                                else
                                    Encoding.UTF8.GetBytes(OUTPUTS_DATA[i].OUTPUT_NAME.ToCharArray(), 0, OUTPUTS_DATA[i].OUTPUT_NAME.Length, ddata, 14);

                                ddata[0] = 0x24;
                                ddata[1] = 0x33;
                                ddata[2] = 21;
                                ddata[3] = OUTPUTS_DATA[i].OUTPUT_ID;

                                writeElcentral(ddata);
                                OUTPUTS_DATA[i].IS_EXT_VALUE_CHANGED = false;

                                break;
                            }

                        }
                        break;
                    // Second and third functions, four more timers, polarity and the remaining
                    // extended bytes go out per output under command 23, one changed output per
                    // tick. On devices without the command (family below 20, or firmware 4.0 to
                    // 4.6 above family 50), both change flags are cleared on every output instead,
                    // and the empty catch passes over null entries.
                    case 5:
                        // Check if this device supports this command.
                        // Not supported Devices
                        if (DEVICE_PROPERTIES.HW_FAMILY_ID < 20 || (DEVICE_PROPERTIES.FW_VER_MAJ == 4 && DEVICE_PROPERTIES.FW_VER_MIN < 7 && DEVICE_PROPERTIES.HW_FAMILY_ID > 50))
                        {
                            // Proceed to the next upload stage.
                            UpStatus.Stage = UpStatus.Stage + 1;
                            UpStatus.Attempts = 0;

                            for (int i = 0; i < OUTPUTS_DATA.Length; i++)
                            {
                                try
                                {
                                    OUTPUTS_DATA[i].IS_VALUE_CHANGED = false;
                                    OUTPUTS_DATA[i].IS_EXT2_VALUE_CHANGED = false;
                                }
                                catch { }
                            }
                            break;
                        }

                        for (int i = 0; i <= DEVICE_PROPERTIES.TOTAL_OUTPUTS; i++)    // <= to ensure it gets called even when there is no outputs.
                        {
                            // Check for endless loop.
                            if (i >= DEVICE_PROPERTIES.TOTAL_OUTPUTS || DEVICE_PROPERTIES.HW_FAMILY_ID < 20)
                            {
                                // Proceed to next state.
                                UpStatus.Stage = UpStatus.Stage + 1;
                                UpStatus.Attempts = 0;
                                break;
                            }

                            // Check if command should be executed for this output.
                            if (i < DEVICE_PROPERTIES.TOTAL_OUTPUTS && CONTROLS[i] != null && OUTPUTS_DATA[i].IS_EXT2_VALUE_CHANGED)
                            {
                                // Clear Array.
                                Array.Clear(ddata, 0, ddata.Length);

                                // In the layout, the output ID is at byte 3 and functions 2 and 3
                                // at 4 and 5. Timers 1_1, 2_1, 1_2 and 2_2 follow as 4-byte
                                // low-byte-first values at 6, 10, 14 and 18, then the polarity
                                // flag at 22 and extended bytes 8 to 13 at 23 to 28.
                                ddata[0] = 0x24;
                                ddata[1] = 0x33;
                                ddata[2] = 23;
                                ddata[3] = OUTPUTS_DATA[i].OUTPUT_ID;
                                ddata[4] = OUTPUTS_DATA[i].FUNCTION_ID_2;
                                ddata[5] = OUTPUTS_DATA[i].FUNCTION_ID_3;

                                byte[] t11 = BitConverter.GetBytes(OUTPUTS_DATA[i].TIMER_1_1);
                                byte[] t21 = BitConverter.GetBytes(OUTPUTS_DATA[i].TIMER_2_1);
                                byte[] t12 = BitConverter.GetBytes(OUTPUTS_DATA[i].TIMER_1_2);
                                byte[] t22 = BitConverter.GetBytes(OUTPUTS_DATA[i].TIMER_2_2);
                                if (!BitConverter.IsLittleEndian)
                                {
                                    Array.Reverse(t11);
                                    Array.Reverse(t21);
                                    Array.Reverse(t12);
                                    Array.Reverse(t22);
                                }
                                Array.Copy(t11, 0, ddata, 6, 4);
                                Array.Copy(t21, 0, ddata, 10, 4);
                                Array.Copy(t12, 0, ddata, 14, 4);
                                Array.Copy(t22, 0, ddata, 18, 4);

                                ddata[22] = (byte)((OUTPUTS_DATA[i].NEG_POLARITY_ENABLED) ? 0x01 : 0x00);
                                // Check if current or view port command and copy NTC bytes from M0
                                if (i >= 2 && (DEVICE_PROPERTIES.HW_FAMILY_ID >= 32 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 34) && OUTPUTS_DATA[i].FUNCTION_ID_1 == 102 && MCONTROL_DATA[i - 2] != null)
                                {
                                    // For function-102 outputs, extended bytes 8 to 13 come from
                                    // the mapped M-control entry, using the same i - 2 and i - 6
                                    // offsets as stage 3, and that entry's IS_EXT2_VALUE_CHANGED
                                    // is cleared. Every EXTENDED_DATA_BYTES array read here must
                                    // hold at least 14 bytes.
                                    Array.Copy(MCONTROL_DATA[i - 2].EXTENDED_DATA_BYTES, 8, ddata, 23, 6);
                                    MCONTROL_DATA[i - 2].IS_EXT2_VALUE_CHANGED = false;
                                }
                                else if (i >= 6 && OUTPUTS_DATA[i].FUNCTION_ID_1 == 102 && MCONTROL_DATA[i - 6] != null)
                                {
                                     Array.Copy(MCONTROL_DATA[i - 6].EXTENDED_DATA_BYTES, 8, ddata, 23, 6);
                                    MCONTROL_DATA[i - 6].IS_EXT2_VALUE_CHANGED = false;
                                }
                                else
                                    Array.Copy(OUTPUTS_DATA[i].EXTENDED_DATA_BYTES, 8, ddata, 23, 6); 

                                writeElcentral(ddata);
                                OUTPUTS_DATA[i].IS_VALUE_CHANGED = false;
                                OUTPUTS_DATA[i].IS_EXT2_VALUE_CHANGED = false;
                                break;
                            }
                        }
                        break;
                    // General CAN settings go out under command 16, copied whole from offset 3,
                    // and only when the device has an on-board CAN bus. The flag is cleared either
                    // way, so HCONTROL_DATA must exist even on devices without CAN, or the upload
                    // ends in the catch.
                    case 6:
                        // Check if there is an on-board can bus.
                        if (DEVICE_PROPERTIES.ON_BOARD_CAN)
                        {
                            Array.Copy(HCONTROL_DATA.GENERAL_DATA, 0, ddata, 3, HCONTROL_DATA.GENERAL_DATA.Length);
                            ddata[0] = 0x24;
                            ddata[1] = 0x33;
                            ddata[2] = 16;
                            writeElcentral(ddata);
                        }

                        // Proceed to the next upload stage.
                        UpStatus.Stage = UpStatus.Stage + 1;
                        UpStatus.Attempts = 0;
                        HCONTROL_DATA.IS_VALUE_CHANGED = false;
                        break;
                    case 7:
                        // Check if there is an on-board can bus.
                        if (DEVICE_PROPERTIES.ON_BOARD_CAN)
                        {
                            // Extended CAN settings follow the same pattern as stage 6, using
                            // command 18 and clearing IS_EXT_VALUE_CHANGED.
                            Array.Copy(HCONTROL_DATA.GENERAL_DATA_EXT, 0, ddata, 3, HCONTROL_DATA.GENERAL_DATA_EXT.Length);
                            ddata[0] = 0x24;
                            ddata[1] = 0x33;
                            ddata[2] = 18;
                            writeElcentral(ddata);
                        }

                        // Proceed to the next upload stage.
                        UpStatus.Stage = UpStatus.Stage + 1;
                        UpStatus.Attempts = 0;
                        HCONTROL_DATA.IS_EXT_VALUE_CHANGED = false;
                        break;
                    // The Bluetooth name and password go out under command 12, only when the
                    // device has a Bluetooth module and the BLE settings changed. The name is
                    // written from byte 3 and the password from byte 11, each UTF-8 encoded with
                    // no length byte.
                    case 8:
                        // Check if there is an on-board bluetooth module.
                        if (DEVICE_PROPERTIES.ON_BOARD_BT && BCONTROL_DATA != null && BCONTROL_DATA.IS_VALUE_CHANGED)
                        {
                            // Clear Array.
                            for (int i = 0; i < ddata.Length; i++)
                            {
                                ddata[i] = 0x00;
                            }

                            // Copy BLE Name.
                            Encoding.UTF8.GetBytes(BCONTROL_DATA.BLE_NAME.ToCharArray(), 0, BCONTROL_DATA.BLE_NAME.Length, ddata, 3);
                            Encoding.UTF8.GetBytes(BCONTROL_DATA.BLE_PASS.ToCharArray(), 0, BCONTROL_DATA.BLE_PASS.Length, ddata, 11);


                            ddata[0] = 0x24;
                            ddata[1] = 0x33;
                            ddata[2] = 12;
                            writeElcentral(ddata);
                        }

                        // Proceed to the next upload stage.
                        UpStatus.Stage = UpStatus.Stage + 1;
                        UpStatus.Attempts = 0;
                        if (BCONTROL_DATA != null) BCONTROL_DATA.IS_VALUE_CHANGED = false;
                        break;

                    // Bluetooth button setup goes out under command 14: one symbol ID per button
                    // from byte 3, the function byte at 11, and the button colours from 20. Each
                    // entry of BLE_BTN_SYMBOLS is an index into SYMBOLS_LIST. For example, entries
                    // 4 and 0 put SYMBOLS_LIST[4].ID at byte 3 and SYMBOLS_LIST[0].ID at byte 4.
                    case 9:
                        // Check if there is an on-board bluetooth module.
                        if (DEVICE_PROPERTIES.ON_BOARD_BT && BCONTROL_DATA != null && BCONTROL_DATA.IS_BUTTONS_CHANGED)
                        {
                            for (int i = 0; i < BCONTROL_DATA.BLE_BTN_SYMBOLS.Count; i++)
                            {
                                ddata[i + 3] = BCONTROL_DATA.SYMBOLS_LIST[BCONTROL_DATA.BLE_BTN_SYMBOLS[i]].ID;
                            }
                            ddata[11] = BCONTROL_DATA.BUTTONS_FUNCTION_BYTE;
                            BCONTROL_DATA.BT_BUTTONS_COLOR.CopyTo(ddata, 20);
                            ddata[0] = 0x24;
                            ddata[1] = 0x33;
                            ddata[2] = 14;
                            writeElcentral(ddata);
                        }

                        // Proceed to the next upload stage.
                        UpStatus.Stage = UpStatus.Stage + 1;
                        UpStatus.Attempts = 0;
                        if (BCONTROL_DATA != null) BCONTROL_DATA.IS_BUTTONS_CHANGED = false;
                        break;

                    // CAN input units go out under command 33, one changed unit per tick, with the
                    // unit's 1-based position at byte 3 and its bytes from 4. The command is
                    // skipped on families below 20, and on firmware older than 4.16 for families
                    // above 20. For example, family 40 on 3.x or 4.15 skips, while on 4.16 or 5.x
                    // it sends.
                    case 10:
                        // Check if this device supports this command.
                        if (DEVICE_PROPERTIES.HW_FAMILY_ID < 20 || ((DEVICE_PROPERTIES.FW_VER_MAJ < 4 || DEVICE_PROPERTIES.FW_VER_MAJ == 4 && DEVICE_PROPERTIES.FW_VER_MIN < 16) && DEVICE_PROPERTIES.HW_FAMILY_ID > 20))
                        {
                            // Proceed to the next upload stage.
                            UpStatus.Stage = UpStatus.Stage + 1;
                            UpStatus.Attempts = 0;

                            // The skip path clears each unit's flag, and the empty catch passes
                            // over null entries.
                            for (int i = 0; i <= CANBUS_IU_DATA.Length; i++)
                            {
                                try
                                {
                                    CANBUS_IU_DATA[i].IS_INPUTS_CHANGED = false;
                                }
                                catch { }
                            }
                            
                            break;
                        }

                        // As in the output loops, the extra pass at i == Length advances the stage
                        // once no changed unit is left. Without an on-board CAN bus nothing is
                        // sent, and the flags stay set.
                        for (int i = 0; i <= CANBUS_IU_DATA.Length; i++)
                        {
                            if (i >= CANBUS_IU_DATA.Length)
                            {
                                // Proceed to next state.
                                UpStatus.Stage = UpStatus.Stage + 1;
                                UpStatus.Attempts = 0;
                                break;
                            }

                            // Check if there is an on-board can bus & input exists.
                            if (DEVICE_PROPERTIES.ON_BOARD_CAN && CANBUS_IU_DATA[i] != null && CANBUS_IU_DATA[i].IS_INPUTS_CHANGED)
                            {
                                // Copy CAN input settings bytes.
                                CANBUS_IU_DATA[i].DATA_BYTES.CopyTo(ddata, 4);

                                ddata[0] = 0x24;
                                ddata[1] = 0x33;
                                ddata[2] = 33;
                                // For example, the third unit (i = 2) is sent with 3 at byte 3.
                                ddata[3] = (byte)(i + 1);
                                writeElcentral(ddata);
                                CANBUS_IU_DATA[i].IS_INPUTS_CHANGED = false;
                                break;
                            }
                        }
                        break;
                    // Input bank settings go out under command 35 in two parts on consecutive
                    // ticks: part 1 with 1 at byte 3, then part 2 with 2, each from byte 4. Once
                    // both parts are marked processed, or nothing changed, the change flags are
                    // cleared and the stage advances. The command is skipped on families below 20
                    // and on firmware 4.0 to 4.10 above family 20.
                    case 11:
                        // Check if this device supports this command.
                        if (DEVICE_PROPERTIES.HW_FAMILY_ID < 20 || (DEVICE_PROPERTIES.FW_VER_MAJ == 4 && DEVICE_PROPERTIES.FW_VER_MIN < 11 && DEVICE_PROPERTIES.HW_FAMILY_ID > 20))
                        {
                            // Proceed to the next upload stage.
                            UpStatus.Stage = UpStatus.Stage + 1;
                            UpStatus.Attempts = 0;

                            // The try covers a null COMCONTROL_DATA on the skip path.
                            try
                            {
                                // Set indicator to false.
                                COMCONTROL_DATA.IS_VALUE_CHANGED = false;
                                COMCONTROL_DATA.IS_EXT_VALUE_CHANGED = false;
                            }
                            catch { }
                            break;
                        }
                        // Input Bank.
                        if (COMCONTROL_DATA != null && !COMCONTROL_DATA.IS_PART1_PROCESSED && COMCONTROL_DATA.IS_EXT_VALUE_CHANGED)
                        {
                            // Copy input bank settings bytes.
                            COMCONTROL_DATA.INPUTS_BANK_DATA_PART1.CopyTo(ddata, 4);

                            ddata[0] = 0x24;
                            ddata[1] = 0x33;
                            ddata[2] = 35;
                            ddata[3] = 1;
                            writeElcentral(ddata);
                            // Nothing in this handler sets the processed flags back to false, so a
                            // part is sent only while its flag starts out false.
                            COMCONTROL_DATA.IS_PART1_PROCESSED = true;
                            break;
                        }
                        else if (COMCONTROL_DATA != null && !COMCONTROL_DATA.IS_PART2_PROCESSED && COMCONTROL_DATA.IS_EXT_VALUE_CHANGED)
                        {
                            // Copy input bank settings bytes.
                            COMCONTROL_DATA.INPUTS_BANK_DATA_PART2.CopyTo(ddata, 4);

                            ddata[0] = 0x24;
                            ddata[1] = 0x33;
                            ddata[2] = 35;
                            ddata[3] = 2;
                            writeElcentral(ddata);
                            COMCONTROL_DATA.IS_PART2_PROCESSED = true;
                            break;
                        }
                        else
                        {
                            // Set indicator to false.
                            if (COMCONTROL_DATA != null)
                            {
                                COMCONTROL_DATA.IS_VALUE_CHANGED = false;
                                COMCONTROL_DATA.IS_EXT_VALUE_CHANGED = false;
                            }

                            // Proceed to the next upload stage.
                            UpStatus.Stage = UpStatus.Stage + 1;
                            UpStatus.Attempts = 0;
                            break;
                        }

                    // M-channel PWM configuration goes out under command 27, with both M-control
                    // entries' PWM_CONFIG_DATA at bytes 3 and 13. It is sent for families 32 to 34
                    // or 100 and above, when MDIRCONTROL exists and either entry changed, and
                    // skipped on families below 20 and on firmware 4.0 to 4.9 above family 50.
                    // Both entries' flags are cleared on every path, so MCONTROL_DATA[0] and [1]
                    // must exist, or the upload aborts in the catch.
                    case 15:
                        // Check if this device supports this command.
                        if (DEVICE_PROPERTIES.HW_FAMILY_ID < 20 || (DEVICE_PROPERTIES.FW_VER_MAJ == 4 && DEVICE_PROPERTIES.FW_VER_MIN < 10 && DEVICE_PROPERTIES.HW_FAMILY_ID > 50))
                        {
                            // Proceed to the next upload stage.
                            UpStatus.Stage = UpStatus.Stage + 1;
                            UpStatus.Attempts = 0;
                            
                            MCONTROL_DATA[0].IS_VALUE_CHANGED = false;
                            MCONTROL_DATA[1].IS_VALUE_CHANGED = false;
                            break;
                        }

                        if (DEVICE_PROPERTIES.HW_FAMILY_ID >= 32 && DEVICE_PROPERTIES.HW_FAMILY_ID <= 34 ||  DEVICE_PROPERTIES.HW_FAMILY_ID >= 100)
                        {
                            if (MDIRCONTROL != null)
                            {
                                if (MCONTROL_DATA[0].IS_VALUE_CHANGED || MCONTROL_DATA[1].IS_VALUE_CHANGED)
                                {
                                    // The first configuration spans bytes 3 to 12, and the second
                                    // starts at 13.
                                    MCONTROL_DATA[0].PWM_CONFIG_DATA.CopyTo(ddata, 3);
                                    MCONTROL_DATA[1].PWM_CONFIG_DATA.CopyTo(ddata, 13);
                                    ddata[0] = 0x24;
                                    ddata[1] = 0x33;
                                    ddata[2] = 27;
                                    writeElcentral(ddata);
                                }
                            }
                        }

                        // Proceed to the next upload stage.
                        UpStatus.Stage = UpStatus.Stage + 1;
                        UpStatus.Attempts = 0;
                        MCONTROL_DATA[0].IS_VALUE_CHANGED = false;
                        MCONTROL_DATA[1].IS_VALUE_CHANGED = false;

                        break;
                    // Input settings go out under command 29 when they changed. The command is
                    // skipped on families below 20 and on firmware 4.0 to 4.10 above family 50,
                    // and the flag is cleared either way.
                    case 16:
                        // Check if this device supports this command.
                        if (DEVICE_PROPERTIES.HW_FAMILY_ID < 20 || (DEVICE_PROPERTIES.FW_VER_MAJ == 4 && DEVICE_PROPERTIES.FW_VER_MIN < 11 && DEVICE_PROPERTIES.HW_FAMILY_ID > 50))
                        {
                            // Proceed to the next upload stage.
                            UpStatus.Stage = UpStatus.Stage + 1;
                            UpStatus.Attempts = 0;
                            if (INPUTSCONTROL_DATA != null) INPUTSCONTROL_DATA.IS_VALUE_CHANGED = false;
                            break;
                        }

                        if (INPUTSCONTROL_DATA != null && INPUTSCONTROL_DATA.IS_VALUE_CHANGED)
                        {
                            // DATA_BYTES_COUNT, not the array length, sets how many bytes are
                            // copied from byte 3.
                            Array.Copy(INPUTSCONTROL_DATA.INPUT_DATA_BYTES, 0, ddata, 3, INPUTSCONTROL_DATA.DATA_BYTES_COUNT);
                            ddata[0] = 0x24;
                            ddata[1] = 0x33;
                            ddata[2] = 29;
                            writeElcentral(ddata);
                        }

                        // Proceed to the next upload stage.
                        UpStatus.Stage = UpStatus.Stage + 1;
                        UpStatus.Attempts = 0;
                        if (INPUTSCONTROL_DATA != null) INPUTSCONTROL_DATA.IS_VALUE_CHANGED = false;

                        break;

                    // Virtual outputs go out under command 31, one message per tick. An entry with
                    // IS_VALUE_CHANGED sends part 1 (1 at byte 3), and one with only
                    // IS_EXT_VALUE_CHANGED sends part 2 (2 at byte 3). When both flags are set,
                    // part 1 goes first and clears its flag, so the next tick sends part 2 for the
                    // same entry. The command is skipped on families below 20 and on firmware
                    // older than 4.16 above family 50.
                    case 17:
                        // Check if this device supports this command.
                        if (DEVICE_PROPERTIES.HW_FAMILY_ID < 20 || ((DEVICE_PROPERTIES.FW_VER_MAJ < 4 || DEVICE_PROPERTIES.FW_VER_MAJ == 4 && DEVICE_PROPERTIES.FW_VER_MIN < 16) && DEVICE_PROPERTIES.HW_FAMILY_ID > 50))
                        {
                            // Proceed to the next upload stage.
                            UpStatus.Stage = UpStatus.Stage + 1;
                            UpStatus.Attempts = 0;
                            for (int i = 0; i <= VOUTPUTS_DATA.Length; i++)
                            {
                                try
                                {
                                    VOUTPUTS_DATA[i].IS_VALUE_CHANGED = false;
                                }
                                catch { }
                            }
                            break;
                        }


                        for (int i = 0; i <= VOUTPUTS_DATA.Length; i++)
                        {
                            if (i >= VOUTPUTS_DATA.Length)
                            {
                                // Proceed to next state.
                                UpStatus.Stage = UpStatus.Stage + 1;
                                UpStatus.Attempts = 0;
                                break;
                            }

                            if (i < VOUTPUTS_DATA.Length && VOUTPUTS_DATA[i] != null && VOUTPUTS_DATA[i].IS_VALUE_CHANGED)
                            {
                                // Clear Array.
                                int arrayCount = 0;
                                foreach (byte dd in ddata)
                                {
                                    ddata[arrayCount] = 0x00;
                                    arrayCount++;
                                }

                                // In the part 1 layout, the ID is at byte 4, external inputs at 5
                                // to 7, inversion at 8 and function at 9. Two 4-byte
                                // low-byte-first timers follow at 10 and 14, six extended bytes at
                                // 18 to 23, then temperature at 24 to 28 and voltage at 29 to 31.
                                ddata[0] = 0x24;
                                ddata[1] = 0x33;
                                ddata[2] = 31;
                                ddata[3] = 1;
                                ddata[4] = VOUTPUTS_DATA[i].VOUTPUT_ID;
                                ddata[5] = VOUTPUTS_DATA[i].EX_INPUT_1;
                                ddata[6] = VOUTPUTS_DATA[i].EX_INPUT_2;
                                ddata[7] = VOUTPUTS_DATA[i].EX_INPUT_3;
                                ddata[8] = VOUTPUTS_DATA[i].INVERTED_BYTE;
                                ddata[9] = VOUTPUTS_DATA[i].FUNCTION_ID_1;
                                byte[] Timer1 = BitConverter.GetBytes(VOUTPUTS_DATA[i].TIMER_1);
                                byte[] Timer2 = BitConverter.GetBytes(VOUTPUTS_DATA[i].TIMER_2);
                                if (!BitConverter.IsLittleEndian)
                                {
                                    Array.Reverse(Timer1);
                                    Array.Reverse(Timer2);
                                }
                                Array.Copy(Timer1, 0, ddata, 10, 4);
                                Array.Copy(Timer2, 0, ddata, 14, 4);
                                Array.Copy(VOUTPUTS_DATA[i].EXTENDED_DATA_BYTES, 0, ddata, 18, 6);
                                // Virtual outputs use index i + 9 of the temperature and
                                // voltage-setting arrays, and i + 18 and i + 30 of
                                // VOLTAGE_DATA_BYTES. For example, the first virtual output (i =
                                // 0) reads entries 9, 18 and 30.
                                ddata[24] = TEMPCONTROL_DATA.TEMP_SETTING_BYTES[i + 9];
                                // Min Temp 25-26     
                                // Max Temp 27-28     
                                byte[] minTempBytes = BitConverter.GetBytes(TEMPCONTROL_DATA.DEV_MIN_TEMP[i + 9]);
                                byte[] maxTempBytes = BitConverter.GetBytes(TEMPCONTROL_DATA.DEV_MAX_TEMP[i + 9]);
                                if (!BitConverter.IsLittleEndian)
                                {
                                    Array.Reverse(minTempBytes);
                                    Array.Reverse(maxTempBytes);
                                }
                                Array.Copy(minTempBytes, 0, ddata, 25, 2);
                                Array.Copy(maxTempBytes, 0, ddata, 27, 2);

                                ddata[29] = VOLTCONTROL_DATA.VOLT_SETTING_BYTES[i + 9];
                                ddata[30] = VOLTCONTROL_DATA.VOLTAGE_DATA_BYTES[i + 18];
                                ddata[31] = VOLTCONTROL_DATA.VOLTAGE_DATA_BYTES[i + 30];

                                writeElcentral(ddata);
                                VOUTPUTS_DATA[i].IS_VALUE_CHANGED = false;
                                break;
                            }
                            else if (i < VOUTPUTS_DATA.Length && VOUTPUTS_DATA[i] != null && VOUTPUTS_DATA[i].IS_EXT_VALUE_CHANGED)
                            {
                                // Part 2 carries the ID at byte 4 and six bytes of
                                // EXTENDED_DATA_BYTES_P2 at 5 to 10, and the rest of the fresh
                                // buffer stays zero.
                                ddata[0] = 0x24;
                                ddata[1] = 0x33;
                                ddata[2] = 31;
                                ddata[3] = 2;
                                ddata[4] = VOUTPUTS_DATA[i].VOUTPUT_ID;
                                Array.Copy(VOUTPUTS_DATA[i].EXTENDED_DATA_BYTES_P2, 0, ddata, 5, 6);
                                writeElcentral(ddata);
                                VOUTPUTS_DATA[i].IS_EXT_VALUE_CHANGED = false;
                                break;
                            }
                        }
                        break;
                    // Switch panels go out under command 37, one changed panel per tick, with the
                    // panel's 1-based position at byte 3 and its DATA_BYTES from 4. They are sent
                    // only when the device has an on-board CAN bus, and skipped on families below
                    // 20 and on firmware older than 4.16 above family 50.
                    case 12:
                        // Check if this device supports this command. Not supported Devices.
                        if (DEVICE_PROPERTIES.HW_FAMILY_ID < 20 || ((DEVICE_PROPERTIES.FW_VER_MAJ < 4 || DEVICE_PROPERTIES.FW_VER_MAJ == 4 && DEVICE_PROPERTIES.FW_VER_MIN < 16) && DEVICE_PROPERTIES.HW_FAMILY_ID > 50))
                        {
                            // Proceed to the next upload stage.
                            UpStatus.Stage = UpStatus.Stage + 1;
                            UpStatus.Attempts = 0;

                            for (int i = 0; i <= SWITCH_PANEL_DATA.Length; i++)
                            {
                                try
                                {
                                    SWITCH_PANEL_DATA[i].IS_VALUE_CHANGED = false;
                                }
                                catch { }
                            }
                            break;
                        }

                        for (int i = 0; i <= SWITCH_PANEL_DATA.Length; i++)
                        {
                            if (i >= SWITCH_PANEL_DATA.Length)
                            {
                                // Proceed to next state.
                                UpStatus.Stage = UpStatus.Stage + 1;
                                UpStatus.Attempts = 0;
                                break;
                            }

                            // Check if there is an on-board can bus & input exists.
                            if (DEVICE_PROPERTIES.ON_BOARD_CAN && SWITCH_PANEL_DATA[i] != null && SWITCH_PANEL_DATA[i].IS_VALUE_CHANGED)
                            {
                                // Copy switch panel settings bytes.
                                SWITCH_PANEL_DATA[i].DATA_BYTES.CopyTo(ddata, 4);

                                ddata[0] = 0x24;
                                ddata[1] = 0x33;
                                ddata[2] = 37;
                                ddata[3] = (byte)(i + 1);
                                writeElcentral(ddata);
                                SWITCH_PANEL_DATA[i].IS_VALUE_CHANGED = false;
                                break;
                            }
                        }
                        break;

                    // Sensor module data sets go out under command 39, and a false entry in
                    // DATA_SET_PROCESSED marks a pending set. Each tick sends the first pending
                    // set, with its 1-based number at byte 3 and, for sets 1 to 3,
                    // DATA_BYTES_SET_1 to _3 from byte 4, then marks it processed; higher set
                    // numbers send only the header and number. Only families above 21 send; on
                    // others the scan runs through and the stage ends. The skip path marks every
                    // set processed.
                    case 13:
                        // Check if this device supports this command. Not supported Devices.
                        if (DEVICE_PROPERTIES.HW_FAMILY_ID < 20 || ((DEVICE_PROPERTIES.FW_VER_MAJ < 4 || DEVICE_PROPERTIES.FW_VER_MAJ == 4 && DEVICE_PROPERTIES.FW_VER_MIN < 16) && DEVICE_PROPERTIES.HW_FAMILY_ID > 50))
                        {
                            // Proceed to the next upload stage.
                            UpStatus.Stage = UpStatus.Stage + 1;
                            UpStatus.Attempts = 0;
                            try
                            {
                                for (int i = 0; i < SENSOR_MODULE_DATA.DATA_SET_PROCESSED.Length; i++)
                                    SENSOR_MODULE_DATA.DATA_SET_PROCESSED[i] = true;

                                SENSOR_MODULE_DATA.IS_VALUE_CHANGED = false;
                            }
                            catch
                            { }

                            break;
                        }

                        for (int i = 0; i <= SENSOR_MODULE_DATA.DATA_SET_PROCESSED.Length; i++)
                        {
                            if (i >= SENSOR_MODULE_DATA.DATA_SET_PROCESSED.Length)
                            {
                                // Proceed to next state.
                                UpStatus.Stage = UpStatus.Stage + 1;
                                UpStatus.Attempts = 0;
                                SENSOR_MODULE_DATA.IS_VALUE_CHANGED = false;
                                break;
                            }

                            // Check if not a legacy firmware and if change request was sent from one of the sensors.
                            if (DEVICE_PROPERTIES.HW_FAMILY_ID > 21 && SENSOR_MODULE_DATA != null && !SENSOR_MODULE_DATA.DATA_SET_PROCESSED[i])
                            {
                                // Copy data part 1 bytes.
                                if (i == 0)
                                    SENSOR_MODULE_DATA.DATA_BYTES_SET_1.CopyTo(ddata, 4);
                                else if (i == 1)
                                    SENSOR_MODULE_DATA.DATA_BYTES_SET_2.CopyTo(ddata, 4);
                                else if (i == 2)
                                    SENSOR_MODULE_DATA.DATA_BYTES_SET_3.CopyTo(ddata, 4);

                                ddata[0] = 0x24;
                                ddata[1] = 0x33;
                                ddata[2] = 39;
                                ddata[3] = (byte)(i + 1);

                                writeElcentral(ddata);
                                SENSOR_MODULE_DATA.DATA_SET_PROCESSED[i] = true;
                                break;
                            }

                        }
                        break;

                    // Reached for stage numbers with no case: 14 is stepped over, while 18 or
                    // more, or -1, finishes the upload.
                    default:
                        if (UpStatus.Stage >= 18 || UpStatus.Stage == -1)
                        {
                            // The timer is stopped and dropped, so a later upload needs a new
                            // timer assigned to uploadTimer before any tick can run this handler
                            // again.
                            uploadTimer.Stop();
                            uploadTimer.IsEnabled = false;
                            uploadTimer = null;
                            UpStatus.Stage = -1;
                            UpStatus.Attempts = 0;
                            // Stage -1, zero attempts and a cleared DATA_CHANGED leave the upload
                            // idle and the edits marked as sent.
                            OpStatus.DATA_CHANGED = false;

                            btnUpload.IsEnabled = true;

                            // Should the system shutdown?
                            if (closeAfterProcessing)
                            {
                                // When the application is to close after the upload, the dialog
                                // shows the shutdown text for two seconds before it closes.
                                uploadController.SetMessage(string.Format("{0}", TryFindResource("textShuttingDownNow")));
                                await Task.Delay(2000);
                            }

                            await uploadController.CloseAsync();
                            uploadController = null;

                            // ERROR is set only by the 50-attempt limit, and the report lists
                            // every failed stage collected in uploadErrorStages. This dialog is
                            // awaited before closeThisApplication, so the user sees it before the
                            // application exits.
                            if (UpStatus.ERROR)
                            {
                                await this.ShowMessageAsync((string)TryFindResource("msgTitle18"), (string)TryFindResource("msgContent18a") + uploadErrorStages);
                            }

                            if (closeAfterProcessing)
                            {
                                closeThisApplication();
                            }
                                
                        }
                        else
                        {
                            // Any other stage number without a case is only incremented, which
                            // costs one tick.
                            UpStatus.Stage = UpStatus.Stage + 1;
                        }
                        break;
                }
            } //end try 
            catch (Exception ex)
            {
               //close the open message dialog and restore some variables
                btnUpload.IsEnabled = true;
                // Any exception aborts the upload: the timer and dialog are torn down as on normal
                // completion, and the error dialog shows the failing stage and the full exception
                // text. The stage is read for that message before it is reset to -1.
                uploadTimer.Stop();
                uploadTimer.IsEnabled = false;
                uploadTimer = null;
                UpStatus.Attempts = 0;
                OpStatus.DATA_CHANGED = false;
                await uploadController.CloseAsync();
                uploadController = null;

                await this.ShowMessageAsync((string)TryFindResource("msgTitle18"), $"Stage: {UpStatus.Stage}\n" + ex.ToString());
                UpStatus.Stage = -1;
                // Clearing closeAfterProcessing keeps the application open after a failed upload,
                // and a later upload starts with the flag cleared unless it is set again.
                closeAfterProcessing = false;
            }

        }
    } 
} 
