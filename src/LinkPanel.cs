/*
 * Builds the fixed layout of the link editor's controls on a 500-pixel-wide panel and shades the
 * notes section. Widths come from two measured columns: left is the widest of the left-side
 * labels, the Add button and the radio buttons, and right is the widest of the right-side buttons,
 * which are then all given that width. Controls are placed row by row at absolute coordinates, and
 * the final running Y becomes the panel height, which LinkEdit uses to size its window. Anchors
 * let the fields widen and the note text area grow on resize, and OnPaint redraws the shaded
 * rectangle to match.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// Panel to view/edit OBJE GEDCOM OBJE style data

namespace TelnoRia {

  class LinkPanel : Panel {
    internal TextBox tfName,        // file name
      tfURL,        // URL
      tfForm,       // format
      taNote;       // notes    
    internal ListBox lstNotes;
    internal RadioButton cbNote,
      cbRef;
    internal Button bBrowse, bAdd, bEdit, bRem, bUp, bDn;
    /// <summary>
    /// The shaded rectangle behind the notes section; its origin is fixed in the constructor and
    /// its size is recomputed on every paint.
    /// </summary>
    private Rectangle border;
    private const int M = 10;   // margin
    internal LinkPanel () : base () {
      SuspendLayout ();
      // W is the design width every control is sized against, and the panel starts at exactly this
      // width.
      int W = 500,  // initial width
        B = 3;      // gap between buttons
      int left, right;
      //------------------//
      Label namelb = new Label ();
      namelb.Text = Properties.X.Name2;
      namelb.AutoSize = true;
      namelb.Anchor = AnchorStyles.Top | AnchorStyles.Left;
      // left accumulates the widest left-column item so every field starts at the same x, M +
      // left.
      left = namelb.PreferredWidth;
      //------------------//
      Label urllb = new Label ();
      urllb.Text = Properties.X.URL2;
      urllb.AutoSize = true;
      if (urllb.PreferredWidth > left) left = urllb.PreferredWidth;
      urllb.Anchor = AnchorStyles.Top | AnchorStyles.Left;
      //------------------//
      Label notelb = new Label ();
      notelb.Text = Properties.X.Notes2;
      notelb.AutoSize = true;
      if (notelb.PreferredWidth > left) left = notelb.PreferredWidth;
      notelb.Anchor = AnchorStyles.Top | AnchorStyles.Left;
      // Controls drawn over the shaded area are transparent so the light blue shows through.
      notelb.BackColor = Color.Transparent;
      //------------------//
      bAdd = new Button ();
      bAdd.Text = Properties.X.Add;
      bAdd.AutoSize = true;
      if (bAdd.PreferredSize.Width > left) left = bAdd.PreferredSize.Width;
      bAdd.Anchor = AnchorStyles.Top | AnchorStyles.Left;
      //------------------//
      RadioButtonGroup rbg = new RadioButtonGroup ();
      cbNote = new RadioButton ();
      cbNote.Text = Properties.X.Plain;
      cbNote.AutoSize = true;
      if (cbNote.PreferredSize.Width > left) left = cbNote.PreferredSize.Width;
      cbNote.Anchor = AnchorStyles.Top | AnchorStyles.Left;
      cbNote.Checked = true;
      cbNote.BackColor = Color.Transparent;
      rbg.add (cbNote);
      //------------------//
      cbRef = new RadioButton ();
      cbRef.Text = Properties.X.Record;
      cbRef.AutoSize = true;
      if (cbRef.PreferredSize.Width > left) left = cbRef.PreferredSize.Width;
      cbRef.Anchor = AnchorStyles.Top | AnchorStyles.Left;
      rbg.add (cbRef);
      cbRef.BackColor = Color.Transparent;
      //------------------//
      Label formlb = new Label ();
      formlb.Text = Properties.X.Format2;
      formlb.AutoSize = true;
      if (formlb.PreferredWidth > left) left = formlb.PreferredWidth;
      // The format row is anchored to the bottom, so it stays below the note text area, which is
      // anchored on all sides and takes up any added height.
      formlb.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      //------------------//
      bBrowse = new Button ();
      bBrowse.Text = Properties.X.Browse_;
      bBrowse.AutoSize = true;
      bBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      right = bBrowse.PreferredSize.Width;
      //------------------//
      bEdit = new Button ();
      bEdit.Text = Properties.X.Edit;
      bEdit.AutoSize = true;
      bEdit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      if (bEdit.PreferredSize.Width > right) right = bEdit.PreferredSize.Width;
      //------------------//
      bRem = new Button ();
      bRem.Text = Properties.X.Rem;
      bRem.AutoSize = true;
      bRem.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      if (bRem.PreferredSize.Width > right) right = bRem.PreferredSize.Width;
      //------------------//
      bUp = new Button ();
      bUp.Text = Properties.X.Up;
      bUp.AutoSize = true;
      bUp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      if (bUp.PreferredSize.Width > right) right = bUp.PreferredSize.Width;
      //------------------//
      bDn = new Button ();
      bDn.Text = Properties.X.Down;
      bDn.AutoSize = true;
      bDn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      if (bDn.PreferredSize.Width > right) right = bDn.PreferredSize.Width;
      // All right-column buttons get the common width so their left edges line up at W - right -
      // M.
      bUp.Width = bDn.Width = bRem.Width = bEdit.Width = bBrowse.Width = right;
      //------------------//
      tfName = new TextBox ();
      tfName.Width = W - left - M * 2;
      tfName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      // H is the row height: the larger of a label's and a text box's height.
      int H = Math.Max (namelb.Height, tfName.Height);
      //------------------//
      tfURL = new TextBox ();
      // The URL box leaves room for the right column and a gap B; with left 60 and right 80, it is
      // 500 - 60 - 80 - 20 - 3 = 337 wide, running from x 70 to 407, three pixels before Browse at
      // 410.
      tfURL.Width = W - left - right - M * 2 - B;
      tfURL.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      //------------------//
      tfForm = new TextBox ();
      tfForm.Width = W - left - M * 2;
      tfForm.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      //------------------//
      taNote = new TextBox ();
      taNote.Multiline = true;
      taNote.ScrollBars = ScrollBars.Vertical;
      taNote.ReadOnly = true;
      taNote.BackColor = Color.White;
      taNote.Width = W - M * 2;
      taNote.Height = 100;
      taNote.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      //------------------//
      lstNotes = new ListBox ();
      lstNotes.Width = W - left - right - M * 2 - B;
      // The list spans four rows, matching the Edit, Remove, Up and Down buttons beside it: four
      // row heights plus the three gaps between them.
      lstNotes.Height = H * 4 + B * 3;
      lstNotes.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      //------------------//
      //-------------Positions----------------//
      int Y = M;
      namelb.Location = new Point (M, Y);
      tfName.Location = new Point (M + left, Y);
      Y += H + B;
      urllb.Location = new Point (M, Y);
      tfURL.Location = new Point (M + left, Y);
      bBrowse.Location = new Point (W - right - M, Y);
      Y += H + M;
      // The shading starts 5 pixels left of and above the notes row; its width and height stay 0
      // here and are set in OnPaint.
      border = new Rectangle (5, Y - 5, 0, 0);
      notelb.Location = new Point (M, Y);
      lstNotes.Location = new Point (M + left, Y);
      bEdit.Location = new Point (W - right - M, Y);
      Y += H + B;
      bAdd.Location = new Point (M, Y);
      bRem.Location = new Point (W - right - M, Y);
      Y += H + B;
      // The radio buttons, indented under Add, choose the kind of note Add creates.
      cbNote.Location = new Point (M + 8, Y);
      bUp.Location = new Point (W - right - M, Y);
      Y += H + B;
      cbRef.Location = new Point (M + 8, Y);
      bDn.Location = new Point (W - right - M, Y);
      Y += H + B;
      taNote.Location = new Point (M, Y);
      // The note area is 100 high, so advancing by 110 leaves 10 pixels before the format row.
      Y += 110;
      formlb.Location = new Point (M, Y);
      tfForm.Location = new Point (M + left, Y);
      Y += H + B;
      //------------------//
      Size = new Size (W, Y);
      Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      Controls.Add (namelb);
      Controls.Add (urllb);
      Controls.Add (notelb);
      Controls.Add (formlb);
      Controls.Add (tfName);
      Controls.Add (tfURL);
      Controls.Add (tfForm);
      Controls.Add (taNote);
      Controls.Add (lstNotes);
      Controls.Add (cbNote);
      Controls.Add (cbRef);
      Controls.Add (bBrowse);
      Controls.Add (bAdd);
      Controls.Add (bEdit);
      Controls.Add (bRem);
      Controls.Add (bUp);
      Controls.Add (bDn);
      ResumeLayout ();
    }

    protected override void OnSizeChanged (EventArgs e) {
      // The base lays out the anchored children; the repaint makes the shaded area follow the new
      // width and the position of the format box.
      base.OnSizeChanged (e);
      Invalidate ();
    }

    protected override void OnPaint (PaintEventArgs e) {
      // The rectangle reaches to 5 pixels from the right edge and ends 5 pixels above the format
      // box, so it tracks both a wider panel and a format row moved down by its bottom anchor.
      border.Width = Width - M;
      border.Height = tfForm.Location.Y - 5 - border.Y;
      Graphics g = e.Graphics;
      // A new brush is created and disposed on each paint.
      SolidBrush blue = new SolidBrush (Color.LightBlue);
      g.FillRectangle (blue, border);
      blue.Dispose ();
    }

  }
}
