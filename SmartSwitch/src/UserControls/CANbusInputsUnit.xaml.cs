using System.Windows.Controls;

namespace Smart_Switch.UserControls
{
    /// <summary>
    /// Interaction logic for CANbusInputsUnit.xaml
    /// </summary>
    public partial class CANbusInputsUnit : UserControl
    {
        /// <summary>
        /// All layout and handlers for this control come from its XAML.
        /// </summary>
        public CANbusInputsUnit()
        {
            InitializeComponent();
        }
    }
}
