using System.Windows;
using System.Windows.Controls;

namespace Smart_Switch.UserControls
{
    /// <summary>
    /// Interaction logic for VirtualOutput.xaml
    /// </summary>
    public partial class VirtualOutput : UserControl
    {
        /// <summary>
        /// All layout and handlers for this control come from its XAML.
        /// </summary>
        public VirtualOutput()
        {
            InitializeComponent();
        }
    }


}
