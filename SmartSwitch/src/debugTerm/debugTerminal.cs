/*
 * Opens one user-chosen serial port at 9600 baud, 8 data bits, no parity, one stop bit with
 * XON/XOFF flow, and streams whatever arrives into a text box. The connect click builds the port
 * and starts a BackgroundWorker whose loop polls the port and hands each received chunk to
 * ReportProgress, so ProgressChanged appends it on the UI thread. The loop also sends the
 * serialCommand field whenever it is set and no input is waiting. A second click while the worker
 * runs, a read error, or closing the window closes the port, which ends the loop.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Smart_Switch.debugTerm
{
    /// <summary>
    /// Interaction logic for debugTerminal.xaml
    /// </summary>
    public partial class DebugTerminal : MetroWindow
    {
        private BackgroundWorker serialWorker;
        private SerialPort serialPort;
        /// <summary>
        /// Pending outgoing text: the worker loop UTF-8 encodes and writes it when no input is
        /// waiting, then resets it to null.
        /// </summary>
        private string serialCommand = null;

        public DebugTerminal(MainWindow parent, ResourceDictionary dict)
        {
            InitializeComponent();

            // Ports are listed once here, so a port attached later does not appear in this
            // window's list.
            string[] ports = SerialPort.GetPortNames();
            foreach (var port in ports)
            {
                cmbPorts.Items.Add(port);
            }
        }

        /// <summary>
        /// Builds a fresh list from the system on every call, independent of the combo box
        /// contents.
        /// </summary>
        public List<string> GetAllPorts()
        {
            List<string> ports = new List<string>();
            string[] portNames = SerialPort.GetPortNames();
            foreach (var port in portNames)
            {
                ports.Add(port);
            }

            return ports;
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // A click while the worker runs acts as disconnect: closing the port makes the
            // worker's while condition false, so DoWork returns.
            if (serialWorker != null && serialWorker.IsBusy)
            {
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                }

                return;
            }

            if (cmbPorts.SelectedItem == null)
            {
                return;
            }

            serialPort = new SerialPort();
            serialPort.PortName = cmbPorts.SelectedItem.ToString();
            serialPort.BaudRate = 9600;
            serialPort.Handshake = Handshake.XOnXOff;
            serialPort.Parity = Parity.None;
            serialPort.DataBits = 8;
            serialPort.StopBits = StopBits.One;
            // A write that stalls longer than 200 ms throws, and the worker's inner catch reports
            // it and drops the command.
            serialPort.ReadTimeout = 200;
            serialPort.WriteTimeout = 200;
            serialPort.DtrEnable = true;

            // Positions matter: ProgressChanged reads received text from index 0, and DoWork reads
            // the SerialPort from index 1.
            List<object> backgroundWorkerArguments = new List<object>();
            backgroundWorkerArguments.Add("Hello World!");
            backgroundWorkerArguments.Add(serialPort);
            backgroundWorkerArguments.Add(btnConnect);
            backgroundWorkerArguments.Add(serialCommand);

            serialWorker = new BackgroundWorker();
            serialWorker.WorkerReportsProgress = true;
            serialWorker.DoWork += SerialWorker_DoWork;
            serialWorker.ProgressChanged += SerialWorker_ProgressChanged;
            serialWorker.RunWorkerCompleted += SerialWorker_RunWorkerCompleted;

            // DoWork runs on a pool thread, while ProgressChanged is raised on the UI thread that
            // created the worker.
            serialWorker.RunWorkerAsync(backgroundWorkerArguments);
        }

        private void SerialWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        private void SerialWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<object> argument = e.Argument as List<object>;
            // This is the same object as the serialPort field, so a Close from the UI thread ends
            // this loop.
            SerialPort serialPort = argument[1] as SerialPort;

            try
            {
                if (!String.IsNullOrEmpty(serialPort.PortName))
                {
                    serialPort.Open();

                    if (serialPort.IsOpen)
                    {
                        while (serialPort.IsOpen)
                        {
                            try
                            {
                                if (serialPort.BytesToRead > 0)
                                {
                                    // ReadExisting takes everything buffered so far; the list is
                                    // copied before reporting so the next overwrite of index 0
                                    // cannot change a queued report.
                                    argument[0] = serialPort.ReadExisting();
                                    (sender as BackgroundWorker).ReportProgress(0, new List<object>(argument));
                                }
                                else
                                {
                                    // Incoming data takes priority: a command is sent only once
                                    // the input buffer is empty.
                                    if (serialCommand != null)
                                    {
                                        try
                                        {
                                            byte[] buffer = Encoding.UTF8.GetBytes(serialCommand);
                                            serialPort.Write(buffer, 0, buffer.Length);
                                            serialCommand = null;
                                            // Continuing skips the sleep so the loop rechecks the
                                            // port at once.
                                            continue;
                                        }
                                        catch (Exception error)
                                        {
                                            MessageBox.Show(error.ToString(), "DFU Command Error");
                                            serialCommand = null;
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // The short sleep keeps the idle polling loop from
                                        // spinning the CPU.
                                        Thread.Sleep(5);
                                    }
                                }
                            }
                            catch (Exception error)
                            {
                                // Any read failure closes the port, which ends the loop; the
                                // message shows only if the port was still open.
                                if (serialPort.IsOpen)
                                {
                                    serialPort.Close();
                                    MessageBox.Show(error.ToString(), "Serial Read Error");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception error) { MessageBox.Show(error.ToString()); }


        }

        private void SerialWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            string progress = (string)(e.UserState as List<object>)[0];
            tbTerminal.AppendText(progress);
            tbTerminal.ScrollToEnd();
            // The label shows the count before any clearing below.
            tbLineCount.Text = String.Format("Line Count: {0}", tbTerminal.LineCount);

            // Once appended text passes 500 lines, the whole box is emptied rather than trimmed,
            // so it restarts from blank.
            if (tbTerminal.LineCount > 500)
            {
                tbTerminal.Clear();
            }
        }

        private void debugTerm_Closing(object sender, CancelEventArgs e)
        {
            // Closing the port lets the worker loop exit instead of outliving the window.
            if (serialPort != null && serialPort.IsOpen)
            {
                serialPort.Close();
            }
        }
    }
}
