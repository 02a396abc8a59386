/*
 * A modeless window owned by the Relatives form that shows the templates in Relatives.stdtempls as
 * a tree. Selecting a node fills the right-hand panel with that template's definition, tag,
 * quantity limits, comment and help, value type, listed values and maximum length. templs maps
 * each tree node back to its template, mains maps each top-level tag to its definition so rfr
 * references can be named, and types turns type codes into labels. The constructor calls Show
 * itself, so creating the object displays it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using TelnoRia.Properties;

namespace TelnoRia {

internal class TemplTreeView : Form {

	static string NL = Environment.NewLine;
	Relatives rel;
	TreeView treeView;
	Label lbTag, lbDef, lbType, lbLen;
	TextBox tbComHelp, tbVal;
	Dictionary<TreeNode, RecTemplate> templs;
	Dictionary<string, string> mains;
	Dictionary<int, string> types;

	internal TemplTreeView(Relatives r) {
		rel = r;
		Icon = X.RelIcon;
		ShowInTaskbar = false;
		Text = rel.miTemplView.Text;
		// Only codes -2 to 22 are keys here; a template whose type falls outside that range makes
		// the lookup in treeView_AfterSelect throw.
		types = new Dictionary<int, string> {
			{-2, X.tmplType_2}, {-1, X.tmplType_1}, {-0, X.Empty}, {1, X.tmplType1}, {2, X.tmplType2},
			{3, X.tmplType3}, {4, X.tmplType4}, {5, X.tmplType5}, {6, X.tmplType6}, {7, X.tmplType1},
			{8, X.tmplType8}, {9, X.tmplType9}, {10, X.tmplType10}, {11, X.tmplType11}, {12, X.tmplType12},
			{13, X.Empty}, {14, X.Empty}, {15, X.tmplType3}, {16, X.Empty}, {17, X.tmplType17},
			{18, X.tmplType1}, {19, X.tmplType3}, {20, X.tmplType1}, {21, X.Empty}, {22, X.Empty}};
		SuspendLayout();
		ClientSize = new Size(500, 420);
		var tl = new TableLayoutPanel();
		tl.RowCount = 1; tl.ColumnCount = 2;
		tl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));
		tl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60));
		tl.Dock = DockStyle.Fill;
		Controls.Add(tl);
		treeView = new TreeView();
		treeView.Dock = DockStyle.Fill;
		tl.Controls.Add(treeView);
		var pabout = new Panel();
		pabout.Dock = DockStyle.Fill;
		tl.Controls.Add(pabout);
		//--------------------------------------------
		int yy = 10;
		lbDef = new Label();
		lbDef.Font = new Font(lbDef.Font, FontStyle.Underline);
		lbDef.AutoSize = true;
		lbDef.Location = new Point(3, yy);
		yy += lbDef.PreferredHeight + 10;
		lbTag = new Label();
		lbTag.AutoSize = true;
		lbTag.Location = new Point(3, yy);
		yy += lbTag.PreferredHeight + 10;
		tbComHelp = new TextBox();
		tbComHelp.Multiline = true;
		tbComHelp.BorderStyle = BorderStyle.None;
		tbComHelp.ScrollBars = ScrollBars.Vertical;
		tbComHelp.BackColor = BackColor;
		tbComHelp.Size = new Size(290, 200);
		tbComHelp.WordWrap = true;
		tbComHelp.Location = new Point(5, yy);
		yy += tbComHelp.Height + 10;
		lbType = new Label();
		lbType.AutoSize = true;
		lbType.Location = new Point(3, yy);
		yy += lbType.PreferredHeight + 5;
		tbVal = new TextBox();
		tbVal.Multiline = true;
		tbVal.BorderStyle = BorderStyle.None;
		tbVal.ScrollBars = ScrollBars.Vertical;
		tbVal.BackColor = BackColor;
		tbVal.Size = new Size(290, 420 - 25 - yy);
		tbVal.WordWrap = true;
		tbVal.ScrollBars = ScrollBars.Vertical;
		tbVal.Location = new Point(5, yy);
		yy += tbVal.Height + 3;
		lbLen = new Label();
		lbLen.AutoSize = true;
		lbLen.Location = new Point(3, yy);
		pabout.Controls.Add(lbDef);
		pabout.Controls.Add(lbTag);
		pabout.Controls.Add(tbComHelp);
		pabout.Controls.Add(lbType);
		pabout.Controls.Add(tbVal);
		pabout.Controls.Add(lbLen);
		ResumeLayout();
		tbComHelp.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | 
																											  AnchorStyles.Right;
		lbType.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		tbVal.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		lbLen.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		templs = new Dictionary<TreeNode, RecTemplate>();
		mains = new Dictionary<string, string>();
		FillTreeView();
		treeView.AfterSelect += treeView_AfterSelect;
		// The initial size becomes the minimum, so the fixed-size help box and the bottom-anchored
		// controls never overlap.
		MinimumSize = Size;
		StartPosition = FormStartPosition.CenterParent;
		Show(rel);
	}//internal TemplTreeView(Relatives r) {

	void treeView_AfterSelect(object sender, TreeViewEventArgs e) {
		RecTemplate templ = templs[e.Node];
		lbDef.Text = templ.def;
		// When min is above zero and equals max, the text reads "exactly N". Otherwise it gives a
		// range, and a top-level max of 65535 is shown as X.tmplAnyNbr: min 0, max 65535 on a root
		// reads from 0 to that wording.
		lbTag.Text = X.Tag2 + " " + templ.tag + X.tmplQnty +
			(templ.min > 0 && templ.min == templ.max ? X.tmplExactly + templ.min.ToString() :
			X.tmplFrom + templ.min.ToString() + X.tmplTo + ((e.Node.Level == 0 &&
			templ.max == 65535) ? X.tmplAnyNbr : templ.max.ToString()));
		// Help is appended below a rule only when it is non-empty and differs from the comment.
		// Its "\n" breaks become NL so the multiline box shows them.
		tbComHelp.Text = templ.comment + (templ.help.Equals("") ||
													templ.comment.Equals(templ.help) ? "" :
				NL + "——————————————" + NL + templ.help.Replace("\n", NL));
		// A non-null rfr must be a top-level tag present in mains, or this lookup throws.
		lbType.Text = X.ValType2 + types[templ.type] + (templ.rfr == null ? "" :
																							mains[templ.rfr]);
		tbVal.Text = "";
		if (templ.val != null) {
			foreach (string s in templ.val) {
				tbVal.AppendText(s + NL);
			}
			// AppendText leaves the caret at the end, so it is reset to the start so the list is
			// shown from its first value.
			tbVal.Select(0, 0);
			tbVal.ScrollToCaret();
		}
		lbLen.Text = X.tmplMaxLen2 + templ.len.ToString();
	} //void treeView_AfterSelect(object sender, TreeViewEventArgs e) {

	void FillTreeView() {
		var list = Relatives.stdtempls;
		treeView.BeginUpdate();
		treeView.Nodes.Clear();
		foreach (string tag in list.Keys) {
			var templ = list[tag];
			treeView.Nodes.Add(fill(templ));
			// Keyed by templ.tag, not by the dictionary key; a tag repeated at top level throws
			// here.
			mains.Add(templ.tag, templ.def);
		}	//foreach (string tag in list.Keys) {
		treeView.EndUpdate();
	} //void FillTreeView() {

	/// <summary>
	/// Depth-first: each node is registered in templs before its children, so every node at any
	/// depth can be looked up on selection.
	/// </summary>
	TreeNode fill(RecTemplate tmpl) {
		var node = new TreeNode(tmpl.def);
		templs.Add(node, tmpl);
		if (tmpl.rts != null) {
			foreach (var d in tmpl.rts) {
				var tn = fill(d);
				node.Nodes.Add(tn);
			}	//foreach (RecTemplate d in tmpl.rts) {
		}	//if (tmpl.rts != null) {
		return node;
	}	//TreeNode fill(RecTemplate tmpl) {

	protected override void OnHelpRequested(HelpEventArgs ev) {
		U.CALL_HELP(this, "menuToolsTmpl.htm", ev);
	}
}	//internal class TemplTreeView : Form {
}
