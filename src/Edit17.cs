/*
 * Edits a colour record with red, green and blue scroll bars, each paired with a text box, and a
 * sample square whose top half shows the new colour and whose bottom half shows the old one. The
 * text boxes lead: scrolling writes a text box, and its TextChanged handler checks the text and
 * then updates the component, the matching scroll bar and the sample. set() loads the colour from
 * the record's hex value, clear() takes a default chosen by rt.edit, and edit() writes six hex
 * digits back.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TelnoRia {

    internal class Edit17 : Edit
    {
	private const int WM_CTLCOLORSCROLLBAR = 0x0137;
	private const int WM_CREATE = 0x0001;
	private const int WM_DESTROY = 0x0002;

	internal HScrollBar sbR;
	internal HScrollBar sbG;
	internal HScrollBar sbB;
	internal TextBox tfR;
	internal TextBox tfG;
	internal TextBox tfB;
	internal Color oldClr;
	internal Color newClr;
	internal int newR;
	internal int newG;
	internal int newB;
	private IntPtr rBrush;
	private IntPtr gBrush;
	private IntPtr bBrush;
	private Rectangle rect;
	private Regex pat;
	
	public Edit17(Relatives rl, RecEditor re) : base(rl, re)
	{
	    rect = new Rectangle(185, 7, 66, 66);
	    pat = new Regex("^\\d{1,3}$");
	    SuspendLayout();
	    sbR = new HScrollBar();
	    sbR.SetBounds(10, 8, 120, 18);
	    sbR.Minimum = 0;
	    // By user input a scroll bar reaches only Maximum - LargeChange + 1, so this makes 255 the
	    // largest reachable value.
	    sbR.Maximum = 255 + sbR.LargeChange - 1;
	    sbR.Scroll += sb_Scroll;
	    sbG = new HScrollBar();
	    sbG.SetBounds(10, 32, 120, 18);
	    sbG.Minimum = 0;
	    sbG.Maximum = 255 + sbG.LargeChange - 1;
	    sbG.Scroll += sb_Scroll;
	    sbB = new HScrollBar();
	    sbB.SetBounds(10, 56, 120, 18);
	    sbB.Minimum = 0;
	    sbB.Maximum = 255 + sbB.LargeChange - 1;
	    sbB.Scroll += sb_Scroll;
	    tfR = new TextBox();
	    tfR.Text = "0";
	    tfR.SetBounds(140, 8, 36, 18);
	    tfR.TextChanged += tf_TextChanged;
	    tfG = new TextBox();
	    tfG.Text = "0";
	    tfG.SetBounds(140, 32, 36, 18);
	    tfG.TextChanged += tf_TextChanged;
	    tfB = new TextBox();
	    tfB.Text = "0";
	    tfB.SetBounds(140, 56, 36, 18);
	    tfB.TextChanged += tf_TextChanged;
	    Controls.Add(sbR);
	    Controls.Add(sbG);
	    Controls.Add(sbB);
	    Controls.Add(tfR);
	    Controls.Add(tfG);
	    Controls.Add(tfB);
	    ClientSize = new Size(260, 80 + pS.Height);
	    MinimumSize = MaximumSize = Size;
	    ResumeLayout();
	    focused = tfR;
	}

	private void tf_TextChanged(object sender, EventArgs e)
	{
	    TextBox src = (TextBox)sender;
	    string s = src.Text;
	    // Changing Text runs this handler again, so each fix-up returns and lets the next call
	    // check the corrected text; "007" becomes "07" and then "7".
	    if ((s.Length > 1) && (s[0] == '0')) {
		src.Text = s.Substring(1);
		src.SelectionStart = s.Length;
		return;
	    }
	    if (s.Equals("")) {
		src.Text = "0";
		return;
	    }
	    // Anything other than one to three digits is undone by sending a backspace to the focused
	    // box.
	    if (!pat.IsMatch(s)) {
		SendKeys.Send("\b");
		return;
	    }
	    int number = Convert.ToInt32(s);
	    // Three digits allow up to 999, so larger values are clamped; "300" becomes "255".
	    if (number > 255) {
		number = 255;
		src.Text = "255";
	    }
	    if (src == tfR) {
		newR = number;
		sbR.Value = number;
	    } else if (src == tfG) {
		newG = number;
		sbG.Value = number;
	    } else if (src == tfB) {
		newB = number;
		sbB.Value = number;
	    }
	    // Kept up to date here, so edit() saves the entered colour even before a repaint.
	    newClr = Color.FromArgb(newR, newG, newB);
	    Invalidate(rect);
	}
	
	// Value is set only after Scroll returns, so the new position is read from the event.
	private void sb_Scroll(object sb, ScrollEventArgs e)
	{
	    if (sb == sbR) {
		tfR.Text = e.NewValue.ToString();
	    } else if (sb == sbG) {
		tfG.Text = e.NewValue.ToString();
	    } else if (sb == sbB) {
		tfB.Text = e.NewValue.ToString();
	    }
	}

	protected override void WndProc(ref Message m)
	{
	    base.WndProc(ref m);
	    switch (m.Msg) {
	    case WM_CREATE:
		rBrush = U.CreateSolidBrush(0x000000ff);
		gBrush = U.CreateSolidBrush(0x0000ff00);
		bBrush = U.CreateSolidBrush(0x00ff0000);
		break;
	    case WM_DESTROY:
		U.DeleteObject(rBrush);
		U.DeleteObject(gBrush);
		U.DeleteObject(bBrush);
		break;
	    // Windows uses the returned handle as the background for the scroll bar whose handle is in
	    // LParam.
	    case WM_CTLCOLORSCROLLBAR:
		m.Result = m.LParam == sbR.Handle ? rBrush:
		    (m.LParam == sbG.Handle ? gBrush:bBrush);
		break;
	    }
	}

	protected override void OnPaint(PaintEventArgs e)
	{
	    newClr = Color.FromArgb(newR, newG, newB);
	    Graphics g = e.Graphics;
	    SolidBrush br = new SolidBrush(newClr);
	    g.FillRectangle(br, rect.X, rect.Y, rect.Width, rect.Height/2);
	    br.Color = oldClr;
	    g.FillRectangle(br, rect.X, rect.Y+rect.Height/2, rect.Width, rect.Height/2);
	    Pen p = new Pen(Color.Black);
	    g.DrawRectangle(p, rect);
	    br.Dispose();
	    p.Dispose();
	}

	internal override bool clear()
	{
	    switch (rt.edit) {
	    case 2:
		oldClr = U.BG_CLR;
		break;
	    case 4:
		// In case 4 the default follows the person's SEX record: missing or "U", "M" and "F" each
		// have their own colour, and any other value gives black.
		Record r = par.get("SEX");
		oldClr = r == null || r.val.Equals("U") ? U.U_CLR:
		    (r.val.Equals("M") ? U.M_CLR:(r.val.Equals("F") ? U.F_CLR:Color.Black));
		break;
	    default:
		oldClr = Color.Black;
		break;
	    }
	    // Setting these texts runs tf_TextChanged, which also moves the scroll bars and sets newR,
	    // newG and newB.
	    tfR.Text = oldClr.R.ToString();
	    tfG.Text = oldClr.G.ToString();
	    tfB.Text = oldClr.B.ToString();
	    return true;
	}

	internal override bool set()
	{
	    int n = 0;
	    try {
		n = Convert.ToInt32(rec.val, 16);
	    }
	    catch {
		return false;
	    }
	    // The value is six hex digits RRGGBB; "FF8000" gives r = 255, g = 128, b = 0.
	    int r = (n & 0x00ff0000) >> 16;
	    int g = (n & 0x0000ff00) >> 8;
	    int b = (n & 0x000000ff);
	    oldClr = newClr = Color.FromArgb(r, g, b);
	    sbR.Value = r;
	    sbG.Value = g;
	    sbB.Value = b;
	    tfR.Text = r.ToString();
	    tfG.Text = g.ToString();
	    tfB.Text = b.ToString();
	    return true;
	}

	internal override bool edit()
	{
	    // The mask drops the alpha byte, so (255, 128, 0) is stored as "FF8000".
	    int n = newClr.ToArgb() & 0x00ffffff;
	    string s = n.ToString("X6");
	    if (editRec) {
		rec.val = s;
	    } else {
		rec = par.add(rt.tag, null, s);
	    }
	    // The number is also copied to the parent: rt.edit 2 sets the header's bg, 3 the person's
	    // fg, 4 the person's bg and 5 the family's fg; other values change only the record.
	    switch (rt.edit) {
	    case 2:
		((Header)par).bg = n;
		break;
	    case 3:
		((Person)par).fg = n;
		break;
	    case 4:
		((Person)par).bg = n;
		break;
	    case 5:
		((Family)par).fg = n;
		break;
	    }
	    return true;
	}
    }
}
