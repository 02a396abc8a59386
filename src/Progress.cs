/*
 * Shows a small top-most window with a message, a progress bar and a Cancel button while long work
 * runs. Cancel only sets stop and changes the message. The working code learns of it from tick's
 * return value or from needEnd, and reset turns the marquee into a counted range.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace TelnoRia
{
    class Progress : Form
    {
        internal Button bCanc;
        internal Label lbl;
        internal bool stop;
        internal ProgressBar bar;
        internal int width = 360, height = 62;

        internal Progress(Form fr)
        {
            Owner = fr;
            int w = 400;
            int h = 66;
            SuspendLayout();
            ClientSize = new Size(w, h);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = false;
            MaximizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            lbl = new Label();
            lbl.Text = Properties.X.Waiting;
            lbl.AutoSize = true;
            lbl.Location = new Point(5, 4);
            Controls.Add(lbl);
            bar = new ProgressBar();
            bar.SetBounds(5, 22, w - 10, 15);
            bar.Style = ProgressBarStyle.Marquee;
            bar.MarqueeAnimationSpeed = 25;
            Controls.Add(bar);
            bCanc = new Button();
            bCanc.Text = Properties.X.Cancel;
            bCanc.AutoSize = true;
            bCanc.Click += new EventHandler(bCanc_Click);
            bCanc.Location = new Point(w - 5 - bCanc.PreferredSize.Width, 40);
            Controls.Add(bCanc);
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            ResumeLayout();
        }

        void bCanc_Click(object sender, EventArgs e)
        {
            lbl.Text = Properties.X.ReqToStop;
            stop = true;
        }

        /// <summary>
        /// A max of 0 or below keeps the current style, marquee at first, and sets Maximum to 0.
        /// </summary>
        internal void reset(string title, int max)
        {
            if (max > 0)
            {
                bar.Style = ProgressBarStyle.Continuous;
            }
            else
            {
                max = 0;
            }
            lbl.Text = title;
            bar.Maximum = max;
            bar.Value = 0;
        }

        /// <summary>
        /// A step that would pass Maximum is dropped, not clamped: at Value 90 of 100, tick(15)
        /// leaves the bar at 90. Either way the call reports whether Cancel was pressed.
        /// </summary>
        internal bool tick(int val)
        {
            if (bar.Value + val <= bar.Maximum)
            {
                bar.Value += val;
            }
            return stop;
        }
        /// <summary>
        /// True while the window is shown or once Cancel has been pressed.
        /// </summary>
        internal bool needEnd()
        {
            return Visible || stop;
        }
    }
}
