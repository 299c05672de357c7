using System.Windows.Controls;

namespace Smart_Switch.UserControls
{
    /// <summary>
    /// Interaction logic for COMControl.xaml
    /// </summary>
    public partial class COMControl : UserControl
    {
        /// <summary>
        /// All layout and handlers for this control come from its XAML.
        /// </summary>
        public COMControl()
        {
            InitializeComponent();
        }
    }
}
