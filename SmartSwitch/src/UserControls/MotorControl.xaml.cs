/*
 * User control that keeps the main window and, when its PWM toggle changes, calls
 * overridePWMOutputs on it with null.
 */
using System.Windows.Controls;
using System.Windows;

namespace Smart_Switch.UserControls
{
    /// <summary>
    /// Interaction logic for MotorControl.xaml
    /// </summary>
    public partial class MotorControl : UserControl
    {
        MainWindow parent;

        public MotorControl(MainWindow parent)
        {
            // Set before InitializeComponent, so a Toggled event raised while the XAML loads
            // already finds the parent.
            this.parent = parent;
            InitializeComponent();
        }

        private void tglBtnEnablePWM_Toggled(object sender, RoutedEventArgs e)
        {
            parent.overridePWMOutputs(null);
        }
    }
}
