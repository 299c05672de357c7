/*
 * Keeps the sensor module's settings as three 28-byte data sets and shows them as 25 collections
 * of 12 elements each, one element per sensor. Setting a DATA_BYTES_SET_n property fits the bytes
 * to 28 and, only if they differ, decodes that set's four sensors into the collections while the
 * decoding flag is raised. A write to one element raises CollectionChanged, and SensorChanged
 * encodes just the affected field into the owning set. If any byte changed, DataSetChanged raises
 * a notification and, on a user edit, sets IS_VALUE_CHANGED. The four sync arrays are stored apart
 * and never set the flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using SignalsMonitor;

namespace Smart_Switch
{
    /// <summary>
    /// Sensor module: 12 sensors (3 expansion modules × 4), uploaded as three `$3` 39 data sets.
    /// The data sets are the store; the per-sensor collections are their decoded view, and an element write that
    /// changes a value re-encodes that field's bytes.
    /// </summary>
    public class clSensorModule : clDataBase
    {
        private const int SENSOR_COUNT = 12;
        private const int SENSORS_PER_SET = 4;
        private const int SENSOR_SIZE = 7;
        /// <summary>
        /// 4 × 7 = 28 bytes per set; sensor 9, for example, lives in set 9 / 4 = 2
        /// (DATA_BYTES_SET_3) at byte offset 7 × (9 % 4) = 7.
        /// </summary>
        private const int SET_SIZE = SENSORS_PER_SET * SENSOR_SIZE;
        private const int SYNC_SIZE = 30;

        /// <summary>
        /// SetDataSet replaces an array whole, while SensorChanged edits the array of the current
        /// set in place.
        /// </summary>
        private readonly byte[][] dataSets = { new byte[SET_SIZE], new byte[SET_SIZE], new byte[SET_SIZE] };
        private byte[] syncClsuData = new byte[SYNC_SIZE];
        private byte[] syncSiouData = new byte[SYNC_SIZE];
        private byte[] syncDinData = new byte[SYNC_SIZE];
        private byte[] syncAinData = new byte[SYNC_SIZE];
        /// <summary>
        /// Raised only while SetDataSet writes decoded values into the collections. Without it, the
        /// RAD_ANALOG_ARRAY write would be re-encoded at once from a RAD_DIGITAL_ARRAY value not
        /// yet decoded, overwriting byte 0 of the new set.
        /// </summary>
        private bool decoding;
        private clStandardLists.dev_properties devProperties;

        public clSensorModule(MainWindow parent) : base(parent)
        {
            // One handler serves all 25 collections; the sender tells Encode which field changed,
            // and the element index is the sensor number.
            foreach (INotifyCollectionChanged sensorArray in new INotifyCollectionChanged[]
            {
                RAD_ANALOG_ARRAY, AIN_SENSORS_SELINDEX, AIN_VOLT_SELINDEX, AIN_TRIG_VOLT_MIN, AIN_TRIG_VOLT_MAX,
                AIN_CURR_SELINDEX, AIN_TRIG_CURR_MIN, AIN_TRIG_CURR_MAX, RAD_DIGITAL_ARRAY, DIG_SENSORS_SELINDEX,
                DIG_TEMP_SELINDEX, DIG_TRIG_TEMP_MIN, DIG_TRIG_TEMP_MAX, DIG_LSEN_SELINDEX, DIG_TRIG_LSEN_MIN,
                DIG_TRIG_LSEN_MAX, DIG_A_AXIS_SELINDEX, DIG_TRIG_ANGLE_MIN, DIG_TRIG_ANGLE_MAX, DIG_HUM_SEN_SELINDEX,
                DIG_TRIG_HUM_MIN, DIG_TRIG_HUM_MAX, DIG_VOC_SELINDEX, DIG_TRIG_VOC_MIN, DIG_TRIG_VOC_MAX
            })
            {
                sensorArray.CollectionChanged += SensorChanged;
            }
        }

        /// <summary>
        /// A digital sensor type: ItemID is the value saved in profiles, the name is what a list shows.
        /// </summary>
        public class clSensorItem
        {
            public clSensorItem(int itemId, string itemName)
            {
                ItemID = itemId;
                ItemName = itemName;
            }

            public int ItemID { get; }

            public string ItemName { get; }

            public override string ToString()
            {
                return ItemName;
            }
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

        public bool[] DATA_SET_PROCESSED { get; } = new bool[3];

        /// <summary>
        /// Always 28, the fixed length every data set is fitted to.
        /// </summary>
        public int DATA_SET_SIZE_EACH
        {
            get { return SET_SIZE; }
        }

        /// <summary>
        /// Digital sensor types; position = DIG_SENSORS_SELINDEX (ItemIDs 0,1,4,5,2,3 by position).
        /// </summary>
        public List<clSensorItem> DIG_SENSOR_LIST { get; } = new List<clSensorItem>
        {
            new clSensorItem(0, "None"),
            new clSensorItem(1, "Temperature"),
            new clSensorItem(4, "Light"),
            new clSensorItem(5, "Angle"),
            new clSensorItem(2, "Humidity"),
            new clSensorItem(3, "VOC")
        };

        // Set k holds sensors 4k..4k+3, 7 bytes each at 7*(sensor % 4): [0] bit0 RAD_ANALOG, bit1 RAD_DIGITAL;
        // [1] type: AIN_SENSORS_SELINDEX (0 volt, 1 current) if analog, else DIG_SENSORS_SELINDEX (1 temp, 2 light,
        // 3 angle, 4 humidity, 5 VOC) if digital; [2] source SELINDEX of that type; [3..4] min, [5..6] max, 16-bit
        // little-endian (volt/current in hundredths, signed; light and VOC unsigned; temp, angle, humidity signed).
        public byte[] DATA_BYTES_SET_1
        {
            // A clone, so callers cannot alter the store without going through the setter and its
            // notification.
            get { return (byte[])dataSets[0].Clone(); }
            set { SetDataSet(0, value); }
        }

        public byte[] DATA_BYTES_SET_2
        {
            get { return (byte[])dataSets[1].Clone(); }
            set { SetDataSet(1, value); }
        }

        public byte[] DATA_BYTES_SET_3
        {
            get { return (byte[])dataSets[2].Clone(); }
            set { SetDataSet(2, value); }
        }

        // Live sensor data from the quick sync (telemetry, kept raw, 30 bytes each).
        public byte[] SENSORS_SYNC_CLSU_DATA
        {
            get { return (byte[])syncClsuData.Clone(); }
            set { SetSync(ref syncClsuData, value); }
        }

        public byte[] SENSORS_SYNC_SIOU_DATA
        {
            get { return (byte[])syncSiouData.Clone(); }
            set { SetSync(ref syncSiouData, value); }
        }

        public byte[] SENSORS_SYNC_DIN_DATA
        {
            get { return (byte[])syncDinData.Clone(); }
            set { SetSync(ref syncDinData, value); }
        }

        public byte[] SENSORS_SYNC_AIN_DATA
        {
            get { return (byte[])syncAinData.Clone(); }
            set { SetSync(ref syncAinData, value); }
        }

        /// <summary>
        /// Every collection is indexed by sensor 0..11 across all three sets, not by position
        /// within a set.
        /// </summary>
        public ObservableCollection<bool> RAD_ANALOG_ARRAY { get; } = Sensors<bool>();
        public ObservableCollection<byte> AIN_SENSORS_SELINDEX { get; } = Sensors<byte>();
        public ObservableCollection<byte> AIN_VOLT_SELINDEX { get; } = Sensors<byte>();
        public ObservableCollection<double> AIN_TRIG_VOLT_MIN { get; } = Sensors<double>();
        public ObservableCollection<double> AIN_TRIG_VOLT_MAX { get; } = Sensors<double>();
        public ObservableCollection<byte> AIN_CURR_SELINDEX { get; } = Sensors<byte>();
        public ObservableCollection<double> AIN_TRIG_CURR_MIN { get; } = Sensors<double>();
        public ObservableCollection<double> AIN_TRIG_CURR_MAX { get; } = Sensors<double>();
        public ObservableCollection<bool> RAD_DIGITAL_ARRAY { get; } = Sensors<bool>();
        public ObservableCollection<byte> DIG_SENSORS_SELINDEX { get; } = Sensors<byte>();
        public ObservableCollection<byte> DIG_TEMP_SELINDEX { get; } = Sensors<byte>();
        public ObservableCollection<int> DIG_TRIG_TEMP_MIN { get; } = Sensors<int>();
        public ObservableCollection<int> DIG_TRIG_TEMP_MAX { get; } = Sensors<int>();
        public ObservableCollection<byte> DIG_LSEN_SELINDEX { get; } = Sensors<byte>();
        public ObservableCollection<ushort> DIG_TRIG_LSEN_MIN { get; } = Sensors<ushort>();
        public ObservableCollection<ushort> DIG_TRIG_LSEN_MAX { get; } = Sensors<ushort>();
        public ObservableCollection<byte> DIG_A_AXIS_SELINDEX { get; } = Sensors<byte>();
        public ObservableCollection<short> DIG_TRIG_ANGLE_MIN { get; } = Sensors<short>();
        public ObservableCollection<short> DIG_TRIG_ANGLE_MAX { get; } = Sensors<short>();
        public ObservableCollection<byte> DIG_HUM_SEN_SELINDEX { get; } = Sensors<byte>();
        public ObservableCollection<int> DIG_TRIG_HUM_MIN { get; } = Sensors<int>();
        public ObservableCollection<int> DIG_TRIG_HUM_MAX { get; } = Sensors<int>();
        public ObservableCollection<byte> DIG_VOC_SELINDEX { get; } = Sensors<byte>();
        public ObservableCollection<ushort> DIG_TRIG_VOC_MIN { get; } = Sensors<ushort>();
        public ObservableCollection<ushort> DIG_TRIG_VOC_MAX { get; } = Sensors<ushort>();

        private static ObservableCollection<T> Sensors<T>()
        {
            // Twelve default elements (false or zero), so indexing any sensor works before the
            // first decode.
            return new ObservableCollection<T>(new T[SENSOR_COUNT]);
        }

        private void SetSync(ref byte[] field, byte[] value, [CallerMemberName] string name = null)
        {
            // Every write notifies under the calling property's name, taken from CallerMemberName,
            // even when the bytes are unchanged; the telemetry arrays never touch
            // IS_VALUE_CHANGED.
            field = Fit(value, SYNC_SIZE);
            OnPropertyChanged(name);
        }

        private void SetDataSet(int set, byte[] value)
        {
            byte[] bytes = Fit(value, SET_SIZE);
            // Identical bytes end here with no decode and no notification, so a repeated upload
            // leaves IS_VALUE_CHANGED as it was.
            if (bytes.SequenceEqual(dataSets[set]))
            {
                return;
            }
            dataSets[set] = bytes;
            decoding = true;
            // Set 1, for example, decodes sensors 4, 5, 6 and 7.
            for (int sensor = set * SENSORS_PER_SET; sensor < (set + 1) * SENSORS_PER_SET; sensor++)
            {
                Decode(sensor);
            }
            decoding = false;
            // Runs after the flag is cleared, so a notification handler that writes an element is
            // encoded normally.
            DataSetChanged(set);
        }

        private void SensorChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add, Remove, Move and Reset are ignored, as is a Replace with an equal value, so
            // only a real element edit reaches Encode.
            if (decoding || e.Action != NotifyCollectionChangedAction.Replace || Equals(e.OldItems[0], e.NewItems[0]))
            {
                return;
            }
            int sensor = e.NewStartingIndex;
            byte[] set = dataSets[sensor / SENSORS_PER_SET];
            // Compared afterwards because Encode may write back the same bytes, or none. An edit
            // to a field of a type the sensor is not set to changes nothing, so no notification
            // follows.
            byte[] before = (byte[])set.Clone();
            Encode(sensor, (IList)sender, set, (sensor % SENSORS_PER_SET) * SENSOR_SIZE);
            if (!set.SequenceEqual(before))
            {
                DataSetChanged(sensor / SENSORS_PER_SET);
            }
        }

        private void DataSetChanged(int set)
        {
            // Set 0 notifies "DATA_BYTES_SET_1"; the built name must match the property names
            // above.
            OnPropertyChanged("DATA_BYTES_SET_" + (set + 1));
            if (UserEdit())
            {
                IS_VALUE_CHANGED = true;
            }
        }

        /// <summary>
        /// Writes the changed field of sensor s into its bytes b[o..o+6]; a change of mode or type also writes the
        /// source, min and max of the type then selected. Bits and types the typed members do not model keep their bytes.
        /// </summary>
        private void Encode(int s, IList field, byte[] b, int o)
        {
            bool mode = field == RAD_ANALOG_ARRAY || field == RAD_DIGITAL_ARRAY;
            if (mode)
            {
                // ~3 clears bits 0 and 1 before both mode flags are written back; bits 2..7 keep
                // their values.
                b[o] = (byte)(b[o] & ~3 | (RAD_ANALOG_ARRAY[s] ? 1 : 0) | (RAD_DIGITAL_ARRAY[s] ? 2 : 0));
            }
            // When both bits are set, analog wins: the digital type and its fields are neither
            // written here nor decoded.
            bool analog = (b[o] & 1) != 0, digital = !analog && (b[o] & 2) != 0;
            IList type = analog ? AIN_SENSORS_SELINDEX : digital ? DIG_SENSORS_SELINDEX : null;
            // The type byte is rewritten only on a mode change or an edit of the type collection
            // itself. For example, turning sensor 2 digital while DIG_SENSORS_SELINDEX[2] is 1
            // writes type 1, then the temperature source, min and max.
            bool selected = type != null && (mode || field == type);
            if (selected)
            {
                b[o + 1] = (byte)type[s];
            }
            // Uses the type byte just written, so a change of type selects the new type's
            // collections.
            IList[] group = Group(analog, digital, b[o + 1]);
            if (group == null)
            {
                return;
            }
            // Without a mode or type change, only the edited one of the three fields is written;
            // the other bytes stay as they were.
            if (selected || field == group[0]) b[o + 2] = (byte)group[0][s];
            if (selected || field == group[1]) Put(b, o + 3, group[1][s]);
            if (selected || field == group[2]) Put(b, o + 5, group[2][s]);
        }

        /// <summary>
        /// The source, min and max collections of a sensor type, or null for a type they do not model.
        /// </summary>
        private IList[] Group(bool analog, bool digital, byte type)
        {
            if (analog)
            {
                return type == 0 ? new IList[] { AIN_VOLT_SELINDEX, AIN_TRIG_VOLT_MIN, AIN_TRIG_VOLT_MAX }
                    : type == 1 ? new IList[] { AIN_CURR_SELINDEX, AIN_TRIG_CURR_MIN, AIN_TRIG_CURR_MAX } : null;
            }
            // With neither mode bit set, 0 is switched on, no case matches, and null is returned.
            switch (digital ? type : 0)
            {
                case 1: return new IList[] { DIG_TEMP_SELINDEX, DIG_TRIG_TEMP_MIN, DIG_TRIG_TEMP_MAX };
                case 2: return new IList[] { DIG_LSEN_SELINDEX, DIG_TRIG_LSEN_MIN, DIG_TRIG_LSEN_MAX };
                case 3: return new IList[] { DIG_A_AXIS_SELINDEX, DIG_TRIG_ANGLE_MIN, DIG_TRIG_ANGLE_MAX };
                case 4: return new IList[] { DIG_HUM_SEN_SELINDEX, DIG_TRIG_HUM_MIN, DIG_TRIG_HUM_MAX };
                case 5: return new IList[] { DIG_VOC_SELINDEX, DIG_TRIG_VOC_MIN, DIG_TRIG_VOC_MAX };
            }
            return null;
        }

        // 16-bit little-endian; volt and current in hundredths.
        private static void Put(byte[] b, int i, object value)
        {
            // Rounding is needed because 12.34 * 100 is 1233.999…, which a plain cast would cut to
            // 1233. 1234 is stored as 0xD2, 0x04, and -1.50 becomes -150, stored as 0x6A, 0xFF.
            // Bits above 16 are dropped by the byte casts.
            int v = value is double d ? (int)Math.Round(d * 100) : Convert.ToInt32(value);
            b[i] = (byte)v;
            b[i + 1] = (byte)(v >> 8);
        }

        private void Decode(int s)
        {
            byte[] b = dataSets[s / SENSORS_PER_SET];
            int o = (s % SENSORS_PER_SET) * SENSOR_SIZE;
            byte type = b[o + 1], source = b[o + 2];
            // Read as signed. The ushort casts below turn 0xFF, 0xFF (-1) back into 65535 for
            // light and VOC, and 0x04D2 (1234) becomes 12.34 for volt and current.
            short min = (short)(b[o + 3] | b[o + 4] << 8), max = (short)(b[o + 5] | b[o + 6] << 8);
            RAD_ANALOG_ARRAY[s] = (b[o] & 1) != 0;
            RAD_DIGITAL_ARRAY[s] = (b[o] & 2) != 0;
            // Only the active type's collections are written; those of other types keep whatever
            // they held before.
            if (RAD_ANALOG_ARRAY[s])
            {
                AIN_SENSORS_SELINDEX[s] = type;
                if (type == 0)
                {
                    AIN_VOLT_SELINDEX[s] = source;
                    AIN_TRIG_VOLT_MIN[s] = min / 100.0;
                    AIN_TRIG_VOLT_MAX[s] = max / 100.0;
                }
                else if (type == 1)
                {
                    AIN_CURR_SELINDEX[s] = source;
                    AIN_TRIG_CURR_MIN[s] = min / 100.0;
                    AIN_TRIG_CURR_MAX[s] = max / 100.0;
                }
            }
            else if (RAD_DIGITAL_ARRAY[s])
            {
                // A type byte of 6 or more shows as position 0, but the byte itself is unchanged,
                // and no case below matches it.
                DIG_SENSORS_SELINDEX[s] = type < DIG_SENSOR_LIST.Count ? type : (byte)0;
                switch (type)
                {
                    case 1: DIG_TEMP_SELINDEX[s] = source; DIG_TRIG_TEMP_MIN[s] = min; DIG_TRIG_TEMP_MAX[s] = max; break;
                    case 2: DIG_LSEN_SELINDEX[s] = source; DIG_TRIG_LSEN_MIN[s] = (ushort)min; DIG_TRIG_LSEN_MAX[s] = (ushort)max; break;
                    case 3: DIG_A_AXIS_SELINDEX[s] = source; DIG_TRIG_ANGLE_MIN[s] = min; DIG_TRIG_ANGLE_MAX[s] = max; break;
                    case 4: DIG_HUM_SEN_SELINDEX[s] = source; DIG_TRIG_HUM_MIN[s] = min; DIG_TRIG_HUM_MAX[s] = max; break;
                    case 5: DIG_VOC_SELINDEX[s] = source; DIG_TRIG_VOC_MIN[s] = (ushort)min; DIG_TRIG_VOC_MAX[s] = (ushort)max; break;
                }
            }
        }
    }
}
