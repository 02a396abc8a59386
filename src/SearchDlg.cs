/*
 * Builds a fixed-size, modeless search dialog with three search rows and runs the search over the
 * persons or families of the owning Relatives window. Each row pairs a text box with a combo box
 * that picks where to look. The constructor places the controls by hand, tracking x, y and the
 * widest row w, then fills the combo boxes from the comma-separated field list for the chosen
 * kind. On Search, each row with a field chosen becomes a case-insensitive Regex. The rows are
 * combined with AND or OR, and the matches go to rel.persList or rel.famList. Switching between
 * persons and families refills the combo boxes and enables the selection-only box only for
 * persons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TelnoRia.Properties;

namespace TelnoRia
{
    class SearchDlg : Form
    {
        Relatives rel;
        internal RadioButton cbPer, cbFam, cbOr, cbAnd;
        internal TextBox tfS1, tfS2, tfS3;
        internal ComboBox chS1, chS2, chS3;
        internal CheckBox cbSel;
        internal Button bSearch, bHelp;

        internal SearchDlg(Relatives r)
        {
            Text = X.FindPerFam;
            rel = r;
            Icon = X.RelIcon;
            ShowInTaskbar = false;
            SuspendLayout();

            // x moves left to right along the current row and y moves down the rows. w records the
            // widest row, so the panels and the client area can be sized to it.
            int x = 10, y = 10, w = 10;

            // The first row has its own panel, so its two radio buttons form one exclusive group,
            // separate from the AND/OR buttons in p2.
            Panel p1 = new Panel();
            Label l1 = new Label();
            l1.Text = X.Find2;
            l1.Size = l1.PreferredSize;
            // Each label is placed 2 pixels below the top of its row, and the controls beside it
            // sit at the top.
            l1.Location = new Point(x, 2);
            x += l1.Width + 10;
            cbPer = new RadioButton();
            cbPer.Checked = true;
            cbPer.Text = X.Relative;
            cbPer.Size = cbPer.PreferredSize;
            cbPer.Location = new Point(x, 0);
            x += cbPer.Width + 10;
            cbFam = new RadioButton();
            cbFam.Text = X.Family;
            cbFam.Size = cbFam.PreferredSize;
            cbFam.Location = new Point(x, 0);
            x += cbFam.Width + 10;
            // w starts as the width of the first row.
            w = x;
            p1.SetBounds(0, y, w, cbPer.Height);
            p1.Controls.Add(l1);
            p1.Controls.Add(cbPer);
            p1.Controls.Add(cbFam);
            x = 10;
            y += p1.Height + 10;

            Label l2 = new Label();
            l2.Text = X.Search2;
            l2.Size = l2.PreferredSize;
            l2.Location = new Point(x, y + 2);
            x += l2.Width + 10;
            tfS1 = new TextBox();
            tfS1.Width = 120;
            tfS1.Location = new Point(x, y);
            x += tfS1.Width + 10;
            Label l3 = new Label();
            l3.Text = X.In;
            l3.Size = l3.PreferredSize;
            l3.Location = new Point(x, y + 2);
            x += l3.Width + 10;
            chS1 = new ComboBox();
            chS1.DropDownStyle = ComboBoxStyle.DropDownList;
            chS1.Width = 120;
            chS1.Location = new Point(x, y);

            x = 10;
            y += chS1.Height + 10;
            Label l4 = new Label();
            l4.Text = X.Search2;
            l4.Size = l4.PreferredSize;
            l4.Location = new Point(x, y + 2);
            x += l4.Width + 10;
            tfS2 = new TextBox();
            tfS2.Width = 120;
            tfS2.Location = new Point(x, y);
            x += tfS2.Width + 10;
            Label l5 = new Label();
            l5.Text = X.In;
            l5.Size = l5.PreferredSize;
            l5.Location = new Point(x, y + 2);
            x += l5.Width + 10;
            chS2 = new ComboBox();
            chS2.DropDownStyle = ComboBoxStyle.DropDownList;
            chS2.Width = 120;
            chS2.Location = new Point(x, y);
            x = 10;
            y += chS2.Height + 10;
            Label l6 = new Label();
            l6.Text = X.Search2;
            l6.Size = l6.PreferredSize;
            l6.Location = new Point(x, y + 2);
            x += l6.Width + 10;
            tfS3 = new TextBox();
            tfS3.Width = 120;
            tfS3.Location = new Point(x, y);
            x += tfS3.Width + 10;
            Label l7 = new Label();
            l7.Text = X.In;
            l7.Size = l7.PreferredSize;
            l7.Location = new Point(x, y + 2);
            x += l7.Width + 10;
            chS3 = new ComboBox();
            chS3.DropDownStyle = ComboBoxStyle.DropDownList;
            chS3.Width = 120;
            chS3.Location = new Point(x, y);
            x += chS3.Width + 10;
            // Rows one and two use the same labels and widths as row three, so one width check
            // here covers all three search rows.
            if (x > w) w = x;

            x = 10;
            y += chS3.Height + 10;
            Panel p2 = new Panel();
            cbAnd = new RadioButton();
            cbAnd.Checked = true;
            cbAnd.Text = X.AND;
            cbAnd.Size = cbAnd.PreferredSize;
            cbAnd.Location = new Point(x, 0);
            x += cbAnd.Width + 10;
            cbOr = new RadioButton();
            cbOr.Text = X.OR;
            cbOr.Size = cbOr.PreferredSize;
            cbOr.Location = new Point(x, 0);
            // The larger 30-pixel gap keeps the checkbox apart from the AND/OR pair.
            x += cbOr.Width + 30;
            cbSel = new CheckBox();
            cbSel.Text = X.InSelOnly;
            cbSel.Size = cbSel.PreferredSize;
            cbSel.Location = new Point(x, 0);
            // p2 takes the width w computed above, not a width measured from its own contents.
            p2.SetBounds(0, y, w, cbOr.Height);
            p2.Controls.Add(cbAnd);
            p2.Controls.Add(cbOr);
            p2.Controls.Add(cbSel);
            y += cbOr.Height + 10;

            bSearch = new Button();
            bSearch.Text = X.Search;
            bSearch.Size = bSearch.PreferredSize;
            bHelp = new Button();
            bHelp.Text = X.Help;
            bHelp.Size = bHelp.PreferredSize;
            // Centres the two buttons. With w = 400 and both buttons 75 wide, x = (400 - 75 - 10 -
            // 75) / 2 = 120.
            x = (w - bSearch.Width - 10 - bHelp.Width) / 2;
            bSearch.Location = new Point(x, y);
            x += bSearch.Width + 10;
            bHelp.Location = new Point(x, y);
            y += bHelp.Height + 10;

            // The client area is the widest row wide and as tall as the total height built up in
            // y.
            ClientSize = new Size(w, y);
            Controls.Add(p1);
            Controls.Add(l2);
            Controls.Add(tfS1);
            Controls.Add(l3);
            Controls.Add(chS1);
            Controls.Add(l4);
            Controls.Add(tfS2);
            Controls.Add(l5);
            Controls.Add(chS2);
            Controls.Add(l6);
            Controls.Add(tfS3);
            Controls.Add(l7);
            Controls.Add(chS3);
            Controls.Add(p2);
            Controls.Add(bSearch);
            Controls.Add(bHelp);
            ResumeLayout();

            // Fills the three combo boxes for the default person search and selects the blank
            // entry in each.
            fillCBs();

            cbPer.CheckedChanged += new EventHandler(cbPer_CheckedChanged);
            bSearch.Click += new EventHandler(button_Click);
            bHelp.Click += new EventHandler(button_Click);
            // Setting the minimum and maximum to the current size stops the dialog from being
            // resized.
            MinimumSize = MaximumSize = Size;
            StartPosition = FormStartPosition.CenterParent;
            // Show with an owner opens the dialog modeless and tied to the Relatives window, so
            // the constructor returns while the dialog stays open.
            Show(rel);
        }

        void button_Click(object btn, EventArgs e)
        {
            // Both buttons share this handler, and the sender decides the action.
            if (btn == bSearch)
            {
                // wrn ends up with the last text typed in a row whose field is the blank entry at
                // index 0. For example, text in rows 1 and 3 with no field chosen leaves row 3's
                // text. The user may go on, and those rows are then ignored, or may cancel.
                string wrn = null;
                string s1 = tfS1.Text.Trim();
                int wh1 = chS1.SelectedIndex;
                if (s1.Length > 0 && wh1 == 0) wrn = s1;
                string s2 = tfS2.Text.Trim();
                int wh2 = chS2.SelectedIndex;
                if (s2.Length > 0 && wh2 == 0) wrn = s2;
                string s3 = tfS3.Text.Trim();
                int wh3 = chS3.SelectedIndex;
                if (s3.Length > 0 && wh3 == 0) wrn = s3;
                if (wrn != null &&
                    MessageBox.Show(this, string.Format(X.SrchNoWhere, wrn), X.Warning,
                        MessageBoxButtons.YesNo) == DialogResult.No) return;
                // A row takes part only when a field is chosen. Otherwise its Regex stays null and
                // the row is skipped below.
                Regex r1 = wh1 > 0 ? new Regex(U.MAKE_REGEX(s1), RegexOptions.IgnoreCase) : null;
                Regex r2 = wh2 > 0 ? new Regex(U.MAKE_REGEX(s2), RegexOptions.IgnoreCase) : null;
                Regex r3 = wh3 > 0 ? new Regex(U.MAKE_REGEX(s3), RegexOptions.IgnoreCase) : null;
                // If no row is usable there is nothing to search, and the handler returns without
                // changing the lists.
                if (r1 == null && r2 == null && r3 == null) return;
                // The wait cursor is set on the main window and has to be reset on every exit
                // path, as the empty-selection branch does before it returns.
                rel.Cursor = Cursors.WaitCursor;
                // With AND a null row counts as a match, so every filled row must match. With OR a
                // null row counts as no match, so at least one filled row must match. For example,
                // with rows 1 and 3 set, AND needs both to match and OR needs either.
                bool and = cbAnd.Checked;
                if (cbPer.Checked)
                {
                    List<Person> lst = new List<Person>();
                    if (cbSel.Checked)
                    {
                        // Searching only the selection needs a non-empty rel.tc.sel. Otherwise the
                        // user is warned and no list is shown.
                        if (rel.tc.sel.Count == 0)
                        {
                            rel.Cursor = Cursors.Default;
                            MessageBox.Show(rel, X.NothSelected, X.Warning);
                            return;
                        }
                        foreach (Person p in rel.tc.sel)
                            if (and ? ((r1 == null || isPerFound(r1, wh1, p)) &&
                                    (r2 == null || isPerFound(r2, wh2, p)) &&
                                    (r3 == null || isPerFound(r3, wh3, p))) :
                                    ((r1 != null && isPerFound(r1, wh1, p)) ||
                                    (r2 != null && isPerFound(r2, wh2, p)) ||
                                    (r3 != null && isPerFound(r3, wh3, p)))) lst.Add(p);
                    }
                    else
                    {
                        // Without the selection-only option, every person in rel.pers is tested.
                        foreach (Person p in rel.pers.Values)
                            if (and ? ((r1 == null || isPerFound(r1, wh1, p)) &&
                                    (r2 == null || isPerFound(r2, wh2, p)) &&
                                    (r3 == null || isPerFound(r3, wh3, p))) :
                                    ((r1 != null && isPerFound(r1, wh1, p)) ||
                                    (r2 != null && isPerFound(r2, wh2, p)) ||
                                    (r3 != null && isPerFound(r3, wh3, p)))) lst.Add(p);
                    }
                    rel.persList.show(lst, null);
                }
                else
                {
                    // Family search ignores cbSel, which is disabled while families are chosen.
                    List<Family> lst = new List<Family>();
                    foreach (Family f in rel.fams.Values)
                        if (and ? ((r1 == null || isFamFound(r1, wh1, f)) &&
                                (r2 == null || isFamFound(r2, wh2, f)) &&
                                (r3 == null || isFamFound(r3, wh3, f))) :
                                ((r1 != null && isFamFound(r1, wh1, f)) ||
                                (r2 != null && isFamFound(r2, wh2, f)) ||
                                (r3 != null && isFamFound(r3, wh3, f)))) lst.Add(f);
                    rel.famList.show(lst, null);
                }
                rel.Cursor = Cursors.Default;
            }
            else if (btn == bHelp)
            {
                // The Help button takes the same path as the F1 key, with null event arguments.
                OnHelpRequested(null);
            }
        }

        protected override void OnHelpRequested(HelpEventArgs ev)
        {
            U.CALL_HELP(this, "menuEditSearch.htm", ev);
        }

        /// <summary>
        /// wh is the combo index: index 0 is the blank entry and indices 1 to 7 follow the order of
        /// whereP. They test name, p.fam, BIRT date or place, DEAT date or place, NOTE texts, OBJE
        /// records, and the whole record tree.
        /// </summary>
        bool isPerFound(Regex reg, int wh, Person p)
        {
            switch (wh)
            {
                case 1:
                    return U.IsMatchN(reg, p.name);
                case 2:
                    return U.IsMatchN(reg, p.fam);
                case 3:
                    return U.IsMatchN(reg, p.getVal("BIRT", "DATE")) ||
                        U.IsMatchN(reg, p.getVal("BIRT", "PLAC"));
                case 4:
                    return U.IsMatchN(reg, p.getVal("DEAT", "DATE")) ||
                        U.IsMatchN(reg, p.getVal("DEAT", "PLAC"));
                case 5:
                    Record[] rs = p.getAll("NOTE");
                    // getAll may return null, which is treated as no match.
                    if (rs == null) return false;
                    foreach (Record r in rs)
                        if (U.IsMatchN(reg, r.val)) return true;
                    return false;
                case 6:
                    rs = p.getAll("OBJE");
                    if (rs == null) return false;
                    // For each OBJE record, the FORM, TITL and FILE values are tried first and
                    // then the values of its NOTE sub-records. The first hit ends the search.
                    foreach (Record r in rs)
                        if (U.IsMatchN(reg, r.getVal("FORM")) ||
                            U.IsMatchN(reg, r.getVal("TITL")) ||
                            U.IsMatchN(reg, r.getVal("FILE"))) return true;
                        else
                        {
                            Record[] rs2 = r.getAll("NOTE");
                            if (rs2 != null)
                                foreach (Record r2 in rs2)
                                    if (U.IsMatchN(reg, r2.val)) return true;
                        }
                    return false;
                case 7:
                    return isAnywhere(p, reg);
                // Any other index, including 0, matches nothing. button_Click only passes indices
                // above 0.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Walks a record and its sub-records depth-first and returns true at the first value the
        /// regex matches. Records tagged _X or _Y are skipped together with their whole subtree. It
        /// takes a Record, so it serves persons and families alike.
        /// </summary>
        internal static bool isAnywhere(Record rec, Regex reg)
        {
            if (rec.tag.Equals("_X") || rec.tag.Equals("_Y")) return false;
            if (U.IsMatchN(reg, rec.val)) return true;
            Record[] rs = rec.recs;
            if (rs == null) return false;
            foreach (Record r in rs)
                if (isAnywhere(r, reg)) return true;
            return false;
        }

        /// <summary>
        /// Family version of isPerFound, with indices following whereF: 1 tests NOTE texts, 2 tests
        /// OBJE records with their notes, and 3 tests the whole record tree. Index 0 and any other
        /// value match nothing.
        /// </summary>
        bool isFamFound(Regex reg, int wh, Family f)
        {
            switch (wh)
            {
                case 1:
                    Record[] rs = f.getAll("NOTE");
                    if (rs == null) return false;
                    foreach (Record r in rs)
                        if (U.IsMatchN(reg, r.val)) return true;
                    return false;
                case 2:
                    rs = f.getAll("OBJE");
                    if (rs == null) return false;
                    foreach (Record r in rs)
                        if (U.IsMatchN(reg, r.getVal("FORM")) ||
                            U.IsMatchN(reg, r.getVal("TITL")) ||
                            U.IsMatchN(reg, r.getVal("FILE"))) return true;
                        else
                        {
                            Record[] rs2 = r.getAll("NOTE");
                            if (rs2 != null)
                                foreach (Record r2 in rs2)
                                    if (U.IsMatchN(reg, r2.val)) return true;
                        }
                    return false;
                case 3:
                    return isAnywhere(f, reg);
                default:
                    return false;
            }
        }

        static char[] comma = new char[] { ',' };

        /// <summary>
        /// These lists are split on commas once, when the class is first used. Their order fixes
        /// the meaning of each combo index in isPerFound and isFamFound.
        /// </summary>
        internal static string[] whereP = X.WherePer.Split(comma);
        internal static string[] whereF = X.WhereFam.Split(comma);

        /// <summary>
        /// cbPer fires this both when it is checked and when checking cbFam unchecks it. So every
        /// switch of kind refills the combo boxes and resets each field choice to blank.
        /// </summary>
        private void cbPer_CheckedChanged(object sender, EventArgs e)
        {
            fillCBs();
            cbSel.Enabled = cbPer.Checked;
        }

        private void fillCBs()
        {
            // Each box gets a blank entry first, so list item i sits at index i + 1. That is why
            // index 0 means no field in button_Click.
            string[] where = cbPer.Checked ? whereP : whereF;
            chS1.Items.Clear();
            chS1.Items.Add("");
            chS2.Items.Clear();
            chS2.Items.Add("");
            chS3.Items.Clear();
            chS3.Items.Add("");
            foreach (string s in where)
            {
                chS1.Items.Add(s);
                chS2.Items.Add(s);
                chS3.Items.Add(s);
            }
            chS1.SelectedIndex = 0;
            chS2.SelectedIndex = 0;
            chS3.SelectedIndex = 0;
        }

        protected override void OnShown(EventArgs e)
        {
            // Focus goes to the first search box once the form is shown, when its controls can
            // take focus.
            tfS1.Focus();
            base.OnShown(e);
        }
    }
}
