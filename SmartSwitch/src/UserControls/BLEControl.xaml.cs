using System.Windows.Controls;

namespace Smart_Switch.UserControls
{
    /// <summary>
    /// Interaction logic for BLEControl.xaml
    /// </summary>
    public partial class BLEControl : UserControl
    {
        /// <summary>
        /// All layout and handlers for this control come from its XAML.
        /// </summary>
        public BLEControl()
        {
            InitializeComponent();
        }
    }
}
