using System.Windows.Controls;

namespace Smart_Switch.UserControls
{
    /// <summary>
    /// Interaction logic for HandController.xaml
    /// </summary>
    public partial class HandController : UserControl
    {
        /// <summary>
        /// All layout and handlers for this control come from its XAML.
        /// </summary>
        public HandController()
        {
            InitializeComponent();
        }
    }
}
