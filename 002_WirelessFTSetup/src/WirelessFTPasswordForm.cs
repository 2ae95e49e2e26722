/*
 * Gates access behind a password dialog. Each edit of the text box compares its text with a fixed
 * constant. An exact match enables OK and sets the public m_passAccepted flag, and any other text
 * clears both. A caller reads the flag after the form closes, and Cancel clears it before closing.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace Wireless_FT_Setup
{
    public class WirelessFTPasswordForm : Form
    {
        private const String PASSWORD = "<ADVANCED_ACCESS_PASSWORD>";
        private System.ComponentModel.IContainer components;
        private Label m_lblPass;
        private TextBox m_txtPass;
        private Button m_btnOkay;
        private Button m_btnCancel;
        /// <summary>
        /// Closing through the window frame leaves whatever value the last text check set.
        /// </summary>
        public Boolean m_passAccepted;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            m_lblPass = new System.Windows.Forms.Label();
            m_txtPass = new System.Windows.Forms.TextBox();
            m_btnOkay = new System.Windows.Forms.Button();
            m_btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_lblPass
            // 
            m_lblPass.AutoSize = true;
            m_lblPass.Location = new System.Drawing.Point(12, 15);
            m_lblPass.Name = "m_lblPass";
            m_lblPass.Size = new System.Drawing.Size(117, 26);
            m_lblPass.TabIndex = 0;
            m_lblPass.Text = "Please enter advanced\r\naccess password:";
            // 
            // m_txtPass
            // 
            m_txtPass.Location = new System.Drawing.Point(146, 15);
            m_txtPass.Name = "m_txtPass";
            m_txtPass.Size = new System.Drawing.Size(156, 20);
            m_txtPass.TabIndex = 1;
            m_txtPass.TextChanged += new System.EventHandler(this.m_txtPass_TextChanged);
            // 
            // m_btnOkay
            // 
            m_btnOkay.Enabled = false;
            m_btnOkay.Location = new System.Drawing.Point(146, 41);
            m_btnOkay.Name = "m_btnOkay";
            m_btnOkay.Size = new System.Drawing.Size(75, 23);
            m_btnOkay.TabIndex = 2;
            m_btnOkay.Text = "OK";
            m_btnOkay.UseVisualStyleBackColor = true;
            m_btnOkay.Click += new System.EventHandler(this.m_btnOkay_Click);
            // 
            // m_btnCancel
            // 
            m_btnCancel.Location = new System.Drawing.Point(227, 41);
            m_btnCancel.Name = "m_btnCancel";
            m_btnCancel.Size = new System.Drawing.Size(75, 23);
            m_btnCancel.TabIndex = 3;
            m_btnCancel.Text = "Cancel";
            m_btnCancel.UseVisualStyleBackColor = true;
            m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
            // 
            // WirelessFTPasswordForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(314, 72);
            this.Controls.Add(m_btnCancel);
            this.Controls.Add(m_btnOkay);
            this.Controls.Add(m_txtPass);
            this.Controls.Add(m_lblPass);
            this.MaximumSize = new System.Drawing.Size(330, 110);
            this.MinimumSize = new System.Drawing.Size(330, 110);
            this.Name = "WirelessFTPasswordForm";
            this.Text = "Advanced Settings Password";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public WirelessFTPasswordForm()
        {
            InitializeComponent();
        }

        private void m_txtPass_TextChanged(object sender, EventArgs e)
        {
            // String.Equals here is ordinal and case-sensitive, so one differing letter or a
            // trailing space keeps OK disabled.
            if (m_txtPass.Text.Equals(PASSWORD))
            {
                m_passAccepted = true;
                m_btnOkay.Enabled = true;
            }
            else
            {
                m_passAccepted = false;
                m_btnOkay.Enabled = false;
            }
        }

        /// <summary>
        /// OK can only be clicked while the text matches, so m_passAccepted is already true here.
        /// </summary>
        private void m_btnOkay_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void m_btnCancel_Click(object sender, EventArgs e)
        {
            m_passAccepted = false;
            this.Close();
        }
    }
}
