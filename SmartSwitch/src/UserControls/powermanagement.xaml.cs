/*
 * Code-behind for a user control whose constructor only loads its markup-defined layout.
 */
using System.Windows.Controls;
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
