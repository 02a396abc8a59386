/*
 * Edits a note in one of two modes chosen by rfr: a multiline text box for free text, or a combo
 * box that picks an existing NOTE record as a reference. The constructor only builds the form; the
 * caller shows it and then reads note. On OK, note receives the trimmed text or the id of the
 * chosen record, and the form closes. Cancel closes without setting note, which then stays null.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TelnoRia
{
class NoteEdit : Form
{
    internal string note;
    internal TextBox taNote;
    internal ComboBox chRef;
    internal Button bOk, bCanc;
    internal bool rfr;

    internal NoteEdit(ICollection<Record> col, string nt, bool rfr)
    {
        Icon = Properties.X.RelIcon;
        ShowInTaskbar = false;
        SuspendLayout();
        // A null nt means a new note. In reference mode nt is matched against record ids; in text
        // mode it is the text to edit.
        Text = (nt == null)? Properties.X.NewNote : Properties.X.EditNote;
        this.rfr = rfr;

        bOk = new Button();
        bOk.Text = Properties.X.OK;
        bOk.Click += new EventHandler(buttonClick);
        bOk.Anchor = AnchorStyles.Right;
        bCanc = new Button();
        bCanc.Text = Properties.X.Cancel;
        bCanc.Click += new EventHandler(buttonClick);
        bCanc.Anchor = AnchorStyles.Left;
        int w = Math.Max(bCanc.PreferredSize.Width, bOk.PreferredSize.Width);
        bCanc.Width = bOk.Width = w;

        TableLayoutPanel bp = new TableLayoutPanel();
        bp.RowCount = 1;
        bp.ColumnCount = 2;
        bp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        bp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        bp.Height = bOk.Height + 10;
        bp.Controls.Add(bOk);
        bp.Controls.Add(bCanc);
        bp.Dock = DockStyle.Bottom;

        if (rfr)
        {
            chRef = new ComboBox();
            // n counts only NOTE records, matching the combo's item order. It stays -1 when no id
            // equals nt, which leaves nothing selected.
            int n = -1, i = 0;
            foreach (Record rec in col)
            {
                if (rec.tag.Equals("NOTE"))
                {
                    if (rec.id.Equals(nt))
                        n = i;
                    // Each item reads "id: text", and OK later cuts the id back out at the first
                    // colon.
                    chRef.Items.Add(rec.id + ": " + rec.ToString());
                    i++;
                }
            }
            if (n >= 0) chRef.SelectedIndex = n;
            chRef.Width = 390;
            chRef.Location = new Point(5, 5);
            chRef.Anchor = AnchorStyles.Left|AnchorStyles.Right;
            ClientSize = new Size(400, bp.Height + chRef.Height + 10);
            MinimumSize = Size;
            // In reference mode the form can be widened up to 1200 pixels, but its height is
            // locked.
            MaximumSize = new Size(1200, Size.Height);
            Controls.Add(chRef);
            Controls.Add(bp);
        }
        else
        {
            taNote = new TextBox();
            taNote.Multiline = true;
            taNote.Text = (nt == null)? "" : nt;
            // Keeps a 5-pixel margin at top and sides and leaves room for the button panel at the
            // bottom of the 400x400 client area.
            taNote.Bounds = new Rectangle(5, 5, 390, 390 - bp.Height);
            taNote.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
            ClientSize = new Size(400, 400);
            Controls.Add(taNote);
            Controls.Add(bp);
        }
        ResumeLayout();
        StartPosition = FormStartPosition.CenterParent;
    }

    protected override void OnHelpRequested(HelpEventArgs ev)
    {
        // Marks help as handled, so F1 does nothing in this form.
        ev.Handled = true;
    }

    private void buttonClick(object src, EventArgs e)
    {
        if (src == bOk)
        {
            if (rfr)
            {
                // OK with no selection, or with blank text, keeps the dialog open and leaves note
                // null.
                if (chRef.SelectedItem == null) return;
                note = (string)chRef.SelectedItem;
                int n = note.IndexOf(':');
                note = note.Substring(0, n);
            }
            else
            {
                note = taNote.Text.Trim();
                if (note.Length == 0)
                {
                    note = null;
                    return;
                }
            }
        }
        Close();
    }

    /// <summary>
    /// Puts the caret after the existing text and scrolls to it, so editing continues at the end.
    /// </summary>
    protected override void OnShown(EventArgs e)
    {
        if (taNote != null)
        {
            taNote.Focus();
            taNote.Select(taNote.TextLength, 0);
            taNote.ScrollToCaret();
        }
        base.OnShown(e);
    }
}
}
