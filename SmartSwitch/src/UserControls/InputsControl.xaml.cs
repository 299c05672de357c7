using System.Windows.Controls;

namespace Smart_Switch.UserControls
{
    /// <summary>
    /// Interaction logic for InputsControl.xaml
    /// </summary>
    public partial class InputsControl : UserControl
    {
        /// <summary>
        /// All layout and handlers for this control come from its XAML.
        /// </summary>
        public InputsControl()
        {
            InitializeComponent();
        }
    }
}
