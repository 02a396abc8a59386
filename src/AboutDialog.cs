using System.Drawing;
using System.Windows.Forms;
using Symbols = TelnoRia.Properties.X;

namespace TelnoRia
{
  class AboutDialog : Form
  {
    private int wid, hei, yLine;
    TextBox tbEmail;

    internal AboutDialog (Relatives rel)
    {
      SuspendLayout();
      int x = 0;
      int y = 10;
      Font = new Font(Font.FontFamily, Font.Size + 4);
      Label label1 = new Label();
      label1.Font = Font;
      label1.Text = string.Format(Symbols.About, rel.version);
      label1.AutoSize = true;
      int wid1 = label1.PreferredWidth;
      // wid starts at its default 0, so after both checks it holds the wider label's width. For
      // labels of 300 and 340 px, wid becomes 360 and label1 sits at x = 30.
      if (wid1 > wid) wid = wid1;
      Label label2 = new Label();
      label2.Font = Font;
      label2.Text = "Copyright © 1998-2023 Sam Placeholder. All rights reserved.";
      label2.AutoSize = true;
      int wid2 = label2.PreferredWidth;
      if (wid2 > wid) wid = wid2;
      wid += 20;
      x = (wid - wid1) / 2;
      label1.Location = new Point(x, y);
      y += label1.PreferredHeight + 10;
      x = (wid - wid2) / 2;
      label2.Location = new Point(x, y);
      y += label2.PreferredHeight + 10;
      // OnPaint draws the separator at this height, 10 px above the text box row.
      yLine = y;
      y += 10;
      tbEmail = new TextBox();
      tbEmail.Multiline = true;
      tbEmail.Font = Font;
      tbEmail.Text = "contact@author.example";
      Size size = TextRenderer.MeasureText(tbEmail.Text, Font);
      tbEmail.Size = new Size(size.Width, size.Height + 3);
      x = (wid - tbEmail.Width) / 2;
      tbEmail.Location = new Point(x, y + 2);
      tbEmail.ReadOnly = true;
      tbEmail.BorderStyle = BorderStyle.None;
      tbEmail.BackColor = BackColor;
      tbEmail.TabStop = false;
      tbEmail.Cursor = Cursors.Hand;
      Button bClose = new Button();
      bClose.Text = Symbols.Close;
      bClose.AutoSize = true;
      // The button shares the text box row at y, so the height is that row's bottom plus a 12 px
      // margin.
      hei = y + tbEmail.Height + 12;
      ClientSize = new Size(wid, hei);
      Controls.Add(label1);
      Controls.Add(label2);
      Controls.Add(tbEmail);
      Controls.Add(bClose);
      // PreferredSize is read only after AutoSize is set, placing the button 10 px from the right
      // edge.
      bClose.Location = new Point(wid - bClose.PreferredSize.Width - 10, y);
      FormBorderStyle = FormBorderStyle.None;
      ResumeLayout();
      tbEmail.MouseClick += tbEmail_MouseClick;
      bClose.Click += bClose_Click;
      Show(rel);
      // Set after Show, this centres the window over the owner in screen coordinates.
      Location = new Point((rel.Width - wid) / 2 + rel.Location.X,
                           (rel.Height - hei) / 2 + rel.Location.Y);
    }

    private void tbEmail_MouseClick (object sender, MouseEventArgs e)
    {
      tbEmail.SelectAll();
      // Each click builds a new menu, so the previous one is disposed first.
      if (tbEmail.ContextMenu != null) tbEmail.ContextMenu.Dispose();
      tbEmail.ContextMenu = new ContextMenu();
      MenuItem mi = tbEmail.ContextMenu.MenuItems.Add("Copy", copy_click);
      // The Tag hands the text box to copy_click, which reads it back from the sender.
      mi.Tag = tbEmail;
      tbEmail.ContextMenu.Show(tbEmail, e.Location);
    }

    private void copy_click (object sender, System.EventArgs e)
    {
      ((TextBox) ((MenuItem) sender).Tag).Copy();
    }

    private void bClose_Click (object sender, System.EventArgs e)
    { Close(); }

    protected override void OnPaint (PaintEventArgs e)
    {
      Graphics g = e.Graphics;
      Pen pen = new Pen(Color.Black);
      // Width and height less one keep the frame's right and bottom edges inside the client area.
      g.DrawRectangle(pen, 0, 0, wid - 1, hei - 1);
      g.DrawLine(pen, 30, yLine, wid - 30, yLine);
      pen.Dispose();
    }
  }
}
