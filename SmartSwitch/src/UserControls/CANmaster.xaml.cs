using System.Windows.Controls;

namespace Smart_Switch.UserControls
{
    /// <summary>
    /// Interaction logic for CANmaster.xaml
    /// </summary>
    public partial class CANmaster : UserControl
    {
        /// <summary>
        /// All layout and handlers for this control come from its XAML.
        /// </summary>
        public CANmaster()
        {
            InitializeComponent();
        }
    }
}
