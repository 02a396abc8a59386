/*
 * Modal dialog that shows one of the strings in mess in a read-only text box, with mess[0] as its
 * title. show(mode) picks the text and the button: mode 0 shows mess[1] with the button hidden,
 * mode 1 shows mess[1] with the button switching to mode 2, and mode 2 shows mess[2] with the
 * button saving mess[2] to a text file.
 */
using TelnoRia.Properties;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TelnoRia {
	class WarningBox : Form {
		internal Relatives rel;
		internal TextBox ta;
		internal Button bSaveWarn, bClose;
		internal string[] mess;
		int mode;
		string[] butText = { X.Warnings, X.SaveAs_ };
		internal WarningBox(Relatives r, params string[] ms) {
			rel = r;
			mess = ms;
			Icon = X.RelIcon;
			ShowInTaskbar = false;
			ta = new TextBox();
			ta.Multiline = true;
			ta.ScrollBars = ScrollBars.Vertical;
			ta.ReadOnly = true;
			ta.SetBounds(5, 5, 400, 350);
			ta.Anchor = AnchorStyles.Top | AnchorStyles.Left |
			  AnchorStyles.Right | AnchorStyles.Bottom;
			var flp = new CenterLayoutPanel(2) {
				Dock = DockStyle.Bottom
			};
			bSaveWarn = new Button {
				Text = butText[0]
			};
			flp.Controls.Add(bSaveWarn);
			bClose = new Button {
				Text = X.Close
			};
			flp.Controls.Add(bClose);
			flp.Location = new Point(0, 360);
			ClientSize = new Size(410, 360 + flp.PreferredSize.Height);
			Controls.Add(ta);
			Controls.Add(flp);
			bSaveWarn.Click += bSaveWarn_Click;
			bClose.Click += bClose_Click;
			StartPosition = FormStartPosition.CenterParent;
		}
		void bClose_Click(Object sender, EventArgs e) { Close(); }
		// сохранить предупреждения в файле
		void bSaveWarn_Click(object sender, EventArgs e) {
			// In mode 1 the button only switches the open dialog to mode 2.
			if (mode == 1) { show(2); return; }
			if (ta.Text.Trim().Length == 0) return;
			var sfd = new SaveFileDialog();
			sfd.Title = X.SaveInFile;
			// The extension after the last dot is replaced, so "tree.ged" gives
			// "tree_warnings.txt"; with no dot, or a dot only at index 0, the whole name is kept.
			sfd.FileName = rel.fileName == null ? "*.txt" : rel.fileName.Substring(0,
			  rel.fileName.LastIndexOf('.') > 0 ? rel.fileName.LastIndexOf('.') : rel.fileName.Length) + "_warnings.txt";
			sfd.Filter = "Text files|*.txt";
			if (rel.fileDir != null) sfd.InitialDirectory = rel.fileDir;
			if (sfd.ShowDialog() != DialogResult.OK) return;
			var fn = sfd.FileName;
			try {
				File.WriteAllText(fn, mess[2]);
			} catch (Exception ex) {
				MessageBox.Show(this, string.Format(X.ErrorX, ex.Message), X.Error);
			}
		}
		// отобразить окно
		internal void show(int mod) {
			mode = mod;
			Text = mess[0];
			ta.Text = mess[mode == 0 ? 1 : mode];
			ta.SelectionStart = ta.SelectionLength = 0; // чтобы не выделялось по умолчанию
			bSaveWarn.Visible = mode > 0;
			if (mode > 0) bSaveWarn.Text = butText[mode - 1];
			// If the dialog is already visible, as when show is called from the button, only its
			// contents change.
			if (!Visible) ShowDialog(rel);
		}
	}
}
