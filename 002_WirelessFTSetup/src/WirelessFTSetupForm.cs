/*
 * Finds serial ports that answer like a Wireless F/T and opens one for the settings dialog. Every
 * port is probed once when the form is built, and Refresh probes in up to three passes. A probe
 * opens the port at 115200 8N1, sends two commands and waits briefly for a '>' prompt, and only
 * ports that answer are listed. Connect opens the chosen port into m_serialPort and hides this
 * form while WirelessFTSettingsForm runs modally with it. The form then closes, and closing sends
 * "T ON" and releases the port.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using System.ComponentModel;
using System.Threading;
using System.Text.RegularExpressions;

namespace Wireless_FT_Setup
{
    public class WirelessFTSetupForm : Form
    {

        private System.ComponentModel.IContainer components;
        private Label label1;
        private MenuStrip m_menuBar;
        private ToolStripMenuItem m_menuBarFile;
        private ToolStripMenuItem m_menuBarClose;
        private Button m_btnConnect;
        private ComboBox m_txtCOM;
        private Button m_btnRefresh;
        private Button m_btnCancel;
        private const int BAUD_RATE = 115200;
        private const int DATA_BITS = 8;
        private const int TRIES = 3;
        /// <summary>
        /// Stays null until Connect creates it. OnFormClosing closes it when this form shuts.
        /// </summary>
        private SerialPort m_serialPort;

        public WirelessFTSetupForm()
        {
            InitializeComponent();

            enumeratePorts(1);
        }

        /// <summary>
        /// Probing runs on the UI thread, so the window is blocked for the whole refresh. The
        /// controls are disabled first and restored afterwards, and with three passes the pauses
        /// between passes alone take about two seconds.
        /// </summary>
        private void m_btnRefresh_Click(object sender, EventArgs e)
        {
            m_btnRefresh.Text = "Enumerating ports...";
            m_txtCOM.Enabled = false;
            m_btnConnect.Enabled = false;
            m_btnRefresh.Enabled = false;
            enumeratePorts(TRIES);
            m_btnRefresh.Enabled = true;
            m_btnConnect.Enabled = true;
            m_txtCOM.Enabled = true;
            m_btnRefresh.Text = "Refresh";
        }

        private void enumeratePorts(int tries)
        {
            // When no port names exist, the method returns without clearing, so the combo box
            // keeps its previous entries.
            Array portsAvail = SerialPort.GetPortNames();
            if (portsAvail.Length > 0)
            {
                Array.Sort(portsAvail);
                // The list is cleared once, before all passes. Later passes add only ports not
                // already listed, so a port that answered in any pass stays.
                m_txtCOM.Items.Clear();
                for (int i = 0; i < tries; i++)
                {
                    // There is no pause before the first pass. With three passes the method waits
                    // one second before each of the last two.
                    if (i > 0) {
                        System.Threading.Thread.Sleep(1000);
                    }

                    foreach (string s in portsAvail)
                    {
                        if (!String.IsNullOrWhiteSpace(s))
                        {
                            try
                            {
                                SerialPort com = new SerialPort(s);
                                com.BaudRate = BAUD_RATE;
                                com.Parity = Parity.None;
                                com.StopBits = StopBits.One;
                                com.DataBits = DATA_BITS;
                                com.Handshake = Handshake.None;
                                com.Open();
                                String buffer = "";
                                com.Write("D OFF\r\n");
                                com.Write("T OFF\r\n");
                                int tryNum = 0;
                                // Polls up to five reads, 10 ms apart. The port is accepted once
                                // the gathered text ends with '>', even if that arrives on the
                                // fifth read. Otherwise the port is closed and the throw drops it
                                // from the list.
                                while (!buffer.EndsWith(">")) {
                                    buffer += com.ReadExisting();
                                    System.Threading.Thread.Sleep(10);
                                    tryNum++;
                                    if (tryNum >= 5 && !buffer.EndsWith(">")) {
                                        com.Close();
                                        throw new Exception("COM port is not a Wireless F/T");
                                    }
                                }
                                com.Close();
                                if (!m_txtCOM.Items.Contains(s))
                                {
                                    m_txtCOM.Items.Add(s);
                                }
                            }
                            catch (Exception)
                            {

                            }
                            // This runs after every probed port, so the first entry is reselected
                            // each time and any earlier selection is replaced.
                            if (m_txtCOM.Items.Count > 0)
                            {
                                m_txtCOM.SelectedIndex = 0;
                            }
                        }
                    }
                }
            }
        }

        private void m_btnConnect_Click(object sender, EventArgs e)
        {
            // Blank or whitespace text does nothing and leaves the form open.
            if (!String.IsNullOrWhiteSpace(m_txtCOM.Text))
            {
                try
                {
                    // Bare numbers are accepted: "3" becomes "COM3", and ToUpper turns "com3" into
                    // "COM3".
                    String port = m_txtCOM.Text.ToUpper();
                    if (!port.StartsWith("COM")) {
                        port = "COM" + port;
                    }
                    m_serialPort = new SerialPort(port);
                    m_serialPort.BaudRate = BAUD_RATE;
                    m_serialPort.Parity = Parity.None;
                    m_serialPort.StopBits = StopBits.One;
                    m_serialPort.DataBits = DATA_BITS;
                    m_serialPort.Handshake = Handshake.None;
                    m_serialPort.Open();
                    m_serialPort.Write("D OFF\r\n");
                    m_serialPort.Write("T OFF\r\n");
                    System.Threading.Thread.Sleep(100);
                    m_serialPort.Write("\r\n");
                    // The form is hidden rather than closed, so it stays the application's main
                    // form while ShowDialog blocks until the settings dialog closes.
                    this.Visible = false;
                    WirelessFTSettingsForm settingsForm = new WirelessFTSettingsForm(m_serialPort);
                    settingsForm.ShowDialog();
                } 
                catch (Exception exc)
                {
                    if (exc is System.IO.IOException || exc is UnauthorizedAccessException)
                    {
                        // The regex tests the typed text, not the built port name. "com3" matches
                        // and gets the short message, while "3" fails and shows the exception's
                        // own message.
                        Regex com = new Regex(@"(?i)COM(?-i)\d");
                        if (com.IsMatch(m_txtCOM.Text))
                        {
                            MessageBox.Show("Could not connect to " + m_txtCOM.Text + ".");
                        }
                        else
                        {
                            MessageBox.Show(exc.Message);
                        }
                    } 
                    else
                    {
                        // Every other exception type gets this fixed text, whatever its cause.
                        MessageBox.Show("COM port closed unexpectedly.");
                    }
                }
                // Reached after the settings dialog returns or after an error message. Closing
                // this main form ends the application, so a failed connect cannot be retried from
                // here.
                this.Close();
            }          
        }

        private void m_btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void m_menuBarClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Runs for every close path: the Close button, File > Close, the end of Connect and
            // the window frame. "T ON" reverses the "T OFF" sent at connect, and then the port is
            // closed.
            base.OnFormClosing(e);
            if (m_serialPort != null && m_serialPort.IsOpen)
            {
                // A sensor unplugged while connected can no longer take the command.
                try
                {
                    m_serialPort.Write("T ON\r\n");
                }
                catch (Exception)
                {

                }
                m_serialPort.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays the form out at a fixed size. AcceptButton makes Enter run Connect.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new System.Windows.Forms.Label();
            m_menuBar = new System.Windows.Forms.MenuStrip();
            m_menuBarFile = new System.Windows.Forms.ToolStripMenuItem();
            m_menuBarClose = new System.Windows.Forms.ToolStripMenuItem();
            m_btnConnect = new System.Windows.Forms.Button();
            m_txtCOM = new System.Windows.Forms.ComboBox();
            m_btnRefresh = new System.Windows.Forms.Button();
            m_btnCancel = new System.Windows.Forms.Button();
            m_menuBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label1.Location = new System.Drawing.Point(12, 24);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(117, 13);
            label1.TabIndex = 1;
            label1.Text = "Wireless F/T Ports:";
            // 
            // m_menuBar
            // 
            m_menuBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            m_menuBar.Dock = System.Windows.Forms.DockStyle.None;
            m_menuBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            m_menuBarFile});
            m_menuBar.Location = new System.Drawing.Point(0, 0);
            m_menuBar.Name = "m_menuBar";
            m_menuBar.Size = new System.Drawing.Size(45, 24);
            m_menuBar.TabIndex = 2;
            m_menuBar.Text = "menuStrip1";
            // 
            // m_menuBarFile
            // 
            m_menuBarFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            m_menuBarClose});
            m_menuBarFile.Name = "m_menuBarFile";
            m_menuBarFile.Size = new System.Drawing.Size(37, 20);
            m_menuBarFile.Text = "File";
            // 
            // m_menuBarClose
            // 
            m_menuBarClose.Name = "m_menuBarClose";
            m_menuBarClose.Size = new System.Drawing.Size(103, 22);
            m_menuBarClose.Text = "Close";
            m_menuBarClose.Click += new System.EventHandler(this.m_menuBarClose_Click);
            // 
            // m_btnConnect
            // 
            m_btnConnect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            m_btnConnect.Location = new System.Drawing.Point(15, 91);
            m_btnConnect.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            m_btnConnect.Name = "m_btnConnect";
            m_btnConnect.Size = new System.Drawing.Size(114, 23);
            m_btnConnect.TabIndex = 3;
            m_btnConnect.Text = "Connect";
            m_btnConnect.UseVisualStyleBackColor = true;
            m_btnConnect.Click += new System.EventHandler(this.m_btnConnect_Click);
            // 
            // m_txtCOM
            // 
            m_txtCOM.FormattingEnabled = true;
            m_txtCOM.Location = new System.Drawing.Point(15, 40);
            m_txtCOM.Name = "m_txtCOM";
            m_txtCOM.Size = new System.Drawing.Size(114, 21);
            m_txtCOM.TabIndex = 6;
            // 
            // m_btnRefresh
            // 
            m_btnRefresh.Location = new System.Drawing.Point(15, 65);
            m_btnRefresh.Name = "m_btnRefresh";
            m_btnRefresh.Size = new System.Drawing.Size(114, 23);
            m_btnRefresh.TabIndex = 7;
            m_btnRefresh.Text = "Refresh";
            m_btnRefresh.UseVisualStyleBackColor = true;
            m_btnRefresh.Click += new System.EventHandler(this.m_btnRefresh_Click);
            // 
            // m_btnCancel
            // 
            m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            m_btnCancel.Location = new System.Drawing.Point(15, 117);
            m_btnCancel.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            m_btnCancel.Name = "m_btnCancel";
            m_btnCancel.Size = new System.Drawing.Size(114, 23);
            m_btnCancel.TabIndex = 4;
            m_btnCancel.Text = "Close";
            m_btnCancel.UseVisualStyleBackColor = true;
            m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
            // 
            // WirelessFTSetupForm
            // 
            this.AcceptButton = m_btnConnect;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(227, 152);
            this.Controls.Add(m_btnRefresh);
            this.Controls.Add(m_txtCOM);
            this.Controls.Add(m_btnCancel);
            this.Controls.Add(m_btnConnect);
            this.Controls.Add(label1);
            this.Controls.Add(m_menuBar);
            this.MaximumSize = new System.Drawing.Size(243, 190);
            this.MinimumSize = new System.Drawing.Size(243, 190);
            this.Name = "WirelessFTSetupForm";
            this.Text = "Wireless F/T Setup";
            m_menuBar.ResumeLayout(false);
            m_menuBar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
