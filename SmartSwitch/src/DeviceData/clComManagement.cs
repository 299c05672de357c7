/*
 * Holds the settings for communication between devices: the role, the slave id, two fixed 24-byte
 * input banks, and a status word that is only shown. Every edit goes through clDataBase.Set or
 * SetBytes, so only writes made while OWNER is -1 (the user) set IS_VALUE_CHANGED (role, slave id)
 * or IS_EXT_VALUE_CHANGED (either bank) and call the parent's triggerChange. Writes from the
 * device or a profile are stored and notified but not flagged. A user change of role or slave id
 * also pushes both values to the parent's DEVICE_ROLE.
 */
using System.Runtime.CompilerServices;
using SignalsMonitor;

namespace Smart_Switch
{
    /// <summary>
    /// Communication between devices: role, slave id (`$3` 3 packet) and the two input banks (`$3` 35 packets).
    /// </summary>
    public class clComManagement : clDataBase
    {
        private const int BANK_SIZE = 24;

        private int comRoleIndex;
        private int comSlaveId = 11;
        private byte[] inputsBankPart1 = new byte[BANK_SIZE];
        private byte[] inputsBankPart2 = new byte[BANK_SIZE];
        private ulong activeStatus;
        private clStandardLists.dev_properties devProperties;

        public clComManagement(MainWindow parent) : base(parent)
        {
        }

        public clStandardLists.dev_properties DEV_PROPERTIES
        {
            get { return devProperties; }
            set
            {
                devProperties = value;
                OnPropertyChanged();
            }
        }

        public bool IS_VALUE_CHANGED { get; set; }

        public bool IS_EXT_VALUE_CHANGED { get; set; }

        public bool IS_PART1_PROCESSED { get; set; }

        public bool IS_PART2_PROCESSED { get; set; }

        /// <summary>
        /// 0 master, 1 slave, other values locked to master.
        /// </summary>
        public int COM_ROLE_INDEX
        {
            get { return comRoleIndex; }
            set
            {
                // Set returns true only for a user edit, so a role loaded from the device or a
                // profile never reaches RoleEdited and leaves DEVICE_ROLE alone.
                if (Set(ref comRoleIndex, value))
                {
                    RoleEdited();
                }
            }
        }

        public int COM_SLAVE_ID
        {
            get { return comSlaveId; }
            set
            {
                if (Set(ref comSlaveId, value))
                {
                    RoleEdited();
                }
            }
        }

        /// <summary>
        /// Raw store: [k] = reply 0x24 buf[k+3] = upload ddata[k+4]. Copied in and out; always 24 bytes.
        /// </summary>
        public byte[] INPUTS_BANK_DATA_PART1
        {
            // Returning a clone means edits to the returned array do nothing until it is written
            // back through the setter.
            get { return (byte[])inputsBankPart1.Clone(); }
            set { SetBank(ref inputsBankPart1, value); }
        }

        public byte[] INPUTS_BANK_DATA_PART2
        {
            get { return (byte[])inputsBankPart2.Clone(); }
            set { SetBank(ref inputsBankPart2, value); }
        }

        /// <summary>
        /// Telemetry (status frame buf[21..28]); never flagged.
        /// </summary>
        public ulong setActiveStatus
        {
            get { return activeStatus; }
            set
            {
                activeStatus = value;
                OnPropertyChanged();
            }
        }

        private void RoleEdited()
        {
            IS_VALUE_CHANGED = true;
            if (parent != null)
            {
                // Both values always travel as a pair: role 1 with slave id 11 gives { 1, 11 }.
                parent.DEVICE_ROLE = new int[] { comRoleIndex, comSlaveId };
            }
        }

        /// <summary>
        /// Called from a setter with no name, CallerMemberName fills in the bank property's name,
        /// which then becomes the PropertyChanged name.
        /// </summary>
        private void SetBank(ref byte[] field, byte[] value, [CallerMemberName] string name = null)
        {
            // SetBytes cuts the value to 24 bytes or pads it with zeros, then compares contents,
            // so writing identical bytes neither notifies nor flags.
            if (SetBytes(ref field, value, BANK_SIZE, name))
            {
                IS_EXT_VALUE_CHANGED = true;
            }
        }
    }
}
