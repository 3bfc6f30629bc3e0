/*
 * Shows the callsign and model title of one AI aircraft in a small, fixed-size, read-only window,
 * with at most one such window alive at a time. Callers get the window through Instance, fill it
 * with Initialize, then show it. The static field is the only shared state, and the FormClosing
 * handler sets it back to null.
 */
using System;
using System.Windows.Forms;
using LockheedMartin.Prepar3D.SimConnect;

namespace BellaRia
{
    /// <summary>
    /// Systems dialog for the AI aircraft selected in MainDialog's list; it shows which aircraft
    /// it was opened for. The "Systems" context-menu item that opens it is never added, so
    /// nothing reaches it at present.
    /// </summary>
    public class SystemHandler : Form
    {
        /// <summary>
        /// Null until the first Instance call, and again once the window starts closing.
        /// </summary>
        private static SystemHandler instance = null;

        private Label label1;
        private TextBox tbCallsign;
        private Label label2;
        private TextBox tbTitle;
        private Button bClose;

        private System.ComponentModel.IContainer components = null;

        private SystemHandler()
        {
            InitializeComponent();

            // The handler is hooked here rather than in InitializeComponent, so every form built
            // by Instance clears the shared field.
            FormClosing += new FormClosingEventHandler(SystemHandler_FormClosing);
        }

        /// <summary>
        /// One window at a time; closing it clears the field so the next call builds a fresh form.
        /// </summary>
        public static SystemHandler Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SystemHandler();
                }
                return instance;
            }
        }

        /// <summary>
        /// Must be called before showing.
        /// </summary>
        public void Initialize(SimConnect simconnect, AiAircraft aircraft)
        {
            // Only these two values are copied. Calling Initialize again on the open window
            // overwrites them for another aircraft.
            tbCallsign.Text = aircraft.callsign;
            tbTitle.Text = aircraft.title;
        }

        private void SystemHandler_FormClosing(object sender, FormClosingEventArgs e)
        {
            instance = null;
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            // bClose is also the CancelButton, so Escape takes this same Close path and
            // FormClosing reset.
            Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.tbCallsign = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbTitle = new System.Windows.Forms.TextBox();
            this.bClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(45, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Callsign:";
            // 
            // tbCallsign
            // 
            this.tbCallsign.Location = new System.Drawing.Point(70, 12);
            this.tbCallsign.Name = "tbCallsign";
            this.tbCallsign.ReadOnly = true;
            this.tbCallsign.Size = new System.Drawing.Size(124, 20);
            this.tbCallsign.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 45);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(39, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Model:";
            // 
            // tbTitle
            // 
            this.tbTitle.Location = new System.Drawing.Point(70, 42);
            this.tbTitle.Name = "tbTitle";
            this.tbTitle.ReadOnly = true;
            this.tbTitle.Size = new System.Drawing.Size(372, 20);
            this.tbTitle.TabIndex = 3;
            // 
            // bClose
            // 
            this.bClose.Location = new System.Drawing.Point(342, 78);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(100, 28);
            this.bClose.TabIndex = 4;
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // SystemHandler
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bClose;
            this.ClientSize = new System.Drawing.Size(454, 118);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.tbTitle);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbCallsign);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SystemHandler";
            this.Text = "Aircraft systems";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
