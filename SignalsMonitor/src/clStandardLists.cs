/*
 * Plain data records for WPF lists and menus, pairing display text or numeric ids with Brush
 * values; none raise change notifications, so a bound view shows only the values present when an
 * item was bound.
 */
using System.Windows.Media;


namespace SignalsMonitor
{
    public class AccentColorMenuData
    {
        public string ColorName { get; set; }
        public Brush BorderColorBrush { get; set; }
        public Brush ColorBrush { get; set; }
    }

    public class clStandardLists
    {

        /// <summary>
        /// Value type with public fields: assigning or passing it copies every field, and WPF data
        /// binding works on properties, not fields.
        /// </summary>
        public struct dev_properties
        {
            public int HW_FAMILY_ID;
            public int HW_REV;
            public int TOTAL_INPUTS;
            public int TOTAL_OUTPUTS;
            public bool ON_BOARD_LEDS;
            public bool ON_BOARD_CAN;
            public bool ON_BOARD_BT;
            public bool ON_BOARD_LCD;
            public bool SUPPORT_EXT_TEMP;
            public string DEV_NAME;
            public int FW_VER_MIN;
            public int FW_VER_MAJ;
            public int DEVICE_ROLE;

        }

        public class hcButtonsList
        {
            public int bID { get; set; }
            public string bName { get; set; }
            public Brush bBorderBrush { get; set; }

        }

        public class clFuseList  // Для отображения сообщений в информационной строке
        {
            public string itemText { get; set; }
            public Brush itemColor { get; set; }

        }

        public class devNameList
        {
            public int devID { get; set; }
            public string devName { get; set; }

        }
    }
}
