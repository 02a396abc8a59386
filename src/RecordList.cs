/*
 * A window that lists the shared records in rel.records. A tree beside the list shows the selected
 * record's subrecords, and buttons create, edit, delete, copy, paste, show info, list referrers
 * and go back. In reference mode it lists the records that refer to refRec instead. Each list item
 * is the text "def: id", and dicRecs maps that text back to its record. Edits go through
 * rel.recEdit, and deletions are recorded in rel.undoredo before the record is removed. The window
 * joins the clipboard viewer chain so that Paste follows the clipboard's contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Drawing = System.Drawing;

namespace TelnoRia
{
    class RecordList : Form
    {
        internal   Relatives     rel;
        /// <summary>
        /// Parallel to chType's items: typs[i] is the tag of the i-th entry offered for creation.
        /// </summary>
        internal   string[]      typs;
        internal   ListBox       lstRecs;
        /// <summary>
        /// Keys are the item strings shown in lstRecs, so two records with the same text share one
        /// entry and dicRecs.Add throws on the second.
        /// </summary>
        internal   Dictionary<object,Record> dicRecs;
        internal   TreeView      rectree;
        internal   Button        bAdd, bEdit, bDel, bCopy, bPaste, bInfo, bRef, bBack, bHelp;
        internal   CheckBox      cbOnTop;
        internal   ComboBox      chType;
        /// <summary>
        /// True while the list matches the current mode; show clears it when the list of referrers
        /// passed in changes.
        /// </summary>
        internal   bool          updated;
        internal   bool          refmode;
        internal   List<Record>  refs;
        /// <summary>
        /// The record whose referrers are listed in reference mode, which Back selects again.
        /// </summary>
        internal   Record        refRec;
        /// <summary>
        /// The selection index saved before a refresh or a switch to reference mode; updateList
        /// uses it to restore the selection.
        /// </summary>
        internal   int           oldInd = -1;
        // The window after this one in the clipboard viewer chain, or zero for none.
        IntPtr                   nextViewer;

        /// <summary>
        /// Puts the record list on the left of a split container and the subrecord tree on the
        /// right. Two button rows below are centred by 50% columns on each side. The window starts
        /// owned by rel, which matches cbOnTop starting checked, and Back starts disabled until
        /// reference mode is entered.
        /// </summary>
        internal   RecordList  (Relatives rel)
        {
             this.rel = rel;
             Icon = Properties.X.RelIcon;
             ShowInTaskbar = false;
             SuspendLayout();
              SplitContainer main = new SplitContainer();
               main.Dock = DockStyle.Fill;
               lstRecs = new ListBox();
                lstRecs.Dock = DockStyle.Fill;
               main.Panel1.Controls.Add(lstRecs);
               lstRecs.SelectedIndexChanged += new EventHandler(lstRecs_SelectedIndexChanged);
               rectree = new TreeView();
                rectree.ShowNodeToolTips = true;
                rectree.Dock = DockStyle.Fill;
               main.Panel2.Controls.Add(rectree);
              Controls.Add(main);
              TableLayoutPanel bot = new TableLayoutPanel();
               bot.RowCount = 2;
               bot.ColumnCount = 1;
               bot.AutoSize = true;
               bot.Dock = DockStyle.Bottom;
               TableLayoutPanel btns = new TableLayoutPanel();
                btns.RowCount = 1;
                btns.ColumnCount = 6;
                btns.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
                btns.ColumnStyles.Add(new ColumnStyle());
                btns.ColumnStyles.Add(new ColumnStyle());
                btns.ColumnStyles.Add(new ColumnStyle());
                btns.ColumnStyles.Add(new ColumnStyle());
                btns.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
                btns.AutoSize = true;
                btns.Dock = DockStyle.Fill;
               bAdd = new Button();
                bAdd.Text = Properties.X.Create;
                bAdd.AutoSize = true;
                bAdd.Anchor = AnchorStyles.Right;
                bAdd.Click += new EventHandler(button_Click);
               btns.Controls.Add(bAdd);
               chType = new ComboBox();
                chType.DropDownStyle = ComboBoxStyle.DropDownList;
                chType.AutoSize = true;
               btns.Controls.Add(chType);
               bEdit = new Button();
                bEdit.Text = Properties.X.Edit;
                bEdit.AutoSize = true;
                bEdit.Click += new EventHandler(button_Click);
               btns.Controls.Add(bEdit);
               bDel = new Button();
                bDel.Text = Properties.X.Delete;
                bDel.AutoSize = true;
                bDel.Click += new EventHandler(button_Click);
               btns.Controls.Add(bDel);
               bCopy = new Button();
                bCopy.Text = Properties.X.Copy;
                bCopy.AutoSize = true;
                bCopy.Click += new EventHandler(button_Click);
               btns.Controls.Add(bCopy);
               bPaste = new Button();
                bPaste.Text = Properties.X.Paste;
                bPaste.AutoSize = true;
                bPaste.Click += new EventHandler(button_Click);
               btns.Controls.Add(bPaste);
              bot.Controls.Add(btns);
              TableLayoutPanel btns2 = new TableLayoutPanel();
               btns2.RowCount = 1;
               btns2.ColumnCount = 5;
               btns2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
               btns2.ColumnStyles.Add(new ColumnStyle());
               btns2.ColumnStyles.Add(new ColumnStyle());
               btns2.ColumnStyles.Add(new ColumnStyle());
               btns2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
               btns2.Dock = DockStyle.Fill;
               btns2.AutoSize = true;
               bInfo = new Button();
                bInfo.Text = Properties.X.Info;
                bInfo.AutoSize = true;
                bInfo.Anchor = AnchorStyles.Right;
                bInfo.Click += new EventHandler(button_Click);
               btns2.Controls.Add(bInfo);
               bRef = new Button();
                bRef.Text = Properties.X.Referrers;
                bRef.AutoSize = true;
                bRef.Click += new EventHandler(button_Click);
               btns2.Controls.Add(bRef);
               bBack = new Button();
                bBack.Text = Properties.X.Back;
                bBack.AutoSize = true;
                bBack.Click += new EventHandler(button_Click);
               btns2.Controls.Add(bBack);
                bBack.Enabled = false;
               bHelp = new Button();
                bHelp.Text = Properties.X.Help;
                bHelp.AutoSize = true;
                bHelp.Click += new EventHandler(button_Click);
               btns2.Controls.Add(bHelp);
               cbOnTop = new CheckBox();
                cbOnTop.Checked = true;
                cbOnTop.Text = Properties.X.AlwsOnTop;
                cbOnTop.AutoSize = true;
                cbOnTop.Anchor = AnchorStyles.Left;
                cbOnTop.CheckedChanged += new EventHandler(cbOnTop_CheckedChanged);
               btns2.Controls.Add(cbOnTop);
              bot.Controls.Add(btns2);
             Controls.Add(bot);
            // The width fits the button rows plus 20 pixels, and the height is fixed at 400.
            Size = new Drawing.Size(bot.PreferredSize.Width + 20, 400);
            ResumeLayout();
            Owner = rel;
            StartPosition = FormStartPosition.CenterParent;
            dicRecs = new Dictionary<object, Record>();
        }
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Registers each window of this form in the clipboard viewer chain, so WndProc hears
            // of every clipboard change and can keep the Paste button current.
            nextViewer = U.SetClipboardViewer(Handle);
        }
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // 776 is WM_DRAWCLIPBOARD, sent to each window in the clipboard viewer chain
            // registered in OnHandleCreated. Paste stays enabled only when the clipboard holds
            // "Relatives" data that carries no persons. The message goes on to the next viewer.
            if (m.Msg == 776)
            {
                bPaste.Enabled = Clipboard.ContainsData("Relatives") && (Clipboard.GetData("Relatives") as ThreeOne).persons.Count == 0;
                if (nextViewer != IntPtr.Zero)
                    U.SendMessage(nextViewer, m.Msg, m.WParam, m.LParam);
            }
            // 781 is WM_CHANGECBCHAIN: the viewer in WParam leaves the chain and LParam follows it.
            else if (m.Msg == 781)
            {
                if (m.WParam == nextViewer)
                    nextViewer = m.LParam;
                else if (nextViewer != IntPtr.Zero)
                    U.SendMessage(nextViewer, m.Msg, m.WParam, m.LParam);
            }
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Leaves the clipboard viewer chain, handing this window's place to the next viewer.
            U.ChangeClipboardChain(Handle, nextViewer);
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Builds the list text from the template's display name and the id, with an empty id part
        /// when the id is null.
        /// </summary>
        static string getItem(Record r)
        {
            return r.tmpl.def + ": " + (r.id == null ? "" : r.id);
        }

        /// <summary>
        /// Clears rel.recList so the main window no longer holds this closed form.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Dispose();
            rel.recList = null;
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Unchecking clears Owner, so the window is no longer kept in front of the main window.
        /// </summary>
        void cbOnTop_CheckedChanged(object sender, EventArgs e)
        {
            Owner = cbOnTop.Checked ? rel : null;
            if (Owner == null) RecreateHandle(); // Mono hides a shown window whose Owner is cleared
        }


        /// <summary>
        /// Dispatches on the sender; each branch returns after handling its button.
        /// </summary>
        void button_Click(object src, EventArgs e)
        {
            if (src == bAdd)
            {
                if (chType.SelectedIndex >= 0)
                {
                    // Opens the editor for a new record of the chosen tag, looked up in typs, and
                    // then rebuilds the list.
                    rel.recEdit.show(null, typs[chType.SelectedIndex]);
                    updateList();
                }
                return;
            }
            if (src == bEdit)
            {
                if (lstRecs.SelectedIndex >= 0)
                {
                    rel.recEdit.show(dicRecs[lstRecs.SelectedItem], null);
                    updateList();
                }
                return;
            }
            if (src == bInfo)
            {
                if (lstRecs.SelectedIndex >= 0)
                    rel.infoFrame.show(rel, dicRecs[lstRecs.SelectedItem]);
                return;
            }
            if (src == bRef)
            {
                // Saves the selected record in refRec and its index in oldInd, then switches to
                // reference mode only when something refers to it; otherwise it shows a message.
                int ind = lstRecs.SelectedIndex;
                if (ind < 0) return;
                refRec = dicRecs[lstRecs.SelectedItem];
                List<Record> refs = rel.getReferers(refRec);
                if (refs.Count > 0)
                {
                    oldInd = ind;
                    show(refs);
                    return;
                }
                MessageBox.Show(this, Properties.X.NoReferers, Properties.X.NoRef);
                return;
            }
            if (src == bBack)
            {
                // Leaves reference mode and selects refRec again by its item text.
                show(null);
                lstRecs.SelectedItem = getItem(refRec);
                return;
            }
            if (src == bDel)
            {
                if (lstRecs.SelectedIndex < 0)return;
                Record rec = dicRecs[lstRecs.SelectedItem];
                List<Record> refs = rel.getReferers(rec);
                bool delete = false;
                int refCount = refs.Count;

                // With referrers, Yes lists them instead of deleting, No deletes the record and
                // clears their references, and Cancel does nothing. Without referrers, a plain
                // Yes/No question decides.
                if (refCount > 0)
                {
                    DialogResult res = MessageBox.Show(this, String.Format(Properties.X.YesReferers, refCount), Properties.X.Warning, MessageBoxButtons.YesNoCancel);
                    if (res == DialogResult.Yes)
                    {
                        refRec = rec;
                        show(refs);
                        return;
                    }

                    if (res == DialogResult.No)
                        delete = true;

                } else if (MessageBox.Show(this, Properties.X.RemoveRec, Properties.X.Removing, MessageBoxButtons.YesNo) == DialogResult.Yes)
                    delete = true;
                if (delete)
                {
                    // The undo entries are added in order: code 3 with a copy of the deleted
                    // record, then code 1 for each record changed when its references are cleared,
                    // then complete, and only then is the record removed.
                    rel.undoredo.add(3, rec.Copy());
                    if (refCount > 0)
                    {
                        // Collects the records that clearRefs alters, each once, so each gets one
                        // undo entry.
                        Dictionary<string, Record> changed = new Dictionary<string, Record>();
                        rel.clearRefs(refs, rec, changed);
                        foreach (Record r in changed.Values)
                            rel.undoredo.add(1, r);
                    }
                    rel.undoredo.complete();
                    rel.records.Remove(rec.id);
                    rel.miUnDo.Enabled = true;
                    rel.treeChgd = true;
                    rel.updateLists();
                    return;
                }
                return;
            }
            if (src == bCopy)
            {
                if (lstRecs.SelectedIndex >= 0)
                {
                    Record r = dicRecs[lstRecs.SelectedItem];
                    // Wraps the record in a FullSelection's data and puts it on the clipboard
                    // under the "Relatives" format, which WndProc then checks to enable Paste.
                    FullSelection sel = new FullSelection(rel, r);
                    ThreeOne d = sel.getData();
                    Clipboard.SetData("Relatives", d);
                }
                return;
            }
            if (src == bPaste)
            {
                rel.paste(0, 0);
                return;
            }
            if (src == bHelp)
                OnHelpRequested(null);
        }
        protected override void OnHelpRequested(HelpEventArgs ev)
        {
            U.CALL_HELP(this, "listRec.htm", ev);
        }

        void lstRecs_SelectedIndexChanged(object sender, EventArgs e)
        {
            showItem(lstRecs.SelectedItem);
        }

        /// <summary>
        /// A null list selects normal mode. A list different from the last one forces a rebuild,
        /// and the reference-mode title names the item selected at that moment.
        /// </summary>
        internal void show(List<Record> rfr)
        {
            if (refs != rfr) updated = false;
            refmode = rfr != null;
            refs = rfr;
            Text = refmode ? String.Format(Properties.X.RecordsReferTo, lstRecs.SelectedItem) : Properties.X.SharedRecords;
            bAdd.Enabled = !refmode;
            bDel.Enabled = !refmode;
            bBack.Enabled = refmode;
            bRef.Enabled = !refmode;
            if (!updated) updateList();
            U.showUp(this);
        }

        internal static readonly RecordCompare compByDef = new RecordCompare(0);
        /// <summary>
        /// Saves the selection, refills the type choice and hides the list while it rebuilds. It
        /// fetches the referrers of refRec again rather than reusing refs, so the list shows the
        /// current state.
        /// </summary>
        internal void updateList()
        {
            oldInd = lstRecs.SelectedIndex;
            fillTypes();
            lstRecs.Visible = false;
            lstRecs.Items.Clear();
            dicRecs.Clear();
            rectree.Nodes.Clear();
            Record[] recs;
            if (refmode) recs = rel.getReferers(refRec).ToArray();
            else recs = rel.records.Values.ToArray();
            Array.Sort(recs, compByDef);
            foreach (Record r in recs)
            {
                string item = getItem(r);
                lstRecs.Items.Add(item);
                dicRecs.Add(item, r);
            }
            lstRecs.Visible = true;
            if (recs.Length != 0)
            {
                // Normal mode restores the saved index and reference mode starts at 0. If the
                // index now falls past the end, the one before it is taken: after the last of 5
                // items is deleted, oldInd 4 with 4 items left selects 3.
                int ind = oldInd >= 0 && !refmode ? oldInd : 0;
                lstRecs.SelectedIndex = ind < lstRecs.Items.Count ? ind : ind - 1;
            }
            else rectree.Nodes.Clear();
            updated = true;
        }
        /// <summary>
        /// Offers every registered top-level template except HEAD, INDI and FAM, in the
        /// dictionary's order, keeping chType and typs aligned by index.
        /// </summary>
        void fillTypes()
        {
            Dictionary<string, RecTemplate>.ValueCollection vals = Relatives.stdtempls.Values;
            List<RecTemplate> tmps = new List<RecTemplate>();
            foreach (RecTemplate rt in vals)
                if (!rt.tag.Equals("HEAD") && !rt.tag.Equals("INDI") && !rt.tag.Equals("FAM"))
                    tmps.Add(rt);
            int n = tmps.Count;
            chType.Items.Clear();
            typs = new string[n];
            for (int i = 0; i < n; i++)
            {
                RecTemplate rt = tmps[i];
                chType.Items.Add(rt.def);
                typs[i] = rt.tag;
            }
        }

        /// <summary>
        /// Replaces the tree with the subrecords of the record behind the selected item text, fully
        /// expanded.
        /// </summary>
        void showItem(object item)
        {
            Record rec = dicRecs[item];
            rectree.Nodes.Clear();
            rectree.Nodes.Add(fill(rec));
            rectree.ExpandAll();
        }

        /// <summary>
        /// For a reference template, shows the reference. A PEDI value found in U.CH_PEDI is
        /// replaced by its mapped text, and any other record shows its own value. The label is
        /// shortened by U.SHORT_OF with the limit 30, while the tooltip keeps the full text.
        /// </summary>
        TreeNode fill(Record rec)
        {
            TreeNode node = new TreeNode();
            string val = rec.tmpl.rfr != null ? rec.rfr :
                    rec.tag == "PEDI" && U.CH_PEDI.ContainsKey(rec.val) ? U.CH_PEDI[rec.val] : rec.val;
            node.Text = rec.tmpl.def + ": " + U.SHORT_OF(val, 30);
            node.ToolTipText = rec.tmpl.def + ": " + val;
            if (rec.recs != null) foreach (Record r in rec.recs)
            {
                TreeNode nd = fill(r);
                // Children of type -2 or lower are built but not added, which matches RecTree.
                if (r.tmpl.type > -2)
                    node.Nodes.Add(nd);
            }
            return node;
        }

    }
}
