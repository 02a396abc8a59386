/*
 * Shows a window listing families of the tree held by the owning Relatives form, in one of three
 * modes set by show: every family in the file, a supplied list, or the families of one person.
 * updateList fills the list box so that row k always matches list[k], and every button handler and
 * the quick search rely on this. The buttons hand the selected family to the owner's editor, info
 * frame or person list, or delete it with undo. They can also select its members, descendants or
 * ancestors in the tree view and then scroll or zoom that view so the selection is visible. A
 * close by the user only hides the window, so it can be shown again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TelnoRia.Properties;
using Resources = TelnoRia.Properties.X;

using static TelnoRia.U;

namespace TelnoRia
{
    class FamilyList : Form
    {
        Relatives rel;
        internal ListBox lstFams;
        List<Family> list;
        /// <summary>
        /// Separator used to split the quick-search text into at most two words.
        /// </summary>
        char[] sep = { ' ' };
        internal Button bShow, bEdit, bDel, bMemb, bInfo, bHelp;
        internal ComboBox chSort, chShow;
        internal CheckBox cbWithSpos, cbOnTop;
        internal bool updated;
        /// <summary>
        /// Case-insensitive comparison in the current culture, used for surname prefix matching.
        /// </summary>
        StringComparison SC = StringComparison.CurrentCultureIgnoreCase;
        /// <summary>
        /// List mode set by show: 0 all families, 1 a supplied list, 2 the families of perId; while
        /// it is -1, updateList adds nothing.
        /// </summary>
        internal int mode = -1;
        internal string perId;
        internal TextBox tfQs;
        /// <summary>
        /// Reused buffer that receives the list box's screen rectangle in WndProc.
        /// </summary>
        RECT R;

        internal FamilyList (Relatives rl)
        {
            rel = rl;
            Owner = rel;
            Icon = Resources.RelIcon;
            ShowInTaskbar = false;

            SuspendLayout();
            CenterLayoutPanel p0 = new CenterLayoutPanel(4);
            bShow = new Button { Text = Resources.Select2 };
            p0.Controls.Add(bShow);
            chShow = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            chShow.Items.Add(Resources.thisFam);
            chShow.Items.Add(Resources.withDesc);
            chShow.Items.Add(Resources.withAnc);
            CalcSize(chShow);
            chShow.SelectedIndex = 0;
            p0.Controls.Add(chShow);
            cbWithSpos = new CheckBox { Text = Resources.withSpou, AutoSize = true };
            p0.Controls.Add(cbWithSpos);
            bMemb = new Button { Text = Resources.Members_ };
            p0.Controls.Add(bMemb);
            int ww = p0.PreferredSize.Width;

            CenterLayoutPanel p1 = new CenterLayoutPanel(5);
            bInfo = new Button { Text = Resources.Info };
            p1.Controls.Add(bInfo);
            bEdit = new Button { Text = Resources.Edit };
            p1.Controls.Add(bEdit);
            bDel = new Button { Text = Resources.Delete };
            p1.Controls.Add(bDel);
            bHelp = new Button { Text = Resources.Help };
            p1.Controls.Add(bHelp);
            cbOnTop = new CheckBox { Text = Resources.AlwsOnTop, AutoSize = true, Checked = true };
            p1.Controls.Add(cbOnTop);
            int w = p1.PreferredSize.Width;
            if (w > ww) ww = w;
            // Every row is laid out at the width of the wider button row, and that width is never
            // less than 320 pixels.
            if (ww < 320) ww = 320;

            CenterLayoutPanel p2 = new CenterLayoutPanel(3);
            Label lblQs = new Label { Text = Resources.lblQS, AutoSize = true, TextAlign = System.Drawing.ContentAlignment.MiddleRight };
            p2.Controls.Add(lblQs);
            tfQs = new TextBox { Width = 100 };
            p2.Controls.Add(tfQs);
            chSort = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            chSort.Items.Add(Resources.sortHusb);
            chSort.Items.Add(Resources.sortWife);
            CalcSize(chSort);
            chSort.SelectedIndex = 0;
            p2.Controls.Add(chSort);
            int hh = p2.PreferredSize.Height;

            int w_list = 360;

            // Rows are stacked top to bottom as search row, list, show row and button row, and yy
            // adds up to the total client height.
            int yy = hh;
            p2.SetBounds(0, 0, ww, hh);
            p2.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            lstFams = new ListBox();
            lstFams.SetBounds(0, yy, ww, w_list);
            // Only the list is anchored on all four sides, so resizing the form grows the list
            // while the search row stays at the top and both button rows stay at the bottom.
            lstFams.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
            yy += w_list;
            hh = p0.PreferredSize.Height;
            p0.SetBounds(0, yy, ww, hh);
            p0.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            yy += hh;
            hh = p1.PreferredSize.Height;
            p1.SetBounds(0, yy, ww, hh);
            p1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            yy += hh;

            ClientSize = new System.Drawing.Size(ww, yy);

            Controls.Add(p2);
            Controls.Add(lstFams);
            Controls.Add(p0);
            Controls.Add(p1);
            ResumeLayout();
            // Set after layout, so the form cannot be shrunk below its initial size.
            MinimumSize = Size;

            tfQs.TextChanged += tfQs_TextChanged;
            chSort.SelectedIndexChanged += chSort_SelectedIndexChanged;
            // A double-click goes through bShow_Click with the list as sender, and that case
            // selects just the clicked family.
            lstFams.DoubleClick += bShow_Click;
            bShow.Click += bShow_Click;
            bHelp.Click += bHelp_Click;
            cbOnTop.CheckedChanged += cbOnTop_CheckedChanged;
            bMemb.Click += bMemb_Click;
            bInfo.Click += bInfo_Click;
            bEdit.Click += bEdit_Click;
            bDel.Click += bDel_Click;
        }

        void bDel_Click (object sender, EventArgs e)
        {
            int i = lstFams.SelectedIndex;
            if (i < 0) return;
            if (MessageBox.Show(this, Resources.RemoveFam, Resources.Removing,
                    MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            Family f = list[i];
            Dictionary<String, Record> map = new Dictionary<String, Record>();
            // The family copy is logged before clearRefs edits references to it, the records
            // clearRefs leaves in map are logged afterwards, and complete() is called once after
            // all of them.
            rel.undoredo.add(3, f.Copy());
            rel.clearRefs(null, f, map);
            rel.fams.Remove(f.id);
            // Removing the same index keeps list aligned with the rows of the list box until the
            // owner refreshes the lists.
            list.RemoveAt(i);
            foreach (Record r in map.Values)
            {
                rel.undoredo.add(1, r);
            }
            rel.undoredo.complete();
            rel.treeChgd = true;
            rel.updateLists();
            // The pedigree window is refreshed only while it exists and is not disposed.
            if (rel.pedigree != null && !rel.pedigree.IsDisposed) rel.pedigree.refresh();
            rel.tc.Invalidate();
        }

        void bEdit_Click (object sender, EventArgs e)
        {
            int i = lstFams.SelectedIndex;
            if (i < 0) return;
            rel.recEdit.show(list[i], false);
        }

        void bInfo_Click (object sender, EventArgs e)
        {
            int i = lstFams.SelectedIndex;
            if (i < 0) return;
            rel.infoFrame.show(rel, list[i]);
        }

        void bMemb_Click (object sender, EventArgs e)
        {
            int i = lstFams.SelectedIndex;
            if (i < 0) return;
            rel.persList.show(null, list[i]);
        }

        void bHelp_Click (object sender, EventArgs e)
        {
            // Routes the Help button through the same handler as a help request, passing no event
            // args.
            OnHelpRequested(null);
        }

        protected override void OnHelpRequested (HelpEventArgs ev)
        {
            CALL_HELP(this, "listFam.htm", ev);
        }

        protected override void OnFormClosing (FormClosingEventArgs e)
        {
            // The window is hidden in every case, but only a close by the user is cancelled; other
            // close reasons, such as application exit, go ahead.
            Visible = false;
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
        }

        void cbOnTop_CheckedChanged (object sender, EventArgs e)
        {
            // While it is owned, the list stays above the main window.
            Owner = (cbOnTop.Checked) ? (Form)rel : null;
            if (Owner == null) RecreateHandle(); // Mono hides a shown window whose Owner is cleared
        }

        internal void show (List<Family> fs, Person p)
        {
            // Both arguments null give mode 0, a non-null list gives mode 1 even when a person is
            // also passed, and a person alone gives mode 2.
            mode = (fs == null && p == null) ? 0 :
                (fs != null) ? 1 : 2;
            // Clearing the search text first matters because an empty pattern makes the search
            // handler return without moving the selection.
            tfQs.Text = "";
            list = fs;
            perId = (p == null) ? null : p.id;
            updateList();
            showUp(this);
        }

        internal void updateList ()
        {
            lstFams.Items.Clear();
            switch (mode)
            {
            case 0:
                // Mode 0 rebuilds the list from every family in the file on each update, so
                // additions and deletions show up.
                list = rel.fams.Values.ToList();
                list.Sort(new FamilyCompare(rel.pers, chSort.SelectedIndex));
                Text = string.Format(Resources.FamsInFile, list.Count);
                break;
            case 1:
                // Mode 1 keeps the supplied list and only re-sorts it with the current sort
                // choice.
                list.Sort(new FamilyCompare(rel.pers, chSort.SelectedIndex));
                Text = string.Format(Resources.Families2, list.Count);
                break;
            case 2:
                // Mode 2 re-reads the person's families on each update and does not sort them; if
                // the person no longer exists, perId is cleared and the previous list is kept.
                if (perId != null && rel.pers.ContainsKey(perId))
                    list = rel.pers[perId].getFamilies(rel.fams);
                else
                    perId = null;
                Text = string.Format(Resources.FamsOfPer, (list == null) ? 0 : list.Count);
                break;
            }
            // Rows are numbered from 1, so the third family is shown as "3) " followed by its
            // text.
            int i = 1;
            if (list != null)
                foreach (Family f in list)
                    lstFams.Items.Add(i++ + ") " + rel.famToString(f, 0, null));
            updated = true;
        }

        void chSort_SelectedIndexChanged (object sender, EventArgs e)
        {
            // Re-sorting changes the order of list in modes 0 and 1, so the box is refilled to
            // keep rows and list indices matched.
            updateList();
        }

        void tfQs_TextChanged (object sender, EventArgs e)
        {
            // One word is matched as a prefix of the surname of the spouse chosen by the sort
            // order; with two words only the second word is tested, against the other spouse's
            // surname.
            string pat = tfQs.Text.Trim();
            if (pat.Length == 0) return;
            string[] pat2 = pat.Split(sep, 2);
            int j = lstFams.SelectedIndex;
            // The scan starts at the current selection itself, so typing more letters keeps a row
            // that still matches.
            if (j < 0) j = 0;
            for (int i = lstFams.Items.Count, k = j; k <= i; k++)
            {
                if (k == i)
                {   // end of list - continue from beginning
                    // The scan wraps once, restarting at 0 and stopping before j; with 5 rows and
                    // j = 3 it checks rows 3 and 4, then 0, 1 and 2, and an empty list breaks here
                    // at once.
                    if (k == j) break;
                    k = 0;
                    i = j;
                }
                // list[k] is the family of row k because updateList fills the box from list in
                // order.
                Family f = list[k];
                string h, w;
                if (chSort.SelectedIndex == 0) // by husband
                {
                    h = f.getRef("HUSB");
                    w = f.getRef("WIFE");
                }
                else
                {
                    h = f.getRef("WIFE");
                    w = f.getRef("HUSB");
                }
                // ё is folded to е in both the surname and the pattern, so either spelling
                // matches.
                if (h != null) h = rel.pers[h].fam.Replace('ё', 'е');
                if (w != null) w = rel.pers[w].fam.Replace('ё', 'е');
                if ((pat2.Length == 1 && h != null && h.StartsWith(pat2[0].Replace('ё', 'е'), SC))
                 || (pat2.Length == 2 && w != null && w.StartsWith(pat2[1].Replace('ё', 'е'), SC)))
                {
                    lstFams.SelectedIndex = k; // scroll the list
                    return;
                }
            }
        }

        void bShow_Click (Object src, EventArgs e)
        {
            int i = lstFams.SelectedIndex;
            if (i < 0) return;
            rel.Cursor = Cursors.WaitCursor;
            Family f = list[i];
            int crit = chShow.SelectedIndex;
            // This local mode hides the field; a double-click or crit 0 selects the family alone,
            // bShow with crit 1 adds descendants, and the remaining case adds ancestors.
            int mode = (src == lstFams || (src == bShow && crit == 0)) ? 0 :
                (src == bShow && crit == 1) ? 1 : 2;
            bool spo = cbWithSpos.Checked;
            // The tree view's selection is rebuilt from scratch, and the sel helpers below add
            // each person at most once.
            rel.tc.sel.Clear();
            switch (mode)
            {
            case 0:
                selFam(f, spo);
                break;
            case 1:
                selWithDes(f, spo, true);
                break;
            case 2:
                selWithAnc(f, spo);
                break;
            }
            rel.checkSel();
            System.Drawing.Size sz = rel.tc.ClientSize;
            // b is read as x-min, x-max, y-min and y-max, and multiplying by the zoom k gives
            // screen units that are compared with the scroll offsets sX and sY.
            int[] b = Relatives.getBounds(rel.tc.sel);
            float z_x = b[0] * rel.tc.k;
            float z_y = b[2] * rel.tc.k;
            float z_w = (b[1] - b[0]) * rel.tc.k;
            float z_h = (b[3] - b[2]) * rel.tc.k;
            // The view changes only when part of the selection lies outside the visible area.
            if (rel.tc.sX > z_x || rel.tc.sY > z_y
                    || z_x + z_w > rel.tc.sX + sz.Width || z_y + z_h > rel.tc.sY + sz.Height)
            {
                // Zooms out just enough for the larger overflow plus a 2% margin; a 1000×300
                // selection in a 500×400 view gives ratios 2 and 0.75, so k is divided by 2.04.
                if (z_w > sz.Width || z_h > sz.Height)
                    rel.tc.k /= Math.Max(z_w / sz.Width, z_h / sz.Height) * 1.02f; // + margin
                // Centres the selection using k after the zoom above, which may have changed it.
                rel.tc.sX = ((b[0] + b[1]) * rel.tc.k - sz.Width) / 2;
                rel.tc.sY = ((b[2] + b[3]) * rel.tc.k - sz.Height) / 2;
            }
            rel.tc.Invalidate();
            // An open info frame switches to the family just shown.
            if (rel.infoFrame.Visible)
                rel.infoFrame.show(rel, f);
            rel.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Selects the husband, wife and children of f, skipping anyone already selected; with spo,
        /// each child's spouses are added as well.
        /// </summary>
        void selFam (Family f, bool spo)
        {
            Record r1 = f.get("HUSB");
            if (r1 != null)
            {
                Person h = rel.pers[r1.rfr];
                if (!rel.tc.sel.Contains(h))
                    rel.tc.sel.Add(h);
            }
            Record r2 = f.get("WIFE");
            if (r2 != null)
            {
                Person w = rel.pers[r2.rfr];
                if (!rel.tc.sel.Contains(w))
                    rel.tc.sel.Add(w);
            }
            Record[] sb = f.getAll("CHIL");
            if (sb != null)
            {
                foreach (Record r3 in sb)
                {
                    Person s = rel.pers[r3.rfr];
                    if (!rel.tc.sel.Contains(s))
                        rel.tc.sel.Add(s);
                    if (spo)
                        selSpouses(s);
                }
            }
        }

        /// <summary>
        /// Selects the husband and wife, recurses into every family in which either of them is a
        /// child, and then adds the children, so all lines of ancestors are gathered; only a family
        /// that lists itself is skipped.
        /// </summary>
        void selWithAnc (Family f, bool spo)
        {
            // this family
            Record r1 = f.get("HUSB");
            if (r1 != null)
            {
                Person h = rel.pers[r1.rfr];
                if (!rel.tc.sel.Contains(h))
                    rel.tc.sel.Add(h);
                // ancestors
                Record[] sb = h.getAll("FAMC");
                if (sb != null)
                {
                    foreach (Record r3 in sb)
                    {
                        Family af = rel.fams[r3.rfr];
                        if (af != f)
                            selWithAnc(af, spo);
                    }
                }
            }
            Record r2 = f.get("WIFE");
            if (r2 != null)
            {
                Person w = rel.pers[r2.rfr];
                if (!rel.tc.sel.Contains(w))
                    rel.tc.sel.Add(w);
                // ancestors
                Record[] sb = w.getAll("FAMC");
                if (sb != null)
                {
                    foreach (Record r3 in sb)
                    {
                        Family af = rel.fams[r3.rfr];
                        if (af != f)
                            selWithAnc(af, spo);
                    }
                }
            }
            Record[] s1 = f.getAll("CHIL");
            if (s1 != null)
            {
                foreach (Record r3 in s1)
                {
                    Person s = rel.pers[r3.rfr];
                    if (!rel.tc.sel.Contains(s))
                        rel.tc.sel.Add(s);
                    if (spo)
                        selSpouses(s);
                }
            }
        }

        /// <summary>
        /// The first call selects the whole of f, while recursive calls, with first false, add only
        /// the children and descend into each child's own families; in those families a child's
        /// partner is selected only when spo is set.
        /// </summary>
        void selWithDes (Family f, bool spo, bool first)
        {
            if (first)
                selFam(f, spo);
            Record[] sb = f.getAll("CHIL");
            if (sb == null) return;
            foreach (Record r3 in sb)
            {
                Person s = rel.pers[r3.rfr];
                if (!rel.tc.sel.Contains(s))
                    rel.tc.sel.Add(s);
                if (spo)
                    selSpouses(s);
                // recursive
                Record[] sb1 = s.getAll("FAMS");
                if (sb1 != null)
                {
                    foreach (Record r1 in sb1)
                    {
                        Family af = rel.fams[r1.rfr];
                        if (af != f)
                            selWithDes(af, spo, false);
                    }
                }
            }
        }

        /// <summary>
        /// For each family in which p is a spouse, adds the other partner, which is the wife when p
        /// is the husband and otherwise the husband; a missing partner is skipped.
        /// </summary>
        void selSpouses (Person p)
        {
            Record[] sb = p.getAll("FAMS");
            if (sb == null) return;
            foreach (Record r3 in sb)
            {
                Family f = rel.fams[r3.rfr];
                Record r1 = f.get("HUSB");
                Person h = (r1 == null) ? null : rel.pers[r1.rfr];
                r1 = f.get("WIFE");
                Person w = (r1 == null) ? null : rel.pers[r1.rfr];
                Person sp = (p == h) ? w : h;
                if (sp != null && !rel.tc.sel.Contains(sp))
                    rel.tc.sel.Add(sp);
            }
        }

        /// <summary>
        /// Mouse-wheel messages (vertical 0x20A, horizontal 0x20E) are forwarded to the list box
        /// when the cursor lies strictly inside its screen rectangle, so the wheel scrolls the list
        /// while the pointer is over it.
        /// </summary>
        protected override void WndProc (ref Message m)
        {
            switch (m.Msg)
            {
            case 0x20A:
            case 0x20E:
                int x = MousePosition.X;
                int y = MousePosition.Y;
                IntPtr h = lstFams.Handle;
                GetWindowRect(h, out R);
                if (x > R.x0 && x < R.x1 && y > R.y0 && y < R.y1)
                {
                    SendMessage(h, m.Msg, m.WParam, m.LParam);
                    return;
                }
                // Wheel messages outside the list are dropped and never reach base.WndProc.
                return;
            }
            base.WndProc(ref m);
        }

        protected override void OnVisibleChanged (EventArgs e)
        {
            // Each time the window appears, focus goes to the quick-search box.
            if (Visible)
                tfQs.Select();
            base.OnVisibleChanged(e);
        }

    }
}
