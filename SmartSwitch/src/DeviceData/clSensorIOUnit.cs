using System.Collections.ObjectModel;

namespace Smart_Switch
{
    /// <summary>
    /// SIOU-12 sensor I/O unit: live values from the quick sync (telemetry only).
    /// The collections notify their element writes themselves; nothing is flagged.
    /// </summary>
    public class clSensorIOUnit : clDataBase
    {
        /// <summary>
        /// Stored and notified as given; it does not resize the collections below.
        /// </summary>
        private byte tempSensorsCount;

        public clSensorIOUnit(MainWindow parent) : base(parent)
        {
        }

        public byte TEMP_SENSORS_COUNT
        {
            get { return tempSensorsCount; }
            set
            {
                tempSensorsCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Sizes are fixed: 4 temperatures, 3 axes and 4 inputs. They are pre-filled with zeros so
        /// indexed writes work without Add.
        /// </summary>
        public ObservableCollection<short> TEMPERATURE_DATA { get; } = new ObservableCollection<short>(new short[4]);

        public ObservableCollection<short> ACC_DEGS_DATA { get; } = new ObservableCollection<short>(new short[3]);

        public ObservableCollection<ushort> EXT_INPUTS_DATA { get; } = new ObservableCollection<ushort>(new ushort[4]);
    }
}
