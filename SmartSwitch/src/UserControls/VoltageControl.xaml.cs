/*
 * WPF user control whose code only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Smart_Switch.UserControls
{
    /// <summary>
    /// VoltageControl.xaml 的交互逻辑
    /// </summary>
    public partial class VoltageControl : UserControl
    {
        public VoltageControl()
        {
            // Skipping this leaves the control empty.
            InitializeComponent();
        }
    }
}
