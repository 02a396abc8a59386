/*
 * Edits a directory path record through a text box and a folder browser. A folder inside
 * rel.fileDir is entered relative to it and any other folder as a full path. edit() stores the
 * trimmed text once rel.checkMediaDir accepts it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using TelnoRia.Properties;

namespace TelnoRia {

    internal class Edit18 : Edit
    {

	internal TextBox tf;
	internal Button bDir;
	
	public Edit18(Relatives rl, RecEditor re) : base(rl, re)
	{
	    int WIDTH = 350;
	    SuspendLayout();
	    bDir = new Button();
	    bDir.Text = X.Dir_;
	    bDir.AutoSize = true;
	    bDir.Width = bDir.PreferredSize.Width;
	    bDir.Click += bDir_Click;
	    bDir.Location = new Point(WIDTH - bDir.Width - 10, 10);
	    bDir.Anchor = AnchorStyles.Right;
	    
	    tf = new TextBox();
	    tf.Width = WIDTH - bDir.Width - 25;
	    ClientSize = new Size(WIDTH, bDir.Height + 10 + pS.Height);
	    tf.Location = new Point(10, 12);
	    tf.Anchor = AnchorStyles.Left | AnchorStyles.Right;
	    Controls.Add(tf);
	    Controls.Add(bDir);
	    MinimumSize = Size;
	    MaximumSize = new Size(1200, Size.Height);
	    ResumeLayout();
	    focused = tf;
	}

	private void bDir_Click(object btn, EventArgs e)
	{
	    FolderBrowserDialog dc = new FolderBrowserDialog();
	    dc.SelectedPath = rel.fileDir;
	    if (dc.ShowDialog(this) != DialogResult.OK) {
		return;
	    }
	    string dir = dc.SelectedPath;
	    if (dir.Equals(rel.fileDir)) {
		MessageBox.Show(this, X.MediaDirIsFileDir, X.Warning);
		return;
	    }
	    string ndir = null;
	    // The separator is part of the prefix test, so "C:\treeX" is not taken as lying inside
	    // "C:\tree"; "C:\tree\media" becomes "media".
	    if (dir.StartsWith(rel.fileDir + Path.DirectorySeparatorChar)) {
		ndir = dir.Substring(rel.fileDir.Length+1);
	    }
	    tf.Text = ndir == null ? dir:ndir;
	}

	internal override bool clear()
	{
	    tf.Text = "";
	    return true;
	}

	internal override bool set()
	{
	    tf.Text = rec.val;
	    return true;
	}

	internal override bool edit()
	{
	    string s = tf.Text.Trim();
	    if (s.Length == 0) {
		return false;
	    }
	    // A null result rejects the path and leaves the record untouched; otherwise the returned
	    // string is what gets stored.
	    s = rel.checkMediaDir(s);
	    if (s == null) {
		return false;
	    }
	    if (editRec) {
		rec.val = s;
	    } else {
		rec = par.add(rt.tag, null, s);
	    }
	    return true;
	}
    }
}
