/*
 * Reads the sensor's network name and IP address over a serial port that arrives already open,
 * lets the user search for networks and unlock the address behind a password dialog, and writes
 * the values back. All traffic goes through sendCommand, which sends one line and polls until the
 * prompt arrives. The button handlers wrap their commands in runJob, so an error becomes a message
 * box and the dialog stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using System.ComponentModel;
using System.Threading;

namespace Wireless_FT_Setup
{
    /// <summary>
    /// Settings dialog on the port that WirelessFTSetupForm opened. Each command is one line; the
    /// sensor answers with its lines, then the prompt '&gt;'.
    /// </summary>
    public class WirelessFTSettingsForm : Form
    {
        private System.ComponentModel.IContainer components;
        private Label m_lblNetwork;
        private ComboBox m_cmbNetwork;
        private Button m_btnSearch;
        private Label m_lblIP;
        private TextBox m_txtIP;
        private Button m_btnAdvanced;
        private Button m_btnSave;
        private Button m_btnCancel;
        /// <summary>
        /// With the 10 ms sleep per try, a command is given up after about 5 s (500 × 10 ms) plus
        /// read time.
        /// </summary>
        private const int READ_TRIES = 500;
        /// <summary>
        /// Nothing in this form closes or disposes the port, Dispose included, so it stays with the
        /// caller.
        /// </summary>
        private SerialPort m_serialPort;

        public WirelessFTSettingsForm(SerialPort port)
        {
            InitializeComponent();

            m_serialPort = port;
            // Drops the prompts that answer the commands sent on connect.
            System.Threading.Thread.Sleep(100);
            m_serialPort.ReadExisting();
            // If either command throws, the exception escapes the constructor and no form is
            // built.
            m_cmbNetwork.Text = sendCommand("SSID");
            m_txtIP.Text = sendCommand("IP");
        }

        /// <summary>
        /// Returns the answer without the prompt. No prompt within READ_TRIES reads 10 ms apart, or
        /// an ERROR answer, throws.
        /// </summary>
        private String sendCommand(String command)
        {
            m_serialPort.Write(command + "\r\n");
            String buffer = "";
            int tryNum = 0;
            while (!buffer.EndsWith(">")) {
                // ReadExisting returns only what has arrived so far, so an answer split across
                // several reads is joined here before the prompt test.
                buffer += m_serialPort.ReadExisting();
                System.Threading.Thread.Sleep(10);
                tryNum++;
                if (tryNum >= READ_TRIES) {
                    throw new Exception("The sensor did not answer " + command + ".");
                }
            }
            // Drops the prompt and the surrounding whitespace: 'Lab\r\nHome\r\n>' becomes
            // 'Lab\r\nHome', and a bare '>' becomes an empty string.
            buffer = buffer.Substring(0, buffer.Length - 1).Trim();
            if (buffer.StartsWith("ERROR"))
            {
                throw new Exception(buffer);
            }
            return buffer;
        }

        /// <summary>
        /// Shows a refresh dialog while the job runs; a failure is shown once it has closed.
        /// </summary>
        private Boolean runJob(String title, String job, Action work)
        {
            WirelessFTRefreshForm refreshForm = new WirelessFTRefreshForm(title, job);
            refreshForm.Show();
            // The job runs on this UI thread with no message pumping, so Refresh paints the dialog
            // before the work blocks it.
            refreshForm.Refresh();
            String error = null;
            try
            {
                work();
            }
            catch (Exception exc)
            {
                error = exc.Message;
            }
            refreshForm.Close();
            if (error != null)
            {
                MessageBox.Show(error);
            }
            return error == null;
        }

        private void m_btnSearch_Click(object sender, EventArgs e)
        {
            runJob("Searching for networks", "Broadcasting for new networks...", delegate
            {
                // Each answer line is one network name. The list is cleared only after SCAN
                // succeeds, so a failed search keeps the old entries.
                String[] networks = sendCommand("SCAN").Split(new String[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                m_cmbNetwork.Items.Clear();
                m_cmbNetwork.Items.AddRange(networks);
            });
        }

        private void m_btnAdvanced_Click(object sender, EventArgs e)
        {
            WirelessFTPasswordForm passwordForm = new WirelessFTPasswordForm();
            passwordForm.ShowDialog();
            // Nothing here disables the field again, so once unlocked it stays editable while this
            // dialog is open.
            if (passwordForm.m_passAccepted)
            {
                m_txtIP.Enabled = true;
            }
        }

        private void m_btnSave_Click(object sender, EventArgs e)
        {
            // Blank network text does nothing, as Connect does with a blank port.
            if (!String.IsNullOrWhiteSpace(m_cmbNetwork.Text))
            {
                Boolean saved = runJob("Saving settings", "Sending settings to the sensor...", delegate
                {
                    // SSID goes first, so if the IP command then fails, the sensor already holds
                    // the new network while the dialog stays open.
                    sendCommand("SSID " + m_cmbNetwork.Text);
                    // The address is sent only after the advanced password was accepted.
                    if (m_txtIP.Enabled)
                    {
                        sendCommand("IP " + m_txtIP.Text);
                    }
                });
                if (saved)
                {
                    this.Close();
                }
            }
        }

        private void m_btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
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
        /// The address box starts disabled, which keeps Save from sending IP. Save is the
        /// AcceptButton, so Enter saves.
        /// </summary>
        private void InitializeComponent()
        {
            m_lblNetwork = new System.Windows.Forms.Label();
            m_cmbNetwork = new System.Windows.Forms.ComboBox();
            m_btnSearch = new System.Windows.Forms.Button();
            m_lblIP = new System.Windows.Forms.Label();
            m_txtIP = new System.Windows.Forms.TextBox();
            m_btnAdvanced = new System.Windows.Forms.Button();
            m_btnSave = new System.Windows.Forms.Button();
            m_btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_lblNetwork
            // 
            m_lblNetwork.AutoSize = true;
            m_lblNetwork.Location = new System.Drawing.Point(12, 15);
            m_lblNetwork.Name = "m_lblNetwork";
            m_lblNetwork.Size = new System.Drawing.Size(50, 13);
            m_lblNetwork.TabIndex = 0;
            m_lblNetwork.Text = "Network:";
            // 
            // m_cmbNetwork
            // 
            m_cmbNetwork.FormattingEnabled = true;
            m_cmbNetwork.Location = new System.Drawing.Point(80, 12);
            m_cmbNetwork.Name = "m_cmbNetwork";
            m_cmbNetwork.Size = new System.Drawing.Size(160, 21);
            m_cmbNetwork.TabIndex = 1;
            // 
            // m_btnSearch
            // 
            m_btnSearch.Location = new System.Drawing.Point(246, 11);
            m_btnSearch.Name = "m_btnSearch";
            m_btnSearch.Size = new System.Drawing.Size(75, 23);
            m_btnSearch.TabIndex = 2;
            m_btnSearch.Text = "Search";
            m_btnSearch.UseVisualStyleBackColor = true;
            m_btnSearch.Click += new System.EventHandler(this.m_btnSearch_Click);
            // 
            // m_lblIP
            // 
            m_lblIP.AutoSize = true;
            m_lblIP.Location = new System.Drawing.Point(12, 44);
            m_lblIP.Name = "m_lblIP";
            m_lblIP.Size = new System.Drawing.Size(61, 13);
            m_lblIP.TabIndex = 3;
            m_lblIP.Text = "IP address:";
            // 
            // m_txtIP
            // 
            m_txtIP.Enabled = false;
            m_txtIP.Location = new System.Drawing.Point(80, 41);
            m_txtIP.Name = "m_txtIP";
            m_txtIP.Size = new System.Drawing.Size(160, 20);
            m_txtIP.TabIndex = 4;
            // 
            // m_btnAdvanced
            // 
            m_btnAdvanced.Location = new System.Drawing.Point(246, 40);
            m_btnAdvanced.Name = "m_btnAdvanced";
            m_btnAdvanced.Size = new System.Drawing.Size(75, 23);
            m_btnAdvanced.TabIndex = 5;
            m_btnAdvanced.Text = "Advanced...";
            m_btnAdvanced.UseVisualStyleBackColor = true;
            m_btnAdvanced.Click += new System.EventHandler(this.m_btnAdvanced_Click);
            // 
            // m_btnSave
            // 
            m_btnSave.Location = new System.Drawing.Point(165, 75);
            m_btnSave.Name = "m_btnSave";
            m_btnSave.Size = new System.Drawing.Size(75, 23);
            m_btnSave.TabIndex = 6;
            m_btnSave.Text = "Save";
            m_btnSave.UseVisualStyleBackColor = true;
            m_btnSave.Click += new System.EventHandler(this.m_btnSave_Click);
            // 
            // m_btnCancel
            // 
            m_btnCancel.Location = new System.Drawing.Point(246, 75);
            m_btnCancel.Name = "m_btnCancel";
            m_btnCancel.Size = new System.Drawing.Size(75, 23);
            m_btnCancel.TabIndex = 7;
            m_btnCancel.Text = "Cancel";
            m_btnCancel.UseVisualStyleBackColor = true;
            m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
            // 
            // WirelessFTSettingsForm
            // 
            this.AcceptButton = m_btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(333, 110);
            this.Controls.Add(m_btnCancel);
            this.Controls.Add(m_btnSave);
            this.Controls.Add(m_btnAdvanced);
            this.Controls.Add(m_txtIP);
            this.Controls.Add(m_lblIP);
            this.Controls.Add(m_btnSearch);
            this.Controls.Add(m_cmbNetwork);
            this.Controls.Add(m_lblNetwork);
            this.MaximumSize = new System.Drawing.Size(349, 148);
            this.MinimumSize = new System.Drawing.Size(349, 148);
            this.Name = "WirelessFTSettingsForm";
            this.Text = "Sensor Settings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
