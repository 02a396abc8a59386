using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Globalization;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Security.Policy;

using TelnoRia.Properties;
using Resources = TelnoRia.Properties.X;

namespace TelnoRia {
	/// <summary>
	/// The main window. It holds the loaded tree and its templates, handles the menus, and paints,
	/// saves and loads the tree. As an IMessageFilter it forwards mouse wheel messages to the
	/// window under the pointer.
	/// </summary>
	public class Relatives : Form, IMessageFilter {
		/// <summary>
		/// Template for each top-level tag. It is static and shared by all windows, and it can be
		/// extended with user templates from a SCHEMA or a paste.
		/// </summary>
		internal static Dictionary<string, RecTemplate> stdtempls;
		internal string version = "3.2.7";
		/// <summary>
		/// Set when stdtempls holds user templates. saveFile then adds a SCHEMA record to the
		/// header, and the next open, import or new tree reloads the templates from disk first.
		/// </summary>
		internal static bool tmplChgd;
		/// <summary>
		/// Unsaved changes; checkSaved asks before anything would discard them.
		/// </summary>
		internal bool treeChgd;
		internal string filePath;
		internal string fileDir;
		internal string fileName;
		/// <summary>
		/// This is null for imported GEDCOM and trees loaded from a URL, so Save asks for a new
		/// .rel path instead of overwriting.
		/// </summary>
		internal string fileExt;
		internal Header head;
		internal Dictionary<string, Family> fams;
		internal Dictionary<string, Person> pers;
		internal Dictionary<string, Record> records;
		/// <summary>
		/// Each tag maps to bit flags for where a reference to it can occur: 1 header, 2 persons, 4
		/// families, 8 shared records. getReferers searches only the flagged collections and
		/// searches all four (15) for tags not listed here.
		/// </summary>
		internal static Dictionary<string, int> reff;
		internal TreeCanvas tc;
		/// <summary>
		/// The canvas point where the context menu was opened; New, Edit and Paste place records
		/// there.
		/// </summary>
		internal int xPop = 0;
		internal int yPop = 0;

		internal RecEditor recEdit;
		/// <summary>
		/// persList, famList and infoFrame are created in the constructor. recList, pedigree,
		/// searchDlg and lupa are created on demand, so callers check them for null or IsDisposed.
		/// </summary>
		internal InfoFrame infoFrame;
		internal PersonList persList;
		internal FamilyList famList;
		internal RecordList recList;
		internal Pedigree pedigree;
		internal SearchDlg searchDlg;
		internal UndoRedo undoredo;
		internal Lupa lupa;
		internal bool lupaOn = false;

		private Point POS = new Point();
		/// <summary>
		/// Children of the family being painted, gathered by paintTree.
		/// </summary>
		private Person[] ch = new Person[256];

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStripMenuItem mFile;
		private System.Windows.Forms.ToolStripMenuItem miNew;
		private System.Windows.Forms.ToolStripMenuItem miOpen;
		private System.Windows.Forms.ToolStripMenuItem miSave;
		private System.Windows.Forms.ToolStripMenuItem miSaveAs;
		private System.Windows.Forms.ToolStripMenuItem miSaveSel;
		private System.Windows.Forms.ToolStripMenuItem mRecent;
		private System.Windows.Forms.ToolStripSeparator spr1;
		private System.Windows.Forms.ToolStripMenuItem miPrint;
		private System.Windows.Forms.ToolStripMenuItem mImport;
		private System.Windows.Forms.ToolStripMenuItem miImpGedcom;
		private System.Windows.Forms.ToolStripMenuItem mExport;
		private System.Windows.Forms.ToolStripMenuItem miExpGedcom;
		private System.Windows.Forms.ToolStripMenuItem miExpHtml;
		private System.Windows.Forms.ToolStripMenuItem miExpImage;
		private System.Windows.Forms.ToolStripMenuItem miExpSvg;
		private System.Windows.Forms.ToolStripSeparator spr2;
		private System.Windows.Forms.ToolStripMenuItem miConfig;
		private System.Windows.Forms.ToolStripMenuItem miExit;
		private System.Windows.Forms.ToolStripMenuItem mEdit;
		internal System.Windows.Forms.ToolStripMenuItem miReDo;
		private System.Windows.Forms.ToolStripSeparator spr4;
		internal System.Windows.Forms.ToolStripMenuItem miUnDo;
		private System.Windows.Forms.ToolStripSeparator spr3;
		internal System.Windows.Forms.ToolStripMenuItem miCut;
		internal System.Windows.Forms.ToolStripMenuItem miCopy;
		internal System.Windows.Forms.ToolStripMenuItem miDel;
		private System.Windows.Forms.ToolStripSeparator spr5;
		private System.Windows.Forms.ToolStripMenuItem miSearch;
		private System.Windows.Forms.ToolStripSeparator spr6;
		private System.Windows.Forms.ToolStripMenuItem miEditHead;
		internal System.Windows.Forms.ToolStripMenuItem miNewFamFS;
		private System.Windows.Forms.ToolStripMenuItem miUserEdit;
		private System.Windows.Forms.ToolStripMenuItem mView;
		private System.Windows.Forms.ToolStripMenuItem miZoomFit;
		private System.Windows.Forms.ToolStripMenuItem miOneToOne;
		private System.Windows.Forms.ToolStripMenuItem miLupa;
		internal System.Windows.Forms.ToolStripMenuItem mAlign;
		private System.Windows.Forms.ToolStripMenuItem miAlignHor;
		private System.Windows.Forms.ToolStripMenuItem miAlignVer;
		internal System.Windows.Forms.ToolStripMenuItem mDistr;
		private System.Windows.Forms.ToolStripMenuItem miEqSpace;
		private System.Windows.Forms.ToolStripMenuItem miEqCent;
		internal System.Windows.Forms.ToolStripMenuItem miSwap;
		private System.Windows.Forms.ToolStripSeparator spr7;
		private System.Windows.Forms.ToolStripMenuItem miViewHead;
		private System.Windows.Forms.ToolStripMenuItem miPersList;
		private System.Windows.Forms.ToolStripMenuItem miFamList;
		private System.Windows.Forms.ToolStripMenuItem miRecords;
		private System.Windows.Forms.ToolStripMenuItem mTools;
		private System.Windows.Forms.ToolStripMenuItem miMedia;
		private System.Windows.Forms.ToolStripMenuItem mHelp;
		private System.Windows.Forms.ToolStripMenuItem miHelp;
		private System.Windows.Forms.ToolStripMenuItem miAbout;
		internal System.Windows.Forms.ContextMenuStrip mPop;
		internal System.Windows.Forms.ToolStripMenuItem mPopNew;
		internal System.Windows.Forms.ToolStripMenuItem mPopEdit;
		internal System.Windows.Forms.ToolStripMenuItem mPopInfo;
		internal System.Windows.Forms.ToolStripMenuItem mPopFams;
		internal System.Windows.Forms.ToolStripMenuItem mPopCut;
		internal System.Windows.Forms.ToolStripMenuItem mPopCopy;
		internal System.Windows.Forms.ToolStripMenuItem mPopPaste;
		internal System.Windows.Forms.ToolStripMenuItem mPopPed;
		internal System.Windows.Forms.MenuStrip mb;
		internal System.Windows.Forms.ToolStripMenuItem mPopToChilds;
		internal System.Windows.Forms.ToolStripMenuItem mPopToParents;
		internal System.Windows.Forms.ToolStripMenuItem miViewBack;
		internal System.Windows.Forms.ToolStripMenuItem miViewForw;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem miDeselect;
		private System.Windows.Forms.ToolStripMenuItem miEncDecrypt;
		private System.Windows.Forms.ToolStripMenuItem miExpHtml5;
		private System.Windows.Forms.ToolStripMenuItem miScaleUp;
		private System.Windows.Forms.ToolStripMenuItem miScaleDown;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		internal System.Windows.Forms.ToolStripMenuItem miTemplView;
		private System.Windows.Forms.ToolStripMenuItem miCheckTree;

		// constructor(^string[] args)
		public Relatives(string[] args) {
			this.Icon = Resources.RelIcon;
			U.EXEDIR = Application.StartupPath + "\\";
			Dictionary<string, string> prop = U.LOAD_DICT(U.APPDATADIR + "Relatives.ini");
			string pref_lang = null;
			if (prop.ContainsKey("lang")) pref_lang = prop["lang"];
			DirectoryInfo[] langDirs = null;
			bool noLangDirs = false;
			try {
				DirectoryInfo dir = new DirectoryInfo(U.EXEDIR + "lang");
				langDirs = dir.GetDirectories();
				// An empty lang folder counts as no languages.
				if (langDirs.Length == 0) noLangDirs = true;
			} catch (IOException) {
				// A missing lang folder throws DirectoryNotFoundException, which is an
				// IOException.
				noLangDirs = true;
			}
			if (!noLangDirs) {
				List<string> ls = new List<string>();
				foreach (DirectoryInfo di in langDirs) {
					ls.Add(di.Name);
				}
				// The language folder is chosen in this order: the one named in the ini, then the
				// two-letter code of the installed UI culture, then "en". If none of these exists,
				// startup fails just as if there were no language folders.
				if (ls.Contains(pref_lang)) {
					// set preferred language
					U.LANG = pref_lang;
				} else {
					string sysLang = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
					if (ls.Contains(sysLang)) {
						// set system language
						U.LANG = sysLang;
					} else if (ls.Contains("en")) {
						// set English
						U.LANG = "en";
					} else {
						noLangDirs = true; //set as if no languages at all
					}
				}
			}
			if (noLangDirs) { // no language dirs, not a single one
				MessageBox.Show(Resources.NoLangDirs, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				// Exit code 1; nothing else has been set up yet.
				Environment.Exit(1);
			}
			// The UI culture is set before InitializeComponent, so ApplyResources and the
			// Resources strings resolve to the chosen language.
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(U.LANG);
			try {
				if (prop.ContainsKey("undo_lev")) // set undo level
					U.UNDO_LEV = Convert.ToInt32(prop["undo_lev"]);
			} catch {} // cause undoLev is 16
			// Clamped to 4..32 and then rounded down to a multiple of 4. For example, 18 becomes
			// 16, 3 becomes 4, and 40 becomes 32.
			if (U.UNDO_LEV > 32) U.UNDO_LEV = 32;
			else if (U.UNDO_LEV < 4) U.UNDO_LEV = 4;
			else U.UNDO_LEV = U.UNDO_LEV / 4 * 4;
			try {
				if (prop.ContainsKey("bgcolor")) //set background color
					U.BG_CLR = U.COLOR(prop["bgcolor"]);
			} catch {} // cause BROWN is default
			try {
				if (prop.ContainsKey("chan_stamp")) //set stamp policy
					U.CHAN_STAMP = Convert.ToInt32(prop["chan_stamp"]);
			} catch {} // cause no change stamp is default
			// The stamp policy is kept within 0..2.
			if (U.CHAN_STAMP > 2)
				U.CHAN_STAMP = 2;
			else if (U.CHAN_STAMP < 0)
				U.CHAN_STAMP = 0;
			if (prop.ContainsKey("open_last")) { //open last file or none
				// Any value other than "yes", ignoring case, turns opening the last file off.
				U.OPEN_LAST = prop["open_last"].ToLower() == "yes";
			}
			reff = new Dictionary<string, int>(); //reference priority: 1-Header  2-Person  4-Family  8-Record
			// SUBN is referred to only from the header.
			reff.Add("SUBN", 1);
			// FAM is referred to only from persons.
			reff.Add("FAM", 2);
			// 6 = 2 + 4: persons and families refer to INDI.
			reff.Add("INDI", 6);
			// 14 means everything but the header.
			reff.Add("NOTE", 8+4+2);
			// 15 means all four collections, header included.
			reff.Add("SUBM", 8+4+2+1);
			// 8 means only shared records.
			reff.Add("REPO", 8);
			reff.Add("SOUR", 8+4+2);

			// QuickSearch is added after InitializeComponent, because mb is created there.
			InitializeComponent();
			QuickSearch qs = new QuickSearch(this);
			qs.Alignment = ToolStripItemAlignment.Right;
			mb.Items.Add(qs);

			//setting up recent files list
			StreamReader dis = null;
			// Each line is "path|sX|sY|k", the format written in OnFormClosing, with the most
			// recent file first. A line holding only a path gets no view state. The first parse
			// error ends loading and keeps the entries read so far.
			try {
				dis = new StreamReader(U.APPDATADIR + "Recent.txt");
				char[] sep = {'|'};
				string line = dis.ReadLine();
				while (line != null) {
					line = line.Trim();
					if (line.Length != 0) {
						string[] s = line.Split(sep);
						ToolStripMenuItem mnu = new ToolStripMenuItem(s[0]);
						mnu.Name = s[0];
						if (s.Length > 1) mnu.Tag = new ViewState(Convert.ToSingle(s[1]),Convert.ToSingle(s[2]),Convert.ToSingle(s[3]));
						mnu.Click += new EventHandler(this.menuFileClicked);
						mRecent.DropDownItems.Add(mnu);
					}
					line = dis.ReadLine();
				}
			} catch {} finally {
				if (dis != null) dis.Close();
			}

			fams = new Dictionary<string, Family>();
			pers = new Dictionary<string, Person>();
			records = new Dictionary<string, Record>();
			// The undo depth is taken only after it has been clamped above.
			undoredo = new UndoRedo(this, U.UNDO_LEV);
			try {
				// The templates are read from vals.bin, then subs.bin, then temps.bin, since each
				// later file refers to entries of the earlier ones by name. A failure here exits
				// with code 0.
				fillStdTemplsBin(U.EXEDIR + "lang\\" + U.LANG);
			} catch (Exception e) {
				MessageBox.Show(string.Format(Resources.TemplFileErr, e.Message),
						Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Environment.Exit(0);
			}
			//creating the canvas
			tc = new TreeCanvas(this);
			Rectangle r = this.ClientRectangle;
			int h = mb.Height;
			// The canvas fills the client area below the menu bar and keeps doing so through its
			// anchors.
			tc.SetBounds(0, h, r.Width, r.Height - h);
			tc.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(tc);
			// getReady enables it once a tree is loaded or created.
			tc.Enabled = false; //first we need a file to draw tree

			Text = Resources.Relatives + " LIGHT";
			// PreFilterMessage takes every wheel message on this thread and resends it to the
			// window under the pointer. The wheel therefore acts on the window under the pointer,
			// not on the focused one.
			Application.AddMessageFilter(this);
			recEdit = new RecEditor(this);
			persList = new PersonList(this);
			famList = new FamilyList(this);
			infoFrame = new InfoFrame(this);
			// Opening waits until the form is shown, so the canvas has its final size and message
			// boxes have a visible owner. A command-line path or URL comes before the open_last
			// setting.
			this.Shown += (s, e) =>{
				if (args.Length != 0) open(args[0], null);
				else if (U.OPEN_LAST && mRecent.DropDownItems.Count > 0) open(mRecent.DropDownItems[0].Name, (ViewState) mRecent.DropDownItems[0].Tag);
			};
		}

		// func overrideKeyDown(ke: KeyEventArgs)
		protected override void OnKeyDown(KeyEventArgs ke) {
			// if tc.sel.Count gt 0 && ke.KeyValue = 32 // SPACE: clear all selection
			if (tc.sel.Count > 0 && ke.KeyValue == 32) { // SPACE: clear all selection
				// tc.clearSel()
				tc.clearSel();
				// checkSel()
				checkSel();
				// tc.Invalidate()
				tc.Invalidate();
			}
		}

		// func PreFilterMessage(^ref m: Message): bool implements IMessageFilter
		public bool PreFilterMessage(ref Message m) {
			// if m.Msg = U.WM_MOUSEWHEEL
			if (m.Msg == U.WM_MOUSEWHEEL) {
				// POS.X = m.LParam.ToInt32 & 0xFFFF
				POS.X = m.LParam.ToInt32() & 0xFFFF;
				// POS.Y = m.LParam.ToInt32 >> 16
				POS.Y = m.LParam.ToInt32() >> 16;
				// U.SendMessage(U.WindowFromPoint(POS), m.Msg, m.WParam, m.LParam)
				U.SendMessage(U.WindowFromPoint(POS), m.Msg, m.WParam, m.LParam);
				// -> bool true
				return true;
			}
			// -> bool false
			return false;
		}

		// func overrideClosed(e: FormClosedEventArgs)
		protected override void OnFormClosed(FormClosedEventArgs e) {
			// call
			base.OnFormClosed(e);
			// Application.Exit
			Application.Exit();
		}

		// func overrideClosing(e: FormClosingEventArgs)
		protected override void OnFormClosing(FormClosingEventArgs e) {
			// if checkSaved
			if (checkSaved()) {
				// The recent list is written only once closing goes ahead; cancelling the save
				// prompt also cancels closing.
				StreamWriter dout = null;
				// try
				try {
					// dout = new StreamWriter(U.APPDATADIR + "Recent.txt")
					dout = new StreamWriter(U.APPDATADIR + "Recent.txt");
					int num = mRecent.DropDownItems.Count;
					//saving list of recent files
					// for i in 0 until num: .Count
					for (int i = 0; i < num; i++) {
						// Entry 0 is the tree currently open, so its view is taken from the canvas
						// and not from the stored Tag.
						ToolStripDropDownItem mnu = (ToolStripDropDownItem) mRecent.DropDownItems[i];
						// var vs = if(i == 0) ViewState(tc.sX, tc.sY, tc.k) else mnu.Tag as ViewState
						ViewState vs =i == 0?new ViewState(tc.sX,tc.sY,tc.k):(ViewState) mnu.Tag;
						// Floats are written in the current culture's format, the same format
						// Convert.ToSingle reads at startup.
						dout.WriteLine(mnu.Name + "|" + vs.sX + "|" + vs.sY + "|" + vs.k);
					}
				} catch {} finally {
					// if dout != null: dout.Dispose
					if (dout != null) dout.Dispose();
				}
				// if FileLoader.cash != null
				if (FileLoader.cash != null) {
					// for value file in FileLoader.cash.Values
					foreach (FileInfo file in FileLoader.cash.Values) {
						// try File.Delete(file.FullName)
						try {File.Delete(file.FullName);} catch {}
					}
				}
				// if PhotoFrame.netImages != null
				if (PhotoFrame.netImages != null) {
					// for value file in PhotoFrame.netImages.Values
					foreach (String file in PhotoFrame.netImages.Values) {
						// try File.Delete(file)
						try {File.Delete(file);} catch {}
					}
				}
			} else {
				// e.Cancel = true
				e.Cancel = true;
			}
		}

		// static proc fillStdTemplsBin(dir: string)
		internal static void fillStdTemplsBin(string dir) {
			// subs: Dictionary<string, RecTemplate[]>
			Dictionary<string, RecTemplate[]> subs = new Dictionary<string, RecTemplate[]>();
			// vals: Dictionary<string, string[]>
			Dictionary<string, string[]> vals = new Dictionary<string, string[]>();
			// var dis: MBinaryReader = null
			MBinaryReader dis = null;
			// try
			try {
				// dis = MBinaryReader(FileStream(dir + "\\vals.bin", FileMode.Open, FileAccess.Read))
				dis = new MBinaryReader(new FileStream(dir + "\\vals.bin", FileMode.Open, FileAccess.Read));
				// var num = int(dis.ReadByte)
				int num = dis.ReadByte();
				// for i in 0 until num: .Count
				for (int i = 0; i < num; i++) {
					// name = dis.ReadASCII
					string name = dis.ReadASCII();
					// ll = dis.ReadByte
					int ll = dis.ReadByte();
					// arr: string[ll]
					string[] arr = new string[ll];
					// for k in 0 until ll: .Count
					for (int k = 0; k < ll; k++) arr[k] = dis.ReadJavaUTF();
					// vals.Add(name, arr)
					vals.Add(name, arr);
				}
				// dis.Close
				dis.Close();

				// dis = MBinaryReader(FileStream(dir + "\\subs.bin", FileMode.Open, FileAccess.Read))
				dis = new MBinaryReader(new FileStream(dir + "\\subs.bin", FileMode.Open, FileAccess.Read));
				// num = int(dis.ReadByte)
				num = dis.ReadByte();
				// for i in 0 until num: .Count
				for (int i = 0; i < num; i++) {
					// name = dis.ReadASCII
					string name = dis.ReadASCII();
					// ll = dis.ReadByte
					int ll = dis.ReadByte();
					// arr: RecTemplate[ll]
					RecTemplate[] arr = new RecTemplate[ll];
					// for k in 0 until ll: .Count
					for (int k = 0; k < ll; k++) arr[k] = readTemp(dis, subs, vals);
					// subs.Add(name, arr)
					subs.Add(name, arr);
				}
				// dis.Close
				dis.Close();

				// stdtempls = Dictionary<string, RecTemplate>
				stdtempls = new Dictionary<string, RecTemplate>();
				// dis = MBinaryReader(FileStream(dir + "\\temps.bin", FileMode.Open, FileAccess.Read))
				dis = new MBinaryReader(new FileStream(dir + "\\temps.bin", FileMode.Open, FileAccess.Read));
				// num = int(dis.ReadByte)
				num = dis.ReadByte();
				// for i in 0 until num: .Count
				for (int i = 0; i < num; i++) {
					// rt = readTemp(dis, subs, vals)
					RecTemplate rt = readTemp(dis, subs, vals);
					// stdtempls.Add(rt.tag, rt)
					stdtempls.Add(rt.tag, rt);
				}

				// tmplChgd = false
				tmplChgd = false;
			// finally
			} finally {
				// if dis != null: dis.Close
				if (dis != null) dis.Close();
			}
		}

		// func addUserTemplsFromGedSchema(schema: List<string>)
		private void addUserTemplsFromGedSchema(List<string> schema) {
			// var stack = Stack<SchemaTemp>
			Stack<SchemaTemp> stack = new Stack<SchemaTemp>();
			// var added = List<RecTemplate>
			List<RecTemplate> added = new List<RecTemplate>();
			// var lev: int
			int lev;
			// var tag, extag: string
			string tag, extag;
			// var pv = -1
			int pv = -1;
			// for line in schema
			foreach (string line in schema) {
				// n1 = line.IndexOf(' ')
				int n1 = line.IndexOf(' ');
				// if n1 < 1: throw Exception(line)
				if (n1 < 1) throw new Exception(line);
				// try lev = Convert.ToInt32(line.Substring(0, n1))
				try {
					// A level that is not a number is reported with the whole schema line as the
					// message.
					lev = Convert.ToInt32(line.Substring(0, n1));
				} catch (FormatException) {
					throw new Exception(line);
				}
				// n2 = line.IndexOf(' ', n1 + 1)
				int n2 = line.IndexOf(' ', n1 + 1);
				// if n2 < 0
				if (n2 < 0) {
					// tag = line.Substring(n1 + 1)
					tag = line.Substring(n1 + 1);
					// extag = null
					extag = null;
				// else
				} else {
					// tag = line.Substring(n1 + 1, n2 - (n1 + 1))
					tag = line.Substring(n1 + 1, n2 - (n1 + 1));
					// extag = line.Substring(n2 + 1)
					extag = line.Substring(n2 + 1);
				}
				// if lev = 2 // new top
				if (lev == 2) {
					// var rt: RecTemplate = null
					RecTemplate rt = null;
					// if not stdtempls.ContainsKey(tag)
					if (!stdtempls.ContainsKey(tag)) {
						// rt = RecTemplate(tag)
						rt = new RecTemplate(tag);
						// rt.user = true
						rt.user = true;
						// rt.type = -1
						rt.type = -1; // no type yet
						// rt.len = -1
						rt.len = -1; // to say this is unknown yet for this tag
						// rt.max = -1
						rt.max = -1; // same as above
						// rt.min = -1
						rt.min = -1; // same as above
						// added.Add(rt)
						added.Add(rt);
						// stdtempls.Add(tag, rt)
						stdtempls.Add(tag, rt);
					// else
					} else {
						// rt = stdtempls[tag]
						rt = stdtempls[tag];
					}
					// stack.Push(SchemaTemp(2, rt))
					stack.Push(new SchemaTemp(2, rt));
					// pv = 2
					pv = 2;
				// else if lev >= pv
				} else if (lev >= pv) {
					// if U.SCHEMA_TAGS.Contains(tag) or tag.Equals("CONT") or tag.Equals("CONC")
					if (U.SCHEMA_TAGS.Contains(tag) || tag.Equals("CONT") || tag.Equals("CONC")) {
						// stack.Peek.addField(tag, extag)
						stack.Peek().addField(tag, extag);
					// else
					} else {
						// var nt = stack.Peek.addSubtempl(tag)
						RecTemplate nt = stack.Peek().addSubtempl(tag);
						// if nt.user: added.Add(nt)
						if (nt.user) added.Add(nt);
						// stack.Push(SchemaTemp(lev, nt))
						stack.Push(new SchemaTemp(lev, nt));
					}
					// pv = lev
					pv = lev;
				// else
				} else {
					// var st: SchemaTemp
					SchemaTemp st;
					// while (st = stack.Pop()).lev >= lev
					while ((st = stack.Pop()).lev >= lev) {}
					// if U.SCHEMA_TAGS.Contains(tag) or tag.Equals("CONT") or tag.Equals("CONC")
					if (U.SCHEMA_TAGS.Contains(tag) || tag.Equals("CONT") || tag.Equals("CONC")) {
						// st.addField(tag, extag)
						st.addField(tag, extag);
						// stack.Push(st)
						stack.Push(st);
					// else
					} else {
						// var nt = st.addSubtempl(tag)
						RecTemplate nt = st.addSubtempl(tag);
						// if nt.user: added.Add(nt)
						if (nt.user) added.Add(nt);
						// stack.Push(st)
						stack.Push(st);
						// stack.Push(SchemaTemp(lev, nt))
						stack.Push(new SchemaTemp(lev, nt));
					}
					// pv = lev
					pv = lev;
				}
			}
			// for at in added
			foreach (RecTemplate at in added) {
				// if at.type = -1
				if (at.type == -1) {
					// at.type = 2
					at.type = 2;
					// at.len = int.MaxValue
					at.len = int.MaxValue;
					// at.max = 65535
					at.max = 65535;
				}
				// if at.min = -1 -> at.min = 0
				if (at.min == -1) at.min = 0;
				// if at.max = -1 -> at.max = 65535
				if (at.max == -1) at.max = 65535;
				// if at.len = -1
				if (at.len == -1) {
					// switch at.type
					switch (at.type) {
					// case 0: at.len = 0 // no value
					case 0: at.len = 0; break;
					// case 1,4: at.len = 248 // text dict, variants
					case 1:
					case 4: at.len = 248; break;
					// case 2: at.len = int.MaxValue // parag
					case 2: at.len = int.MaxValue; break;
					// case 3: at.len = 22 // reference to rest of the tree node
					case 3: at.len = 22; break;
					// case 5: at.len = if(at.val = null) 0 else at.val.Length // available
					case 5: at.len = at.val == null ? 0 : at.val.Length;  break;
					}
				}
				// if at.def = null -> at.def = at.tag
				if (at.def == null) at.def = at.tag;
				// if at.comment = null: at.comment = comm1
				if (at.comment == null) at.comment = comm1;
				// if at.help = null
				if (at.help == null) {
					// switch at.type
					switch (at.type) {
					// case 0: at.help = hlp1
					case 0: at.help = hlp1; break;
					// case 1: at.help = hlp2
					case 1: at.help = hlp2; break;
					// case 2: at.help = hlp3
					case 2: at.help = hlp3; break;
					// case 3: at.help = hlp4 + if(at.val = null) "???" else at.val[0] + hlp4_
					case 3: at.help = hlp4 + (at.val == null ? "???" : at.val[0]) + hlp4_; break;
					// case 4: at.help = hlp5
					case 4: at.help = hlp5; break;
					// case 5: at.help = hlp6
					case 5: at.help = hlp6; break;
					}
				}
			}
		}

		/// <summary>
		/// These texts are not localized. They are used only when a user tag from a GEDCOM SCHEMA
		/// supplies no comment or help.
		/// </summary>
		private const string comm1 = "User defined tag.";
		private const string hlp1 = "This user defined tag has no value.";
		private const string hlp2 = "This user defined tag has string value.";
		private const string hlp3 = "This user defined tag has text value.";
		/// <summary>
		/// The referenced tag goes between hlp4 and hlp4_. For example, a reference to INDI reads
		/// "...record of INDI tag."
		/// </summary>
		private const string hlp4 = "This user defined tag has type of reference to a record of ";
		private const string hlp4_ = " tag.";
		/// <summary>
		/// Type 4 shows the same text as type 1.
		/// </summary>
		private const string hlp5 = "This user defined tag has string value.";
		private const string hlp6 = "This user defined tag has multiple choice of values.";

		// func readTemp(dis: MBinaryReader, subs, vals: Dictionary<string, X[]>): RecTemplate
		private static RecTemplate readTemp(
				MBinaryReader dis, Dictionary<string, RecTemplate[]> subs, Dictionary<string, string[]> vals) {
			// var rt = RecTemplate(dis.ReadASCII)
			RecTemplate rt = new RecTemplate(dis.ReadASCII());
			// rt.min = int(dis.ReadSByte)
			rt.min = dis.ReadSByte();
			// rt.max = int(dis.ReadUInt16LE)
			rt.max = dis.ReadUInt16LE();
			// rt.type = int(dis.ReadSByte)
			rt.type = dis.ReadSByte();
			// rt.len = dis.ReadByte: if rt.len = 255 -> rt.len = int.MaxValue
			rt.len = dis.ReadByte(); if (rt.len == 255) rt.len = int.MaxValue;
			// rt.edit = int(dis.ReadSByte)
			rt.edit = dis.ReadSByte();
			// rt.def = dis.ReadJavaUTF
			rt.def = dis.ReadJavaUTF();
			// rt.comment = dis.ReadJavaUTF
			rt.comment = dis.ReadJavaUTF();
			// rt.help = dis.ReadJavaUTF
			rt.help = dis.ReadJavaUTF();
			// rt.rfr = dis.ReadASCII
			rt.rfr = dis.ReadASCII();
			// var ttr = int(dis.ReadSByte)
			int ttr = dis.ReadSByte();
			// if ttr = 1 -> rt.val = vals[dis.ReadASCII]
			if (ttr == 1) rt.val = vals[dis.ReadASCII()];
			// else if ttr = 2 -> rt.rts = subs[dis.ReadASCII]
			else if (ttr == 2) rt.rts = subs[dis.ReadASCII()];
			// var ll = dis.ReadByte
			int ll = dis.ReadByte();
			// if ll > 0
			if (ll > 0) {
				// lo = if(rt.val = null) 0 else rt.val.Length // old length
				int lo = rt.val == null ? 0 : rt.val.Length;
				// if lo = 0 -> rt.val = new string[ll]
				if (lo == 0) rt.val = new string[ll];
				// else
				else {
					// ll = lo + ll // new length
					ll = lo + ll;
					// var n = new string[ll]
					string[] n = new string[ll];
					// Array.Copy(rt.val, 0, n, 0, lo)
					Array.Copy(rt.val, 0, n, 0, lo);
					// rt.val = n
					rt.val = n;
				}
				// for k in lo until ll: .Count // read new variants
				for (int k = lo; k < ll; k++) rt.val[k] = dis.ReadJavaUTF();
			}
			// ll = dis.ReadUInt16LE
			ll = dis.ReadUInt16LE();
			// if ll > 0
			if (ll > 0) {
				// lo = if(rt.rts = null) 0 else rt.rts.Length //old length
				int lo = rt.rts == null ? 0 : rt.rts.Length;
				// if lo = 0 -> rt.rts = RecTemplate[ll]
				if (lo == 0) rt.rts = new RecTemplate[ll];
				// else
				else {
					// ll = lo + ll // new length
					ll = lo + ll;
					// var n: RecTemplate[ll]
					RecTemplate[] n = new RecTemplate[ll];
					// Array.Copy(rt.rts, 0, n, 0, lo)
					Array.Copy(rt.rts, 0, n, 0, lo);
					// rt.rts = n
					rt.rts = n;
				}
				// for k in lo until ll: .Count // read new subtempls
				for (int k = lo; k < ll; k++) rt.rts[k] = readTemp(dis, subs, vals);
			}
			// if rt.rts != null
			if (rt.rts != null) {
				// for k in 0 until rt.rts.Length // set their indecies
				for (int k = 0, ln = rt.rts.Length; k < ln; k++) rt.rts[k].pos = k;
			}
			// -> rt
			return rt;
		}

		// func menuFileClicked(mnu, ^e): object
		private void menuFileClicked(Object mnu, EventArgs e) {
			// if mnu == miOpen
			if (mnu == miOpen) {
				// if checkSaved: OpenDialog
				if (checkSaved()) new OpenDialog(this);
			// else if mnu == miNew
			} else if (mnu == miNew) {
				// if checkSaved: createNewFile
				if (checkSaved()) createNewFile();
			// else if mnu == miSave
			} else if (mnu == miSave) {
				// if filePath == null or not ".rel".Equals(fileExt): saveFileAs
				if (filePath == null || !".rel".Equals(fileExt)) saveFileAs();
				// else: saveFile(filePath)
				else saveFile(filePath);
			// else if mnu == miSaveAs: saveFileAs
			} else if (mnu == miSaveAs)
				saveFileAs();
			// else if mnu == miSaveSel: saveSelected
			else if (mnu == miSaveSel)
				saveSelected();
			// else if mnu == miImpGedcom: if checkSaved: ImpGedDialog
			else if (mnu == miImpGedcom) {
				// No file path and no stored view are passed.
				if (checkSaved()) new ImpGedDialog(this, null, null);
			// else if mnu == miExpGedcom: if pers.Count = 0: MessageBox.Show(..NoPersInTree, NothToExp) else: ExpGedDialog
			} else if (mnu == miExpGedcom) {
				// Persons are required; a tree holding only families or records counts as empty.
				if (pers.Count == 0)
					MessageBox.Show(this, Resources.NoPersInTree, Resources.NothToExp);
				else
					new ExpGedDialog(this, null);
			// else if mnu == miExpHtml: if pers.Count = 0: MessageBox.Show(..NoPersInTree, NothToExp) else: ExportHtml
			} else if (mnu == miExpHtml) {
				if (pers.Count == 0)
					MessageBox.Show(this, Resources.NoPersInTree, Resources.NothToExp);
				else
					new ExportHtml(this);
			// else if mnu == miExpImage: MessageBox.Show(..OnlyInFullVer, ..Info) with help topic "menuFileExpImage.htm"
			} else if (mnu == miExpImage) {
				// A notice only. Its Help button opens this topic in the help file of the current
				// language.
				MessageBox.Show(this, Resources.OnlyInFullVer, Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information,
					MessageBoxDefaultButton.Button1, 0, "lang\\" + U.LANG + "\\help.chm", HelpNavigator.Topic, "menuFileExpImage.htm");
			// else if mnu == miExpSvg: MessageBox.Show(..OnlyInFullVer, ..Info) with help topic "menuFileExpSVG.htm"
			} else if (mnu == miExpSvg) {
				MessageBox.Show(this, Resources.OnlyInFullVer, Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information,
					MessageBoxDefaultButton.Button1, 0, "lang\\" + U.LANG + "\\help.chm", HelpNavigator.Topic, "menuFileExpSVG.htm");
			// else if mnu == miExit: closeThis
			} else if (mnu == miExit) {
				// Close goes through OnFormClosing, which asks to save unsaved changes and can
				// cancel.
				this.Close();
			// else if mnu == miConfig: ConfigEdit
			} else if (mnu == miConfig) {
				new ConfigEdit(this);
			// else if mnu == miPrint
			} else if (mnu == miPrint) {
				// if pers.Count = 0: MessageBox.Show(..NoPersInTree, NothToPrint)
				if (pers.Count == 0)
					MessageBox.Show(this, Resources.NoPersInTree, Resources.NothToPrint);
				// else
				else {
					// try
					try {
						// castes <- PrinterSettings.InstalledPrinters
						PrinterSettings.StringCollection castes = PrinterSettings.InstalledPrinters;
						// PrintDialog(this, castes)
						new PrintDialog(this, castes);
					// <<Win32Exception>> catch ex
					} catch (Win32Exception ex) {
						// MessageBox.Show(this, ex.Message, ..Error)
						MessageBox.Show(this, ex.Message, Resources.Error);
					}
				}
			// else if checkSaved
			} else if (checkSaved()) {
				// save tree origin
				((ToolStripMenuItem) mRecent.DropDownItems[0]).Tag = new ViewState(tc.sX, tc.sY, tc.k);
				// Any sender not matched above is a recent-file entry. The current view is stored
				// into entry 0, the file still open, so reopening it later restores that view.
				open(((ToolStripMenuItem) mnu).Name, (ViewState) ((ToolStripMenuItem) mnu).Tag);
			}
		}

		// func menuEditClicked(mnu, ^e): object
		private void menuEditClicked(Object mnu, EventArgs e) {
			// if mnu == miDeselect
			if (mnu == miDeselect) {
				// tc.clearSel()
				tc.clearSel();
				// checkSel()
				checkSel();
				// tc.Invalidate()
				tc.Invalidate();
			// else if mnu == miUnDo: undoredo.undo
			} else if (mnu == miUnDo) {
				undoredo.undo();
			// else if mnu == miReDo: undoredo.redo
			} else if (mnu == miReDo) {
				undoredo.redo();
			// else if mnu == miDel
			} else if (mnu == miDel) {
				// if tc.sel.Count = 0 -> return
				if (tc.sel.Count == 0) return;
				// tc.DownKey(DELETE)
				tc.DownKey((int) Keys.Delete);
			}
			// if mnu == miNewFamFS
			if (mnu == miNewFamFS) {
				// var fam: string = null
				string fam = null;
				// var fmSets = List<Record[]>
				List<Record[]> fmSets = new List<Record[]>();
				// for p in tc.sel
				foreach (Person p in tc.sel) {
					// famsRecs = p.getAll("FAMS")
					Record[] famsRecs = p.getAll("FAMS");
					// famcRecs = p.getAll("FAMC")
					Record[] famcRecs = p.getAll("FAMC");
					// var fmset = unite(famsRecs, famcRecs)
					Record[] fmset = unite(famsRecs, famcRecs);
					// if fmset != null: fmSets.Add(fmset) else break
					if (fmset != null) fmSets.Add(fmset); else break;
				}
				// if fmSets.Count = tc.sel.Count // all of selected has family links
				if (fmSets.Count == tc.sel.Count) {
					// counter = Dictionary<string, int>
					Dictionary<string, int> counter = new Dictionary<string, int>();
					// for fmset in fmSets
					foreach (Record[] fmset in fmSets) {
						// for r in fmset
						foreach (Record r in fmset) {
							// if counter.ContainsKey(r.rfr) -> counter[r.rfr]++
							if (counter.ContainsKey(r.rfr)) counter[r.rfr]++;
							// else counter[r.rfr] = 1
							else counter.Add(r.rfr,1);
						}
					}
					// for k in counter: .Keys // counts for each family
					foreach (string k in counter.Keys) {
						// if counter[k] = fmSets.Count
						if (counter[k] == fmSets.Count) {
							// fam = k
							fam = k;
							// Takes the first family that is counted once for every selected
							// person through that person's FAMS or FAMC links.
							break;
						}
					}
					// if fam != null // found family id
					if (fam != null) {
						// if fams[fam].getMembers(pers).Count = tc.sel.Count // exactly all
						if (fams[fam].getMembers(pers).Count == tc.sel.Count) {
							// MessageBox.Show(this, ..SelWholeFam, ..Warning)
							MessageBox.Show(this, Resources.SelWholeFam, Resources.Warning);
							// -> return
							return;
						// else
						} else if (MessageBox.Show(this, Resources.SelPartFam, Resources.Warning, MessageBoxButtons.YesNo) != DialogResult.Yes) {
							// -> return
							return;
						}
					}
				}
				// recEdit.show(null, true)
				recEdit.show((Family) null, true);
				// if pedigree != null && not pedigree.IsDisposed: pedigree.refresh
				if (pedigree != null && !pedigree.IsDisposed) pedigree.refresh();

			// else if mnu == miCut || mnu == miCopy
			} else if (mnu == miCut || mnu == miCopy) {
				// if tc.sel.Count > 0
				if (tc.sel.Count > 0) {
					// Clipboard.SetData("Relatives", FullSelection(this, tc.sel).getData)
					Clipboard.SetData("Relatives", new FullSelection(this, tc.sel).getData());
					// if mnu == miCut: deleteSel(false)
					if (mnu == miCut) deleteSel(false);
				}
			// else if mnu == miSearch
			} else if (mnu == miSearch) {
				// if searchDlg == null || searchDlg.IsDisposed: searchDlg = SearchDlg(this)
				if (searchDlg == null || searchDlg.IsDisposed) searchDlg = new SearchDlg(this);
				// else if searchDlg.WindowState = FormWindowState.Minimized: searchDlg.WindowState = FormWindowState.Normal
				else if (searchDlg.WindowState == FormWindowState.Minimized) searchDlg.WindowState = FormWindowState.Normal;
			// else if mnu == miEditHead: if head != null: recEdit.show(head)
			} else if (mnu == miEditHead) {
				// head stays null until a tree is loaded or created.
				if (head != null) recEdit.show(head);
			// else if mnu == miUserEdit
			} else if (mnu == miUserEdit) {
				// MessageBox.Show(this, ..OnlyInFullVer, ..Info, OK, Information, Button1, 0, "help.chm", Topic, "menuEditUserTags.htm")
				MessageBox.Show(this, Resources.OnlyInFullVer, Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information,
					MessageBoxDefaultButton.Button1, 0, "lang\\" + U.LANG + "\\help.chm", HelpNavigator.Topic, "menuEditUserTags.htm");
			}
		}

		// func unite(r1, r2: Record[]): Record[]
		Record[] unite(Record[] r1, Record[] r2) {
			// if r1 == null -> return r2
			if (r1 == null) return r2;
			// else if r2 == null -> return r1
			if (r2 == null) return r1;
			// var l1 = r1.Length
			int l1 = r1.Length;
			// var l2 = r2.Length
			int l2 = r2.Length;
			// var n = Record[l1 + l2]
			Record[] n = new Record[l1 + l2];
			// Array.Copy(r1, n, l1)
			Array.Copy(r1, n, l1);
			// Array.Copy(r2, 0, n, l1, l2)
			Array.Copy(r2, 0, n, l1, l2);
			// -> n
			return n; // will recount duplicates
		}

		// func menuViewClicked(mnu, ^e): object
		private void menuViewClicked(Object mnu, EventArgs e) {
			// if mnu == miViewBack: tc.ViewBack
			if (mnu == miViewBack) tc.ViewBack();
			// else if mnu == miViewForw: tc.ViewForw
			else if (mnu == miViewForw) tc.ViewForw();
			// else if mnu == miPersList: persList.show(null, null)
			else if (mnu == miPersList) persList.show(null, null);
			// else if mnu == miFamList: famList.show(null, null)
			else if (mnu == miFamList) famList.show(null, null);
			// else if mnu == miOneToOne
			else if (mnu == miOneToOne) {
				// sx = int(tc.xMax * tc.k)
				// xc = tc.Width / 2
				// sy = int(tc.yMax * tc.k)
				// yc = tc.Height / 2
				// tc.zoomPoint(1 / tc.k, (if(sx < xc) sx else tc.Width) / 2, (if(sy < yc) sy else tc.Height) / 2)
				int sx = (int) (tc.xMax * tc.k);
				int xc = tc.Width / 2;
				int sy = (int) (tc.yMax * tc.k);
				int yc = tc.Height / 2;
				// Zooming by 1/k brings the scale back to 1. If the scaled tree is narrower than
				// half the canvas, the pivot is the middle of the tree's scaled extent; otherwise
				// it is the middle of the canvas. For example, k 0.5, xMax 600 and Width 1000 give
				// sx 300 < 500, so the pivot x is 150. The same rule applies vertically.
				tc.zoomPoint(1f / tc.k, (sx < xc ? sx : tc.Width) / 2, (sy < yc ? sy : tc.Height) / 2);
				tc.saveView();
			// else if mnu == miZoomFit
			} else if (mnu == miZoomFit) {
				//if pers.Count > 0: tc.zoomRect(tc.xMin - 50, tc.yMin - 50, tc.xMax + 50, tc.yMax + 50)
				if (pers.Count != 0) tc.zoomRect(tc.xMin - 50, tc.yMin - 50, tc.xMax + 50, tc.yMax + 50);
			// else if mnu == miScaleUp
			} else if (mnu == miScaleUp) {
				// The factor is √2, so two steps double the scale. The zoom-out factor below is
				// 1/√2, so one step in and one step out return to the same scale.
				tc.zoomPoint(1.4142135623731f, Size.Width / 2, Size.Height / 2);
				tc.saveView();
			// else if mnu == miScaleDown
			} else if (mnu == miScaleDown) {
				tc.zoomPoint(0.707106781186548f, Size.Width / 2, Size.Height / 2);
				tc.saveView();
			// else if mnu == miDel: deleteSel(true)
			} else if (mnu == miDel) {
				deleteSel(true);
			// else if mnu == miSwap
			} else if (mnu == miSwap) { //mirror swap
				//bnd = getBounds(tc.sel)
				int[] bnd = getBounds(tc.sel);
				//kx = bnd[1] + bnd[0] //dbl axis of symmetry
				int kx = bnd[1] + bnd[0]; //dbl axis of symmetry
				//for p in tc.sel
				foreach (Person p in tc.sel) {
					// Each position is stored before it changes, and complete() closes the batch,
					// so one undo restores the whole move.
					undoredo.add(0, p.copyPos());
					// kx is twice the selection's axis of symmetry (left bound plus right bound),
					// and h is how far this box's doubled center lies from it. Subtracting h
					// mirrors the box: x0 becomes kx - x1 and x1 becomes kx - x0. For example,
					// bounds 100..500 give kx 600, and a box 100..200 gets h = -300 and moves to
					// 400..500.
					int h = p.x1 + p.x0 - kx; //get difference
					p.x0 -= h;
					p.x1 -= h;
					p.xC -= h;
				}
				undoredo.complete();
				// Mirroring keeps every box inside the selection's own bounds, so the tree extents
				// do not change and calcSize is not needed here, unlike the align commands.
				treeChgd = true;
				tc.Invalidate();
			// else if mnu == miAlignHor
			} else if (mnu == miAlignHor) {
				// if tc.hitP == null || not tc.sel.Contains(tc.hitP) -> MessageBox.Show(this, ..AlignClick, ..AlignToWhom)
				if (tc.hitP == null || !tc.sel.Contains(tc.hitP)) {
					// The reference is the person hit last, and it must be part of the selection;
					// that person itself is not moved.
					MessageBox.Show(this, Resources.AlignClick, Resources.AlignToWhom);
					return;
				}
				Person pp = tc.hitP;
				foreach (Person p in tc.sel) {
					if (p != pp) {
						undoredo.add(0, p.copyPos());
						p.y0 = pp.y0;
						p.y1 = pp.y1;
					}
				}
				undoredo.complete();
				treeChgd = true;
				tc.calcSize();
				tc.Invalidate();
			// else if mnu == miAlignVer
			} else if (mnu == miAlignVer) {
				// if tc.hitP == null || not tc.sel.Contains(tc.hitP) -> MessageBox.Show(this, ..AlignClick, ..AlignToWhom)
				if (tc.hitP == null || !tc.sel.Contains(tc.hitP)) {
					MessageBox.Show(this, Resources.AlignClick, Resources.AlignToWhom);
					return;
				}
				Person pp = tc.hitP;
				foreach (Person p in tc.sel) {
					if (p != pp) {
						undoredo.add(0, p.copyPos());
						p.xC = pp.xC;
						// The half-width is rounded down, so an odd width shrinks by one. For
						// example, width 81 gives w 40 and a new width of 80 around the reference
						// center.
						int w = (p.x1 - p.x0) / 2;
						p.x0 = p.xC - w;
						p.x1 = p.xC + w;
					}
				}
				undoredo.complete();
				treeChgd = true;
				tc.calcSize();
				tc.Invalidate();
			// else if mnu == miEqSpace || mnu == miEqCent
			} else if (mnu == miEqSpace || mnu == miEqCent) {
				// var L = tc.sel.Count // 3 or more selected for it(validated)
				int L = tc.sel.Count;
				// if L < 3 -> return
				if (L < 3) return;
				// var a = tc.sel.ToArray
				Person[] a = tc.sel.ToArray();
				// Array.Sort(a, PersonCompare(by center x))
				Array.Sort(a, new PersonCompare(1));
				// if mnu == miEqSpace // equal space
				if (mnu == miEqSpace) {
					// var s = 0 // sum of xrange
					int s = 0;
					// for p in a: s += p.x1 - p.x0 // count it
					foreach (Person p in a) s += p.x1 - p.x0;
					// var d = (a[L-1].x1 - a[0].x0 - s) / (L - 1) // dx for equal space distributing
					int d = (a[L-1].x1 - a[0].x0 - s) / (L - 1);
					// for i in 1 until L-1
					for (int i = 1; i < L-1; i++) {
						// var x0 = a[i-1].x1 + d // new left x
						int x0 = a[i-1].x1 + d;
						// var xC = x0 + (a[i].x1 - a[i].x0) / 2 // new center for this x range
						int xC = x0 + (a[i].x1 - a[i].x0) / 2;
						// var x1 = x0 + a[i].x1 - a[i].x0 // new right x
						int x1 = x0 + a[i].x1 - a[i].x0;
						// Equal gaps: the two outer persons stay put, and the free space is the
						// span minus the sum of the widths, split into L - 1 gaps. For example,
						// boxes 0..100, 150..250 and 500..600 give s 300 and d (600 - 300) / 2 =
						// 150, so the middle box moves to 250..350. Integer rounding leaves any
						// remainder in the last gap.
						undoredo.add(0, a[i].copyPos());
						a[i].x0 = x0;
						a[i].xC = xC;
						a[i].x1 = x1;
					}
				// else // distribute by centers
				} else {
					// var q = (a[L-1].xC - a[0].xC) / (L - 1) // dx for equal space distributing between centers
					int q = (a[L-1].xC - a[0].xC) / (L - 1);
					// for i in 1 until L-1
					for (int i = 1; i < L-1; i++) {
						// var w = (a[i].x1 - a[i].x0) / 2 // x range
						int w = (a[i].x1 - a[i].x0) / 2;
						// Equal center steps: q is the distance between the outer centers divided
						// by L - 1. For example, centers 50, 200 and 550 give q 250, moving the
						// middle center to 300. Each center is placed from the already moved
						// previous one, so truncation collects in the last step.
						undoredo.add(0, a[i].copyPos());
						a[i].xC = a[i-1].xC + q; // new center
						a[i].x0 = a[i].xC - w;
						a[i].x1 = a[i].xC + w;
					}
				}
				undoredo.complete();
				treeChgd = true;
				tc.Invalidate();
			// else if mnu == miRecords
			} else if (mnu == miRecords) {
				// if recList == null: RecordList
				if (recList == null) recList = new RecordList(this);
				// recList.show(null)
				recList.show(null);
			// else if mnu == miViewHead
			} else if (mnu == miViewHead) {
				// infoFrame.show(this, head)
				infoFrame.show(this, head);
			}
		}

		// proc paintTree(hdc: IntPtr, k, pers, fams, sel, fnt, color: bool, X0, Y0, W, H: float)
		internal unsafe void paintTree(IntPtr hdc, float k, ICollection<Person> pers, ICollection<Family> fams, bool sel, IntPtr fnt, bool color, float X0, float Y0, float W, float H) {
			// if W != 0 then drawPers = k > 0.05 else drawPers = true
			bool drawPers;
			// A zero W marks a call without a clip rectangle; then boxes are drawn at any scale.
			// With a clip rectangle, boxes are skipped below scale 0.05 and only the family lines
			// remain.
			if (W != 0) drawPers = k > 0.05; else drawPers = true;
			// X0 /= k
			X0 /= k;
			// Y0 /= k
			Y0 /= k;
			// if H != 0 then W = X0 + W / k else W = int.MaxValue
			if (H != 0) W = X0 + W / k; else W = int.MaxValue;
			// if H != 0 then H = Y0 + H / k else H = int.MaxValue
			if (H != 0) H = Y0 + H / k; else H = int.MaxValue;
			// var drawText = fnt != null
			bool drawText = fnt != IntPtr.Zero;
			// if drawText then U.SelectObject(hdc, fnt)
			if (drawText) U.SelectObject(hdc, fnt);
			// Selecting the stock DC brush and pen lets SetDCBrushColor and SetDCPenColor recolor
			// each box and line without creating and deleting GDI objects.
			U.SelectObject(hdc, U.GetStockObject(18)); // DC_BRUSH
			U.SelectObject(hdc, U.GetStockObject(19)); // DC_PEN
			U.SetROP2(hdc, 13); // R2_COPYPEN
			U.SetBkMode(hdc, 1); // TRANSPARENT
			U.SetTextAlign(hdc, 6u); // TA_CENTER | TA_TOP | TA_NOUPDATECP

			// These hold the last colors sent to the DC, so a color is only set when it changes.
			// Values are COLORREF, laid out 0x00BBGGRR.
			int penClr = 0;
			int brushClr = 0;
			// if drawPers
			if (drawPers) {
				// for p in pers
				foreach (Person p in pers) {
					// if p.x0 > W or p.y0 > H or p.x1 < X0 or p.y1 < Y0: continue
					if (p.x0 > W || p.y0 > H || p.x1 < X0 || p.y1 < Y0) continue;
					// if color
					if (color) {
						if (p.bg != brushClr) {brushClr = p.bg; U.SetDCBrushColor(hdc, brushClr);}
						if (p.fg != penClr) {penClr = p.fg; U.SetDCPenColor(hdc, penClr);}
					}
					// U.Rectangle(hdc, p.x0, p.y0, p.x1, p.y1)
					U.Rectangle(hdc, p.x0, p.y0, p.x1, p.y1);
					// if drawText
					if (drawText) {
						// With TA_CENTER the three text lines are centered on xC, at fixed offsets
						// below the box top.
						U.TextOut(hdc, p.xC, p.y0 + U.FH02, p.name, p.name.Length);
						U.TextOut(hdc, p.xC, p.y0 + U.FH12, p.fam, p.fam.Length);
						U.TextOut(hdc, p.xC, p.y0 + U.FH22, p.dates, p.dates.Length);
					}
				}
			}
			// The pen is reset to black before the family lines, whose color comes from each
			// family's fg.
			U.SetDCPenColor(hdc, penClr = 0);
			// for f in fams //paint tree lines
			foreach (Family f in fams) {
				if (f.fg != penClr) {penClr = f.fg; U.SetDCPenColor(hdc, penClr);}
				// rHusb = f.get("HUSB")
				Record rHusb = f.get("HUSB");
				// Partners and children are looked up in the whole tree (this.pers), not in the
				// pers argument, so lines follow the current position of every member. Each HUSB,
				// WIFE and CHIL reference must name a person there, or the indexer throws
				// KeyNotFoundException.
				Person husb = rHusb != null?this.pers[rHusb.rfr]:null;
				// rWife = f.get("WIFE")
				Record rWife = f.get("WIFE");
				Person wife = rWife != null?this.pers[rWife.rfr]:null;
				// var numChilds = 0
				int numChilds = 0;
				if(f.recs != null){
					// ch is reused for every family. Only the first numChilds entries belong to
					// the family being painted, in the order of its CHIL records.
					foreach(Record r in f.recs) if(r.tag.Equals("CHIL")) ch[numChilds++]=this.pers[r.rfr];
				}
				// y2: parents line, y11: children line, x11/x12: children line ends, x21/x22: husband/wife centers
				int y2=0,x11=0,x12=0,y11=0,x21=0,x22=0;
				int situation;
				if (husb == null && wife == null)
					situation = L1;
				else if (husb == null)
					situation = L2; // wife only
				else if (wife == null)
					situation = L4; // husband only
				else
					situation = L8;
				if (husb != null) x21 = husb.xC;
				if (wife != null) x22 = wife.xC;
				switch (situation) {
				case L2:
					y2 = wife.y1; break;
				case L4:
					y2 = husb.y1; break;
				case L8:
					// Both partners present: the partner bar lies 10 units below the lower of the
					// two box bottoms. For example, husband bottom 200 and wife bottom 220 give a
					// bar at y 230 from the husband's center to the wife's, with each partner's
					// drop line running from their bottom down to it.
					y2 = (husb.y1 > wife.y1 ? husb.y1 : wife.y1) + 10;
					if (U.INTER(X0, Y0, W, H, x21, y2, x22, y2)) {
						U.MoveToEx(hdc, x21, y2, (IntPtr) 0);
						U.LineTo(hdc, x22, y2);
					}
					if (U.INTER(X0, Y0, W, H, x21, husb.y1, x21, y2)) {
						U.MoveToEx(hdc, x21, y2, (IntPtr) 0);
						U.LineTo(hdc, x21, husb.y1);
					}
					if (U.INTER(X0, Y0, W, H, x22, wife.y1, x22, y2)) {
						U.MoveToEx(hdc, x22, y2, (IntPtr) 0);
						U.LineTo(hdc, x22, wife.y1);
					}
					break;
				}
				int it0;
				// switch numChilds
				switch (numChilds) {
				case 0: it0 = IT_none; break;
				case 1: it0 = IT_single; break;
				default: it0 = IT_multi; break;
				}
				// switch it0
				switch (it0) {
				case IT_single:
					// y11 = ch[0].y0
					y11 = ch[0].y0; break;
				case IT_multi:
					// Several children: the bar sits 10 units above the highest child top and
					// spans from the leftmost to the rightmost child center. For example, centers
					// 100 and 300 with tops 400 and 420 give a bar at y 390 from x 100 to 300.
					y11 = int.MaxValue;
					x11 = int.MaxValue;
					x12 = -int.MaxValue;
					for (int i = 0; i < numChilds; i++) {
						Person ii = ch[i];
						if (ii.y0 < y11) y11 = ii.y0;
						int it8 = ii.xC;
						if (it8 < x11) x11 = it8;
						if (it8 > x12) x12 = it8;
					}
					// Each child then gets a riser from its own top up to this bar.
					y11 = y11 - 10;
					if (U.INTER(X0, Y0, W, H, x11, y11, x12, y11)) {
						U.MoveToEx(hdc, x11, y11, (IntPtr) 0);
						U.LineTo(hdc, x12, y11);
					}
					for (int i = 0; i < numChilds; i++) {
						Person ii = ch[i];
						int it8 = ii.xC;
						if (U.INTER(X0, Y0, W, H, it8, y11, it8, ii.y0)) {
							U.MoveToEx(hdc, it8, ii.y0, (IntPtr) 0);
							U.LineTo(hdc, it8, y11);
						}
					}
					break;
				}
				// it2 = (y2 + y11) / 2
				int it2 = (y2 + y11) / 2;
				// it3 is the x where the line leaves the parents: the single parent's center, or
				// the midpoint of both centers. it4 is the x where it reaches the children: the
				// single child's center, or the middle of the children's bar. The connector runs
				// down at it3 from y2 to it2, across to it4, then down to y11.
				int it3 = 0;
				int it4 = 0;
				// Worked example: y2 230 and a single child with top 400 give it2 315. Partner
				// centers 100 and 300 give it3 200, and a child center of 250 gives it4 250. That
				// draws a vertical at 200 from 230 to 315, a horizontal from 200 to 250 at 315,
				// and a vertical at 250 from 315 to 400.
				bool doTheThing = true;
				int it00 = situation | it0;
				switch (it00) {
				case L2 | IT_single:
					it4 = ch[0].xC;
					it3 = x22; //wife
					break;
				case L4 | IT_single:
					it4 = ch[0].xC;
					it3 = x21; //husb
					break;
				case L8 | IT_single:
					it4 = ch[0].xC;
					it3 = (x21 + x22) / 2;
					break;
				case L2 | IT_multi:
					it4 = (x11 + x12) / 2;
					it3 = x22;
					break;
				case L4 | IT_multi:
					it4 = (x11 + x12) / 2;
					it3 = x21;
					break;
				case L8 | IT_multi:
					it4 = (x11 + x12) / 2;
					it3 = (x21 + x22) / 2;
					break;
				// No parents (L1) or no children (IT_none): there is nothing to connect, so no
				// connector is drawn.
				default:
					doTheThing = false;
					break;
				}
				// if doTheThing
				if (doTheThing) {
					if (U.INTER(X0, Y0, W, H, it3, y2, it3, it2)) {
						U.MoveToEx(hdc, it3, it2, (IntPtr) 0);
						U.LineTo(hdc, it3, y2);
					}
					if (U.INTER(X0, Y0, W, H, it3, it2, it4, it2)) {
						U.MoveToEx(hdc, it4, it2, (IntPtr) 0);
						U.LineTo(hdc, it3, it2);
					}
					if (U.INTER(X0, Y0, W, H, it4, it2, it4, y11)) {
						U.MoveToEx(hdc, it4, y11, (IntPtr) 0);
						U.LineTo(hdc, it4, it2);
					}
				}
			}
			// if sel && tc.sel.Count > 0 //draw selection
			if (sel && tc.sel.Count > 0) {
				// NULL_BRUSH keeps the selection rectangles hollow over the boxes already painted.
				// The pen value 0xFF is pure red in COLORREF layout.
				U.SelectObject(hdc, U.GetStockObject(5)); // NULL_BRUSH
				// U.SetDCPenColor(hdc, 0xFF)
				U.SetDCPenColor(hdc, 0xFF);
				// for p in tc.sel
				foreach (Person p in tc.sel) {
					// if p.x0 < W and p.y0 < H and p.x1 > X0 and p.y1 > Y0
					if (p.x0 < W && p.y0 < H && p.x1 > X0 && p.y1 > Y0) {
						// U.Rectangle(hdc, p.x0, p.y0, p.x1, p.y1)
						U.Rectangle(hdc, p.x0, p.y0, p.x1, p.y1);
					}
				}
			}
		}

		/// <summary>
		/// The parent flags use bits 1 to 8 and the child-count flags bits 16 to 64. OR-ing one of
		/// each therefore gives a distinct value, which the combined switch in paintTree uses as
		/// its case labels.
		/// </summary>
		private const int L1 = 1; // no parents
		private const int L2 = 2; // wife only
		private const int L4 = 4; // husband only
		private const int L8 = 8; // both parents
		private const int IT_none = 16;
		private const int IT_single = 32;
		private const int IT_multi = 64;

		// proc open(fname: string, tp: ViewState)
		private void open(string fname, ViewState tp) {
			// if fname.Trim.Length = 0 -> return
			if (fname.Trim().Length == 0) return;
			// var cashedFile: FileInfo = null
			FileInfo cashedFile = null;
			// if IS_URL(fname)
			if (U.IS_URL(fname)) {
				// try uri = Uri(fname)
				Uri uri = null; try {uri = new Uri(fname);} catch {
					// MessageBox.Show(this, ..UriWrong, ..Error)
					MessageBox.Show(this, Resources.UriWrong, Resources.Error);
					// -> return
					return;
				}
				// if cash != null && cash.ContainsKey(uri) then cashedFile = cash[uri] else cashedFile = FileLoader(this).load(uri)
				if (FileLoader.cash != null && FileLoader.cash.ContainsKey(uri)) cashedFile = FileLoader.cash[uri]; else cashedFile = new FileLoader(this).load(uri);
				// if cashedFile == null try to load -> return
				if (cashedFile == null) return;
			// else if not File.Exists(fname)
			} else if (!File.Exists(fname)) {
				// MessageBox.Show(this, string.Format(..FileNotFound, fname), ..Error)
				MessageBox.Show(this, string.Format(Resources.FileNotFound, fname), Resources.Error);
				// -> return
				return;
			}
			// var ext = Path.GetExtension(fname)
			string ext = Path.GetExtension(fname);
			// if ".rel".Equals(ext)
			if (".rel".Equals(ext,StringComparison.InvariantCultureIgnoreCase)) {
				// openFile(fname, if(cashedFile == null) null else cashedFile.FullName, tp)
				openFile(fname, cashedFile == null ? null : cashedFile.FullName, tp);
			// else if ".ged".Equals(ext)
			} else if (".ged".Equals(ext,StringComparison.InvariantCultureIgnoreCase)) {
				// ImpGedDialog
				new ImpGedDialog(this, fname, tp);
			}
		}

		// func openFile(path, fromCash: string, tp: ViewState): bool
		internal bool openFile(string path, string fromCash, ViewState tp) {
			// Cursor = Cursors.WaitCursor
			this.Cursor = Cursors.WaitCursor;
			// if tmplChgd
			if (tmplChgd) {
				// try fillStdTemplsBin(U.EXEDIR + "lang\\" + U.LANG) catch e: MessageBox.Show(..); Environment.Exit(1)
				try {
					// tmplChgd means stdtempls still holds user templates from a previous tree;
					// they are reloaded from disk before the new file is read. If they cannot be
					// read, the program exits with code 1.
					fillStdTemplsBin(U.EXEDIR + "lang\\" + U.LANG);
				} catch (Exception e) {
					MessageBox.Show(this, string.Format(Resources.TemplFileErr, e.Message),
							Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					Environment.Exit(1);
				}
			}
			// The file holds a 25-byte signature in code page 1252, a major and a minor version
			// byte, the header, and then a count plus the entries for persons, families and
			// records. This order must match saveFile. The tree is built in local dictionaries and
			// assigned only after everything has been read, so a failed read leaves the current
			// tree as it was. Only major versions above 5 are refused.
			MBinaryReader dis = null;
			// try
			try {
				// dis = MBinaryReader(FileStream(if(fromCash == null) path else fromCash, FileMode.Open, FileAccess.Read))
				dis = new MBinaryReader(new FileStream(fromCash == null ? path : fromCash, FileMode.Open, FileAccess.Read));
				// var b = dis.ReadBytes(25) // check file signature
				byte[] b = dis.ReadBytes(25);
				// if not Encoding.GetEncoding(1252).GetString(b).Equals(signature)
				if (!Encoding.GetEncoding(1252).GetString(b).Equals("Relatives©A.Pritator-1998")) {
					// MessageBox.Show(this, ..NotRelFile, ..Error, OK, Hand)
					MessageBox.Show(this, Resources.NotRelFile, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					// -> false
					return false;
				}
				// var v1 = int(dis.ReadByte) // major version
				byte v1 = dis.ReadByte();
				// var v2 = int(dis.ReadByte) // minor version
				byte v2 = dis.ReadByte();
				// if v1 > 5 // for future major versions number changes
				if (v1 > 5) {
					// MessageBox.Show(this, string.Format(..WrongFileVers, v1, v2), ..WrongVers, OK, Hand)
					MessageBox.Show(this, string.Format(Resources.WrongFileVers, v1, v2), Resources.WrongVers, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					// -> false
					return false;
				}
				// var h = Header.read(dis)
				Header h = Header.read(dis);
				// var len = dis.ReadInt32LE
				int len = dis.ReadInt32LE();
				// var pp = Dictionary<string, Person>(len)
				Dictionary<string, Person> pp = new Dictionary<string, Person>(len);
				// for i in 0 until len
				for (int i = 0; i < len; i++) {
					// p = Person.read(dis)
					Person p = Person.read(dis);
					// pp.Add(p.id, p)
					pp.Add(p.id, p);
					// gfx = tc.CreateGraphics
					Graphics gfx = tc.CreateGraphics();
					// p.calc(gfx)
					p.calc(gfx);
					// gfx.Dispose //save memory
					gfx.Dispose(); //save memory
				}
				// len = dis.ReadInt32LE
				len = dis.ReadInt32LE();
				// var ff = Dictionary<string, Family>(len)
				Dictionary<string, Family> ff = new Dictionary<string, Family>(len);
				// for i in 0 until len
				for (int i = 0; i < len; i++) {
					// f = Family.read(dis)
					Family f = Family.read(dis);
					// ff.Add(f.id, f)
					ff.Add(f.id, f);
				}
				// len = dis.ReadInt32LE
				len = dis.ReadInt32LE();
				// var rr = Dictionary<string, Record>(len)
				Dictionary<string, Record> rr = new Dictionary<string, Record>(len);
				// for i in 0 until len
				for (int i = 0; i < len; i++) {
					// rec = Record.read(null, dis)
					Record rec = Record.read(null, dis);
					// rr.Add(rec.id, rec)
					rr.Add(rec.id, rec);
				}
				// head = h; pers = pp; fams = ff; records = rr
				head = h; pers = pp; fams = ff; records = rr;
				// filePath = path
				filePath = path;
				// fileDir = if(fromCash == null) Path.GetDirectoryName(path) else URL_PARTS(Uri(path))[0]
				fileDir = fromCash == null ? Path.GetDirectoryName(path) : U.URL_PARTS(new Uri(path))[0];
				// fileName = Path.GetFileName(path)
				fileName = Path.GetFileName(path);
				// fileExt = if(fromCash == null) Path.GetExtension(path) else null
				fileExt = fromCash == null ? Path.GetExtension(path) : null;
				// getReady(tp)
				getReady(tp);
				// tc.saveView()
				tc.saveView();
				// RecTemplate.clear
				RecTemplate.clear();
				// updateRecent(path)
				updateRecent(path);
			// <<IOException e>> catch e
			} catch (IOException e) {
				// MessageBox.Show(this, string.Format(..FileReadErr, e.Message), ..Error, OK, Hand)
				MessageBox.Show(this, string.Format(Resources.FileReadErr, e.Message), Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				// -> false
				return false;
			// catch
			} catch {
				// MessageBox.Show(this, ..UnexpError, ..Error, OK, Hand)
				MessageBox.Show(this, Resources.UnexpError, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				// -> false
				return false;
			// finally
			} finally {
				// if dis != null then try dis.Close catch {}
				if (dis != null) {try {dis.Close();} catch (IOException){}}
				// Cursor = Cursors.Default
				this.Cursor = Cursors.Default;
			}
			// -> true
			return true;
		}

		// func readGedcom(file, fromCash, enc: string; remEmpFam, concSp, corrTags, remEmpElem: bool; tp: ViewState): bool
		internal bool readGedcom(string file, string fromCash, string enc,
				bool remEmpFam, bool concSp, bool corrTags, bool remEmpElem, ViewState tp) {
			// var cashedFile = if(fromCash == null) file else fromCash
			string cashedFile = fromCash != null ? fromCash : file;
			// var schema: List<string> = null
			List<string> schema = null;
			// First pass over the first four bytes. The UTF-32 tests must come before the UTF-16
			// tests, because FF FE 00 00 also begins with the UTF-16LE mark. A file without a mark
			// that starts with '0' paired with a zero byte is taken as UTF-16. Any other file must
			// begin with "0 ", or it is rejected. A mark overrides the caller's enc; without one,
			// a non-null enc skips the CHAR scan.
			StreamReader sr = null;
			FileStream fis = null;
			// try
			try {
				// fis = FileStream(cashedFile, FileMode.Open, FileAccess.Read)
				fis = new FileStream(cashedFile, FileMode.Open, FileAccess.Read);
				// var b1 = fis.ReadByte
				int b1 = fis.ReadByte();
				// var b2 = fis.ReadByte
				int b2 = fis.ReadByte();
				// var b3 = fis.ReadByte
				int b3 = fis.ReadByte();
				// var b4 = fis.ReadByte
				int b4 = fis.ReadByte();
				// if b1 = 0 && b2 = 0 && b3 = 0xFE && b4 = 0xFF
				if (b1 == 0 && b2 == 0 && b3 == 0xFE && b4 == 0xFF)
					// enc = "utf-32BE"
					enc = "utf-32BE";
				// else if b1 = 0xFF && b2 = 0xFE && b3 = 0 && b4 = 0
				else if (b1 == 0xFF && b2 == 0xFE && b3 == 0 && b4 == 0)
					// enc = "utf-32LE"
					enc = "utf-32LE";
				// else if b1 = 0 && b2 = ord('0')
				else if (b1 == 0 && b2 == '0')
					// enc = "utf-16BE"
					enc = "utf-16BE";
				// else if b1 = ord('0') && b2 = 0
				else if (b1 == '0' && b2 == 0)
					// enc = "utf-16LE"
					enc = "utf-16LE";
				// else if b1 = 0xfe && b2 = 0xff
				else if (b1 == 0xFE && b2 == 0xFF)
					// enc = "utf-16BE"
					enc = "utf-16BE";
				// else if b1 = 0xff && b2 = 0xfe
				else if (b1 == 0xFF && b2 == 0xFE)
					// enc = "utf-16LE"
					enc = "utf-16LE";
				// else if b1 = 0xEF && b2 = 0xBB && b3 = 0xBF
				else if (b1 == 0xEF && b2 == 0xBB && b3 == 0xBF)
					// enc = "utf-8"
					enc = "utf-8";
				// else if b1 = ord('+') && b2 = ord('/') && b3 = ord('v') // +/v
				else if (b1 == '+' && b2 == '/' && b3 == 'v')
					// enc = "utf-7"
					enc = "utf-7";
				// else if b1 != ord('0') || b2 != ord(' ')
				else if (b1 != '0' || b2 != ' ') {
					// MessageBox.Show(this, ..CorruptGEDby1stLine, ..Error)
					MessageBox.Show(this, Resources.CorruptGEDby1stLine, Resources.Error);
					// -> false
					return false;
				}
				// regx = "^1 +CHAR +\\S+"
				Regex reg = new Regex("^1 +CHAR +\\S+");
				// if enc == null
				if (enc == null) {
					// sr = StreamReader(fis, Encoding.GetEncoding("ISO-8859-1"))
					sr = new StreamReader(fis, Encoding.GetEncoding("ISO-8859-1"));
					// var s = sr.ReadLine
					string s = sr.ReadLine();
					// while s != null
					while (s != null) {
						// s = s.Trim
						s = s.Trim();
						// if s.StartsWith("0 ") && s.IndexOf("HEAD") < 0
						if (s.StartsWith("0 ",StringComparison.Ordinal) && s.IndexOf("HEAD", StringComparison.Ordinal) < 0) {
							// break //no char info - end
							break;
						}
						// if reg.IsMatch(s)
						if (reg.IsMatch(s)) {
							// var i = s.IndexOf(" CHAR ")
							int i = s.IndexOf(" CHAR ", StringComparison.Ordinal);
							// enc = s.Substring(i + 6).Trim
							enc = s.Substring(i + 6).Trim();
							// if enc.Equals("ANSI", StringComparison.InvariantCultureIgnoreCase)
							if (enc.Equals("ANSI", StringComparison.InvariantCultureIgnoreCase)) {
								// enc = "Windows-1252"
								enc = "Windows-1252"; // known anomaly: \r\n will be \n symbols
								// break
								break;
							// else if enc.Equals("UNICODE", ..)
							} else if (enc.Equals("UNICODE", StringComparison.InvariantCultureIgnoreCase)) {
								// enc = "utf-16"
								enc = "utf-16";
								// break
								break;
							// else if enc.Equals("IBMPC", ..)
							} else if (enc.Equals("IBMPC", StringComparison.InvariantCultureIgnoreCase)) {
								// enc = "IBM437"
								enc = "IBM437";
								// break
								break;
							// else if not enc.Equals("ASCII", ..)
							} else if (!enc.Equals("ASCII", StringComparison.InvariantCultureIgnoreCase)) {
								// break
								break; // unknown enc -> ANSEL: same as unrecognized
							// else
							} else {
								// enc = "us-ascii"
								enc = "us-ascii";
								// break
								break;
							}
						}
						// s = sr.ReadLine
						s = sr.ReadLine();
					}
				}
				// if enc == null
				if (enc == null) {
					// MessageBox.Show(this, ..NoCHAR, ..Warning)
					MessageBox.Show(this, Resources.NoCHAR, Resources.Warning);
					// fis.Dispose
					fis.Dispose();
					// sr.Dispose
					sr.Dispose();
					// ImpGedDialog(this, file, tp)
					new ImpGedDialog(this, file, tp);
					// -> false
					return false;
				}
			// <<IOException e>> catch e
			} catch (IOException e) {
				// MessageBox.Show(this, e.Message, ..Error)
				MessageBox.Show(this, e.Message, Resources.Error);
				// -> false
				return false;
			// finally
			} finally {
				// if fis != null: fis.Dispose
				if (fis != null) fis.Dispose();
				// if sr != null: sr.Dispose
				if (sr != null) sr.Dispose();
			}
			// if enc.Equals("ANSEL", StringComparison.InvariantCultureIgnoreCase)
			if (enc.Equals("ANSEL", StringComparison.InvariantCultureIgnoreCase)) {
				// enc = "ANSEL"
				enc = "ANSEL";
			// else
			} else {
				// try Encoding.GetEncoding(enc)
				try {
					// This call only checks the name, because an unknown name throws
					// ArgumentException. ANSEL skips the check since AnselReader decodes it.
					Encoding.GetEncoding(enc);
				// <<ArgumentException>> catch
				} catch (ArgumentException) {
					// MessageBox.Show(this, string.Format(..CharsetNotSupported, enc), str.Format(..CharsetNotSupp, enc))
					MessageBox.Show(this, string.Format(Resources.CharsetNotSupported, enc), string.Format(Resources.CharsetNotSupp, enc));
					// ImpGedDialog(this, file, tp)
					new ImpGedDialog(this, file, tp);
					// -> false
					return false;
				}
			}
			// Second pass: the lines below HEAD's "1 SCHEMA" are collected until the next level-1
			// or level-0 line. Reading ends at the first level-0 record other than HEAD.
			LineReader dis = null;
			// try
			try {
				// reg = Regex("^1 +SCHEMA")
				Regex reg = new Regex("^1 +SCHEMA");
				// if enc.Equals("ANSEL")
				if (enc.Equals("ANSEL")) {
					// dis = AnselReader(file, null)
					dis = new AnselReader(file, null);
				} else {
					// dis = EncLineReader(file, Encoding.GetEncoding(enc))
					dis = new EncLineReader(file, Encoding.GetEncoding(enc));
				}
				// var nowschema = false
				bool nowschema = false;
				// var s = dis.ReadLine
				string s = dis.ReadLine();
				// while s != null
				while (s != null) {
					// s = s.Trim
					s = s.Trim();
					// if s.StartsWith("0 ") && s.IndexOf("HEAD", StringComparison.Ordinal) < 0 -> break
					if (s.StartsWith("0 ",StringComparison.Ordinal) && s.IndexOf("HEAD", StringComparison.Ordinal) < 0) break;
					// if reg.IsMatch(s) // read SCHEMA
					if (reg.IsMatch(s)) { // read SCHEMA
						// schema = List<string>
						schema = new List<string>();
						// nowschema = true
						nowschema = true;
					// else if nowschema
					} else if (nowschema) {
						// if s.StartsWith("1 ") || s.StartsWith("0 ")
						if (s.StartsWith("1 ",StringComparison.Ordinal) || s.StartsWith("0 ",StringComparison.Ordinal)) {
							// nowschema = false
							nowschema = false;
						// else
						} else {
							// schema.Add(s)
							schema.Add(s);
						}
					}
					// s = dis.ReadLine
					s = dis.ReadLine();
				}
			// <<IOException e>> catch e
			} catch (IOException e) {
				// MessageBox.Show(this, e.Message, ..Error)
				MessageBox.Show(this, e.Message, Resources.Error);
				// -> false
				return false;
			// finally
			} finally {
				// if dis != null: dis.Dispose
				if (dis != null) dis.Dispose();
			}

			// if tmplChgd
			if (tmplChgd) {
				// try fillStdTemplsBin(U.EXEDIR + "lang\\" + U.LANG) catch e: MessageBox.Show(..); Environment.Exit(0)
				try {
					// The templates are restored from disk before this file's schema is added, so
					// user tags from an earlier file do not carry over.
					fillStdTemplsBin(U.EXEDIR + "lang\\" + U.LANG);
				} catch (Exception e) {
					MessageBox.Show(string.Format(Resources.TemplFileErr, e.Message),
							Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					Environment.Exit(0);
				}
			}
			// if schema != null
			if (schema != null) {
				// try addUserTemplsFromGedSchema(schema)
				try {
					// The flag is set before the schema is applied, so a schema that fails halfway
					// still makes the next open reload the templates.
					tmplChgd = true;
					addUserTemplsFromGedSchema(schema);
				// catch e:
				} catch (Exception e) {
					// MessageBox.Show(this, string.Format(..ErrorInSCHEMA, e.Message), ..Error)
					MessageBox.Show(this, string.Format(Resources.ErrorInSCHEMA, e.Message), Resources.Error);
					// -> false
					return false;
				}
			}
			// var rgr = GedcomReader(this, file, enc, remEmpFam, concSp, corrTags, remEmpElem, tp)
			GedcomReader rgr = new GedcomReader(this, file, enc, remEmpFam, concSp, corrTags, remEmpElem, tp);
			// if rgr.progress.stop -> return false // stopped
			if (rgr.progress.stop) return false; // stopped
			// if rgr.error != null
			if (rgr.error != null) {
				// if rgr.error is ArgumentNullException // can be hidden bug, or corrupt file
				if (rgr.error is ArgumentNullException) {
					// MessageBox.Show(this, ..GedCorruptOrBug, ..UnexpErr)
					MessageBox.Show(this, Resources.GedCorruptOrBug, Resources.UnexpErr);
					// -> false
					return false;
				// else
				} else {
					// MessageBox.Show(this, string.Format(..ErrGedcomFile, rgr.error.Message), ..Error)
					MessageBox.Show(this, string.Format(Resources.ErrGedcomFile, rgr.error.Message), Resources.Error);
					// -> false
					return false;
				}
			}
			// head = rgr.head
			head = rgr.head;
			// pers = rgr.pers
			pers = rgr.pers;
			// fams = rgr.fams
			fams = rgr.fams;
			// records = rgr.records
			records = rgr.records;
			// var ans = rgr.message
			string ans = rgr.message;
			// var swarn = rgr.warning
			StringBuilder swarn = rgr.warning;
			// tp = rgr.tp
			tp = rgr.tp;
			// rgr = null
			rgr = null;
			// filePath = file
			filePath = file;
			// fileDir = Path.GetDirectoryName(file)
			fileDir = Path.GetDirectoryName(file);
			// fileName = Path.GetFileName(file)
			fileName = Path.GetFileName(file);
			// fileExt = null
			fileExt = null;
			// updateRecent(file)
			updateRecent(file);
			// getReady(tp)
			getReady(tp);
			// var war = 0 < swarn.Length // warnings exist
			bool war = 0 < swarn.Length; // warnings exist
			// if not ans.Equals("Done") || war
			if (!ans.Equals("Done") || war) {
				// WarningBox(this, [..ImpGedFile, ans + if(war) "\r\n\r\n" + .SomeWarn else "", string.Format(..WarnFor, fileName, swarn)])
				new WarningBox(this, new string[] {Resources.ImpGedFile, ans + (war?"\r\n\r\n" + Resources.SomeWarn:""), string.Format(Resources.WarnFor, fileName, swarn)}).show(war?1:0);
				// treeChgd = true
				treeChgd = true;
			}
			// -> true
			return true;
		}

		// func updateRecent(newFile: string)
		internal void updateRecent(string newFile) {
			// menu = mRecent.DropDownItems
			ToolStripItemCollection menu = mRecent.DropDownItems;
			// var num = menu.Count
			int num = menu.Count;
			// if num > 0 && menu[0].Name.Equals(newFile, StringComparison.OrdinalIgnoreCase) -> return // it's the first (the last)
			if (num > 0 && menu[0].Name.Equals(newFile, StringComparison.OrdinalIgnoreCase)) return; // it's the first (the last)
			// for i in 1 until num
			for (int i = 1; i < num; i++) {
				// it = menu[i]
				ToolStripItem it = menu[i];
				// if it.Name.Equals(newFile, StringComparison.OrdinalIgnoreCase)
				if (it.Name.Equals(newFile, StringComparison.OrdinalIgnoreCase)) {
					// menu.RemoveAt(i)
					menu.RemoveAt(i);
					// it.Tag = ViewState(tc.sX, tc.sY, tc.k)
					it.Tag = new ViewState(tc.sX, tc.sY, tc.k);
					// menu.Insert(0, it)
					menu.Insert(0, it);
					// -> return
					return;
				}
			}
			// var mi = ToolStripMenuItem(if(newFile.Length > 80) U.ELLIPSIS(newFile) else newFile)
			ToolStripMenuItem mi = new ToolStripMenuItem(newFile.Length > 80 ? U.ELLIPSIS(newFile) : newFile);
			// mi.Name = newFile
			mi.Name = newFile;
			// mi.Tag = ViewState(tc.sX, tc.sY, tc.k)
			mi.Tag = new ViewState(tc.sX, tc.sY, tc.k);
			// mi.Click += new EventHandler(this.menuFileClicked)
			mi.Click += new EventHandler(this.menuFileClicked);
			// if num >= 8 -> menu.RemoveAt(7)
			if (num >= 8) menu.RemoveAt(7);
			// menu.Insert(0, mi)
			menu.Insert(0, mi);
		}

		// proc updateLists
		internal void updateLists() {
			// if famList.Visible -> famList.updateList else famList.updated = false
			if (famList.Visible) famList.updateList(); else famList.updated = false;
			// if persList.Visible -> persList.updateList else persList.updated = false
			if (persList.Visible) persList.updateList(); else persList.updated = false;
			// if recList != null: if recList.Visible: recList.updateList else: recList.updated = false
			if (recList != null) {if (recList.Visible) recList.updateList(); else recList.updated = false;}
			// if infoFrame.Visible -> infoFrame.update else infoFrame.updated = false
			if (infoFrame.Visible) infoFrame.update(); else infoFrame.updated = false;
		}

		// proc getReady(tp)
		private void getReady(ViewState tp) {
			// Text = fileName + " - Relatives LIGHT"
			Text = fileName + " - " + Resources.Relatives + " LIGHT";
			// head.update(tc)
			head.update(tc);
			// treeChgd = false
			treeChgd = false;
			// undoredo.reset
			undoredo.reset();
			// tc.reset
			tc.reset();
			// checkSel
			checkSel();
			// tc.Enabled = true
			tc.Enabled = true;
			// if pedigree != null && not pedigree.IsDisposed: pedigree.reset
			if (pedigree != null && !pedigree.IsDisposed) pedigree.reset();
			// infoFrame.Visible = false
			infoFrame.Visible = false;
			// updateLists
			updateLists();
			// if pers.Count == 0 -> tc.k = 1
			if (pers.Count == 0) {
				// An empty tree has nothing to fit, so the scale is reset to 1.
				tc.k = 1;
				// else -> makeTreeVisible(tp)
			} else {
				// A view stored with a recent entry is restored; without one, the tree is fitted
				// to the canvas.
				makeTreeVisible(tp);
			}
			// miSave.Enabled = true
			miSave.Enabled = true;
			// miSaveAs.Enabled = true
			miSaveAs.Enabled = true;
			// miPrint.Enabled = true
			miPrint.Enabled = true;
			// mExport.Enabled = true
			mExport.Enabled = true;
			// mEdit.Enabled = true
			mEdit.Enabled = true;
			// miSearch.Enabled = true
			miSearch.Enabled = true;
			// miEditHead.Enabled = true
			miEditHead.Enabled = true;
			// miUserEdit.Enabled = true
			miUserEdit.Enabled = true;
			// mView.Enabled = true
			mView.Enabled = true;
			// miMedia.Enabled = true
			miMedia.Enabled = true;
		}

		// proc checkSel
		internal void checkSel() { //ENABLING SELECTION MENU ITEMS
			// var n = tc.sel.Count
			int n = tc.sel.Count;
			// miSaveSel.Enabled = n > 0
			miSaveSel.Enabled = n > 0;
			// miDeselect.Enabled = n > 0
			miDeselect.Enabled = n > 0;
			// miCut.Enabled = n > 0
			miCut.Enabled = n > 0;
			// miCopy.Enabled = n > 0
			miCopy.Enabled = n > 0;
			// miDel.Enabled = n > 0
			miDel.Enabled = n > 0;
			// mAlign.Enabled = n > 1
			mAlign.Enabled = n > 1;
			// mDistr.Enabled = n > 2
			mDistr.Enabled = n > 2;
			// miSwap.Enabled = n > 1
			miSwap.Enabled = n > 1;
			// miNewFamFS.Enabled = n > 1
			miNewFamFS.Enabled = n > 1;
		}

		// proc delete(p: Person)
		internal void delete(Person p) {
			// changed = Dictionary<string, Record>() // referers on deleting
			Dictionary<string, Record> changed = new Dictionary<string, Record>();
			// removed = Dictionary<string, Record>(1) { {p.id, p.Copy} }
			Dictionary<string, Record> removed = new Dictionary<string, Record>(1) { {p.id, p.Copy()} };
			// clearRefs(null, p, changed)
			clearRefs(null, p, changed);
			// pers.Remove(p.id)
			pers.Remove(p.id);
			// var num: int // get count of referers
			int num;
			// do..while
			do {
				// num = changed.Count
				num = changed.Count;
				// var L = changed.Values
				Record[] L = new Record[num];
				// The values are copied first because clearRefs adds to changed inside the loop,
				// and changing a Dictionary while enumerating it throws. A family that is no
				// longer valid after the removal is removed in turn, and its referers are cleared.
				// The loop repeats until a pass adds no new referer.
				changed.Values.CopyTo(L, 0);
				// for r in L
				foreach (Record r in L) {
					// if r is Family and fams.ContainsKey(r.id)
					if (r is Family && fams.ContainsKey(r.id)) {
						// var f = fams[r.id]
						Family f = fams[r.id];
						// if not f.isValid
						if (!f.isValid()) {
							// var og = changed[r.id]
							Record og = changed[r.id];
							// if not removed.ContainsKey(og.id) -> removed.Add(og.id, og)
							if (!removed.ContainsKey(og.id)) removed.Add(og.id, og);
							// fams.Remove(f.id)
							fams.Remove(f.id);
							// clearRefs(null, f, changed)
							clearRefs(null, f, changed);
						}
					}
				}
			// while num < changed.Count
			} while (num < changed.Count);
			// for rec in removed.Values
			foreach (Record rec in removed.Values) {
				// undoredo.add(3, rec)
				undoredo.add(3, rec);
				// if changed.ContainsKey(rec.id) -> changed.Remove(rec.id)
				if (changed.ContainsKey(rec.id)) changed.Remove(rec.id);
			}
			// for ch in changed.Values
			foreach (Record ch in changed.Values) {
				// undoredo.add(1, ch)
				undoredo.add(1, ch);
			}
			// undoredo.complete
			undoredo.complete();
			// tc.sel.Remove(p)
			tc.sel.Remove(p);
			// treeChgd = true
			treeChgd = true;
			// updateLists
			updateLists();
			// if pedigree != null && not pedigree.IsDisposed: pedigree.refresh
			if (pedigree != null && !pedigree.IsDisposed) pedigree.refresh();
			// checkSel // ENABLING SELECTION MENU ITEMS
			checkSel();
			// tc.calcSize
			tc.calcSize();
			// tc.Invalidate
			tc.Invalidate();
		}

		// proc deleteSel(ask: bool)
		internal void deleteSel(bool ask) {
			// if ask && MessageBox.Show(this, ..RemoveSel, ..Removing, YesNo) = No -> return
			if (ask && MessageBox.Show(this, Resources.RemoveSel, Resources.Removing, MessageBoxButtons.YesNo) == DialogResult.No)
				return;
			// changed = Dictionary<string, Record>() // referers on deleting
			Dictionary<string, Record> changed = new Dictionary<string, Record>();
			// removed = Dictionary<string, Record>(tc.sel.Count)
			Dictionary<string, Record> removed = new Dictionary<string, Record>(tc.sel.Count);
			// for p in tc.sel
			foreach (Person p in tc.sel) {
				// removed.Add(p.id, p.Copy)
				removed.Add(p.id, p.Copy());
				// clearRefs(null, p, changed)
				clearRefs(null, p, changed);
				// pers.Remove(p.id)
				pers.Remove(p.id);
			}
			// var num: int // get count of referers
			int num;
			// do..while
			do {
				// num = changed.Count
				num = changed.Count;
				// var L = changed.Values
				Record[] L = new Record[num];
				// The same cascade as in delete, started from every selected person. changed holds
				// copies taken before any reference was cleared, so a removed family is recorded
				// for undo in its original state. Records that were removed are then dropped from
				// changed, so they are not also recorded as edits.
				changed.Values.CopyTo(L, 0);
				// for r in L
				foreach (Record r in L) {
					// if r is Family and fams.ContainsKey(r.id)
					if (r is Family && fams.ContainsKey(r.id)) {
						// var f = fams[r.id]
						Family f = fams[r.id];
						// if not f.isValid
						if (!f.isValid()) {
							// var og = changed[r.id]
							Record og = changed[r.id];
							// if not removed.ContainsKey(og.id) -> removed.Add(og.id, og)
							if (!removed.ContainsKey(og.id)) removed.Add(og.id, og);
							// fams.Remove(f.id)
							fams.Remove(f.id);
							// clearRefs(null, f, changed)
							clearRefs(null, f, changed);
						}
					}
				}
			// while num < changed.Count
			} while (num < changed.Count);
			// for rec in removed.Values
			foreach (Record rec in removed.Values) {
				// undoredo.add(3, rec)
				undoredo.add(3, rec);
				// if changed.ContainsKey(rec.id) -> changed.Remove(rec.id)
				if (changed.ContainsKey(rec.id)) changed.Remove(rec.id);
			}
			// for ch in changed.Values
			foreach (Record ch in changed.Values) {
				// undoredo.add(1, ch)
				undoredo.add(1, ch);
			}
			// undoredo.complete
			undoredo.complete();
			// tc.sel.Clear
			tc.sel.Clear();
			// treeChgd = true
			treeChgd = true;
			// updateLists
			updateLists();
			// if pedigree != null && not pedigree.IsDisposed: pedigree.refresh
			if (pedigree != null && !pedigree.IsDisposed) pedigree.refresh();
			// checkSel // ENABLING SELECTION MENU ITEMS
			checkSel();
			// tc.calcSize
			tc.calcSize();
			// tc.Invalidate
			tc.Invalidate();
		}

		// proc clearRefs(refs: List<Record> = null; rec: Record; changed: Dictionary<string, Record>)
		internal void clearRefs(List<Record> refs, Record rec, Dictionary<string, Record> changed) {
			// if refs == null -> getReferers(rec)
			if (refs == null) { refs = getReferers(rec); }
			// for ref in refs
			foreach (Record r in refs) {
				// if not changed.ContainsKey(ref.id) -> changed.Add(ref.id, ref.Copy)
				if (!changed.ContainsKey(r.id)) changed.Add(r.id, r.Copy());
				// removeRef(ref, rec.id)
				removeRef(r, rec.id);
			}
		}

		// proc removeRef(rec: Record; rfr: string)
		private void removeRef(Record rec, string rfr) {
			// if rec.recs == null then return
			if (rec.recs == null) return;
			// var len = rec.recs.Length
			int len = rec.recs.Length;
			// var j = 0
			int j = 0;
			// for i in 0 until len
			for (int i = 0; i < len; i++) {
				// rc = rec.recs[i]
				Record rc = rec.recs[i];
				// if rc.rfr == null or not rc.rfr.Equals(rfr) -> rec.recs[j++] = rc // retain element
				if (rc.rfr == null || !rc.rfr.Equals(rfr)) rec.recs[j++] = rc;
			}
			// if j == 0 then rec.recs = null; return else resize to j
			if ( j == 0) {rec.recs = null; return;} else {Record[] n = new Record[j];Array.Copy(rec.recs, 0, n, 0, j);rec.recs = n;}
			// for rc in rec.recs
			foreach (Record rc in rec.recs) {
				// removeRef(rc, rfr) // recursion
				removeRef(rc, rfr); // recursion
			}
		}

		// func getReferers(rfr: Record): List<Record> //referers of rfr.id
		internal List<Record> getReferers(Record rfr) { //referers of rfr.id
			//ride by all the tree arrays to find references to rfr.id
			// var hs = HashSet<Record>
			HashSet<Record> hs = new HashSet<Record>();
			// var b = 15
			int b = 15;
			// if reff.ContainsKey(rfr.tag) then b = reff[rfr.tag]
			if (reff.ContainsKey(rfr.tag)) b = reff[rfr.tag];
			// if b & 0x1 != 0 then fillRefs(hs, head, head.recs, rfr.id)
			if ((b & 0x1) == 0x1) fillRefs(hs, head, head.recs, rfr.id);
			// if b & 0x2 != 0 then for r in pers.Values: fillRefs(hs, r, r.recs, rfr.id)
			if ((b & 0x2) == 0x2) foreach (Record r in pers.Values) fillRefs(hs, r, r.recs, rfr.id);
			// if b & 0x4 != 0 then for r in fams.Values: fillRefs(hs, r, r.recs, rfr.id)
			if ((b & 0x4) == 0x4) foreach (Record r in fams.Values) fillRefs(hs, r, r.recs, rfr.id);
			// if b & 0x8 != 0 then for r in records.Values: fillRefs(hs, r, r.recs, rfr.id)
			if ((b & 0x8) == 0x8) foreach (Record r in records.Values) fillRefs(hs, r, r.recs, rfr.id);
			//copy hash set values to list
			// -> List<Record>(hs)
			List<Record> ls = new List<Record>();
			// The HashSet keeps a record only once, however many of its sub-records refer to the
			// target; the order of the list is not defined.
			ls.AddRange(hs);
			return ls;
		}

		// static proc fillRefs(set: HashSet<Record>; rec0: Record; recs: Record[]; rfr: string)
		private static void fillRefs(HashSet<Record> set, Record rec0, Record[] recs, string rfr) {
			// if recs == null -> return
			if (recs == null) return;
			// for rec in recs
			foreach (Record rec in recs) {
				// if rfr.Equals(rec.rfr) -> set.Add(rec0)
				if (rfr.Equals(rec.rfr)) set.Add(rec0);
				// if recs2 = rec.recs
				Record[] recs2 = rec.recs;
				// if recs2 != null -> fillRefs(set, rec0, recs2, rfr) <<recursion>>
				if (recs2 != null) fillRefs(set, rec0, recs2, rfr); // recursion
			}
		}

		// func checkMediaDir(val: string): string
		internal string checkMediaDir(string val) {
			// if val.Equals(fileDir)
			if (val.Equals(fileDir)) {
				// MessageBox.Show(this, ..MediaDirIsFileDir, ..Warning)
				MessageBox.Show(this, Resources.MediaDirIsFileDir, Resources.Warning);
				// -> null
				return null;
			}
			// A path inside the tree's folder is made relative to it. For example, "C:\tree\media"
			// with fileDir "C:\tree" becomes "media".
			string absTarget = null;
			// if val.StartsWith(fileDir)
			if (val.StartsWith(fileDir)) {
				// absTarget = val.Substring(fileDir.Length + 1)
				absTarget = val.Substring(fileDir.Length + 1);
			}
			// if absTarget != null then val = absTarget
			if (absTarget != null)
				val = absTarget;
			// var pt = U.PATH_TYPE(val)
			int pt = U.PATH_TYPE(val);
			// if pt == -1
			if (pt == -1) {
				// MessageBox.Show(this, ..WrongDirName, ..Error, YesNo)
				MessageBox.Show(this, Resources.WrongDirName, Resources.Error, MessageBoxButtons.YesNo);
				// -> null
				return null;
			}
			// if U.PATH_TYPE(fileDir) == 1 // TREE IS LOADED FROM WWW
			if (U.PATH_TYPE(fileDir) == 1) { // TREE IS LOADED FROM WWW
				// MEDIA DIRECTORY SHOULD BE RELATIVE NOT ABSOLUTE !!!
				// MEDIA DIRECTORY SHOULD NOT BE RELATIVE TO OUTSIDE FILE DIRECTORY !!!
				// if pt == 0 || pt == 2
				if (pt == 0 || pt == 2) {
					// if MessageBox.Show(this, ..FileIsURLMedDirIsAbs, ..Warning, YesNo) == No -> return null
					if (MessageBox.Show(this, Resources.FileIsURLMedDirIsAbs, Resources.Warning, MessageBoxButtons.YesNo) == DialogResult.No) return null;
				}
				// if pt == 3 && MessageBox.Show(this, ..FileIsURLMedDirIsRel, ..Warning, YesNo) == No -> return null
				if (pt == 3 && MessageBox.Show(this, Resources.FileIsURLMedDirIsRel, Resources.Warning, MessageBoxButtons.YesNo) == DialogResult.No) return null;
				// -> val
				return val;
			}
			// if pt != 1 // FILE TREE IS STORED LOCALLY
			if (pt != 1) { // FILE TREE IS STORED LOCALLY
				// if pt == 0 || pt == 2
				if (pt == 0 || pt == 2) {
					// var res = MessageBox.Show(this, ..MediaDirIsAbs, ..Warning, YesNo)
					DialogResult res = MessageBox.Show(this, Resources.MediaDirIsAbs, Resources.Warning, MessageBoxButtons.YesNo);
					// if res == No -> return null
					if (res == DialogResult.No) return null;
					// if not Directory.Exists(val)
					if (!Directory.Exists(val)) {
						// res = MessageBox.Show(this, string.Format(..DirNotExistCreate, val), .., YesNoCancel)
						res = MessageBox.Show(this, string.Format(Resources.DirNotExistCreate, val), Resources.DirNotExist,
							MessageBoxButtons.YesNoCancel);
						// if res == Cancel -> return null
						if (res == DialogResult.Cancel) return null;
						// else if res == Yes
						else if (res == DialogResult.Yes) {
							// if not Directory.CreateDirectory(val).Exists
							if (!Directory.CreateDirectory(val).Exists) {
								// res = MessageBox.Show(this, ..CantCreateDirX, ..CantCreateDir, YesNo)
								res = MessageBox.Show(this, Resources.CantCreateDirX, Resources.CantCreateDir, MessageBoxButtons.YesNo);
								// if res == No -> return null
								if (res == DialogResult.No) return null;
								// -> val
								return val;
							}
						// else
						} else {
							// -> val
							return val;
						}
					}
				// else if pt == 3
				} else if (pt == 3) {
					// var dir = fileDir + "\\" + val
					string dir = fileDir + "\\" + val;
					// if not Directory.Exists(dir)
					if (!Directory.Exists(dir)) {
						// var res = MessageBox.Show(this, string.Format(..DirNotExistCreate, dir), .., YesNoCancel)
						DialogResult res = MessageBox.Show(this, string.Format(Resources.DirNotExistCreate, dir), Resources.DirNotExist,
							MessageBoxButtons.YesNoCancel);
						// if res == Cancel -> return null
						if (res == DialogResult.Cancel) return null;
						// else if res == Yes
						else if (res == DialogResult.Yes) {
							// if not Directory.CreateDirectory(dir).Exists
							if (!Directory.CreateDirectory(dir).Exists) {
								// res = MessageBox.Show(this, ..CantCreateDirX, ..CantCreateDir, YesNo)
								res = MessageBox.Show(this, Resources.CantCreateDirX, Resources.CantCreateDir, MessageBoxButtons.YesNo);
								// if res == No -> return null
								if (res == DialogResult.No) return null;
								// -> val
								return val;
							}
						// else
						} else {
							// -> val
							return val;
						}
					}
				}
			}
			// -> val
			return val;
		}

		// proc makeTreeVisible(tp: ViewState)
		internal void makeTreeVisible(ViewState tp) {
			// if tp != null
			if (tp != null) {
				// tc.sX = tp.sX; tc.sY = tp.sY; tc.k = tp.k
				tc.sX = tp.sX; tc.sY = tp.sY; tc.k = tp.k;
				// tc.Invalidate
				tc.Invalidate();
				// return
				return;
			}
			// var w = float(tc.Width)
			float w = tc.Width;
			// var h = float(tc.Height)
			float h = tc.Height;
			// var ww = h / w
			float ww = h / w;
			// var xx, yy: float
			float xx, yy;
			// var rr = float.MaxValue
			float rr = float.MaxValue;
			// if ww < 1
			if (ww < 1) {
				// xx = rr
				xx = rr;
				// yy = rr * ww
				yy = rr * ww;
			// else if ww > 1
			} else if (ww > 1) {
				// yy = rr
				yy = rr;
				// xx = rr / ww
				xx = rr / ww;
			// else
			} else {
				// xx = yy = rr
				xx = yy = rr;
			}
			// for p in pers.Values
			foreach (Person p in pers.Values) {
				// if p.y0 < h && p.x0 < w //inside visible region?
				if (p.y0 < h && p.x0 < w) { //inside visible region?
					// xx = w; yy = h
					xx = w; yy = h;
					// break
					break;
				// else if p.y0 < yy && p.x0 < xx //in the rect (0,0)-(xx,yy)?
				} else if (p.y0 < yy && p.x0 < xx) { //in the rect (0,0)-(xx,yy)?
					// if p.x0 * ww > p.y0
					if (p.x0 * ww > p.y0) {
						// xx = p.x0
						xx = p.x0;
						// yy = xx * ww
						yy = xx * ww;
					// else
					} else {
						// yy = p.y0
						yy = p.y0;
						// xx = yy / ww
						xx = yy / ww;
					}
				}
			}
			// xx *= 1.2; yy *= 1.2
			xx *= 1.2f; yy *= 1.2f;
			//fit all the visible persons and 20%
			// tc.zoomRect(0, 0, xx, yy)
			tc.zoomRect(0f, 0f, xx, yy);
		}

		// func perToString(p: Person, form: int, clones: Dictionary<string, Record> = null): string
		internal string perToString(Person p, int form, Dictionary<string, Record> clones) {
			// if p == null -> return NotFound
			if (p == null) return Resources.NotFound;
			// if clones != null && clones.ContainsKey(p.id) then p = recEdit.clones[p.id]
			if (clones != null && clones.ContainsKey(p.id)) p = (Person) recEdit.clones[p.id];
			// sb = StringBuilder
			StringBuilder sb = new StringBuilder();
			// n = if form & 1 == 0 then U.INITIALS(p.name) else p.name //name or initials
			string n = (form & 1) == 0 ? U.INITIALS(p.name) : p.name;
			// f = if p.fam.Length > 0 then p.fam else Resources.unknown
			string f = p.fam.Length > 0 ? p.fam : Resources.unknown;
			// switch form & 3
			switch (form & 3) {
			// case 0 //name+fam
			case 0:
				// sb.Append(n); sb.Append(f) //name+fam
				sb.Append(n); sb.Append(f);
				// form & 3 selects the order: 0 name and surname with no separator, 1 "name
				// surname", 2 "surname name", 3 "surname, name". Bit 0 also selects the full name
				// over initials, so orders 0 and 2 always use initials. Bits 2 and 3 pick the date
				// format, and bit 4 adds parents, partners and children. Form 7 therefore gives
				// "surname, full name" with date format 1.
				break;
			// case 1 //name fam
			case 1:
				// if n.Length > 0: sb.Append(n); sb.Append(' ')
				if (n.Length > 0) {sb.Append(n); sb.Append(' ');}
				// sb.Append(f)
				sb.Append(f);
				break;
			// case 2 //fam name
			case 2:
				// sb.Append(f)
				sb.Append(f);
				// if n.Length > 0: sb.Append(' '); sb.Append(n)
				if (n.Length > 0) {sb.Append(' '); sb.Append(n);}
				break;
			// else //fam, name
			default:
				// sb.Append(f)
				sb.Append(f);
				// if n.Length > 0: sb.Append(", "); sb.Append(n)
				if (n.Length > 0) {sb.Append(", "); sb.Append(n);}
				break;
			}
			// sb.Append(p.getDates(form >> 2 & 3))
			sb.Append(p.getDates(form >> 2 & 0x3));
			// if form & 0x10 > 0 // parents
			if ((form & 0x10) > 0) { // parents
				// fr = p.getAll("FAMC")
				Record[] fr = p.getAll("FAMC");
				// if fr != null
				if (fr != null) {
					// for r in fr
					foreach (Record r in fr) {
						// ff = fams[r.rfr]
						Family ff = fams[r.rfr];
						// var pedir = r.get("PEDI")
						Record pedir = r.get("PEDI");
						// var st = if pedir != null then " (" + pedir.val + ")" else ""
						string st = pedir != null ? " (" + pedir.val + ")" : "";
						// var par = ff.get("HUSB")
						Record par = ff.get("HUSB");
						// if par != null: sb.Append("\r\n").Append(Resources.father2).Append(perToString(pers[par.rfr], 7)).Append(st)
						if (par != null) sb.Append("\r\n").Append(Resources.father2).Append(perToString(pers[par.rfr], 7, null)).Append(st);
						// par = ff.get("WIFE")
						par = ff.get("WIFE");
						// if par != null: sb.Append("\r\n").Append(Resources.mother2).Append(perToString(pers[par.rfr], 7)).Append(st)
						if (par != null) sb.Append("\r\n").Append(Resources.mother2).Append(perToString(pers[par.rfr], 7, null)).Append(st);
					}
				}
				// if p.sex != 'U'
				if (p.sex != 'U') {
					// fr = p.getAll("FAMS")
					fr = p.getAll("FAMS");
					// if fr != null
					if (fr != null) {
						// for r in fr
						foreach (Record r in fr) {
							// var fam = fams[r.rfr]
							Family fam = fams[r.rfr];
							// var par = fam.get(if(p.sex == 'M') "WIFE" else "HUSB") //spouse
							Record par = fam.get(p.sex == 'M' ? "WIFE" : "HUSB");
							// if par != null: sb.Append("\r\n").Append(if(p.sex == 'M') Resources.wife2 else Resources.husband2).Append(perToString(pers[par.rfr], 7))
							if (par != null) sb.Append("\r\n").Append(p.sex == 'M' ? Resources.wife2 : Resources.husband2).Append(perToString(pers[par.rfr], 7, null));
							// chl = fam.getAll("CHIL")
							Record[] chl = fam.getAll("CHIL");
							// if chl != null
							if (chl != null) {
								// sb.Append(if(par != null and fr.Length > 1) ", " else "\r\n").Append(Resources.children2)
								sb.Append(par != null && fr.Length > 1 ? ", " : "\r\n").Append(Resources.children2);
								// fl = chl.Length
								int fl = chl.Length;
								// for i in 0 until fl
								for (int i = 0; i < fl; i++) {
									// child = pers[chl[i].rfr]
									Person child = pers[chl[i].rfr];
									// if child.name.Length > 0
									if (child.name.Length > 0) {
										// var cf = child.name
										string cf = child.name;
										// var k = cf.IndexOf(' ')
										int k = cf.IndexOf(' ');
										// if k > 0: cf = cf.Substring(0, k)
										if (k > 0) cf = cf.Substring(0, k);
										// sb.Append(cf)
										sb.Append(cf);
									// else if child.sex == 'M'
									} else if (child.sex == 'M') {
										// sb.Append(Resources.son)
										sb.Append(Resources.son);
									// else if child.sex == 'F'
									} else if (child.sex == 'F') {
										// sb.Append(Resources.daughter)
										sb.Append(Resources.daughter);
									// else
									} else {
										// sb.Append(Resources.unknown)
										sb.Append(Resources.unknown);
									}
									// if i < fl - 1: sb.Append(", ")
									if (i < fl - 1) sb.Append(", ");
								}
							}
						}
					}
				}
			}
			// -> sb.ToString
			return sb.ToString();
		}

		// func famToString(f: Family, form: int, clones: Dictionary<string, Record> = null): string
		internal string famToString(Family f, int form, Dictionary<string, Record> clones) {
			// if f == null -> return NotFound
			if (f == null) return Resources.NotFound;
			// var hasClones = clones != null
			bool hasClones = clones != null;
			// sb = StringBuilder
			StringBuilder sb = new StringBuilder();
			// var par = f.get("HUSB")
			Record par = f.get("HUSB");
			// if par != null
			if (par != null) {
				// var p: Person = null
				Person p = null;
				// if hasClones && clones.ContainsKey(par.rfr) then p = clones[par.rfr]
				if (hasClones && clones.ContainsKey(par.rfr)) p = (Person) clones[par.rfr];
				// if p == null then p = pers[par.rfr]
				if (p == null) p = pers[par.rfr];
				// sb.Append(if form == R2P then perToString(p, R2P) else Resources.husband2 + perToString(p, R2P1))
				sb.Append(form == 0 ? perToString(p, 0, clones) : Resources.husband2 + perToString(p, 5, clones));
			}
			// var par2 = f.get("WIFE")
			Record par2 = f.get("WIFE");
			// if form == FTODIV && par != null && par2 != null: sb.Append(" + ")
			if (form == 0 && par != null && par2 != null) sb.Append(" + ");
			// if par2 != null
			if (par2 != null) {
				// var p: Person = null
				Person p = null;
				// if hasClones && clones.ContainsKey(par2.rfr) then p = clones[par2.rfr]
				if (hasClones && clones.ContainsKey(par2.rfr)) p = (Person) clones[par2.rfr];
				// if p == null then p = pers[par2.rfr]
				if (p == null) p = pers[par2.rfr];
				// sb.Append(if form == R2P then perToString(p, R2P) else (if par != null then "\r\n" else "") + Resources.wife2 + perToString(p, R2P1))
				sb.Append(form == 0 ? perToString(p, 0, clones) : (par != null ? "\r\n" : "") + Resources.wife2 + perToString(p, 5, clones));
			}
			// sb.Append(if form == R2P then " (" else (if par != null or par2 != null then "\r\n" else "") + Resources.children2)
			sb.Append(form == 0 ? " (" : (par != null || par2 != null ? "\r\n" : "") + Resources.children2);
			// var ch = f.getAll("CHIL")
			Record[] ch = f.getAll("CHIL");
			// if ch != null
			if (ch != null) {
				// var l = ch.Length
				int l = ch.Length;
				// for i in 0 until l
				for (int i = 0; i < l; i++) {
					// var child: Person
					Person child;
					// if hasClones && clones.ContainsKey(ch[i].rfr) then child = clones[ch[i].rfr]
					if (hasClones && clones.ContainsKey(ch[i].rfr)) child = (Person) clones[ch[i].rfr]; else child = null;
					// if child == null then child = pers[ch[i].rfr]
					if (child == null) child = pers[ch[i].rfr];
					// var str = U.SPLIT_NAME(child.getVal("NAME"))[0]
					string str = U.SPLIT_NAME(child.getVal("NAME"))[0];
					// if str != null
					if (str != null) {
						// var j = str.IndexOf(' ')
						int j = str.IndexOf(' ');
						// if j > 0: str = str.Substring(0, j)
						if (j > 0) str = str.Substring(0, j);
					}
					// var rec = child.get("SEX")
					Record rec = child.get("SEX");
					// Sex is the first character of the SEX value; a child with no SEX record
					// counts as unknown. Form 0 yields the one-line "A + B (children)" form, and
					// any other form yields labelled lines.
					char sex = rec == null ? 'U' : rec.val[0];
					// sb.Append(str != null ? str : sex == 'M' ? .son : sex == 'F' ? ..daughter : ..unknown)
					sb.Append(str != null ? str : sex == 'M' ? Resources.son : sex == 'F' ? Resources.daughter : Resources.unknown);
					// sb.Append(if i == l-1 then "" else ", ")
					sb.Append(i == l-1 ? "" : ", ");
				}
			// else
			} else {
				// sb.Append(if form == R2P then ..nochildren else Resources.no)
				sb.Append(form == 0 ? Resources.nochildren : Resources.no);
			}
			// sb.Append(if form == FTODIV then ')' else '.')
			sb.Append(form == 0 ? ')' : '.');
			// -> sb.ToString
			return sb.ToString();
		}

		// func checkSaved(): bool
		private bool checkSaved() {
			// if treeChgd
			if (treeChgd) {
				// var ans = MessageBox.Show(..FileWasChgd, ..SaveFile, YesNoCancel, Exclamation)
				DialogResult ans = MessageBox.Show(Resources.FileWasChgd, Resources.SaveFile, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
				// if ans == Yes
				if (ans == DialogResult.Yes) {
					// if fileName != null && ".rel".Equals(fileExt)
					if (fileName != null && ".rel".Equals(fileExt)) {
						// -> saveFile(filePath)
						return saveFile(filePath);
					// else
					} else {
						// -> saveFileAs
						return saveFileAs();
					}
				// else if ans == Cancel -> false
				} else if (ans == DialogResult.Cancel) return false;
			}
			// -> true
			return true;
		}

		// proc checkFrames(show: bool)
		internal void checkFrames(bool show) {
			// if show
			if (show) {
				// persList.BringToFront
				persList.BringToFront();
				// persList.Owner = if persList.cbOnTop.Checked then this else null
				persList.Owner = persList.cbOnTop.Checked ? this : null;
				// famList.BringToFront
				famList.BringToFront();
				// famList.Owner = if famList.cbOnTop.Checked then this else null
				famList.Owner = famList.cbOnTop.Checked ? this : null;
				// if recList != null
				if (recList != null) {
					// recList.BringToFront
					recList.BringToFront();
					// recList.Owner = if recList.cbOnTop.Checked then this else null
					recList.Owner = recList.cbOnTop.Checked ? this : null;
				}
				// infoFrame.BringToFront
				infoFrame.BringToFront();
				// infoFrame.Owner = if infoFrame.cbOnTop.Checked then this else null
				infoFrame.Owner = infoFrame.cbOnTop.Checked ? this : null;
			// else
			} else {
				// persList.SendToBack
				persList.SendToBack();
				// persList.Owner = null
				persList.Owner = null;
				// famList.SendToBack
				famList.SendToBack();
				// famList.Owner = null
				famList.Owner = null;
				// if recList != null
				if (recList != null) {
					// recList.SendToBack
					recList.SendToBack();
					// recList.Owner = null
					recList.Owner = null;
				}
				// infoFrame.SendToBack
				infoFrame.SendToBack();
				// infoFrame.Owner = null
				infoFrame.Owner = null;
			}
		}

		// proc fillSchema(list: List<List<RecTemplate>>; chain: List<RecTemplate>; rt: RecTemplate)
		private void fillSchema(List<List<RecTemplate>> list, List<RecTemplate> chain, RecTemplate rt) {
			// chain.Add(rt)
			chain.Add(rt);
			// var pos = chain.Count
			int pos = chain.Count;
			// if rt.user && rt.rts == null -> list.Add(List<RecTemplate>(chain))
			if (rt.user && rt.rts == null) list.Add(new List<RecTemplate>(chain));
			// if rt.rts != null
			if (rt.rts != null) {
				// for r1 in rt.rts
				foreach (RecTemplate r1 in rt.rts) {
					// fillSchema(list, chain, r1)
					fillSchema(list, chain, r1);
					// chain.RemoveAt(pos)
					chain.RemoveAt(pos);
				}
			}
		}

		// func getSchema(): Record
		internal Record getSchema() {
			// var st = RecTemplate("") // dummy templ
			RecTemplate st = new RecTemplate("");
			// var tm2 = RecTemplate("")
			RecTemplate tm2 = new RecTemplate("");
			// tm2.len = int.MaxValue
			tm2.len = int.MaxValue;
			// var rt = Record // 0 SCHEMA
			Record rt = new Record(); // 0 SCHEMA
			// rt.tag = "SCHEMA" // various temlates tags
			rt.tag = "SCHEMA"; // various temlates tags
			// rt.lev = 1 // level
			rt.lev = 1; // level
			// rt.tmpl = st // template
			rt.tmpl = st; // template
			// var li = List<RecTemplate> // chain of user defined templates of one path
			List<RecTemplate> li = new List<RecTemplate>(); // chain of user defined templates of one path
			// var li1 = List<List<RecTemplate>>() // all chains of user defined templates
			List<List<RecTemplate>> li1 = new List<List<RecTemplate>>(); // all chains of user defined templates
			// for r in stdtempls.Values
			foreach (RecTemplate r in stdtempls.Values) {
				// fillSchema(li1, li, r)
				fillSchema(li1, li, r);
				// li.Clear
				li.Clear();
			}
			// for ls in li1
			foreach (List<RecTemplate> ls in li1) {
				// var n = ls.Count
				int n = ls.Count;
				// var rr = rt // first is "SCHEMA"
				Record rr = rt; // first is "SCHEMA"
				// for i in 0 until n
				for (int i = 0; i < n; i++) {
					// r = ls[i]
					RecTemplate r = ls[i];
					// var rx = rr.get(r.tag)
					Record rx = rr.get(r.tag);
					// if rx == null
					if (rx == null) {
						// rx = Record
						rx = new Record();
						// rx.tag = r.tag
						rx.tag = r.tag;
						// rx.lev = i + 2
						rx.lev = i + 2;
						// rx.tmpl = st
						rx.tmpl = st;
						// if rr.recs == null -> rr.recs = Record[] {rx}
						if (rr.recs == null)
							rr.recs = new Record[] {rx};
						// else
						else {
							// var le = rr.recs.Length
							int le = rr.recs.Length;
							// var recs = Record[le+1]
							Record[] recs = new Record[le+1];
							// Array.Copy(rr.recs, 0, recs, 0, le)
							Array.Copy(rr.recs, 0, recs, 0, le);
							// recs[le] = rx
							recs[le] = rx;
							// rr.recs = recs
							rr.recs = recs;
						}
					}
					// if r.user && rx.get(LABL) == null
					if (r.user && rx.get("LABL") == null) {
						// makeSchemaUserTempl(r, rx, i, st, tm2)
						makeSchemaUserTempl(r, rx, i, st, tm2);
					}
					// rr = rx
					rr = rx;
				}
			}
			// -> rt
			return rt;
		}

		// proc makeSchemaUserTempl(rt: RecTemplate; r: Record; i: int; temp, temphlp: RecTemplate)
		private void makeSchemaUserTempl(RecTemplate rt, Record r, int i, RecTemplate temp, RecTemplate temphlp) {
			// add recArr = Record[] {LABL, DEFN, _TYPE, _MIN, _MAX, _LEN, _REF (if rt.rfr != null), _HLP (if rt.help != null), _VAL}
			int num = 6 + (rt.rfr == null ? 0 : 1) + (rt.help == null ? 0 : 1) + (rt.val == null ? 0 : rt.val.Length);
			// Six attributes are always written, plus _REF and _HLP when set and one _VAL per
			// variant. For example, a reference, no help and three variants give 6 + 1 + 0 + 3 =
			// 10 records.
			Record[] add = new Record[num];
			int k = 0;
			// The SCHEMA record is level 1 and the tag at chain position i is level i + 2, so its
			// attribute records sit one level deeper. For example, a top tag at i 0 is level 2 and
			// its LABL is level 3, matching the levels read back by addUserTemplsFromGedSchema.
			int level = i + 3;
			add[k] = new Record(); add[k].tag = "LABL"; add[k].val = rt.def; add[k].lev = level; add[k].tmpl = temp; k++;
			add[k] = new Record(); add[k].tag = "DEFN"; add[k].val = rt.comment; add[k].lev = level; add[k].tmpl = temp; k++;
			add[k] = new Record(); add[k].tag = "_TYPE"; add[k].val = rt.type.ToString(); add[k].lev = level; add[k].tmpl = temp; k++;
			add[k] = new Record(); add[k].tag = "_MIN"; add[k].val = rt.min.ToString(); add[k].lev = level; add[k].tmpl = temp; k++;
			add[k] = new Record(); add[k].tag = "_MAX"; add[k].val = rt.max.ToString(); add[k].lev = level; add[k].tmpl = temp; k++;
			add[k] = new Record(); add[k].tag = "_LEN"; add[k].val = rt.len.ToString(); add[k].lev = level; add[k].tmpl = temp; k++;
			if (rt.rfr != null) {add[k] = new Record(); add[k].tag = "_REF"; add[k].val = rt.rfr; add[k].lev = level; add[k].tmpl = temp; k++;}
			// _HLP uses temphlp, whose unlimited length lets the help text take paragraph form.
			if (rt.help != null) {add[k] = new Record(); add[k].tag = "_HLP"; add[k].val = rt.help; add[k].lev = level; add[k].tmpl = temphlp; k++;}
			if (rt.val != null) {foreach (string s in rt.val) {add[k] = new Record(); add[k].tag = "_VAL"; add[k].val = s; add[k].lev = level; add[k].tmpl = temp; k++;}}
			// if r.recs == null -> r.recs = add
			if (r.recs == null) r.recs = add;
			// else
			else {
				// var len = r.recs.Length
				int len = r.recs.Length;
				// var n = Record[len+add.Length]
				Record[] n = new Record[len+num];
				// Array.Copy(r.recs, 0, n, 0, len)
				Array.Copy(r.recs, 0, n, 0, len);
				// Array.Copy(add, 0, n, len, add.Length)
				Array.Copy(add, 0, n, len, num);
				// r.recs = n
				r.recs = n;
			}
		}

		// func saveFile(path: string): bool
		internal bool saveFile(string path) {
			// if pers.Count == 0
			if (pers.Count == 0) {
				// MessageBox.Show(this, ..NoPersInTree, ..NothToSave)
				MessageBox.Show(this, Resources.NoPersInTree, Resources.NothToSave);
				// -> false
				return false;
			}
			// Cursor = Cursors.WaitCursor
			this.Cursor = Cursors.WaitCursor;
			//checking tree location
			//l = pers.Values
			ICollection<Person> l = this.pers.Values;
			//bnd = getBounds(l)
			int[] bnd = getBounds(l);
			//var mn = 50
			int mn = 50;
			//var mx = mn + 100
			int mx = mn + 100;
			// if bnd[0] < mn || bnd[0] > mx || bnd[2] < mn || bnd[2] > mx
			if (bnd[0] < mn || bnd[0] > mx || bnd[2] < mn || bnd[2] > mx) {
				// dx = mn - bnd[0]
				int dx = mn - bnd[0];
				// dy = mn - bnd[2]
				int dy = mn - bnd[2];
				// for p in l
				foreach (Person p in l) {
					// p.x0 += dx; p.xC += dx; p.x1 += dx
					p.x0 += dx; p.xC += dx; p.x1 += dx;
					// p.y0 += dy; p.y1 += dy
					p.y0 += dy; p.y1 += dy;
				}
				// tc.sX += dx * tc.k; tc.sY += dy * tc.k
				tc.sX += dx * tc.k; tc.sY += dy * tc.k;
				// tc.Invalidate
				tc.Invalidate();
			}
			//now writing output file
			MBinaryWriter dout = null;
			// try
			try {
				// dout = MBinaryWriter(FileStream(path, FileMode.Create, FileAccess.Write))
				dout = new MBinaryWriter(new FileStream(path, FileMode.Create, FileAccess.Write));
				// dout.Write(file signature)
				dout.Write(Encoding.GetEncoding(1252).GetBytes("Relatives©A.Pritator-1998"));
				// dout.Write((byte) 5)
				dout.Write((byte) 5);
				// dout.Write((byte) 5)
				dout.Write((byte) 5);
				// if tmplChgd
				if (tmplChgd) {
					// h2 = head.Copy as Header
					Header h2 = (Header) head.Copy();
					// var sch = getSchema
					Record sch = getSchema();
					// var n = h2.recs.Length
					int n = h2.recs.Length;
					// var r = Record[n + 1]
					Record[] r = new Record[n + 1];
					// r[0] = sch
					r[0] = sch;
					// Array.Copy(h2.recs, 0, r, 1, n)
					Array.Copy(h2.recs, 0, r, 1, n);
					// h2.recs = r
					h2.recs = r;
					// h2.write(dout)
					h2.write(dout);
				// else
				} else {
					// head.write(dout)
					head.write(dout);
				}
				// var L = pers.Count
				int L = pers.Count;
				// dout.WriteInt32LE(L)
				dout.WriteInt32LE(L);
				// for pp in l
				foreach (Person pp in l) pp.write(dout);
				// L = fams.Count
				L = fams.Count;
				// dout.WriteInt32LE(L)
				dout.WriteInt32LE(L);
				// if L != 0
				if (L != 0) {
					// for f in fams.Values
					foreach (Family f in fams.Values) {
						// f.write(dout)
						f.write(dout);
					}
				}
				// L = records.Count
				L = records.Count;
				// dout.WriteInt32LE(L)
				dout.WriteInt32LE(L);
				// if L != 0
				if (L != 0) {
					// for r in records.Values
					foreach (Record r in records.Values) {
						// r.write(dout)
						r.write(dout);
					}
				}
				// treeChgd = false
				treeChgd = false;
				// Text = fileName + " - Relatives LIGHT"
				Text = fileName + " - " + Resources.Relatives + " LIGHT";
			// <<Exception e>> catch (Exception e)
			} catch (Exception e) {
				// MessageBox.Show(this, string.Format(..FileWriteErr, e.Message), ..Error)
				MessageBox.Show(this, string.Format(Resources.FileWriteErr, e.Message), Resources.Error);
				// -> false
				return false;
			// finally
			} finally {
				// if dout != null: dout.Dispose
				if (dout != null) dout.Dispose();
				// Cursor = Cursors.Default
				this.Cursor = Cursors.Default;
			}
			// -> true
			return true;
		}

		// func saveFileAs(): bool
		private bool saveFileAs() {
			// if pers.Count = 0
			if (pers.Count == 0) {
				// MessageBox.Show(this, ..NoPersInTree, ..NothToSave)
				MessageBox.Show(this, Resources.NoPersInTree, Resources.NothToSave);
				// -> false
				return false;
			}
			// saveDlg: SaveFileDialog
			SaveFileDialog saveDlg = new SaveFileDialog();
			// saveDlg.Title = ..SaveFileAs
			saveDlg.Title = Resources.SaveFileAs;
			// saveDlg.Filter = "Relatives file|*.rel"
			saveDlg.Filter = "Relatives file|*.rel";
			// saveDlg.FileName = if fileName == null or not ".rel".Equals(fileExt) then "*.rel" else fileName
			saveDlg.FileName = fileName == null || !".rel".Equals(fileExt) ? "*.rel" : fileName;
			// U.IS_URL(fileDir)
			U.IS_URL(fileDir);
			// if fileDir != null && not U.IS_URL(fileDir) -> saveDlg.InitialDirectory = fileDir
			if (fileDir != null && !U.IS_URL(fileDir))
				saveDlg.InitialDirectory = fileDir;
			// if saveDlg.ShowDialog != DialogResult.OK -> return false
			if (saveDlg.ShowDialog() != DialogResult.OK) return false;
			// filePath = saveDlg.FileName
			filePath = saveDlg.FileName;
			// fileDir = Path.GetDirectoryName(filePath)
			fileDir = Path.GetDirectoryName(filePath);
			// if not filePath.EndsWith(".rel") then filePath += ".rel"
			if (!filePath.EndsWith(".rel")) filePath += ".rel";
			//set file name correctly, even if it contained .rel as part of it
			//fileName = Path.GetFileName(filePath)
			fileName = Path.GetFileName(filePath);
			// fileExt = ".rel"
			fileExt = ".rel";
			// if saveFile(filePath) -> updateRecent(filePath); return true else return false
			if (saveFile(filePath)) {updateRecent(filePath); return true;} else return false;
		}

		// func saveSelected(): bool
		internal bool saveSelected() {
			// saveDlg = SaveFileDialog
			SaveFileDialog saveDlg = new SaveFileDialog();
			// saveDlg.Title = ..SaveSelAs
			saveDlg.Title = Resources.SaveSelAs;
			// saveDlg.Filter = "Relatives file|*.rel"
			saveDlg.Filter = "Relatives file|*.rel";
			// if fileName == null or not ".rel".Equals(fileExt) then saveDlg.FileName = "*.rel"
			if (fileName == null || !".rel".Equals(fileExt)) saveDlg.FileName = "*.rel";
			// else if fileName.EndsWith(".rel") then saveDlg.FileName = fileName.Substring(0, fileName.Length - 4) + "_selection.rel"
			else if (fileName.EndsWith(".rel",StringComparison.InvariantCultureIgnoreCase)) saveDlg.FileName = fileName.Substring(0, fileName.Length - 4) + "_selection.rel";
			// else saveDlg.FileName = fileName + "_selection.rel"
			else saveDlg.FileName = fileName + "_selection.rel";
			// if fileDir != null then saveDlg.InitialDirectory = fileDir
			if (fileDir != null) saveDlg.InitialDirectory = fileDir;
			// if saveDlg.ShowDialog != DialogResult.OK -> return false
			if (saveDlg.ShowDialog() != DialogResult.OK) return false;
			// var sp = saveDlg.FileName
			string sp = saveDlg.FileName;
			// if not sp.EndsWith(".rel") then sp += ".rel"
			if (!sp.EndsWith(".rel")) sp += ".rel";
			// Cursor = Cursors.WaitCursor
			this.Cursor = Cursors.WaitCursor;
			// sele = Selection(this)
			Selection sele = new Selection(this);
			// sele.set(tc.sel, false)
			sele.set(tc.sel, false);
			// sele.addShared(true)
			sele.addShared(true);
			// The layout matches saveFile, so openFile reads a saved selection like any tree.
			// addShared brings along the shared records the selected people refer to.
			MBinaryWriter dout = null;
			// try
			try {
				// dout = MBinaryWriter(FileStream(sp, FileMode.Create, FileAccess.Write))
				dout = new MBinaryWriter(new FileStream(sp, FileMode.Create, FileAccess.Write));
				// dout.Write(file signature)
				dout.Write(Encoding.GetEncoding(1252).GetBytes("Relatives©A.Pritator-1998"));
				// dout.Write((byte) 5)
				dout.Write((byte) 5);
				// dout.Write((byte) 5)
				dout.Write((byte) 5);
				// if tmplChgd
				if (tmplChgd) {
					// h2 = head.Copy as Header
					Header h2 = (Header) head.Copy();
					// var sch = getSchema
					Record sch = getSchema();
					// var n = h2.recs.Length
					int n = h2.recs.Length;
					// var r = Record[n + 1]
					Record[] r = new Record[n + 1];
					// r[0] = sch
					r[0] = sch;
					// Array.Copy(h2.recs, 0, r, 1, n)
					Array.Copy(h2.recs, 0, r, 1, n);
					// h2.recs = r
					h2.recs = r;
					// h2.write(dout)
					h2.write(dout);
				// else
				} else {
					// head.write(dout)
					head.write(dout);
				}
				// var pp = sele.persons.Values
				ICollection<Person> pp = sele.persons.Values;
				// var L = pp.Count
				int L = pp.Count;
				// dout.WriteInt32LE(L)
				dout.WriteInt32LE(L);
				// for p in pp
				foreach (Person p in pp) {
					// p.xC = p.xC - sele.xMin + 100
					p.xC = p.xC - sele.xMin + 100;
					// p.y0 = p.y0 - sele.yMin + 100
					p.y0 = p.y0 - sele.yMin + 100;
					// p.write(dout)
					p.write(dout);
				}
				// var ff = sele.families.Values
				ICollection<Family> ff = sele.families.Values;
				// L = ff.Count
				L = ff.Count;
				// dout.WriteInt32LE(L)
				dout.WriteInt32LE(L);
				// for f in ff
				foreach (Family f in ff) {
					// f.write(dout)
					f.write(dout);
				}
				// var rr = sele.records.Values
				ICollection<Record> rr = sele.records.Values;
				// L = rr.Count
				L = rr.Count;
				// dout.WriteInt32LE(L)
				dout.WriteInt32LE(L);
				// for rm in rr
				foreach (Record rm in rr) {
					// rm.write(dout)
					rm.write(dout);
				}
			// <<Exception e>> catch (Exception e)
			} catch (Exception e) {
				// MessageBox.Show(this, string.Format(..FileWriteErr, e.Message), ..Error)
				MessageBox.Show(this, string.Format(Resources.FileWriteErr, e.Message), Resources.Error);
				// -> false
				return false;
			// finally
			} finally {
				// if dout != null: dout.Dispose
				if (dout != null) dout.Dispose();
				// Cursor = Cursors.Default
				this.Cursor = Cursors.Default;
			}
			// -> true
			return true;
		}

		// proc createNewFile
		internal void createNewFile() { //from menu or by fail in ImpGed
			// dlg: SaveFileDialog
			SaveFileDialog dlg = new SaveFileDialog();
			// dlg.Title = ..NewFile_
			dlg.Title = Resources.NewFile_;
			// dlg.FileName = "*.rel"
			dlg.FileName = "*.rel";
			// dlg.Filter = "Relatives file|*.rel"
			dlg.Filter = "Relatives file|*.rel";
			// if fileDir != null && not U.IS_URL(fileDir): dlg.InitialDirectory = fileDir
			if (fileDir != null && !U.IS_URL(fileDir)) dlg.InitialDirectory = fileDir;
			// if dlg.ShowDialog != DialogResult.OK -> return
			if (dlg.ShowDialog() != DialogResult.OK) return;
			// var fp = dlg.FileName
			string fp = dlg.FileName;
			// if not fp.ToLower.EndsWith(".rel") then fp += ".rel"
			if (!fp.ToLower().EndsWith(".rel")) fp += ".rel";
			// if tmplChgd
			if (tmplChgd) {
				// try fillStdTemplsBin(U.EXEDIR + "lang\\" + U.LANG) catch e: MessageBox.Show(..); Environment.Exit(0)
				try {
					// The templates are reset before the empty tree starts, so user tags from the
					// previous tree do not carry over.
					fillStdTemplsBin(U.EXEDIR + "lang\\" + U.LANG);
				} catch (Exception e) {
					MessageBox.Show(this, e.Message + "\nThe program can not run...", "Error!",
							MessageBoxButtons.OK, MessageBoxIcon.Hand);
					Environment.Exit(0);
				}
			}
			// filePath = fp
			filePath = fp;
			// fileDir = Path.GetDirectoryName(fp)
			fileDir = Path.GetDirectoryName(fp);
			// fileName = Path.GetFileName(fp)
			fileName = Path.GetFileName(fp);
			// fileExt = ".rel"
			fileExt = ".rel";
			// pers.Clear
			pers.Clear();
			// fams.Clear
			fams.Clear();
			// records.Clear
			records.Clear();
			// head = Header(true)
			head = new Header(true);
			// getReady(null)
			getReady(null);
		}

		// static func getBounds(ps: ICollection<Person>): int[4]
		internal static int[] getBounds(ICollection<Person> ps) {
			// minY = INTEGER.MAX_VALUE
			int minY = int.MaxValue;
			// maxX = INTEGER.MIN_VALUE
			int maxX = int.MinValue;
			// minX = INTEGER.MAX_VALUE
			int minX = int.MaxValue;
			// maxY = INTEGER.MIN_VALUE
			int maxY = int.MinValue;
			// for p in ps
			foreach (Person p in ps) {
				// var q = p.x1
				int q = p.x1;
				// if q > maxX: maxX = q
				if (q > maxX) maxX = q;
				// if p.x0 < minX: minX = p.x0
				if (p.x0 < minX) minX = p.x0;
				// q = p.y1
				q = p.y1;
				// if q > maxY: maxY = q
				if (q > maxY) maxY = q;
				// if p.y0 < minY: minY = p.y0
				if (p.y0 < minY) minY = p.y0;
			}
			// -> int{minX, maxX, minY, maxY}
			return new int[] {minX, maxX, minY, maxY};
		}

		// The person, family or shared record of an id, or null.
		internal Record find(string id) {
			// Persons are checked first, then families, then shared records.
			if (pers.ContainsKey(id)) return pers[id];
			if (fams.ContainsKey(id)) return fams[id];
			if (records.ContainsKey(id)) return records[id];
			return null;
		}

		// func getNewId(prefix: string): string
		internal string getNewId(string prefix) {
			// var i = 1
			int i = 1;
			// var id = prefix + i
			string id = prefix + i;
			// Persons get the prefix "P", families "F", and shared records their own tag, such as
			// "NOTE1", so each dictionary gets its own id series.
			switch (prefix) {
				// case "P": increment while pers.ContainsKey(id)
				case "P":
					// The lowest free number is used, so gaps are reused. For example, P1 and P3
					// present give P2.
					while (pers.ContainsKey(id))
						id = prefix + (++i);
					break;
				case "F":
					while (fams.ContainsKey(id))
						id = prefix + (++i);
					break;
				default:
					while (records.ContainsKey(id))
						id = prefix + (++i);
					break;
			}
			// -> id
			return id;
		}

		// static func addUserTemplsFromSchemaRec(schema: Record; par: RecTemplate)
		internal static void addUserTemplsFromSchemaRec(Record schema, RecTemplate par) {
			// if schema.recs == null -> return
			if (schema.recs == null) return;
			// for r in schema.recs
			foreach (Record r in schema.recs) {
				// var tg = r.tag
				string tg = r.tag;
				// if U.SCHEMA_TAGS.Contains(tg) -> continue
				if (U.SCHEMA_TAGS.Contains(tg)) continue;
				// var p = if par == null then stdtempls[tg] else par.get(tg)
				RecTemplate p = null;
				// A known tag is only descended into, and attributes of templates that already
				// exist are not overwritten. Only a tag that is new at its level gets a fresh user
				// template, filled from LABL, DEFN, _HLP, _LEN, _MIN, _MAX, _TYPE, _REF and _VAL.
				if (par == null) { if (stdtempls.ContainsKey(tg)) p = stdtempls[tg]; } else p = par.get(tg);
				// if p == null
				if (p == null) {
					// p = RecTemplate(tg) { user = true }
					p = new RecTemplate(tg) {user = true};
					// if par == null
					if (par == null) {
						// stdtempls.Add(tg, p)
						stdtempls.Add(tg, p);
					// else
					} else {
						// if par.rts == null -> par.rts = RecTemplate[] {p}
						if (par.rts == null) {
							// The new sub-template is appended after the existing ones.
							par.rts = new RecTemplate[] {p};
						// else
						} else {
							// var n = par.rts.Length
							int n = par.rts.Length;
							// var nw = RecTemplate[n + 1]
							RecTemplate[] nw = new RecTemplate[n + 1];
							// Array.Copy(par.rts, 0, nw, 0, n)
							Array.Copy(par.rts, 0, nw, 0, n);
							// nw[n] = p
							nw[n] = p;
							// par.rts = nw
							par.rts = nw;
						}
					}
					// if r.recs != null
					if (r.recs != null) {
						// for rr in r.recs
						foreach (Record rr in r.recs) {
							// var tp = rr.tag
							string tp = rr.tag;
							// if tp.Equals("LABL") -> p.def = rr.val
							if (tp.Equals("LABL")) p.def = rr.val;
							// else if tp.Equals("DEFN") -> p.comment = rr.val
							else if (tp.Equals("DEFN")) p.comment = rr.val;
							// else if tp.Equals("_HLP") -> p.help = rr.val
							else if (tp.Equals("_HLP")) p.help = rr.val;
							// else if tp.Equals("_LEN") -> p.len = Convert.ToInt32(rr.val)
							else if (tp.Equals("_LEN")) p.len = Convert.ToInt32(rr.val);
							// else if tp.Equals("_MIN") -> p.min = Convert.ToInt32(rr.val)
							else if (tp.Equals("_MIN")) p.min = Convert.ToInt32(rr.val);
							// else if tp.Equals("_MAX") -> p.max = Convert.ToInt32(rr.val)
							else if (tp.Equals("_MAX")) p.max = Convert.ToInt32(rr.val);
							// else if tp.Equals("_TYPE") -> p.type = Convert.ToInt32(rr.val)
							else if (tp.Equals("_TYPE")) p.type = Convert.ToInt32(rr.val);
							// else if tp.Equals("_REF") -> p.rfr = rr.val
							else if (tp.Equals("_REF")) p.rfr = rr.val;
							// else if tp.Equals("_VAL")
							else if (tp.Equals("_VAL")) {
								// if p.val == null -> p.val = string[] {rr.val}
								if (p.val == null) {
									// Variants keep the order of their _VAL records.
									p.val = new string[] {rr.val};
								// else
								} else {
									// var oldlen = p.val.Length
									int oldlen = p.val.Length;
									// var newarr = string[oldlen+1]
									string[] newarr = new string[oldlen+1];
									// Array.Copy(p.val, 0, newarr, 0, oldlen)
									Array.Copy(p.val, 0, newarr, 0, oldlen);
									// newarr[oldlen] = rr.val
									newarr[oldlen] = rr.val;
									// p.val = newarr
									p.val = newarr;
								}
							// else
							} else {
								// addUserTemplsFromSchemaRec(r, p) //recursion
								addUserTemplsFromSchemaRec(r, p); //recursion
							}
						}
					}
				// else
				} else {
					// addUserTemplsFromSchemaRec(r, p) //recursion
					addUserTemplsFromSchemaRec(r, p); //recursion
				}
			}
		}

		// proc miLupa_CheckedChanged(sender)
		private void miLupa_CheckedChanged(object sender, EventArgs e) {
			// lupaOn = miLupa.Checked
			lupaOn = miLupa.Checked;
			// if lupaOn
			if (lupaOn) {
				// if lupa == null then lupa = Lupa(this) else lupa.Visible = true
				if (lupa == null) lupa = new Lupa(this); else lupa.Visible = true;
			// else
			} else {
				// if lupa != null then lupa.Visible = false; lupaOn = false
				if (lupa != null) {lupa.Visible = false; lupaOn = false;}
			}
		}

		// proc menuPopUp_Click(mnu, ^e): object
		private void menuPopUp_Click(Object mnu, EventArgs e) {
			// if mnu == mPopNew
			if (mnu == mPopNew) {
				// recEdit.show(null, xPop, yPop)
				recEdit.show((Person) null, xPop, yPop);
			// else if mnu == mPopEdit
			} else if (mnu == mPopEdit) {
				// recEdit.show(tc.hitP, xPop, yPop)
				recEdit.show(tc.hitP, xPop, yPop);
			// else if mnu == mPopInfo
			} else if (mnu == mPopInfo) {
				// infoFrame.show(this, tc.hitP)
				infoFrame.show(this, tc.hitP);
			// else if mnu == mPopCopy || mnu == mPopCut
			} else if (mnu == mPopCopy || mnu == mPopCut) {
				// pastSel = tc.sel.Count > 0 && tc.sel.Contains(tc.hitP)
				bool pastSel = tc.sel.Count > 0 && tc.sel.Contains(tc.hitP);
				// var fs = (if(pastSel) FullSelection(this, tc.sel) else FullSelection(this, tc.hitP)).getData
				ThreeOne fs = (pastSel ? new FullSelection(this, tc.sel) : new FullSelection(this, tc.hitP)).getData();
				// Clipboard.SetData("Relatives", fs)
				Clipboard.SetData("Relatives", fs);
				// if mnu == mPopCut
				if (mnu == mPopCut) {
					// if pastSel: deleteSel(false) else: delete(hitP)
					if (pastSel) deleteSel(false); else delete(tc.hitP);
				}
			// else if mnu == mPopPaste
			} else if (mnu == mPopPaste) {
				// paste(xPop, yPop)
				paste(xPop, yPop);
				// if pedigree != null && not pedigree.IsDisposed: pedigree.refresh
				if (pedigree != null && !pedigree.IsDisposed) pedigree.refresh();
			// else if mnu == mPopFams
			} else if (mnu == mPopFams) {
				// famList.show(null, tc.hitP)
				famList.show(null, tc.hitP);
			// else if mnu == mPopPed
			} else if (mnu == mPopPed) {
				// if pedigree == null || pedigree.IsDisposed: Pedigree(this, tc.hitP)
				if (pedigree == null || pedigree.IsDisposed) pedigree = new Pedigree(this, tc.hitP);
				// else: set(p)
				else {pedigree.set(tc.hitP, true);}
			// else if mnu == mPopToChilds
			} else if (mnu == mPopToChilds) {
				// if not tc.sel.Contains(tc.hitP): tc.sel.Clear; tc.sel.Add(tc.hitP) //should be so
				if (!tc.sel.Contains(tc.hitP)) {tc.sel.Clear(); tc.sel.Add(tc.hitP);}
				// rFAMS = tc.hitP.get("FAMS")
				Record rFAMS = tc.hitP.get("FAMS");
				// if rFAMS == null: MessageBox.Show(this, ..PerNotParInFam, ..Warning)
				if (rFAMS == null) {
					// Only the first FAMS is used. Below, the selection is moved so that its
					// center lies over the children's center and its bottom is 60 units above the
					// highest child top. For example, children spanning 100..500 and a selection
					// 40..140 give dx 300 - 50 - 40 = 210, moving the selection to 250..350. The
					// view is then centered on the children.
					MessageBox.Show(this, Resources.PerNotParInFam, Resources.Warning);
				// else
				} else {
					// fam = fams[rFAMS.rfr]
					Family fam = fams[rFAMS.rfr];
					// var pc = List<Person>
					ICollection<Person> pc = new List<Person>();
					// var rr = fam.getAll("CHIL")
					Record[] rr = fam.getAll("CHIL");
					// if rr != null
					if (rr != null) {
						// for r in rr: pc.Add(pers[r.rfr])
						foreach (Record r in rr) {pc.Add(pers[r.rfr]);}
						// var cbnd = getBounds(pc)
						int[] cbnd = getBounds(pc);
						// var sbnd = getBounds(tc.sel)
						int[] sbnd = getBounds(tc.sel);
						// var dx = (cbnd[0] + cbnd[1]) / 2 - (sbnd[1] - sbnd[0]) / 2 - sbnd[0]
						int dx = (cbnd[0] + cbnd[1]) / 2 - (sbnd[1] - sbnd[0]) / 2 - sbnd[0];
						// var dy = cbnd[2] - 60 - sbnd[3]
						int dy = cbnd[2] - 60 - sbnd[3];
						// tc.clones.Clear
						tc.clones.Clear();
						// for p in tc.sel
						foreach (Person p in tc.sel) {
							// undoredo.add(0, p.copyPos)
							undoredo.add(0, p.copyPos());
							// p.x0 += dx; p.xC += dx; p.x1 += dx
							p.x0 += dx; p.xC += dx; p.x1 += dx;
							// p.y0 += dy; p.y1 += dy
							p.y0 += dy; p.y1 += dy;
						}
						// undoredo.complete
						undoredo.complete();
						// tc.saveView
						tc.saveView();
						// var sz = tc.ClientSize
						Size sz = tc.ClientSize;
						// tc.sX = ((cbnd[0] + cbnd[1]) * tc.k - sz.Width) / 2; tc.sY = ((cbnd[2] + cbnd[3]) * tc.k - sz.Height) / 2
						tc.sX = ((cbnd[0] + cbnd[1]) * tc.k - sz.Width)/2f; tc.sY = ((cbnd[2] + cbnd[3]) * tc.k - sz.Height)/2f;
					// else
					} else {
						// MessageBox.Show(this, ..NoChilForPer, ..Warning)
						MessageBox.Show(this, Resources.NoChilForPer, Resources.Warning);
						// Nothing was moved, so the tree is not marked changed.
						return;
					}
					// treeChgd = true
					treeChgd = true;
					// tc.calcSize
					tc.calcSize();
					// tc.Invalidate
					tc.Invalidate();
				}
			// else if mnu == mPopToParents
			} else if (mnu == mPopToParents) {
				// if not tc.sel.Contains(tc.hitP): tc.sel.Clear; tc.sel.Add(tc.hitP) //should be so
				if (!tc.sel.Contains(tc.hitP)) {tc.sel.Clear(); tc.sel.Add(tc.hitP);}
				// rFAMC = tc.hitP.get("FAMC")
				Record rFAMC = tc.hitP.get("FAMC");
				// if rFAMC == null
				if (rFAMC == null) {
					// MessageBox.Show(this, ..PerNotChilInFam, ..Warning)
					MessageBox.Show(this, Resources.PerNotChilInFam, Resources.Warning);
				// else
				} else {
					// fam = fams[rFAMC.rfr]
					Family fam = fams[rFAMC.rfr];
					// var pc = List<Person>
					ICollection<Person> pc = new List<Person>();
					// var rr = fam.get("HUSB")
					Record rr = fam.get("HUSB");
					// if rr != null then pc.Add(pers[rr.rfr])
					if (rr != null) pc.Add(pers[rr.rfr]);
					// rr = fam.get("WIFE")
					rr = fam.get("WIFE");
					// if rr != null then pc.Add(pers[rr.rfr])
					if (rr != null) pc.Add(pers[rr.rfr]);
					// if 0 < pc.Count
					if (0 < pc.Count) {
						// var cbnd = getBounds(pc)
						int[] cbnd = getBounds(pc);
						// var sbnd = getBounds(tc.sel)
						int[] sbnd = getBounds(tc.sel);
						// var dx = (cbnd[0] + cbnd[1]) / 2 - (sbnd[1] - sbnd[0]) / 2 - sbnd[0]
						int dx = (cbnd[0] + cbnd[1]) / 2 - (sbnd[1] - sbnd[0]) / 2 - sbnd[0];
						// var dy = cbnd[3] + 60 - sbnd[2]
						int dy = cbnd[3] + 60 - sbnd[2];
						// tc.clones.Clear
						tc.clones.Clear();
						// for p in tc.sel
						foreach (Person p in tc.sel) {
							// undoredo.add(0, p.copyPos)
							undoredo.add(0, p.copyPos());
							// p.x0 += dx; p.xC += dx; p.x1 += dx
							p.x0 += dx; p.xC += dx; p.x1 += dx;
							// p.y0 += dy; p.y1 += dy
							p.y0 += dy; p.y1 += dy;
						}
						// undoredo.complete
						undoredo.complete();
						// tc.saveView
						tc.saveView();
						// var sz = tc.ClientSize
						Size sz = tc.ClientSize;
						// tc.sX = ((cbnd[0] + cbnd[1]) * tc.k - sz.Width) / 2; tc.sY = ((cbnd[2] + cbnd[3]) * tc.k - sz.Height) / 2
						tc.sX = ((cbnd[0] + cbnd[1]) * tc.k - sz.Width)/2f; tc.sY = ((cbnd[2] + cbnd[3]) * tc.k - sz.Height)/2f;
					// else
					} else {
						// MessageBox.Show(this, ..NoParForPer, ..Warning)
						MessageBox.Show(this, Resources.NoParForPer, Resources.Warning);
						// Nothing was moved, so the tree is not marked changed. When parents are
						// found, the selection is centered under them with its top 60 units below
						// their lowest bottom.
						return;
					}
					// treeChgd = true
					treeChgd = true;
					// tc.calcSize
					tc.calcSize();
					// tc.Invalidate
					tc.Invalidate();
				}
			}
		}

		// proc paste(x, y: int)
		internal void paste(int x, int y) {
			// if Clipboard.ContainsData("Relatives")
			if (System.Windows.Forms.Clipboard.ContainsData("Relatives")) { //ready format
				// clp = Clipboard.GetData("Relatives") as ThreeOne
				ThreeOne clp = System.Windows.Forms.Clipboard.GetData("Relatives") as ThreeOne;
				// prs = clp.persons.Values
				ICollection<Person> prs = clp.persons.Values;
				// fms = clp.families.Values
				ICollection<Family> fms = clp.families.Values;
				// rcs = clp.records.Values
				ICollection<Record> rcs = clp.records.Values;
				// old_new = Dictionary<string, string>()
				Dictionary<string, string> old_new = new Dictionary<string, string>();
				// if prs.Count > 0
				if (prs.Count > 0) {
					// tc.sel.Clear
					tc.sel.Clear();
					// bnd = getBounds(prs)
					int[] bnd = getBounds(prs);
					// x -= bnd[0]; y -= bnd[2]
					x -= bnd[0]; y -= bnd[2];
					// for p in prs
					foreach (Person p in prs) {
						// p.tmpl = stdtempls["INDI"]
						p.tmpl = stdtempls["INDI"];
						// if p.recs != null then for r in p.recs: fromClone(r)
						if (p.recs != null) {foreach (Record r in p.recs) {fromClone(r);}}
						// var newId = getNewId("P") //map as hash:  clipboardId-newTreeId
						string newId = getNewId("P");
						// old_new.Add(p.id, newId)
						old_new.Add(p.id, newId);
						// p.id = newId
						p.id = newId;
						// p.x0 += x; p.x1 += x; p.xC += x
						p.x0 += x; p.x1 += x; p.xC += x;
						// p.y0 += y; p.y1 += y
						p.y0 += y; p.y1 += y;
						// pers.Add(p.id, p)
						pers.Add(p.id, p);
						// if prs.Count > 1: tc.sel.Add(p) // select only many pasted
						if (prs.Count > 1) {
							// The selection was cleared above, so a single pasted person leaves
							// nothing selected.
							tc.sel.Add(p);
						}
					}
					// tc.calcSize
					tc.calcSize();
					// checkSel //ENABLE MENU COMMANDS
					checkSel();
					// if persList.Visible	persList.updateList() else persList.updated = false
					if (persList.Visible)	persList.updateList(); else persList.updated = false;
				}
				// if fms.Count > 0
				if (fms.Count > 0) {
					// for p in fms
					foreach (Family p in fms) {
						// p.tmpl = stdtempls["FAM"]
						p.tmpl = stdtempls["FAM"];
						//if p.recs != null then for r in p.recs: fromClone(r)
						if (p.recs != null) {foreach (Record r in p.recs) {fromClone(r);}}
						// var newId = getNewId("F") //map as hash:  clipboardId-newTreeId
						string newId = getNewId("F");
						// old_new.Add(p.id, newId)
						old_new.Add(p.id, newId);
						// p.id = newId
						p.id = newId;
						// fams.Add(p.id, p)
						fams.Add(p.id, p);
					}
					// if famList.Visible	famList.updateList() else famList.updated = false
					if (famList.Visible)	famList.updateList(); else famList.updated = false;
				}
				// if rcs.Count > 0
				if (rcs.Count > 0) {
					// sss = records.Values
					ICollection<Record> sss = records.Values;
					// var srRF = List<string>
					List<string> srRF = new List<string>();
					// for p in rcs
					foreach (Record p in rcs) {
						// var sr: string = null
						string sr = null;
						// var hash = p.hash
						long hash = p.hash();
						// for s in sss
						foreach (Record s in sss) {
							// if hash == s.hash
							if (hash == s.hash()) {
								// sr = s.id
								sr = s.id;
								// srRF.Add(sr + "\t\t" + p.id)
								srRF.Add(sr + "\t\t" + p.id);
								// A pasted shared record whose hash equals an existing record's is
								// not added. Its clipboard id is mapped to the first matching
								// record instead, and the pair is listed in the message shown
								// after the paste.
								break;
							}
						}
						// if p.tmpl == null then p.tmpl = stdtempls[p.tag] else if not stdtempls.ContainsKey(p.tag) then stdtempls.Add(p.tmpl.tag, p.tmpl); (tmplChgd = true)
						if (p.tmpl == null) p.tmpl = stdtempls[p.tag];
						else if (!stdtempls.ContainsKey(p.tag)) {stdtempls.Add(p.tmpl.tag, p.tmpl); tmplChgd = true;}
						// if p.recs != null then for r in p.recs: fromClone(r)
						if (p.recs != null) {foreach (Record r in p.recs) {fromClone(r);}}
						// if sr == null // if this record is not repeated with previos one
						if (sr == null) {
							// var newId = getNewId(p.tag) //map as hash:  clipboardId-newTreeId
							string newId = getNewId(p.tag);
							// old_new.Add(p.id, newId)
							old_new.Add(p.id, newId);
							// p.id = newId
							p.id = newId;
							// records.Add(p.id, p)
							records.Add(p.id, p);
						// else
						} else {
							// old_new.Add(p.id, sr)
							old_new.Add(p.id, sr);
							// p.id = sr
							p.id = sr;
						}
					}
					// if recList != null: if recList.Visible recList.updateList() else recList.updated = false
					if (recList != null) {if (recList.Visible) recList.updateList(); else recList.updated = false;}
					// if srRF.Count > 0
					if (srRF.Count > 0) {
						// rstr = StringBuilder(..SameAsPasted)
						StringBuilder rstr = new StringBuilder(Resources.SameAsPasted);
						// for s in srRF
						foreach (string s in srRF) {
							// rstr.Append(s + "\n")
							rstr.Append(s + "\n");
						}
						// MessageBox.Show(this, rstr.ToString, ..Info)
						MessageBox.Show(this, rstr.ToString(), Resources.Info);
					}
				}
				//restore and remap refs
				// for p in prs: restoreRefs(p, old_new)
				if (prs.Count > 0) {foreach (Person p in prs) {restoreRefs(p, old_new, clp.records);}}
				// for f in fms: restoreRefs(f, old_new)
				if (fms.Count > 0) {foreach (Family f in fms) {restoreRefs(f, old_new, clp.records);}}
				// for r in rcs: restoreRefs(r, old_new)
				if (rcs.Count > 0) {foreach (Record r in rcs) {restoreRefs(r, old_new, clp.records);}}
				// undo keeps copies taken with the refs remapped, and only of records the paste added
				foreach (Record r in prs) undoredo.add(2, r.Copy());
				foreach (Record r in fms) undoredo.add(2, r.Copy());
				foreach (Record r in rcs) if (records[r.id] == r) undoredo.add(2, r.Copy());
				// undoredo.complete
				undoredo.complete();
				// miUnDo.Enabled = true
				miUnDo.Enabled = true;
				// treeChgd = true
				treeChgd = true;
				// tc.Invalidate
				tc.Invalidate();
			}
		}

		// proc restoreRefs(rec: Record; old_new: Dictionary<string, string>; contRecs: Dictionary<string, Record>)
		private void restoreRefs(Record rec, Dictionary<string, string> old_new, Dictionary<string, Record> contRecs) {
			// if rec.rfr != null
			if (rec.rfr != null) {
				// if old_new.ContainsKey(rec.rfr) -> rec.rfr = old_new[rec.rfr]
				if (old_new.ContainsKey(rec.rfr)) rec.rfr = old_new[rec.rfr];
				// else if contRecs.ContainsKey(rec.rfr)
				else if (contRecs.ContainsKey(rec.rfr)) {
					// Record rcp = null
					Record rcp = null;
					// var ctr = contRecs[rec.rfr]
					Record ctr = contRecs[rec.rfr];
					// if records.ContainsKey(rec.rfr)
					if (records.ContainsKey(rec.rfr)) {
						// rcp = records[rec.rfr]
						rcp = records[rec.rfr];
						// var tree_hash = rcp.hash
						long tree_hash = rcp.hash();
						// var clip_hash = ctr.hash
						long clip_hash = ctr.hash();
						// if tree_hash != clip_hash
						if (tree_hash != clip_hash) {
							// var newId = getNewId(rcp.tag)
							string newId = getNewId(rcp.tag);
							// MessageBox.Show(this, string.Format(..SharedRecSameIdInClpbrd, rec.tmpl.def, ctr.id, newId), ..Warning)
							MessageBox.Show(this, string.Format(Resources.SharedRecSameIdInClpbrd, rec.tmpl.def, ctr.id, newId), Resources.Warning);
							// ctr.id = newId
							ctr.id = newId;
							// rec.rfr = newId
							rec.rfr = newId;
							// records.Add(ctr.id, ctr)
							records.Add(ctr.id, ctr);
							// The tree has a different record under the same id, so the clipboard
							// record is added under a new id and the reference follows it.
							undoredo.add(2, ctr.Copy());
							updateLists();
						}
					// else
					} else {
						// records.Add(ctr.id, ctr)
						records.Add(ctr.id, ctr);
						// The id is free in the tree, so the clipboard record is added under its
						// own id. Each addition is recorded for undo and the lists are refreshed.
						undoredo.add(2, ctr.Copy());
						updateLists();
					}
				}
			}
			// if rec.recs != null
			if (rec.recs != null) {
				// for r in rec.recs
				foreach (Record r in rec.recs) {
					// restoreRefs(r, old_new, contRecs) // by recursion
					restoreRefs(r, old_new, contRecs); // by recursion
				}
			}
		}

		// proc fromClone(clon: Record)
		private void fromClone(Record clon) {
			// if clon.tmpl == null
			if (clon.tmpl == null) {
				// getTemplate(clon)
				RecTemplate.getTemplate(clon);
			// else
			} else {
				// list = List<Record>
				List<Record> list = new List<Record>();
				// for r = clon; r != null; r = r.parent: list.Add(r); //reverse list
				for (Record r = clon; r != null; r = r.parent) list.Add(r); //reverse list
				// var le = list.Count
				int le = list.Count;
				// var tag = list[le-1].tag
				string tag = list[le-1].tag;
				// var st = stdtempls[tag]
				RecTemplate st = stdtempls[tag];
				// for k = le - 2; -1 < k; k-- // clon's templates correction
				for (int k = le - 2; -1 < k; k--) { // clon's templates correction
					// var r = list[k]
					Record r = list[k];
					// var rt = r.tmpl
					RecTemplate rt = r.tmpl;
					// var n = st.get(r.tag)
					RecTemplate n = st.get(r.tag);
					// if n == null
					if (n == null) {
						// if st.rts == null -> st.rts = RecTemplate[] {rt}
						if (st.rts == null) {
							// A sub-template that the tree does not have is grafted in from the
							// clipboard. tmplChgd then makes saveFile and saveSelected write a
							// SCHEMA record into the header, so the tag survives a reload.
							st.rts = new RecTemplate[] {rt};
						// else
						} else {
							// var len = st.rts.Length //old length
							int len = st.rts.Length;
							// var nw = RecTemplate[len + 1] //new length
							RecTemplate[] nw = new RecTemplate[len + 1];
							// Array.Copy(st.rts, 0, nw, 0, len)
							Array.Copy(st.rts, 0, nw, 0, len);
							// nw[len] = rt
							nw[len] = rt;
							// st.rts = nw
							st.rts = nw;
						}
						// tmplChgd = true
						tmplChgd = true;
					// else
					} else {
						// r.tmpl = n
						r.tmpl = n;
					}
					// st = n
					st = n;
				}
			}
			// if clon.recs != null -> for r in clon.recs: fromClone(r)
			if (clon.recs != null) {for (int i = 0, ln = clon.recs.Length; i < ln; i++) fromClone(clon.recs[i]);}
		}

		// proc fillInfoDir(dir: string; s: Selection; asTree: bool; charset: string; progress: Progress)
		internal void fillInfoDir(string dir, Selection s, bool asTree, string charset, Progress progress) {
			// var mdirs = head.getVals("_MDIR")
			string[] mdirs = head.getVals("_MDIR");
			// var enc = Encoding.GetEncoding(charset)
			Encoding enc = Encoding.GetEncoding(charset);
			// var text1 = doctype + head + "<title>"
			string text1 = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\" \"http://www.w3.org/TR/html4/loose.dtd\">\r\n<html><head>\r\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + charset + "\">\r\n<title>";
			// var text2 = "</title>" + stylesheet + body start
			string text2 = "</title>\r\n<link rel=stylesheet type=\"text/css\" href=style.css></head>\r\n<body bgcolor=\"#FFFFCC\">\r\n";
			// var text3 = "</body></html>"
			string text3 = "</body></html>";
			// var sb = StringBuilder(256)
			StringBuilder sb = new StringBuilder(256);
			// sb.Append(text1).Append(..Header).Append(text2)
			sb.Append(text1).Append(Resources.Header).Append(text2);
			// recAsHtml(sb, head, true, asTree, s, mdirs)
			recAsHtml(sb, head, true, asTree, s, mdirs);
			// sb.Append(text3)
			sb.Append(text3);
			// writeInfoFile(dir + "\\header.html", sb, enc)
			writeInfoFile(dir + "\\header.html", sb, enc);
			// if tick(1) -> return // stop
			if (U.CALL_SAFE(progress, () => progress.tick(1))) return; // stop
			// for p in (if(s == null) pers else s.persons).Values //for person id == file name
			foreach (Person p in (s == null ? pers : s.persons).Values) {
				// sb.Length = 0
				sb.Length = 0;
				// sb.Append(text1).Append(p.id).Append(text2)
				sb.Append(text1).Append(p.id).Append(text2);
				// var st = recAsHtml(sb, p, true, asTree, s, mdirs)
				bool st = recAsHtml(sb, p, true, asTree, s, mdirs);
				// sb.Append(text3)
				sb.Append(text3);
				// if st then writeInfoFile(dir + "\\" + p.id + ".html", sb, enc) //if info not empty
				if (st) {
					// Ids come from the tree data and become file names. An id that would resolve
					// outside dir gets no path from infoFilePath, and its page is not written.
					string fp = infoFilePath(dir, p.id);
					if (fp != null) writeInfoFile(fp, sb, enc);
				}
				// if tick(1) -> return // stop
				if (U.CALL_SAFE(progress, () => progress.tick(1))) return; // stop
			}
			// for f in (if(s == null) fams else s.families).Values //for family id == file name
			foreach (Family f in (s == null ? fams : s.families).Values) {
				// sb.Length = 0
				sb.Length = 0;
				// sb.Append(text1).Append(f.id).Append(text2)
				sb.Append(text1).Append(f.id).Append(text2);
				// var st = recAsHtml(sb, f, true, asTree, s, mdirs)
				bool st = recAsHtml(sb, f, true, asTree, s, mdirs);
				// sb.Append(text3)
				sb.Append(text3);
				// if st then writeInfoFile(dir + "\\" + f.id + ".html", sb, enc)
				if (st) {
					string fp = infoFilePath(dir, f.id);
					if (fp != null) writeInfoFile(fp, sb, enc);
				}
				// if tick(1) -> return // stop
				if (U.CALL_SAFE(progress, () => progress.tick(1))) return; // stop
			}
			// var rs: ICollection<Record> = null
			ICollection<Record> rs = null;
			// if s == null || s.records == null then rs = records.Values else rs = s.records.Values
			if (s == null || s.records == null) rs = records.Values; else rs = s.records.Values;
			// if rs != null
			if (rs != null) {
				// for r in rs //for record id == file name
				foreach (Record r in rs) {
					// sb.Length = 0
					sb.Length = 0;
					// sb.Append(text1).Append(r.id).Append(text2)
					sb.Append(text1).Append(r.id).Append(text2);
					// var st = recAsHtml(sb, r, true, asTree, s, mdirs)
					bool st = recAsHtml(sb, r, true, asTree, s, mdirs);
					// sb.Append(text3)
					sb.Append(text3);
					// if st then writeInfoFile(dir + "\\" + r.id + ".html", sb, enc)
					if (st) {
						string fp = infoFilePath(dir, r.id);
						if (fp != null) writeInfoFile(fp, sb, enc);
					}
					// if tick(1) -> return // stop
					if (U.CALL_SAFE(progress, () => progress.tick(1))) return; // stop
				}
			}
		}

		// func infoFilePath(dir, id: string): string // null if the file would lie outside dir
		private static string infoFilePath(string dir, string id) {
			// The base gets a trailing separator so that a sibling folder sharing the prefix
			// cannot pass the check. For example, dir "C:\out" and id "..\out2\a" give
			// "C:\out2\a.html", which does not start with "C:\out\". An empty dir means the
			// current directory, and the comparison ignores case as Windows paths do.
			string baseDir = Path.GetFullPath((dir.Length == 0 ? "." : dir) + "\\");
			string path = Path.GetFullPath(dir + "\\" + id + ".html");
			return path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) ? path : null;
		}

		// proc writeInfoFile(path: string; sb: StringBuilder; enc: Encoding)
		internal void writeInfoFile(string path, StringBuilder sb, Encoding enc) {
			// var dos: StreamWriter = null
			StreamWriter dos = null;
			// try dos = StreamWriter(path, false, enc); dos.Write(sb.ToString)
			try {
				// An existing file is overwritten. Whether a byte-order mark is written depends on
				// enc.
				dos = new StreamWriter(path, false, enc);
				dos.Write(sb.ToString());
			} finally {
				// if dos != null then dos.Close
				if (dos != null) dos.Close();
			}
		}

		// func recAsHtml(sb: StringBuilder; rec: Record; asFile, asTree: bool; s: Selection; mdirs: string[]): bool
		internal bool recAsHtml(StringBuilder sb, Record rec, bool asFile, bool asTree, Selection s, string[] mdirs) {
			// if rec.lev == 0 // zero is HEAD, Person, Family or record
			if (rec.lev == 0) { // zero is HEAD, Person, Family or record
				// A level-0 record gets a title and then either its whole sub-record tree (asTree)
				// or a summary of notes, family links and media links. In summary mode a person,
				// family or header with none of these returns false, and its page is skipped.
				string notes = "";
				string[][] links = null;
				const int HEADER = 0;
				const int PERSON = 1;
				const int FAMILY = 2;
				const int RECORD = 3;
				// Anything that is not a person, family or header is treated as a shared record.
				int n = rec is Person ? PERSON : rec is Family ? FAMILY : rec is Header ? HEADER : RECORD;
				// if not asTree
				if (!asTree) {
					// notes = rec.getNotes(records)
					notes = rec.getNotes(records);
					// links = rec.getLinks(records)
					links = rec.getLinks(records);
					// if n != RECORD and notes.Length == 0 and links == null -> return false // no info !!!
					if (n != RECORD && notes.Length == 0 && links == null) return false; // no info !!!
				}
				// if not asFile
				if (!asFile) {
					// sb.Append("<a name=").Append(if(n == HEADER) "header" else rec.id).Append("></a>")
					sb.Append("<a name=").Append(n == HEADER ? "header" : rec.id).Append("></a>");
				}
				// sb.Append("<p><b><u>")
				sb.Append("<p><b><u>");
				// switch n
				switch (n) {
				// case HEADER
				case HEADER:
					// sb.Append(U.HtmlClean(rec.tmpl.def))
					sb.Append(U.HtmlClean(rec.tmpl.def));
					break;
				// case PERSON
				case PERSON:
					// sb.Append(U.HtmlClean(perToString(rec, 1)))
					sb.Append(U.HtmlClean(perToString((Person) rec, 1, null)));
					break;
				// case FAMILY
				case FAMILY:
					// sb.Append(U.HtmlClean(famToString(rec, 0)))
					sb.Append(U.HtmlClean(famToString((Family) rec, 0, null)));
					break;
				// case RECORD
				case RECORD:
					// sb.Append(U.HtmlClean(rec.tmpl.def))
					sb.Append(U.HtmlClean(rec.tmpl.def));
					// asTree = true
					asTree = true;
					// Shared records are always shown as a full tree, even in summary mode.
					break;
				}
				// sb.Append("</u></b></p>\r\n")
				sb.Append("</u></b></p>\r\n");
				// a record's own text (a NOTE's) follows its title
				if (n == RECORD && rec.val != null) sb.Append("<p>").Append(U.HtmlClean(rec.val)).Append("</p>\r\n");
				// if rec.recs != null
				if (rec.recs != null) {
					// if asTree
					if (asTree) {
						// for r in rec.recs
						foreach (Record r in rec.recs) {
							// if r.tmpl.type > -2 // not hidden
							if (r.tmpl.type > -2) {
								// recAsHtml(sb, r, asFile, asTree, s, mdirs)
								recAsHtml(sb, r, asFile, asTree, s, mdirs);
							}
						}
					// else
					} else {
						// if notes.Length != 0
						if (notes.Length != 0) {
							// sb.Append("<p>").Append(U.HtmlClean(notes)).Append("</p>")
							sb.Append("<p>").Append(U.HtmlClean(notes)).Append("</p>");
						}
						// if rec is Person
						if (rec is Person) {
							// var flist = ((Person) rec).getFamilies(fams)
							List<Family> flist = ((Person) rec).getFamilies(fams);
							// if flist != null
							if (flist != null) {
								// for f in flist
								foreach (Family f in flist) {
									// if s == null or s.families.ContainsKey(f.id)
									if (s == null || s.families.ContainsKey(f.id)) {
										// if f.hasInfo()
										if (f.hasInfo()) {
											// sb.Append("\r\n<p><a href=\"")
											sb.Append("\r\n<p><a href=\"");
											// if asFile then sb.Append(f.id).Append(".html\">") else sb.Append("#").Append(f.id).Append("\">")
											if (asFile) sb.Append(f.id).Append(".html\">"); else sb.Append('#').Append(f.id).Append("\">");
											// sb.Append(..FamOfPer)
											sb.Append(Resources.FamOfPer);
											// sb.Append("</a></p>")
											sb.Append("</a></p>");
										}
									}
								}
							}
						}
						// if links != null
						if (links != null) {
							// linksToHtml(sb, links, asFile, mdirs)
							linksToHtml(sb, links, asFile, mdirs);
						}
					}
				}
			// else if asTree // sub-records as table lines
			} else if (asTree) { // sub-records as table lines
				// sb.Append("<table width=\"100%\" border=0><tr><td valign=top nowrap style='padding-left: ")
				sb.Append("<table width=\"100%\" border=0><tr><td valign=top nowrap style='padding-left: ")
				// .Append(rec.lev * 20)
				.Append(rec.lev * 20)
				// .Append("pt'><b>").Append(U.HtmlClean(rec.tmpl.def)).Append(":</b></td><td valign=top width=\"100%\">")
				.Append("pt'><b>").Append(U.HtmlClean(rec.tmpl.def)).Append(":</b></td><td valign=top width=\"100%\">");
				// if rec.val != null
				if (rec.val != null) {
					// if rec.tag.Equals("FILE") && rec.parent.tag.Equals("OBJE")
					if (rec.tag.Equals("FILE") && rec.parent.tag.Equals("OBJE")) {
						// sb.Append("<a href=\"").Append(U.HtmlClean(findLinkFile(mdirs, rec.val, asFile))).Append("\">").Append(U.HtmlClean(rec.val)).Append("</a>")
						sb.Append("<a href=\"").Append(U.HtmlClean(findLinkFile(mdirs, rec.val, asFile))).Append("\">").Append(U.HtmlClean(rec.val)).Append("</a>");
					// else
					} else {
						// sb.Append(U.HtmlClean(rec.val))
						sb.Append(U.HtmlClean(rec.val));
					}
				// else if rec.rfr != null
				} else if (rec.rfr != null) {
					// id = rec.rfr
					string id = rec.rfr;
					// var val: string
					string val;
					// A reference becomes a link only when its target is part of the exported set;
					// otherwise its text is written plain. References to other record types are
					// always linked.
					bool includes;
					// if rec.tmpl.rfr.Equals("INDI")
					if (rec.tmpl.rfr.Equals("INDI")) {
						// includes = s == null || s.persons.ContainsKey(id)
						includes = s == null || s.persons.ContainsKey(id);
						// val = perToString(if(s != null && includes) s.persons[id] else pers[id], 5)
						val = perToString(s != null & includes ? s.persons[id] : pers[id], 5, null);
					// else if rec.tmpl.rfr.Equals("FAM")
					} else if (rec.tmpl.rfr.Equals("FAM")) {
						// includes = s == null || s.families.ContainsKey(id)
						includes = s == null || s.families.ContainsKey(id);
						// val = famToString(if(s != null && includes) s.families[id] else fams[id], 0)
						val = famToString(s != null & includes ? s.families[id] : fams[id], 0, null);
					// else
					} else {
						// val = id
						val = id;
						// includes = true
						includes = true;
					}
					// if includes
					if (includes) {
						// if asFile then sb.Append("<a href=").Append(id).Append(".html>") else sb.Append("<a href=\"#").Append(id).Append("\">")
						if (asFile) sb.Append("<a href=").Append(id).Append(".html>"); else sb.Append("<a href=\"#").Append(id).Append("\">");
					}
					// sb.Append(U.HtmlClean(val))
					sb.Append(U.HtmlClean(val));
					// if includes then sb.Append("</a>")
					if (includes) sb.Append("</a>");
				// else
				} else {
					// sb.Append("&nbsp;")
					sb.Append("&nbsp;");
				}
				// sb.Append("</td></tr></table>\r\n")
				sb.Append("</td></tr></table>\r\n");
				// if rec.recs != null
				if (rec.recs != null) {
					// for r in rec.recs // by recursion
					foreach (Record r in rec.recs) { // by recursion
						// recAsHtml(sb, r, asFile, asTree, s, mdirs) // tree lines
						recAsHtml(sb, r, asFile, asTree, s, mdirs); // tree lines
					}
				}
			}
			// -> true
			return true;
		}

		// func createInfoDir(dir: string): string
		internal string createInfoDir(string dir) {
			// if Directory.Exists(dir) //creating folder for*.html files
			if (Directory.Exists(dir)) { //creating folder for*.html files
				// for f in Directory.GetFiles(dir) -> File.Delete(f)
				foreach (string f in Directory.GetFiles(dir)) File.Delete(f);
			// else
			} else Directory.CreateDirectory(dir);
			// dos: StreamWriter = null
			StreamWriter dos = null;
			// try
			try {
				// dos = StreamWriter(dir + "\\style.css", false, Encoding.ASCII)
				dos = new StreamWriter(dir + "\\style.css", false, Encoding.ASCII);
				// dos.Write("body, p, table {font-family: Helvetica, Arial, sans-serif; font-size: 11pt}\r\ntable {margin-top: -2pt}")
				dos.Write("body, p, table {font-family: Helvetica, Arial, sans-serif; font-size: 11pt}\r\ntable {margin-top: -2pt}");
			// finally
			} finally {
				// if dos != null: dos.Close
				if (dos != null) dos.Close();
			}
			// -> dir
			return dir;
		}

		// proc linksToHtml(sb: StringBuilder; links: string[][]; dirUp: bool; mdirs: string[]) //add links
		private void linksToHtml(StringBuilder sb, string[][] links, bool dirUp, string[] mdirs) { //add links
			// sb.Append("<p><em>").Append(..LinksLabel).Append("</em></p>").Append("<table border=0>")
			sb.Append("<p><em>").Append(Resources.LinksLabel).Append("</em></p>").Append("<table border=0>");
			// for lnk, k in links
			for (int k = 0, n = links.Length; k < n; k++) {
				// Each link array holds the tag at index 1, the target at index 2 and a note at
				// index 3.
				string[] link = links[k];
				// U.IS_URL(lnk[2])
				U.IS_URL(link[2]);
				// sb.Append("<tr><td>").Append(k+1).Append(")</td><td>").Append(U.HtmlClean(lnk[1])).Append("</td></tr>") // link tag
				sb.Append("<tr><td>").Append(k+1).Append(")</td><td>").Append(U.HtmlClean(link[1])).Append("</td></tr>") // link tag
				// .Append("<tr><td>&nbsp;</td><td>").Append("<a href=\"") // link value
				.Append("<tr><td>&nbsp;</td><td>").Append("<a href=\""); // link value
				// sb.Append(U.HtmlClean(findLinkFile(mdirs, lnk[2], dirUp))).Append("\" TARGET=\"_blank\">").Append(U.HtmlClean(lnk[2])).Append("</a>").Append("</td></tr>") // link value
				sb.Append(U.HtmlClean(findLinkFile(mdirs, link[2], dirUp))).Append("\" TARGET=\"_blank\">").Append(U.HtmlClean(link[2])).Append("</a>").Append("</td></tr>"); // link value
				// if lnk[3].Length > 0: sb.Append("<tr><td>&nbsp;</td><td>").Append(U.HtmlClean(lnk[3])).Append("</td></tr>") // link note
				if (link[3].Length > 0) sb.Append("<tr><td>&nbsp;</td><td>").Append(U.HtmlClean(link[3])).Append("</td></tr>"); // link note
			}
			// sb.Append("</table><br>")
			sb.Append("</table><br>");
		}

		// func findLinkFile(mdirs: string[]; link: string; dirUp: bool): string
		private string findLinkFile(string[] mdirs, string link, bool dirUp) {
			// if U.IS_URL(link) then return link
			if (U.IS_URL(link)) return link;
			// if Path.IsPathRooted(link) then return "file:///" + U.UrlClean(link)
			if (Path.IsPathRooted(link)) return "file:///" + U.UrlClean(link);
			// if File.Exists(fileDir + "//" + link) -> return if(not dirUp) then U.UrlClean(link) else "../" + U.UrlClean(link)
			if (File.Exists(fileDir + "//" + link)) return !dirUp ? U.UrlClean(link) : "../" + U.UrlClean(link);
			string test;
			// if mdirs != null //try file directories
			if (mdirs != null) { //try file directories
				// for s in mdirs
				foreach (string s in mdirs) {
					// test = s + "\\" + link
					test = s + "\\" + link;
					// if File.Exists(test) // look in mdir
					if (File.Exists(test)) { // look in mdir
						// -> if not IsPathRooted(test) then if(not dirUp) then U.UrlClean(test) else "../" + U.UrlClean(test) else "file:///" + U.UrlClean(test)
						return !Path.IsPathRooted(test) ? !dirUp ? U.UrlClean(test) : "../" + U.UrlClean(test) : "file:///" + U.UrlClean(test);
					}
				}
			}
			// for s in U.SYSTEM_FOLDERS //try system folders
			foreach (string s in U.SYSTEM_FOLDERS) { //try system folders
				// test = s + "\\" + link
				test = s + "\\" + link;
				// if File.Exists(test) -> "file:///" + U.UrlClean(test)
				if (File.Exists(test)) return "file:///" + U.UrlClean(test);
			}
			// -> if(not dirUp) then U.UrlClean(link) else "../" + U.UrlClean(link) //not found in system either
			return !dirUp ? U.UrlClean(link) : "../" + U.UrlClean(link);
		}

		// proc showMess(text, caption: string; btns: MessageBoxButtons)
		internal void showMess(string text, string caption, MessageBoxButtons btns) {
			// MessageBox.Show(this, text, caption, btns)
			MessageBox.Show(this, text, caption, btns);
		}

		// func menuToolsClicked(mnu, ^e): object
		private void menuToolsClicked(Object mnu, EventArgs e) {
			// if mnu == miMedia
			if (mnu == miMedia) {
				// MessageBox.Show(..OnlyInFullVer, ..Info, OK, Info, Button1, 0, "help.chm", Navigator.Topic, "mediamaster.htm")
				MessageBox.Show(this, Resources.OnlyInFullVer, Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information,
						MessageBoxDefaultButton.Button1, 0, "lang\\" + U.LANG + "\\help.chm", HelpNavigator.Topic, "mediamaster.htm");
			// else if mnu == miExpHtml5
			} else if (mnu == miExpHtml5) {
				// MessageBox.Show(..OnlyInFullVer, ..Info, OK, Info, Button1, 0, "help.chm", Navigator.Topic, "menuToolsHtml5.htm")
				MessageBox.Show(this, Resources.OnlyInFullVer, Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information,
						MessageBoxDefaultButton.Button1, 0, "lang\\" + U.LANG + "\\help.chm", HelpNavigator.Topic, "menuToolsHtml5.htm");
			// else if mnu == miEncDecrypt
			} else if (mnu == miEncDecrypt) {
				// MessageBox.Show(..OnlyInFullVer, ..Info, OK, Info, Button1, 0, "help.chm", Navigator.Topic, "menuToolsEncDec.htm")
				MessageBox.Show(this, Resources.OnlyInFullVer, Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information,
						MessageBoxDefaultButton.Button1, 0, "lang\\" + U.LANG + "\\help.chm", HelpNavigator.Topic, "menuToolsEncDec.htm");
			// else if mnu == miTemplView
			} else if (mnu == miTemplView) {
				// loop in OwnedForms
				foreach (Form f in OwnedForms) {
					// if f is TemplTreeView
					if (f is TemplTreeView) {
						// if f.WindowState == FormWindowState.Minimized: f.WindowState = FormWindowState.Normal
						if (f.WindowState == FormWindowState.Minimized) f.WindowState = FormWindowState.Normal;
						// f.Activate
						f.Activate();
						// -> return
						return;
					}
				}
				// TemplTreeView(this)
				new TemplTreeView(this);
			}
		}

		// func menuHelpClicked(mnu, ^e): object
		private void menuHelpClicked(Object mnu, EventArgs e) {
			// if mnu == miHelp
			if (mnu == miHelp) {
				// U.CALL_HELP(this, null, null)
				U.CALL_HELP(this, null, null);
			// else if mnu == miAbout
			} else if (mnu == miAbout) {
				// AboutDialog(this)
				new AboutDialog(this);
			}
		}

		// proc Relatives_DragDrop(sender; ^e: DragEventArgs)
		private void Relatives_DragDrop(object sender, DragEventArgs e) {
			// var s = ((e.Data.GetData(DataFormats.FileDrop) as Array) as string[])[0]
			string s = ((e.Data.GetData(DataFormats.FileDrop) as Array) as string[])[0];
			// var ext = Path.GetExtension(s).ToLower
			string ext = Path.GetExtension(s).ToLower();
			// if ext == ".rel"
			if (ext == ".rel") {
				// if checkSaved: openFile(s, null, null)
				if (checkSaved()) openFile(s, null, null);
			// else if ext == ".ged"
			} else if (ext == ".ged") {
				// if checkSaved: ImpGedDialog(this, s, null)
				if (checkSaved()) new ImpGedDialog(this, s, null);
			}
		}

		// proc miCheckTree_Click(sender)
		private void miCheckTree_Click(object sender, EventArgs e) {
			// CheckTree(this).Show(this)
			CheckTree CT = new CheckTree(this);
			// The window is modeless and owned by this form.
			CT.Show(this);
		}

		// proc Relatives_DragEnter(sender; ^e: DragEventArgs)
		private void Relatives_DragEnter(object sender, DragEventArgs e) {
			// ok = false
			bool ok = false;
			// if e.AllowedEffect & DragDropEffects.Copy = DragDropEffects.Copy
			if ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy) {
				// var a = e.Data.GetData(DataFormats.FileDrop) as Array
				Array a = e.Data.GetData(DataFormats.FileDrop) as Array;
				// if a != null && a.Length = 1 && a.GetValue[0] is string
				if (a != null && a.Length == 1 && a.GetValue(0) is string) {
					// var s = Path.GetExtension(a[0]).ToLower
					string s = Path.GetExtension(((string[]) a)[0]).ToLower();
					// if s == ".rel" || s == ".ged" -> ok = true
					if (s == ".rel" || s == ".ged") ok = true;
				}
			}
			// e.Effect = if ok: DragDropEffects.Copy else DragDropEffects.None
			if (ok) e.Effect = DragDropEffects.Copy; else e.Effect = DragDropEffects.None;
		}

		// proc overrideDispose(disposing: bool)
		protected override void Dispose(bool disposing) {
			// if disposing && components != null
			if (disposing && components != null) {
				// components.Dispose()
				components.Dispose();
			}
			// call
			base.Dispose(disposing);
		}

		// auto generated code#############################################################################
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Relatives));
			this.mb = new System.Windows.Forms.MenuStrip();
			this.mFile = new System.Windows.Forms.ToolStripMenuItem();
			this.miNew = new System.Windows.Forms.ToolStripMenuItem();
			this.miOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.miSave = new System.Windows.Forms.ToolStripMenuItem();
			this.miSaveAs = new System.Windows.Forms.ToolStripMenuItem();
			this.miSaveSel = new System.Windows.Forms.ToolStripMenuItem();
			this.mRecent = new System.Windows.Forms.ToolStripMenuItem();
			this.spr1 = new System.Windows.Forms.ToolStripSeparator();
			this.miPrint = new System.Windows.Forms.ToolStripMenuItem();
			this.mImport = new System.Windows.Forms.ToolStripMenuItem();
			this.miImpGedcom = new System.Windows.Forms.ToolStripMenuItem();
			this.mExport = new System.Windows.Forms.ToolStripMenuItem();
			this.miExpGedcom = new System.Windows.Forms.ToolStripMenuItem();
			this.miExpHtml = new System.Windows.Forms.ToolStripMenuItem();
			this.miExpImage = new System.Windows.Forms.ToolStripMenuItem();
			this.miExpSvg = new System.Windows.Forms.ToolStripMenuItem();
			this.spr2 = new System.Windows.Forms.ToolStripSeparator();
			this.miConfig = new System.Windows.Forms.ToolStripMenuItem();
			this.spr4 = new System.Windows.Forms.ToolStripSeparator();
			this.miExit = new System.Windows.Forms.ToolStripMenuItem();
			this.mEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.miUnDo = new System.Windows.Forms.ToolStripMenuItem();
			this.miReDo = new System.Windows.Forms.ToolStripMenuItem();
			this.miDeselect = new System.Windows.Forms.ToolStripMenuItem();
			this.spr3 = new System.Windows.Forms.ToolStripSeparator();
			this.miCut = new System.Windows.Forms.ToolStripMenuItem();
			this.miCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.miDel = new System.Windows.Forms.ToolStripMenuItem();
			this.spr5 = new System.Windows.Forms.ToolStripSeparator();
			this.miSearch = new System.Windows.Forms.ToolStripMenuItem();
			this.spr6 = new System.Windows.Forms.ToolStripSeparator();
			this.miEditHead = new System.Windows.Forms.ToolStripMenuItem();
			this.miNewFamFS = new System.Windows.Forms.ToolStripMenuItem();
			this.miUserEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.mView = new System.Windows.Forms.ToolStripMenuItem();
			this.miViewBack = new System.Windows.Forms.ToolStripMenuItem();
			this.miViewForw = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.miZoomFit = new System.Windows.Forms.ToolStripMenuItem();
			this.miOneToOne = new System.Windows.Forms.ToolStripMenuItem();
			this.miScaleUp = new System.Windows.Forms.ToolStripMenuItem();
			this.miScaleDown = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.miLupa = new System.Windows.Forms.ToolStripMenuItem();
			this.mAlign = new System.Windows.Forms.ToolStripMenuItem();
			this.miAlignHor = new System.Windows.Forms.ToolStripMenuItem();
			this.miAlignVer = new System.Windows.Forms.ToolStripMenuItem();
			this.mDistr = new System.Windows.Forms.ToolStripMenuItem();
			this.miEqSpace = new System.Windows.Forms.ToolStripMenuItem();
			this.miEqCent = new System.Windows.Forms.ToolStripMenuItem();
			this.miSwap = new System.Windows.Forms.ToolStripMenuItem();
			this.spr7 = new System.Windows.Forms.ToolStripSeparator();
			this.miViewHead = new System.Windows.Forms.ToolStripMenuItem();
			this.miPersList = new System.Windows.Forms.ToolStripMenuItem();
			this.miFamList = new System.Windows.Forms.ToolStripMenuItem();
			this.miRecords = new System.Windows.Forms.ToolStripMenuItem();
			this.mTools = new System.Windows.Forms.ToolStripMenuItem();
			this.miMedia = new System.Windows.Forms.ToolStripMenuItem();
			this.miExpHtml5 = new System.Windows.Forms.ToolStripMenuItem();
			this.miEncDecrypt = new System.Windows.Forms.ToolStripMenuItem();
			this.miTemplView = new System.Windows.Forms.ToolStripMenuItem();
			this.miCheckTree = new System.Windows.Forms.ToolStripMenuItem();
			this.mHelp = new System.Windows.Forms.ToolStripMenuItem();
			this.miHelp = new System.Windows.Forms.ToolStripMenuItem();
			this.miAbout = new System.Windows.Forms.ToolStripMenuItem();
			this.mPop = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.mPopNew = new System.Windows.Forms.ToolStripMenuItem();
			this.mPopEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.mPopInfo = new System.Windows.Forms.ToolStripMenuItem();
			this.mPopFams = new System.Windows.Forms.ToolStripMenuItem();
			this.mPopCut = new System.Windows.Forms.ToolStripMenuItem();
			this.mPopCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.mPopPaste = new System.Windows.Forms.ToolStripMenuItem();
			this.mPopPed = new System.Windows.Forms.ToolStripMenuItem();
			this.mPopToChilds = new System.Windows.Forms.ToolStripMenuItem();
			this.mPopToParents = new System.Windows.Forms.ToolStripMenuItem();
			this.mb.SuspendLayout();
			this.mPop.SuspendLayout();
			this.SuspendLayout();
			// 
			// mb
			// 
			resources.ApplyResources(this.mb, "mb");
			this.mb.GripMargin = new System.Windows.Forms.Padding(2, 2, 0, 2);
			this.mb.ImageScalingSize = new System.Drawing.Size(28, 28);
			this.mb.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mFile,
            this.mEdit,
            this.mView,
            this.mTools,
            this.mHelp});
			this.mb.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
			this.mb.Name = "mb";
			this.mb.Stretch = false;
			// 
			// mFile
			// 
			resources.ApplyResources(this.mFile, "mFile");
			this.mFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miNew,
            this.miOpen,
            this.miSave,
            this.miSaveAs,
            this.miSaveSel,
            this.mRecent,
            this.spr1,
            this.miPrint,
            this.mImport,
            this.mExport,
            this.spr2,
            this.miConfig,
            this.spr4,
            this.miExit});
			this.mFile.Name = "mFile";
			// 
			// miNew
			// 
			resources.ApplyResources(this.miNew, "miNew");
			this.miNew.Name = "miNew";
			this.miNew.Click += new System.EventHandler(this.menuFileClicked);
			// 
			// miOpen
			// 
			resources.ApplyResources(this.miOpen, "miOpen");
			this.miOpen.Name = "miOpen";
			this.miOpen.Click += new System.EventHandler(this.menuFileClicked);
			// 
			// miSave
			// 
			resources.ApplyResources(this.miSave, "miSave");
			this.miSave.Name = "miSave";
			this.miSave.Click += new System.EventHandler(this.menuFileClicked);
			// 
			// miSaveAs
			// 
			resources.ApplyResources(this.miSaveAs, "miSaveAs");
			this.miSaveAs.Name = "miSaveAs";
			this.miSaveAs.Click += new System.EventHandler(this.menuFileClicked);
			// 
			// miSaveSel
			// 
			resources.ApplyResources(this.miSaveSel, "miSaveSel");
			this.miSaveSel.Name = "miSaveSel";
			this.miSaveSel.Click += new System.EventHandler(this.menuFileClicked);
			// 
			// mRecent
			// 
			resources.ApplyResources(this.mRecent, "mRecent");
			this.mRecent.Name = "mRecent";
			// 
			// spr1
			// 
			resources.ApplyResources(this.spr1, "spr1");
			this.spr1.Name = "spr1";
			// 
			// miPrint
			// 
			resources.ApplyResources(this.miPrint, "miPrint");
			this.miPrint.Name = "miPrint";
			this.miPrint.Click += new System.EventHandler(this.menuFileClicked);
			// 
			// mImport
			// 
			resources.ApplyResources(this.mImport, "mImport");
			this.mImport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miImpGedcom});
			this.mImport.Name = "mImport";
			// 
			// miImpGedcom
			// 
			resources.ApplyResources(this.miImpGedcom, "miImpGedcom");
			this.miImpGedcom.Name = "miImpGedcom";
			this.miImpGedcom.Click += new System.EventHandler(this.menuFileClicked);
			// 
			// mExport
			// 
			resources.ApplyResources(this.mExport, "mExport");
			this.mExport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miExpGedcom,
            this.miExpHtml,
            this.miExpImage,
            this.miExpSvg});
			this.mExport.Name = "mExport";
			// 
			// miExpGedcom
			// 
			resources.ApplyResources(this.miExpGedcom, "miExpGedcom");
			this.miExpGedcom.Name = "miExpGedcom";
			this.miExpGedcom.Click += new System.EventHandler(this.menuFileClicked);
			// 
			// miExpHtml
			// 
			resources.ApplyResources(this.miExpHtml, "miExpHtml");
			this.miExpHtml.Name = "miExpHtml";
			this.miExpHtml.Click += new System.EventHandler(this.menuFileClicked);
			// 
			// miExpImage
			// 
			resources.ApplyResources(this.miExpImage, "miExpImage");
			this.miExpImage.Name = "miExpImage";
			this.miExpImage.Click += new System.EventHandler(this.menuFileClicked);
			// 
			// miExpSvg
			// 
			resources.ApplyResources(this.miExpSvg, "miExpSvg");
			this.miExpSvg.Name = "miExpSvg";
			this.miExpSvg.Click += new System.EventHandler(this.menuFileClicked);
			// 
			// spr2
			// 
			resources.ApplyResources(this.spr2, "spr2");
			this.spr2.Name = "spr2";
			// 
			// miConfig
			// 
			resources.ApplyResources(this.miConfig, "miConfig");
			this.miConfig.Name = "miConfig";
			this.miConfig.Click += new System.EventHandler(this.menuFileClicked);
			// 
			// spr4
			// 
			resources.ApplyResources(this.spr4, "spr4");
			this.spr4.Name = "spr4";
			// 
			// miExit
			// 
			resources.ApplyResources(this.miExit, "miExit");
			this.miExit.Name = "miExit";
			this.miExit.Click += new System.EventHandler(this.menuFileClicked);
			// 
			// mEdit
			// 
			resources.ApplyResources(this.mEdit, "mEdit");
			this.mEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miUnDo,
            this.miReDo,
            this.miDeselect,
            this.spr3,
            this.miCut,
            this.miCopy,
            this.miDel,
            this.spr5,
            this.miSearch,
            this.spr6,
            this.miEditHead,
            this.miNewFamFS,
            this.miUserEdit});
			this.mEdit.Name = "mEdit";
			// 
			// miUnDo
			// 
			resources.ApplyResources(this.miUnDo, "miUnDo");
			this.miUnDo.Name = "miUnDo";
			this.miUnDo.Click += new System.EventHandler(this.menuEditClicked);
			// 
			// miReDo
			// 
			resources.ApplyResources(this.miReDo, "miReDo");
			this.miReDo.Name = "miReDo";
			this.miReDo.Click += new System.EventHandler(this.menuEditClicked);
			// 
			// miDeselect
			// 
			resources.ApplyResources(this.miDeselect, "miDeselect");
			this.miDeselect.Name = "miDeselect";
			this.miDeselect.Click += new System.EventHandler(this.menuEditClicked);
			// 
			// spr3
			// 
			resources.ApplyResources(this.spr3, "spr3");
			this.spr3.Name = "spr3";
			// 
			// miCut
			// 
			resources.ApplyResources(this.miCut, "miCut");
			this.miCut.Name = "miCut";
			this.miCut.Click += new System.EventHandler(this.menuEditClicked);
			// 
			// miCopy
			// 
			resources.ApplyResources(this.miCopy, "miCopy");
			this.miCopy.Name = "miCopy";
			this.miCopy.Click += new System.EventHandler(this.menuEditClicked);
			// 
			// miDel
			// 
			resources.ApplyResources(this.miDel, "miDel");
			this.miDel.Name = "miDel";
			this.miDel.Click += new System.EventHandler(this.menuEditClicked);
			// 
			// spr5
			// 
			resources.ApplyResources(this.spr5, "spr5");
			this.spr5.Name = "spr5";
			// 
			// miSearch
			// 
			resources.ApplyResources(this.miSearch, "miSearch");
			this.miSearch.Name = "miSearch";
			this.miSearch.Click += new System.EventHandler(this.menuEditClicked);
			// 
			// spr6
			// 
			resources.ApplyResources(this.spr6, "spr6");
			this.spr6.Name = "spr6";
			// 
			// miEditHead
			// 
			resources.ApplyResources(this.miEditHead, "miEditHead");
			this.miEditHead.Name = "miEditHead";
			this.miEditHead.Click += new System.EventHandler(this.menuEditClicked);
			// 
			// miNewFamFS
			// 
			resources.ApplyResources(this.miNewFamFS, "miNewFamFS");
			this.miNewFamFS.Name = "miNewFamFS";
			this.miNewFamFS.Click += new System.EventHandler(this.menuEditClicked);
			// 
			// miUserEdit
			// 
			resources.ApplyResources(this.miUserEdit, "miUserEdit");
			this.miUserEdit.Name = "miUserEdit";
			this.miUserEdit.Click += new System.EventHandler(this.menuEditClicked);
			// 
			// mView
			// 
			resources.ApplyResources(this.mView, "mView");
			this.mView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miViewBack,
            this.miViewForw,
            this.toolStripSeparator1,
            this.miZoomFit,
            this.miOneToOne,
            this.miScaleUp,
            this.miScaleDown,
            this.toolStripSeparator2,
            this.miLupa,
            this.mAlign,
            this.mDistr,
            this.miSwap,
            this.spr7,
            this.miViewHead,
            this.miPersList,
            this.miFamList,
            this.miRecords});
			this.mView.Name = "mView";
			// 
			// miViewBack
			// 
			resources.ApplyResources(this.miViewBack, "miViewBack");
			this.miViewBack.Name = "miViewBack";
			this.miViewBack.Click += new System.EventHandler(this.menuViewClicked);
			// 
			// miViewForw
			// 
			resources.ApplyResources(this.miViewForw, "miViewForw");
			this.miViewForw.Name = "miViewForw";
			this.miViewForw.Click += new System.EventHandler(this.menuViewClicked);
			// 
			// toolStripSeparator1
			// 
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			// 
			// miZoomFit
			// 
			resources.ApplyResources(this.miZoomFit, "miZoomFit");
			this.miZoomFit.Name = "miZoomFit";
			this.miZoomFit.Click += new System.EventHandler(this.menuViewClicked);
			// 
			// miOneToOne
			// 
			resources.ApplyResources(this.miOneToOne, "miOneToOne");
			this.miOneToOne.Name = "miOneToOne";
			this.miOneToOne.Click += new System.EventHandler(this.menuViewClicked);
			// 
			// miScaleUp
			// 
			resources.ApplyResources(this.miScaleUp, "miScaleUp");
			this.miScaleUp.Name = "miScaleUp";
			this.miScaleUp.Click += new System.EventHandler(this.menuViewClicked);
			// 
			// miScaleDown
			// 
			resources.ApplyResources(this.miScaleDown, "miScaleDown");
			this.miScaleDown.Name = "miScaleDown";
			this.miScaleDown.Click += new System.EventHandler(this.menuViewClicked);
			// 
			// toolStripSeparator2
			// 
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			// 
			// miLupa
			// 
			resources.ApplyResources(this.miLupa, "miLupa");
			this.miLupa.CheckOnClick = true;
			this.miLupa.Name = "miLupa";
			this.miLupa.CheckedChanged += new System.EventHandler(this.miLupa_CheckedChanged);
			// 
			// mAlign
			// 
			resources.ApplyResources(this.mAlign, "mAlign");
			this.mAlign.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miAlignHor,
            this.miAlignVer});
			this.mAlign.Name = "mAlign";
			// 
			// miAlignHor
			// 
			resources.ApplyResources(this.miAlignHor, "miAlignHor");
			this.miAlignHor.Name = "miAlignHor";
			this.miAlignHor.Click += new System.EventHandler(this.menuViewClicked);
			// 
			// miAlignVer
			// 
			resources.ApplyResources(this.miAlignVer, "miAlignVer");
			this.miAlignVer.Name = "miAlignVer";
			this.miAlignVer.Click += new System.EventHandler(this.menuViewClicked);
			// 
			// mDistr
			// 
			resources.ApplyResources(this.mDistr, "mDistr");
			this.mDistr.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miEqSpace,
            this.miEqCent});
			this.mDistr.Name = "mDistr";
			// 
			// miEqSpace
			// 
			resources.ApplyResources(this.miEqSpace, "miEqSpace");
			this.miEqSpace.Name = "miEqSpace";
			this.miEqSpace.Click += new System.EventHandler(this.menuViewClicked);
			// 
			// miEqCent
			// 
			resources.ApplyResources(this.miEqCent, "miEqCent");
			this.miEqCent.Name = "miEqCent";
			this.miEqCent.Click += new System.EventHandler(this.menuViewClicked);
			// 
			// miSwap
			// 
			resources.ApplyResources(this.miSwap, "miSwap");
			this.miSwap.Name = "miSwap";
			this.miSwap.Click += new System.EventHandler(this.menuViewClicked);
			// 
			// spr7
			// 
			resources.ApplyResources(this.spr7, "spr7");
			this.spr7.Name = "spr7";
			// 
			// miViewHead
			// 
			resources.ApplyResources(this.miViewHead, "miViewHead");
			this.miViewHead.Name = "miViewHead";
			this.miViewHead.Click += new System.EventHandler(this.menuViewClicked);
			// 
			// miPersList
			// 
			resources.ApplyResources(this.miPersList, "miPersList");
			this.miPersList.Name = "miPersList";
			this.miPersList.Click += new System.EventHandler(this.menuViewClicked);
			// 
			// miFamList
			// 
			resources.ApplyResources(this.miFamList, "miFamList");
			this.miFamList.Name = "miFamList";
			this.miFamList.Click += new System.EventHandler(this.menuViewClicked);
			// 
			// miRecords
			// 
			resources.ApplyResources(this.miRecords, "miRecords");
			this.miRecords.Name = "miRecords";
			this.miRecords.Click += new System.EventHandler(this.menuViewClicked);
			// 
			// mTools
			// 
			resources.ApplyResources(this.mTools, "mTools");
			this.mTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miMedia,
            this.miExpHtml5,
            this.miEncDecrypt,
            this.miTemplView,
            this.miCheckTree});
			this.mTools.Name = "mTools";
			// 
			// miMedia
			// 
			resources.ApplyResources(this.miMedia, "miMedia");
			this.miMedia.Name = "miMedia";
			this.miMedia.Click += new System.EventHandler(this.menuToolsClicked);
			// 
			// miExpHtml5
			// 
			resources.ApplyResources(this.miExpHtml5, "miExpHtml5");
			this.miExpHtml5.Name = "miExpHtml5";
			this.miExpHtml5.Click += new System.EventHandler(this.menuToolsClicked);
			// 
			// miEncDecrypt
			// 
			resources.ApplyResources(this.miEncDecrypt, "miEncDecrypt");
			this.miEncDecrypt.Name = "miEncDecrypt";
			this.miEncDecrypt.Click += new System.EventHandler(this.menuToolsClicked);
			// 
			// miTemplView
			// 
			resources.ApplyResources(this.miTemplView, "miTemplView");
			this.miTemplView.Name = "miTemplView";
			this.miTemplView.Click += new System.EventHandler(this.menuToolsClicked);
			// 
			// miCheckTree
			// 
			resources.ApplyResources(this.miCheckTree, "miCheckTree");
			this.miCheckTree.Name = "miCheckTree";
			this.miCheckTree.Click += new System.EventHandler(this.miCheckTree_Click);
			// 
			// mHelp
			// 
			resources.ApplyResources(this.mHelp, "mHelp");
			this.mHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miHelp,
            this.miAbout});
			this.mHelp.Name = "mHelp";
			// 
			// miHelp
			// 
			resources.ApplyResources(this.miHelp, "miHelp");
			this.miHelp.Name = "miHelp";
			this.miHelp.Click += new System.EventHandler(this.menuHelpClicked);
			// 
			// miAbout
			// 
			resources.ApplyResources(this.miAbout, "miAbout");
			this.miAbout.Name = "miAbout";
			this.miAbout.Click += new System.EventHandler(this.menuHelpClicked);
			// 
			// mPop
			// 
			resources.ApplyResources(this.mPop, "mPop");
			this.mPop.ImageScalingSize = new System.Drawing.Size(28, 28);
			this.mPop.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mPopNew,
            this.mPopEdit,
            this.mPopInfo,
            this.mPopFams,
            this.mPopCut,
            this.mPopCopy,
            this.mPopPaste,
            this.mPopPed,
            this.mPopToChilds,
            this.mPopToParents});
			this.mPop.Name = "mPop";
			// 
			// mPopNew
			// 
			resources.ApplyResources(this.mPopNew, "mPopNew");
			this.mPopNew.Name = "mPopNew";
			this.mPopNew.Click += new System.EventHandler(this.menuPopUp_Click);
			// 
			// mPopEdit
			// 
			resources.ApplyResources(this.mPopEdit, "mPopEdit");
			this.mPopEdit.Name = "mPopEdit";
			this.mPopEdit.Click += new System.EventHandler(this.menuPopUp_Click);
			// 
			// mPopInfo
			// 
			resources.ApplyResources(this.mPopInfo, "mPopInfo");
			this.mPopInfo.Name = "mPopInfo";
			this.mPopInfo.Click += new System.EventHandler(this.menuPopUp_Click);
			// 
			// mPopFams
			// 
			resources.ApplyResources(this.mPopFams, "mPopFams");
			this.mPopFams.Name = "mPopFams";
			this.mPopFams.Click += new System.EventHandler(this.menuPopUp_Click);
			// 
			// mPopCut
			// 
			resources.ApplyResources(this.mPopCut, "mPopCut");
			this.mPopCut.Name = "mPopCut";
			this.mPopCut.Click += new System.EventHandler(this.menuPopUp_Click);
			// 
			// mPopCopy
			// 
			resources.ApplyResources(this.mPopCopy, "mPopCopy");
			this.mPopCopy.Name = "mPopCopy";
			this.mPopCopy.Click += new System.EventHandler(this.menuPopUp_Click);
			// 
			// mPopPaste
			// 
			resources.ApplyResources(this.mPopPaste, "mPopPaste");
			this.mPopPaste.Name = "mPopPaste";
			this.mPopPaste.Click += new System.EventHandler(this.menuPopUp_Click);
			// 
			// mPopPed
			// 
			resources.ApplyResources(this.mPopPed, "mPopPed");
			this.mPopPed.Name = "mPopPed";
			this.mPopPed.Click += new System.EventHandler(this.menuPopUp_Click);
			// 
			// mPopToChilds
			// 
			resources.ApplyResources(this.mPopToChilds, "mPopToChilds");
			this.mPopToChilds.Name = "mPopToChilds";
			this.mPopToChilds.Click += new System.EventHandler(this.menuPopUp_Click);
			// 
			// mPopToParents
			// 
			resources.ApplyResources(this.mPopToParents, "mPopToParents");
			this.mPopToParents.Name = "mPopToParents";
			this.mPopToParents.Click += new System.EventHandler(this.menuPopUp_Click);
			// 
			// Relatives
			// 
			resources.ApplyResources(this, "$this");
			this.AllowDrop = true;
			this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.mb);
			this.MainMenuStrip = this.mb;
			this.Name = "Relatives";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Relatives_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.Relatives_DragEnter);
			this.mb.ResumeLayout(false);
			this.mb.PerformLayout();
			this.mPop.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
