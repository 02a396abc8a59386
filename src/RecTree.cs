/*
 * A TreeView that shows one record and its subrecords, one node per record, labelled with the
 * template's display name. recs maps every node built back to its record, so select can find the
 * node for a record. Nodes whose template type is -2 or lower are built and mapped but not added
 * to the tree. Records with a reference get a pink background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Drawing = System.Drawing;

namespace TelnoRia
{
    class RecTree : TreeView
    {
        internal   Dictionary<TreeNode,Record> recs;
        internal   int            selInd = -1;
        internal   RecTree()
        {
            recs = new Dictionary<TreeNode,Record>();
            // Keeps the selected node highlighted while the tree lacks focus.
            HideSelection = false;
        }

        internal static readonly Drawing.Color PINK = Drawing.Color.FromArgb(0xFF, 0xDC, 0xDC);
        protected override void WndProc(ref Message m) {
            if (m.Msg == 0x0008) return; // swallow WM_KILLFOCUS
            base.WndProc(ref m);
        }

        /// <summary>
        /// Clears the map and the nodes and rebuilds them between BeginUpdate and EndUpdate; a null
        /// record leaves the tree empty.
        /// </summary>
        internal void show(Record r)
        {
            recs.Clear();
            BeginUpdate();
            Nodes.Clear();
            if (r != null)
            {
                Nodes.Add(fill(r));
                ExpandAll();
            }
            EndUpdate();
        }

        TreeNode fill(Record rec)
        {
            TreeNode node = new TreeNode(rec.tmpl.def);
            recs.Add(node, rec);
            if (rec.recs != null) foreach (Record r in rec.recs)
            {
                TreeNode nd = fill(r);
                // The child was already put into recs by fill, so a hidden child stays in the map
                // even though it has no visible node.
                if (r.tmpl.type > -2)
                {
                    if (r.rfr != null) nd.BackColor = PINK;
                    node.Nodes.Add(nd);
                }
            }
            return node;
        }

        internal void select(Record rec)
        {
            // Searches the map in a linear scan and selects the first node of the record; when the
            // record is not shown, the selection stays as it was.
            if (recs.Values.Contains(rec)) foreach (TreeNode tn in recs.Keys) if (recs[tn] == rec) { SelectedNode = tn; return; }
        }
    }
}
