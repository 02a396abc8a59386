using TelnoRia.Properties;
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace TelnoRia {
	// dialog to change some configuration properties and write them in file Relatives.ini
	internal class ConfigEdit : Form {
		// main object to place new setting
		private Relatives rel;
		internal int defbg; // hex color
		internal int oldbg; // hex color

		internal ComboBox chLang;
		internal ComboBox chUnDo;
		internal TextBox tfBG; // a background color RGB as Hex

		internal CheckBox cbDefClr;
		internal CheckBox cbChange;
		internal CheckBox cbDateOnly;
		internal CheckBox cbOpenLast;

		internal bool sysLangUsed; // the same language as the installed culture
		internal string note; // a note in Relatives.ini file

		private Button bSave;
		private Button bClose;
		private Button bHelp;

		// ctor
		internal ConfigEdit(Relatives r) {
			Color clr = U.DEF_BG_CLR;
			// Keeps only RGB so colours compare without alpha: 0xFFF0F0F0 becomes 0xF0F0F0.
			defbg = clr.ToArgb() & 0xFFFFFF; // ignore transparency
			oldbg = U.BG_CLR.ToArgb() & 0xFFFFFF; // ignore transparency

			note = X.ConfigNote;

			rel = r;
			Icon = X.RelIcon;

			ShowInTaskbar = false;
			Text = X.Config;
			SuspendLayout();

			// main Tab layout panel
			TableLayoutPanel main = new TableLayoutPanel {
				RowCount = 7, ColumnCount = 1, AutoSize = true,
				AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Fill
			};
			for (int i = 0; i < 7; ++i)
				main.RowStyles.Add(new RowStyle(SizeType.Percent, 15F));

			// program language Part ////////////////////////////////////
			FlowLayoutPanel pn = getFLP();
			Label lb = getLabel(X.ConfLangLbl);
			pn.Controls.Add(lb);

			chLang = new ComboBox {DropDownStyle = ComboBoxStyle.DropDownList};
			string instlang = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;

			sysLangUsed = U.LANG.Equals (instlang);
			// Index 0 means the system language and each lang subdirectory name follows; one is
			// preselected only if the stored language differs from the installed one.
			chLang.Items.Add(X.ConfUseSysLang);
			chLang.SelectedIndex = 0;
			// searching for all subdirs inside "/lang/"
			DirectoryInfo dir = new DirectoryInfo(U.EXEDIR + "lang");
			foreach (DirectoryInfo di in dir.EnumerateDirectories()) {
				string lfile = di.Name;

				chLang.Items.Add(lfile);
				if (!sysLangUsed && lfile.Equals(U.LANG))
					chLang.SelectedItem = lfile;
			}
			U.CalcSize(chLang);
			pn.Controls.Add(chLang);

			main.Controls.Add(pn);

			// max amount of Undo steps Part ////////////////////////////////////
			pn = getFLP();

			lb = getLabel(X.ConfUndoLbl);
			pn.Controls.Add(lb);

			chUnDo = new ComboBox {DropDownStyle = ComboBoxStyle.DropDownList};

			int sel = 0;
			// Eight entries, 4 to 32 by 4, so entry n holds 4*(n+1); if UNDO_LEV is not among
			// them, the first entry stays selected.
			for (int i = 4, n = 0; i <= 32; i += 4, ++n)
			{
				chUnDo.Items.Add(i == U.UNDO_DEF ? string.Format(X.ConfDefUndo, i) :
					i.ToString());
				if (i == U.UNDO_LEV) sel = n;
			}
			chUnDo.SelectedIndex = sel;
			U.CalcSize(chUnDo);
			pn.Controls.Add(chUnDo);

			main.Controls.Add(pn);

			// backgroud color Part ////////////////////////////////////
			pn = getFLP();

			bool def = oldbg == defbg; // default color is used
			lb = getLabel(X.ConfBgLbl);
			pn.Controls.Add(lb);

			// Six hex digits, such as 0000FF; saving parses this text back in base 16.
			tfBG = new TextBox {Text = oldbg.ToString("X6"), ReadOnly = true,
				Enabled = !def, BackColor = U.BG_CLR, Cursor = Cursors.Hand, Width = 80};
			pn.Controls.Add(tfBG);

			cbDefClr = new CheckBox {Text = X.ConfUseDefBG, AutoSize = true, Checked = def};
			pn.Controls.Add(cbDefClr);

			main.Controls.Add(pn);

			// changes in Label Part ////////////////////////////////////
			lb = getLabel(X.ConfChanLbl);
			lb.Anchor |= AnchorStyles.Left;;
			main.Controls.Add(lb);

			pn = getFLP();
			cbChange = new CheckBox {Text = X.ConfDateStamp, AutoSize = true,
				Checked = U.CHAN_STAMP > 0};
			pn.Controls.Add(cbChange);

			cbDateOnly = new CheckBox {Text = X.ConfTimeStamp, AutoSize = true,
				Checked = U.CHAN_STAMP == 1,
				Enabled = U.CHAN_STAMP > 0};
			pn.Controls.Add(cbDateOnly);

			main.Controls.Add(pn);

			// open last opened at a start ////////////////////////////
			pn = getFLP();
			cbOpenLast = new CheckBox {Text = X.ConfOpenLast, AutoSize = true,
				Checked = U.OPEN_LAST};
			pn.Controls.Add(cbOpenLast);

			main.Controls.Add(pn);

			// Buttons layout panel Part ////////////////////////////////////
			CenterLayoutPanel cpn = new CenterLayoutPanel (3) {
				Anchor = AnchorStyles.Left | AnchorStyles.Right
			};

			bSave = new Button();
			bSave.Text = X.Save;
			cpn.Controls.Add(bSave);

			bClose = new Button();
			bClose.Text = X.Close;
			cpn.Controls.Add(bClose);

			bHelp = new Button();
			bHelp.Text = X.Help;
			cpn.Controls.Add(bHelp);

			main.Controls.Add(cpn);

			// places main layout panel and sets the dialog attributes
			Controls.Add(main); // all in layout panel
			Padding = new Padding (10);
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
		    ResumeLayout();
			// The size is known only after the auto-size layout, so equal minimum and maximum fix
			// it from here on.
			MaximumSize = MinimumSize = Size; // does not change its size

			// events
			bSave.Click += new EventHandler(button_Click);
			bClose.Click += new EventHandler(button_Click);
			bHelp.Click += new EventHandler(button_Click);
			cbDefClr.CheckedChanged += new EventHandler(cbDefClr_CheckedChanged);
			tfBG.Click += new EventHandler(tfBG_Click);
			cbChange.CheckedChanged += new EventHandler(cbChange_CheckedChanged);

			StartPosition = FormStartPosition.CenterParent;
			// The constructor shows the dialog modally, so creating it blocks until it closes.
			this.ShowDialog(rel);
		} // ctor


		// if the stamp is turned off, time stamp is turned off also
		private void cbChange_CheckedChanged(object sender, EventArgs e) {
			// Unchecking the stamp also clears and disables the second box; checking it enables
			// and checks that box.
			cbDateOnly.Checked = cbDateOnly.Enabled = cbChange.Checked;
		} // cbChange_CheckedChanged


		// chooses a new background color for Relatives' main window
		private void tfBG_Click(object sender, EventArgs e) {
			ColorDialog cd = new ColorDialog { Color = tfBG.BackColor, FullOpen = true };
			if (cd.ShowDialog(this) != DialogResult.OK)
				return;

			Color clr = cd.Color;
			tfBG.BackColor = clr;
			tfBG.Text = U.ToHexString(clr);
		} // tfBG_Click


		// if the default color is chosen, the bg field is disabled
		// and the default color is immediately placed into the bg field
		private void cbDefClr_CheckedChanged(object sender, EventArgs e) {
			bool def = cbDefClr.Checked;
			tfBG.Enabled = !def;
			if (def) {
				tfBG.BackColor = U.DEF_BG_CLR;
				tfBG.Text = U.ToHexString(U.DEF_BG_CLR);
			}
		} // cbDefClr_CheckedChanged


		private void button_Click(object sender, EventArgs e) {
			if (sender == bSave) {
				// array of all file lines
				StringBuilder lines = new StringBuilder(note, 300);

				// max undo
				string s = (string)chUnDo.SelectedItem;
				// The default entry carries extra formatted text, so only the part before the
				// first space is parsed; the number must come first.
				int i = s.IndexOf(' ');
				U.UNDO_LEV = Convert.ToInt32 (i > 0 ? s.Substring (0, i) : s);
				// Only non-default settings are written; an absent key stands for the default.
				if (U.UNDO_LEV != U.UNDO_DEF)
					lines.Append("\r\n").Append("undo_lev=").Append(U.UNDO_LEV);

				// language
				int sel = chLang.SelectedIndex;
				// Nothing is written for the system-language entry or when the choice equals the
				// installed UI language.
				if (sel > 0
					&& !chLang.SelectedItem.Equals (CultureInfo.InstalledUICulture.TwoLetterISOLanguageName))
					lines.Append("\r\n").Append("lang=").Append(chLang.Items[sel]);

				bool useDef = cbDefClr.Checked;
				int clr = defbg;
				// Unparsable text leaves clr at the default, so no colour line is written.
				try { clr = Convert.ToInt32(tfBG.Text.Trim(), 16); }
				catch { } // a wrong entered value

				if (useDef) U.BG_CLR = U.DEF_BG_CLR;
				else if (clr != defbg) {
					U.BG_CLR = U.COLOR(clr);
					lines.Append("\r\n").Append("bgcolor=").Append(U.ToHexString(U.BG_CLR));
				}
				if (rel.fileName != null) // a tree is open
					rel.tc.BackColor = U.BG_CLR;

				// stamp for changing a record
				U.CHAN_STAMP = cbChange.Checked ? cbDateOnly.Checked ? 1 : 2 : 0;
				if (U.CHAN_STAMP > 0)
					lines.Append("\r\n").Append("chan_stamp=").Append(U.CHAN_STAMP);

				// open last file at a start
				U.OPEN_LAST = cbOpenLast.Checked;
				if (U.OPEN_LAST)
					lines.Append("\r\n").Append("open_last=yes");

				StreamWriter sw = null;
				try {
					// The whole file is rebuilt from the note and the lines above; FileMode.Create
					// replaces the old content.
					string path = U.APPDATADIR + "Relatives.ini";

					// if an application data directory does not exist, creates it with all subdirs
					if (!Directory.Exists(U.APPDATADIR))
						Directory.CreateDirectory(U.APPDATADIR);

					// creates an output stream, replacing the old
					FileStream fs = new FileStream(path,
						FileMode.Create, FileAccess.Write);
					sw = new StreamWriter(fs);
					sw.Write(lines);
				}
				catch (IOException ex)
				{
					MessageBox.Show(this, string.Format (X.ErrConfWrite, ex.Message), X.Error);
					// On a write error the dialog stays open, but the U settings above are already
					// changed in memory.
					return;
				} finally { if (sw != null) sw.Close(); }

				// Close closes the dialog and ends the modal ShowDialog in the constructor.
				Close();
			} // save
			else if (sender == bClose)
				Close();
			else if (sender == bHelp)
				OnHelpRequested (null);
		} // button_Click


		// a label with the standard settings
		internal static Label getLabel (string txt) {
			return new Label { Text = txt, AutoSize = true,
				TextAlign = ContentAlignment.MiddleRight,
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom
			};
		} // getLabel


		// a flow layout panel with tge standard settings
		internal static FlowLayoutPanel getFLP () {
			return new FlowLayoutPanel {
				AutoSizeMode = AutoSizeMode.GrowAndShrink,
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left,
				AutoSize = true
			};
		} // getFLP


		// calls a help file and opens a configuration help page
		protected override void OnHelpRequested(HelpEventArgs ev) {
			U.CALL_HELP (this, "menuFileConfig.htm", ev);
		} // OnHelpRequested
	} // class ConfigEdit
} // namespace TelnoRia
