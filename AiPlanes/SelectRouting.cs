/*
 * Lets the user pick one of three route-calculation modes, stored in the shared
 * Definitions.Instance.RouteType. The constructor builds the controls and then checks the button
 * that matches the current setting. All three radio buttons share rbSimple_Click, which writes
 * whichever button is checked back into the setting. A choice therefore takes effect as soon as it
 * is clicked, and the Close button only closes the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace BellaRia.AiPlanes
{
    public class SelectRouting : Form
    {
        private IContainer components;
        private RadioButton rbSimple;
        private RadioButton rbComplex;
        private Button bClose;
        private RadioButton rbRouteFinder;

        public SelectRouting()
        {
            this.InitializeComponent();
            // If RouteType holds none of these three values, the window opens with no button
            // checked.
            rbSimple.Checked = Definitions.Instance.RouteType == ROUTING_TYPE.STRAIGHT;
            rbComplex.Checked = Definitions.Instance.RouteType == ROUTING_TYPE.COMPLEX;
            rbRouteFinder.Checked = Definitions.Instance.RouteType == ROUTING_TYPE.ROUTEFINDER;
        }

        /// <summary>
        /// This handler reads each button's Checked state rather than the sender, so it serves all
        /// three buttons.
        /// </summary>
        private void rbSimple_Click(object sender, EventArgs e)
        {
            if (rbSimple.Checked)
            {
                Definitions.Instance.RouteType = ROUTING_TYPE.STRAIGHT;
            }
            if (rbComplex.Checked)
            {
                Definitions.Instance.RouteType = ROUTING_TYPE.COMPLEX;
            }
            if (rbRouteFinder.Checked)
            {
                Definitions.Instance.RouteType = ROUTING_TYPE.ROUTEFINDER;
            }
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.rbSimple = new System.Windows.Forms.RadioButton();
            this.rbComplex = new System.Windows.Forms.RadioButton();
            this.bClose = new System.Windows.Forms.Button();
            this.rbRouteFinder = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // rbSimple
            // 
            this.rbSimple.AutoSize = true;
            this.rbSimple.Location = new System.Drawing.Point(40, 12);
            this.rbSimple.Name = "rbSimple";
            this.rbSimple.Size = new System.Drawing.Size(113, 17);
            this.rbSimple.TabIndex = 0;
            this.rbSimple.TabStop = true;
            this.rbSimple.Text = "Simple, direct GPS";
            this.rbSimple.UseVisualStyleBackColor = true;
            this.rbSimple.Click += new System.EventHandler(this.rbSimple_Click);
            // 
            // rbComplex
            // 
            this.rbComplex.AutoSize = true;
            this.rbComplex.Location = new System.Drawing.Point(40, 35);
            this.rbComplex.Name = "rbComplex";
            this.rbComplex.Size = new System.Drawing.Size(123, 17);
            this.rbComplex.TabIndex = 1;
            this.rbComplex.TabStop = true;
            this.rbComplex.Text = "Complex, IFR routing";
            this.rbComplex.UseVisualStyleBackColor = true;
            this.rbComplex.Click += new System.EventHandler(this.rbSimple_Click);
            // 
            // bClose
            // 
            this.bClose.Location = new System.Drawing.Point(42, 99);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(102, 34);
            this.bClose.TabIndex = 4;
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // rbRouteFinder
            // 
            this.rbRouteFinder.AutoSize = true;
            this.rbRouteFinder.BackgroundImage = global::BellaRia.Properties.Resources.RouteFinderPic;
            this.rbRouteFinder.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.rbRouteFinder.Location = new System.Drawing.Point(40, 58);
            this.rbRouteFinder.Name = "rbRouteFinder";
            this.rbRouteFinder.Size = new System.Drawing.Size(119, 17);
            this.rbRouteFinder.TabIndex = 5;
            this.rbRouteFinder.TabStop = true;
            this.rbRouteFinder.Text = "      RouteFinder      ";
            this.rbRouteFinder.UseVisualStyleBackColor = true;
            this.rbRouteFinder.Click += new System.EventHandler(this.rbSimple_Click);
            // 
            // SelectRouting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(197, 145);
            this.Controls.Add(this.rbRouteFinder);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.rbComplex);
            this.Controls.Add(this.rbSimple);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "SelectRouting";
            this.Text = "Select type of route calculation";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
