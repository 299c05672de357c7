/*
 * User control that keeps the main window and the id its creator passes in.
 */
using System.Windows.Controls;

namespace Smart_Switch.UserControls
{
    /// <summary>
    /// Interaction logic for OutputControl.xaml
    /// </summary>
    public partial class OutputControl : UserControl
    {
        MainWindow parent;
        int id;

        public OutputControl(MainWindow parent, int id)
        {
            this.parent = parent;
            // Both are stored before InitializeComponent, so they are set by the time the XAML
            // loads.
            this.id = id;
            InitializeComponent();
        }
    }
}
