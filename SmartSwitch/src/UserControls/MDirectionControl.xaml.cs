using System.Windows.Controls;

namespace Smart_Switch.UserControls
{
    /// <summary>
    /// Interaction logic for MDirectionControl.xaml
    /// </summary>
    public partial class MDirectionControl : UserControl
    {
        /// <summary>
        /// All layout and handlers for this control come from its XAML.
        /// </summary>
        public MDirectionControl()
        {
            InitializeComponent();
        }
    }
}
