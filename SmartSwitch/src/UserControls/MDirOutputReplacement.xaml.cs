using System.Windows.Controls;

namespace Smart_Switch.UserControls
{
    /// <summary>
    /// Interaction logic for MDirOutputReplacement.xaml
    /// </summary>
    public partial class MDirOutputReplacement : UserControl
    {
        /// <summary>
        /// All layout and handlers for this control come from its XAML.
        /// </summary>
        public MDirOutputReplacement()
        {
            InitializeComponent();
        }
    }
}
