/*
 * A WPF user control with no logic beyond loading its XAML-defined layout.
 */
namespace Smart_Switch.UserControls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    ///     Interaction logic for TempControl.xaml.
    /// </summary>
    public partial class TempControl : UserControl
    {
        public TempControl()
        {
            // Builds the element tree from the XAML; without this call the control renders empty.
            this.InitializeComponent();
        }
    }
}
