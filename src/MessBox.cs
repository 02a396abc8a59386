/*
 * Shows a modal box with a message and three buttons, two labelled by the caller and one Cancel.
 * The constructor displays the dialog, waits for it to close and disposes it before returning. The
 * caller reads result afterwards: it holds the clicked button's text, or null if the window was
 * closed another way.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TelnoRia
{
class MessBox : Form
{
    public string result;

    Button b1, b2, bCanc;

    internal MessBox(Form own, string s1, string s2, string mess, string capt)
    {
        Icon = Properties.X.RelIcon;
        ShowInTaskbar = false;
        SuspendLayout();
        Text = capt;

        b1 = new Button();
        b1.Text = s1;
        b1.AutoSize = true;
        b2 = new Button();
        b2.Text = s2;
        b2.AutoSize = true;
        bCanc = new Button();
        bCanc.Text = Properties.X.Cancel;
        bCanc.AutoSize = true;

        // buws sums the three preferred widths plus 40 pixels of spacing.
        int buws = b1.PreferredSize.Width + b2.PreferredSize.Width + bCanc.PreferredSize.Width + 40;

        Label l = new Label();
        l.BackColor = Color.White;
        l.Text = mess;
        l.Padding = new Padding(25);
        l.TextAlign = ContentAlignment.MiddleCenter;
        l.AutoSize = true;
        int clw = Math.Max(buws, 400);
        // Width is fixed to clw and height 0 sets no limit, so AutoSize wraps the message and
        // grows only in height.
        l.MinimumSize = l.MaximumSize = new Size(clw, 0);
        ClientSize = new Size(clw, l.PreferredSize.Height+b1.PreferredSize.Height+12);
        Controls.Add(l);

        // The row starts at half the spare width. With buttons 75 pixels wide, buws is 265 and clw
        // is 400, so the buttons land at x = 67, 152 and 237.
        int xx = (clw-buws)/2;
        int y = ClientSize.Height - 6 - b1.PreferredSize.Height;
        b1.Location = new Point(xx, y);
        Controls.Add(b1);
        xx += b1.PreferredSize.Width + 10;
        b2.Location = new Point(xx, y);
        Controls.Add(b2);
        xx += b2.PreferredSize.Width + 10;
        bCanc.Location = new Point(xx, y);
        Controls.Add(bCanc);

        b1.Click += new EventHandler(button_Click);
        b2.Click += new EventHandler(button_Click);
        bCanc.Click += new EventHandler(button_Click);

        AutoScaleMode = AutoScaleMode.Font;
        MaximizeBox = MinimizeBox = false;
        MinimumSize = MaximumSize = Size;
        ResumeLayout();

        StartPosition = FormStartPosition.CenterParent;
        ShowDialog(own);
        Dispose();
    }

    void button_Click(object sender, EventArgs e)
    {
        result = ((Button)sender).Text;
        // Closing ends ShowDialog in the constructor, so the caller reads result after
        // construction.
        Close();
    }
}
}
