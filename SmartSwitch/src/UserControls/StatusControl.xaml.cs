/*
 * Shows the device's input status as an LED and forwards the auto-sync toggle to the owning
 * MainWindow. The parent passed to the constructor is used on every toggle, so it must not be
 * null.
 */
using System.Windows.Controls;
using System.Windows;
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Smart_Switch.UserControls
{
    /// <summary>
    /// Interaction logic for StatusControl.xaml
    /// </summary>
    public partial class StatusControl : UserControl
    {
        MainWindow parent;
        private Binding mBind = new Binding();

        public StatusControl(MainWindow parent)
        {
            this.parent = parent;
            InitializeComponent();
        }
        public void bindLEDs(byte inputs)
        {
            // OK to free up memory and get multithreaded updates, create new object each time this is called.
            mBind = new Binding();
            mBind.Source = Application.Current.TryFindResource("MahApps.Brushes.Accent");

            // Only bit 0 is read: inputs 0x05 lights eLed0 with the accent brush, while 0x02 or
            // 0x00 turns it gray.
            if ((inputs & 0x01) > 0)
                eLed0.SetBinding(Ellipse.FillProperty, mBind);
            else
                eLed0.Fill = Brushes.Gray;
        }

        private void btnAutoSync_CheckedChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                parent.btnAutoSync_CheckedChanged(sender, e);
            }
            catch (Exception ex)
            {
                // Exceptions from the main window's handler are caught here and shown in a message
                // box.
                MessageBox.Show("Auto Sync failed.\n" + ex.ToString(), "Auto Sync Failed:");
            }
        }
    }
}
