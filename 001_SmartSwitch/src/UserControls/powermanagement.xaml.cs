using System.Windows.Controls;
using SmartSwitch;
using static SmartSwitch.Helper;
using System.Windows;

namespace Smart_Switch.UserControls
{
    public partial class PowerManagement : UserControl
    {
        public PowerManagement()
        {
            InitializeComponent();
        }
    }
}
