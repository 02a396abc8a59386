/*
 * Runs a modal dialog for editing an ordered list of media directory paths. The constructor builds
 * the layout, fills the list from the given array and calls ShowDialog itself, so construction
 * returns only after the dialog closes. Every button routes to btn_Click, which dispatches on the
 * sender. Add and Edit go through a DirEdit dialog and refuse the directory held in rel.fileDir.
 * OK copies the list into output, while Cancel or closing the window leaves output null, so the
 * caller reads output after the constructor returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TelnoRia
{
class MediaDirsEdit : Form
{
    Relatives rel;
    RecEditor red;

    ListBox lstDirs;
    Button bAdd, bEdit, bRem, bUp, bDn, bOk, bCanc, bHelp;

    /// <summary>
    /// Null until OK is pressed; after that it holds the list items in display order, and it may be
    /// empty.
    /// </summary>
    internal string[] output;

    internal MediaDirsEdit(Relatives rl, RecEditor re, string[] mdirs)
    {
        rel  = rl;
        red  = re;
        Icon = Properties.X.RelIcon;
        ShowInTaskbar = false;
        SuspendLayout();

        bAdd = new Button();
        bAdd.Text = Properties.X.Add;
        bAdd.AutoSize = true;
        bAdd.Anchor = AnchorStyles.Top|AnchorStyles.Right;
        // ww ends as the widest preferred width of the five side buttons, and all five are then
        // set to it so the column lines up.
        int ww = bAdd.PreferredSize.Width;
        int hh;
        bEdit = new Button();
        bEdit.Text = Properties.X.Edit;
        bEdit.AutoSize = true;
        bEdit.Anchor = AnchorStyles.Top|AnchorStyles.Right;
        if (bEdit.PreferredSize.Width > ww)
            ww = bEdit.PreferredSize.Width;
        bRem = new Button();
        bRem.Text = Properties.X.Rem;
        bRem.AutoSize = true;
        bRem.Anchor = AnchorStyles.Top|AnchorStyles.Right;
        if (bRem.PreferredSize.Width > ww)
            ww = bRem.PreferredSize.Width;
        bUp = new Button();
        bUp.Text = Properties.X.Up;
        bUp.AutoSize = true;
        bUp.Anchor = AnchorStyles.Top|AnchorStyles.Right;
        if (bUp.PreferredSize.Width > ww)
            ww = bUp.PreferredSize.Width;
        bDn = new Button();
        bDn.Text = Properties.X.Down;
        bDn.AutoSize = true;
        bDn.Anchor = AnchorStyles.Top|AnchorStyles.Right;
        if (bDn.PreferredSize.Width > ww)
            ww = bDn.PreferredSize.Width;

        bAdd.Width = bEdit.Width = bRem.Width = bUp.Width = bDn.Width = ww;

        hh = bEdit.PreferredSize.Height;
        // The list is made as tall as the button column: five buttons of height hh with four
        // 3-pixel gaps give 5*hh + 12, so hh = 23 gives 127.
        int lsthh = hh*5 + 12;
        lstDirs = new ListBox();
        // A null mdirs starts the list empty.
        if (mdirs != null)
        {
            foreach (string d in mdirs)
            {
                lstDirs.Items.Add(d);
            }
        }
        lstDirs.Width = 200;
        lstDirs.Height = lsthh;
        lstDirs.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;

        CenterLayoutPanel clp = new CenterLayoutPanel(3);
        clp.Anchor = AnchorStyles.Left|AnchorStyles.Right;
        bOk = new Button();
        bOk.Text = "    OK    ";
        clp.Controls.Add(bOk);
        bCanc = new Button();
        bCanc.Text = Properties.X.Cancel;
        clp.Controls.Add(bCanc);
        bHelp = new Button();
        bHelp.Text = Properties.X.Help;
        clp.Controls.Add(bHelp);

        Controls.Add(clp);

        clp.Dock = DockStyle.Bottom;
        // Width 215+ww fits the 5-pixel left margin, the 200-pixel list, a 5-pixel gap before the
        // buttons at x = 210, and a 5-pixel right margin.
        ClientSize = new Size(215+ww, lsthh+10+clp.PreferredSize.Height);

        lstDirs.Location = new Point(5, 5);

        int xx = 210;
        int yy = 5;
        bAdd.Location = new Point(xx, yy);
        yy += hh + 3;
        bEdit.Location = new Point(xx, yy);
        yy += hh + 3;
        bRem.Location = new Point(xx, yy);
        yy += hh + 3;
        bUp.Location = new Point(xx, yy);
        yy += hh + 3;
        bDn.Location = new Point(xx, yy);

        Controls.Add(lstDirs);
        Controls.Add(bAdd);
        Controls.Add(bEdit);
        Controls.Add(bRem);
        Controls.Add(bUp);
        Controls.Add(bDn);
        Controls.Add(clp);

        ResumeLayout();

        // Taken after layout resumes, so the form can grow but never shrink below its initial
        // size.
        MinimumSize = Size;
        StartPosition = FormStartPosition.CenterParent;

        bAdd.Click  += new EventHandler(btn_Click);
        bEdit.Click += new EventHandler(btn_Click);
        bRem.Click  += new EventHandler(btn_Click);
        bUp.Click   += new EventHandler(btn_Click);
        bDn.Click   += new EventHandler(btn_Click);
        bOk.Click   += new EventHandler(btn_Click);
        bCanc.Click += new EventHandler(btn_Click);
        bHelp.Click += new EventHandler(btn_Click);

        ShowDialog(re);
    }

    void btn_Click(object src, EventArgs e)
    {
        if (src == bAdd)
        {
            DirEdit de = new DirEdit(this, rel.fileDir, Properties.X.NewMDir, null);
            // The dialog's dir is read after it returns, and a null dir adds nothing.
            if (de.dir != null)
            {
                // Compared case-insensitively via ToLower, so a path differing from rel.fileDir
                // only in letter case is also refused; the warning returns with the list
                // unchanged.
                if (de.dir.ToLower().Equals(rel.fileDir.ToLower()))
                {
                    MessageBox.Show(this, Properties.X.MediaDirIsFileDir, Properties.X.Warning);
                    return;
                }
                // The new entry goes right after the selection, or at the top when nothing is
                // selected, and then becomes the selection.
                int i = lstDirs.SelectedIndex;
                i = (i >= 0)? i + 1 : 0;
                lstDirs.Items.Insert(i, de.dir);
                lstDirs.SelectedIndex = i;
            }
        }
        else if (src == bEdit)
        {
            int sel = lstDirs.SelectedIndex;
            // Edit, Remove, Up and Down do nothing when no item is selected.
            if (sel < 0) return;
            DirEdit de = new DirEdit(this, rel.fileDir, Properties.X.NewMDir, lstDirs.Items[sel].ToString());
            if (de.dir != null)
            {
                if (de.dir.ToLower().Equals(rel.fileDir.ToLower()))
                {
                    MessageBox.Show(this, Properties.X.MediaDirIsFileDir, Properties.X.Warning);
                    return;
                }
                // Replaced in place, so the entry keeps its position in the order.
                lstDirs.Items[sel] = de.dir;
            }
        }
        else if (src == bRem)
        {
            int sel = lstDirs.SelectedIndex;
            if (sel < 0) return;
            lstDirs.Items.RemoveAt(sel);
        }
        else if (src == bUp)
        {
            int sel = lstDirs.SelectedIndex;
            // sel <= 0 covers both no selection (-1) and the first item, which cannot move up.
            if (sel <= 0) return;
            object s = lstDirs.Items[sel];
            lstDirs.Items.RemoveAt(sel);
            lstDirs.Items.Insert(sel - 1, s);
            lstDirs.SelectedIndex = sel - 1;
        }
        else if (src == bDn)
        {
            int sel = lstDirs.SelectedIndex;
            // Nothing happens for the last item, which cannot move down.
            if (sel < 0 || sel == lstDirs.Items.Count - 1) return;
            object s = lstDirs.Items[sel];
            lstDirs.Items.RemoveAt(sel);
            // Moves by removing and reinserting, then reselects so repeated clicks keep moving the
            // same entry.
            lstDirs.Items.Insert(sel + 1, s);
            lstDirs.SelectedIndex = sel + 1;
        }
        else if (src == bOk)
        {
            int l = lstDirs.Items.Count;
            output = new string[l];
            for (int i=0; i<l; i++)
                output[i] = lstDirs.Items[i].ToString();
            // Closing ends the modal loop without disposing, so output stays readable.
            Close();
        }
        else if (src == bCanc)
        {
            Close();
        }
        else if (src == bHelp)
        {
            // Passing null reuses the F1 help path; ev is null only from here, so Handled is not
            // set.
            OnHelpRequested(null);
        }
    }

    protected override void OnHelpRequested(HelpEventArgs ev)
    {
        // Help comes from the standard template for the _MDIR tag under HEAD: t.help is shown as
        // the message and t.def as the caption.
        RecTemplate t = Relatives.stdtempls["HEAD"].get("_MDIR");
        MessageBox.Show(this, t.help, t.def);
        if (ev != null) ev.Handled = true;
    }
}
}
