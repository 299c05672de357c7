/*
 * User control that keeps the main window and the id its creator gives it.
 */
using System.Windows.Controls;

namespace Smart_Switch.UserControls
{
    /// <summary>
    /// Interaction logic for SwitchPanel.xaml
    /// </summary>
    public partial class SwitchPanel : UserControl
    {
        MainWindow parent;
        int id;

        public SwitchPanel(MainWindow parent, int id)
        {
            this.parent = parent;
            // Stored before InitializeComponent, so both are set while the XAML loads.
            this.id = id;
            InitializeComponent();
        }
    }
}
