using System;
using System.Windows;
using System.Windows.Controls;

namespace Smart_Switch
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Stages of uploading the configuration to the unit
        /// </summary>
        private enum UploadStages
        {
            /// <summary>
            /// Values 0–17 match the literal case numbers in uploadTimer_Tick and the
            /// "uploadStage{n}" resource keys. END (18) is where the timer stops and matches the
            /// dialog Maximum. The switch uses numbers, not these names, so reordering members does
            /// not reorder the upload. sendPwrMngtData (14) has no case; power data goes out in
            /// stage 2.
            /// </summary>
            sendFriendlyID,
            sendRestartData,
            sendUVLimitData,
            sendOutputsData,
            sendOutputsExtData,
            sendOutputsExtData2,
            sendHCGenData,
            sendHCExtData,
            sendBTGenData,
            sendBTBtnData,
            sendCANbusIUData,
            sendCANBusIBData,
            sendSPGenData,
            sendSensorsData,
            sendPwrMngtData,
            sendMCtrlData,
            sendInputsData,
            sendVOutputData,
            END,
        }

        /// <summary>
        /// ENUM with IDs of messages
        /// </summary>
        private enum messageIDs
        {
            dfu_success,
            dfu_file_not_found,
            dfu_dev_not_found,
            dfu_failed,
            invalid_file,
            load_factory_defaults,
            restart_unit_now,
            open_old_profile,
            open_profile_anyway,
            open_profile_for_mini_over_V2,
            open_profile_for_V2_over_mini,
            enter_license_key_request,
            enter_license_key_continue,
            enter_license_key_exit,
            /// <summary>
            /// Pinned at 16, so 14 and 15 have no member. A member added after
            /// enter_license_key_exit would take 14.
            /// </summary>
            ask_for_restart = 16,
        }

        /// <summary>
        ///  Structure with flashed FW info
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        private struct fwInfo
        {
            /// <summary>
            /// Pack = 1 leaves no padding. Offsets: 0, 8, 29 (buildType, marshalled as one ANSI
            /// byte), 30, 31, 32, 33 (signature), 36 (flashSize_b), 40, 42, 46, 48 (buildDate), 59,
            /// 67, ending at 77.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] startAddress;          // Address at which SmartSwitch starts
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 21)]
            public byte[] firmwareName;      // Name of RL_DevID, NULL terminated (utilizes addition 1B for NULL) 
            public char buildType;            // Build type - R - official release, P - pre-release, D - charDevelopment
            public byte buildNum;             // Numeric to differentiate releases with the same verXX.YY
            public byte verMajor;             // Major software version - OTA1      
            public byte verMinor;             // Minor software version - OTA2

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] signature;         // 'S', 'S', '!'
            public uint flashSize_b;          // Size of flash in byte
            public ushort pageSize_b;         // Size of one flash page in bytes
            public uint eepromSize_b;         // Size of EEPROM in bytes
            public ushort eepromPageSize_b;   // Size of one page in bytes

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 11)]
            public byte[] buildDate;         // Char string
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] buildTime;         // Char string

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] productType;       // NULL terminated (utilizes addition 1B for NULL)
        }// 8 + 21 + 1 + 1 + 1 + 1 + 3 + 4 + 2 + 4 + 2 + 11 + 8 + 10 = 77
    }
}
