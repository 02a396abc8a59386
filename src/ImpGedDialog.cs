using TelnoRia.Properties;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TelnoRia {
	// dialog to choose a GEDCOM file, its charset and the import options; it shows itself from the
	// constructor and, after closing, calls Relatives.readGedcom
	internal class ImpGedDialog : Form {
		private Relatives rel;
		private string[] charsets; // charset ids, parallel to the items of chEnc

		internal TextBox tfFile;
		internal RadioButton rbHead; // the charset named in the file header
		internal RadioButton rbChoose; // the charset chosen in chEnc
		internal ComboBox chEnc;
		internal CheckBox cbRemFam, cbConcSp, cbCorrTags, cbRemEmp;

		private Button bBrowse, bOk, bCanc;

		// ctor
		internal ImpGedDialog(Relatives r, string file, ViewState tp) {
			rel = r;
			Icon = X.RelIcon;
			ShowInTaskbar = false;
			Text = X.ImpGEDCOM;
			SuspendLayout();

			TableLayoutPanel main = new TableLayoutPanel {
				ColumnCount = 1, AutoSize = true,
				AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Fill
			};

			// file Part ////////////////////////////////////
			FlowLayoutPanel pn = ConfigEdit.getFLP();
			pn.WrapContents = false;
			pn.Controls.Add(ConfigEdit.getLabel(X.GedFile));
			tfFile = new TextBox {Text = file, Width = 300};
			pn.Controls.Add(tfFile);
			bBrowse = new Button {Text = X.Browse_, AutoSize = true};
			pn.Controls.Add(bBrowse);
			main.Controls.Add(pn);

			// charset Part ////////////////////////////////////
			rbHead = new RadioButton {Text = X.UseHeadCharset, AutoSize = true};
			main.Controls.Add(rbHead);
			pn = ConfigEdit.getFLP();
			pn.WrapContents = false;
			rbChoose = new RadioButton {Text = X.CharSet_, AutoSize = true};
			pn.Controls.Add(rbChoose);
			chEnc = new ComboBox {DropDownStyle = ComboBoxStyle.DropDownList};
			string[][] cs = U.GET_CHARSETS(false, true);
			charsets = cs[1];
			chEnc.Items.AddRange(cs[0]);
			chEnc.SelectedIndex = 0;
			U.CalcSize(chEnc);
			pn.Controls.Add(chEnc);
			main.Controls.Add(pn);

			// options Part ////////////////////////////////////
			cbRemFam = new CheckBox {Text = X.IfIncompFamFnd, AutoSize = true, Checked = true};
			main.Controls.Add(cbRemFam);
			pn = ConfigEdit.getFLP();
			pn.WrapContents = false;
			cbConcSp = new CheckBox {Text = X.InsSpCONC, AutoSize = true};
			pn.Controls.Add(cbConcSp);
			// AnselReader joins CONC lines itself, without a space
			pn.Controls.Add(ConfigEdit.getLabel(X.UnicodeNotAnsel));
			main.Controls.Add(pn);
			cbCorrTags = new CheckBox {Text = X.CorrTags, AutoSize = true, Checked = true};
			main.Controls.Add(cbCorrTags);
			cbRemEmp = new CheckBox {Text = X.RemEmpty, AutoSize = true, Checked = true};
			main.Controls.Add(cbRemEmp);

			// Buttons layout panel Part ////////////////////////////////////
			CenterLayoutPanel cpn = new CenterLayoutPanel(2) {
				Anchor = AnchorStyles.Left | AnchorStyles.Right
			};
			bOk = new Button {Text = X.OK};
			cpn.Controls.Add(bOk);
			bCanc = new Button {Text = X.Cancel};
			cpn.Controls.Add(bCanc);
			main.Controls.Add(cpn);

			Controls.Add(main);
			Padding = new Padding(10);
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			ResumeLayout();
			MaximumSize = MinimumSize = Size;

			showCharset();
			tfFile.TextChanged += (s, e) => showCharset();
			rbChoose.CheckedChanged += (s, e) => chEnc.Enabled = rbChoose.Checked;
			bBrowse.Click += new EventHandler(button_Click);
			bOk.Click += new EventHandler(button_Click);
			bCanc.Click += new EventHandler(button_Click);
			AcceptButton = bOk;
			CancelButton = bCanc;

			StartPosition = FormStartPosition.CenterParent;
			bool ok = ShowDialog(rel) == DialogResult.OK;
			string path = tfFile.Text.Trim();
			string enc = rbHead.Checked ? null : charsets[chEnc.SelectedIndex];
			bool remEmpFam = cbRemFam.Checked, concSp = cbConcSp.Checked,
				corrTags = cbCorrTags.Checked, remEmpElem = cbRemEmp.Checked;
			Dispose();
			// readGedcom may open a new ImpGedDialog, so it runs only after this one is closed.
			if (ok) rel.readGedcom(path, null, enc, remEmpFam, concSp, corrTags, remEmpElem, tp);
		} // ctor


		// shows the charset named by "1 CHAR" in the header of the file and chooses it if it can be
		// read; otherwise the user chooses one from the list
		private void showCharset() {
			string enc = null;
			string path = tfFile.Text.Trim();
			if (File.Exists(path)) {
				try {
					using (StreamReader sr = new StreamReader(path, Encoding.GetEncoding("ISO-8859-1"))) {
						Regex reg = new Regex("^1 +CHAR +\\S+");
						for (string s = sr.ReadLine(); s != null; s = sr.ReadLine()) {
							s = s.Trim();
							if (s.StartsWith("0 ", StringComparison.Ordinal) && s.IndexOf("HEAD", StringComparison.Ordinal) < 0)
								break;
							if (reg.IsMatch(s)) {
								enc = s.Substring(s.IndexOf(" CHAR ", StringComparison.Ordinal) + 6).Trim();
								break;
							}
						}
					}
				} catch (IOException) {}
			}
			bool known = enc != null;
			// readGedcom maps ANSI, IBMPC and UNICODE itself; ANSEL has its own reader
			if (known && Array.IndexOf(new string[] {"ANSEL", "ANSI", "IBMPC", "UNICODE"}, enc.ToUpper()) < 0) {
				try { Encoding.GetEncoding(enc); }
				catch (ArgumentException) { known = false; }
			}
			rbHead.Text = enc == null ? X.UseHeadCharset : X.UseHeadCharset + " " + enc;
			rbHead.Enabled = known;
			rbHead.Checked = known;
			rbChoose.Checked = !known;
			chEnc.Enabled = !known;
			int i = enc == null ? -1 : Array.FindIndex(charsets,
				c => c.Equals(enc, StringComparison.InvariantCultureIgnoreCase));
			if (i >= 0) chEnc.SelectedIndex = i;
		} // showCharset


		private void button_Click(object sender, EventArgs e) {
			if (sender == bBrowse) {
				OpenFileDialog rf = new OpenFileDialog();
				rf.Title = X.ChooseFile;
				rf.Filter = "GEDCOM|*.ged";
				if (rel.fileDir != null && !U.IS_URL(rel.fileDir))
					rf.InitialDirectory = rel.fileDir;
				if (rf.ShowDialog(this) == DialogResult.OK)
					tfFile.Text = rf.FileName;
			} else if (sender == bOk) {
				string path = tfFile.Text.Trim();
				if (path.Length == 0) {
					MessageBox.Show(this, X.FileNameError, X.Error);
					return;
				}
				if (!File.Exists(path)) {
					MessageBox.Show(this, string.Format(X.FileNotFound, path), X.Error);
					return;
				}
				// ends ShowDialog in the constructor, which then reads the file
				DialogResult = DialogResult.OK;
			} else if (sender == bCanc)
				Close();
		} // button_Click
	} // class ImpGedDialog
} // namespace TelnoRia
