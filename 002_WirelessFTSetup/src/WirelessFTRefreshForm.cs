/*
 * Shows a small fixed-size window whose caption and single status line come from the caller. Its
 * Cancel button only closes the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Wireless_FT_Setup
{
    public class WirelessFTRefreshForm : Form
    {
        private System.ComponentModel.IContainer components;
        private Label m_lblJob;
        private Button m_btnCancel;

        /// <summary>
        /// Both strings are applied after InitializeComponent, so they replace the default caption
        /// and label text set there.
        /// </summary>
        public WirelessFTRefreshForm(String title, String job)
        {
            InitializeComponent();

            this.Text = title;
            m_lblJob.Text = job;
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

        private void InitializeComponent()
        {
            m_lblJob = new System.Windows.Forms.Label();
            m_btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_lblJob
            // 
            m_lblJob.Location = new System.Drawing.Point(12, 9);
            m_lblJob.Name = "m_lblJob";
            m_lblJob.Size = new System.Drawing.Size(228, 13);
            m_lblJob.TabIndex = 0;
            m_lblJob.Text = "Broadcasting for new networks...";
            m_lblJob.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_btnCancel
            // 
            m_btnCancel.Location = new System.Drawing.Point(89, 35);
            m_btnCancel.Name = "m_btnCancel";
            m_btnCancel.Size = new System.Drawing.Size(75, 23);
            m_btnCancel.TabIndex = 1;
            m_btnCancel.Text = "Cancel";
            m_btnCancel.UseVisualStyleBackColor = true;
            m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
            // 
            // WirelessFTRefreshForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(252, 70);
            this.Controls.Add(m_btnCancel);
            this.Controls.Add(m_lblJob);
            this.MaximumSize = new System.Drawing.Size(268, 108);
            this.MinimumSize = new System.Drawing.Size(268, 108);
            this.Name = "WirelessFTRefreshForm";
            this.Text = "Searching for networks";
            this.ResumeLayout(false);

        }
    }
}
