/*
 * Shows a gender label and three radio buttons, U, M and F, laid out left to right, and keeps the
 * chosen code in sex. A user click updates sex and raises SexChanged. setSex and setBack change
 * the buttons from code with the event suppressed. setSex keeps the previous choice in oldSex so
 * that setBack can restore it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TelnoRia.Properties;

namespace TelnoRia
{
    class SexChoice : Panel
    {
        internal string sex = "U";
        internal RadioButton rbU, rbM, rbF;

        internal SexChoice()
        {
            Label l1 = new Label();
            l1.Text = X.Gender2;
            l1.AutoSize = true;
            l1.Location = new Point(1, 5);
            Controls.Add(l1);
            rbU = new RadioButton();
            rbU.Text = X.U;
            rbU.AutoSize = true;
            rbU.Location = new Point(l1.Right, 4);
            rbU.Checked = true;
            Controls.Add(rbU);
            rbM = new RadioButton();
            rbM.Text = X.M;
            rbM.AutoSize = true;
            rbM.Location = new Point(rbU.Right, 4);
            Controls.Add(rbM);
            rbF = new RadioButton();
            rbF.Text = X.F;
            rbF.AutoSize = true;
            rbF.Location = new Point(rbM.Right, 4);
            Controls.Add(rbF);
            AutoSize = true;
            rbU.CheckedChanged += new EventHandler(HandleSexChanged);
            rbM.CheckedChanged += new EventHandler(HandleSexChanged);
            rbF.CheckedChanged += new EventHandler(HandleSexChanged);
        }

        bool disableEvent;
        internal string oldSex;

        internal void setSex(string s)
        {
            // While disableEvent is set, the buttons still fire CheckedChanged and
            // HandleSexChanged still updates sex, but OnSexChanged drops the event.
            disableEvent = true;
            // oldSex is read from the buttons before they change, not from the sex field.
            oldSex = rbM.Checked ? "M" : rbF.Checked ? "F" : "U";
            sex = s;
            // Any value other than U or M checks F.
            if (s == "U") rbU.Checked = true;
            else if (s == "M") rbM.Checked = true;
            else rbF.Checked = true;
            disableEvent = false;
        }

        internal void setBack()
        {
            disableEvent = true;
            if (oldSex == "U") rbU.Checked = true;
            else if (oldSex == "M") rbM.Checked = true;
            else rbF.Checked = true;
            sex = oldSex;
            disableEvent = false;
        }

        private void HandleSexChanged(object sender, EventArgs e)
        {
            // A click fires CheckedChanged on both the button losing its check and the button
            // gaining it. Only the newly checked one goes on, so one change raises one event.
            if (!((RadioButton)sender).Checked) return;
            sex = rbM.Checked ? "M" : rbF.Checked ? "F" : "U";
            OnSexChanged(EventArgs.Empty);
        }

        public event EventHandler SexChanged;

        protected virtual void OnSexChanged(EventArgs e)
        {
            if (disableEvent) return;
            // Copying the delegate to a local means a handler removed between the null test and
            // the call cannot cause a null call.
            EventHandler h = SexChanged;
            if (h != null) h(this, e);
        }
    }
}
