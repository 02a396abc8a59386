using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TelnoRia {

  /// <summary>
  /// Shared utilities: Win32 GDI/user32 declarations, settings, tables and helper functions.
  /// </summary>
  internal static class U {

    // ---- Win32 ----
    [DllImport("gdi32.dll")] internal static extern IntPtr SelectObject(IntPtr hdc, IntPtr h);
    [DllImport("gdi32.dll")] internal static extern IntPtr GetStockObject(int i);
    [DllImport("gdi32.dll")] internal static extern bool MoveToEx(IntPtr hdc, int x, int y, IntPtr lpPoint);
    [DllImport("gdi32.dll")] internal static extern bool LineTo(IntPtr hdc, int x, int y);
    [DllImport("gdi32.dll")] internal static extern bool Rectangle(IntPtr hdc, int l, int t, int r, int b);
    [DllImport("gdi32.dll")] internal static extern int SetDCPenColor(IntPtr hdc, int clr);
    [DllImport("gdi32.dll")] internal static extern int SetDCBrushColor(IntPtr hdc, int clr);
    [DllImport("gdi32.dll", CharSet=CharSet.Unicode)] internal static extern bool TextOut(IntPtr hdc, int x, int y, string s, int len);
    [DllImport("gdi32.dll")] internal static extern int SetGraphicsMode(IntPtr hdc, int mode);
    [DllImport("gdi32.dll")] internal static extern bool SetWorldTransform(IntPtr hdc, ref Xform x);
    [DllImport("gdi32.dll")] internal static extern bool ModifyWorldTransform(IntPtr hdc, ref Xform x, uint mode);
    [DllImport("gdi32.dll")] internal static extern int SetROP2(IntPtr hdc, int rop);
    [DllImport("gdi32.dll")] internal static extern uint SetTextAlign(IntPtr hdc, uint align);
    [DllImport("gdi32.dll")] internal static extern int SetBkMode(IntPtr hdc, int mode);
    [DllImport("gdi32.dll", CharSet=CharSet.Unicode)] internal static extern IntPtr CreateFont(int h, int w, int esc, int orient, int weight,
      uint italic, uint underline, uint strikeOut, uint charSet, uint outPrec, uint clipPrec, uint quality, uint pitchAndFamily, string face);
    [DllImport("gdi32.dll")] internal static extern IntPtr CreateSolidBrush(int clr);
    [DllImport("gdi32.dll")] internal static extern bool DeleteObject(IntPtr h);
    [DllImport("gdi32.dll", CharSet=CharSet.Unicode)] internal static extern bool GetTextExtentPoint32(IntPtr hdc, string s, int len, out Size size);
    [DllImport("user32.dll")] internal static extern bool GetWindowRect(IntPtr hWnd, out RECT r);
    [DllImport("user32.dll")] internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    [DllImport("user32.dll")] internal static extern IntPtr WindowFromPoint(Point p);
    [DllImport("user32.dll")] internal static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);
    [DllImport("user32.dll")] internal static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

    internal const int GM_ADVANCED=2, DC_PEN=19, HOLLOW_BRUSH=5, WM_MOUSEWHEEL=0x20A, BLACK=0;
    internal enum TextAlignMask:uint { TA_CENTER=6 }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT { internal int x0, y0, x1, y1; }

    [StructLayout(LayoutKind.Sequential)]
    internal struct Xform { internal float eM11, eM12, eM21, eM22, eDx, eDy; }

    // ---- settings (Relatives.ini overrides them at start) ----
    internal static string LANG="en";
    internal static string EXEDIR;
    // Per-user folder of Relatives.ini and Recent.txt, made at start so that Recent.txt can be written.
    internal static readonly string APPDATADIR=Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(
      Environment.SpecialFolder.ApplicationData), "Relatives")).FullName+Path.DirectorySeparatorChar;
    internal const int UNDO_DEF=16;
    internal static int UNDO_LEV=UNDO_DEF;
    internal static readonly Color DEF_BG_CLR=Color.FromArgb(0xC8, 0xA0, 0x78);   // brown
    internal static Color BG_CLR=DEF_BG_CLR;
    // Box colours by sex, the same as Person's defaults (light blue, light yellow, grey).
    internal static readonly Color M_CLR=Color.FromArgb(0xD2, 0xD2, 0xFF), F_CLR=Color.FromArgb(0xFF, 0xFF, 0xA0),
      U_CLR=Color.FromArgb(0xD2, 0xD2, 0xD2);
    internal static int CHAN_STAMP=0;   // 0 no CHAN, 1 date, 2 date and time
    internal static bool OPEN_LAST=false;

    // ---- tables ----
    // Box height and the tops of its three text lines (name, surname, dates).
    internal const int HEI=50, FH02=3, FH12=18, FH22=33;
    static Font smallFont;
    static IntPtr hFont;
    // The small tree font as an HFONT, made on first use; smallFont keeps its handle alive.
    internal static IntPtr pFONT {
      get {
        if (hFont==IntPtr.Zero) {
          smallFont=new Font(FontFamily.GenericSansSerif, 11f, GraphicsUnit.Pixel);
          hFont=smallFont.ToHfont();
        }
        return hFont;
      }
    }
    internal static Cursor SelCur { get { return Cursors.Cross; } }
    internal static Cursor MagPlus { get { return Cursors.SizeNWSE; } }
    internal static Cursor Lapka { get { return Cursors.SizeAll; } }
    internal static readonly IFormatProvider FP=CultureInfo.InvariantCulture;
    internal static readonly string[] EVENTS={"ADOP", "ANUL", "ARVL", "BAPM", "BARM", "BASM", "BIRT", "BLES", "BURI", "CAST",
      "CENS", "CHR", "CHRA", "CONF", "CREM", "DEAT", "DIV", "DIVF", "DPRT", "EDUC", "EMIG", "ENGA", "EVEN", "FCOM", "GRAD",
      "IMMI", "MARB", "MARC", "MARL", "MARR", "MARS", "NATI", "NATU", "OCCU", "ORDN", "PROB", "PROP", "RELI", "RESI",
      "RETI", "TITL", "WILL"};
    static string[] eventDefs;
    // Names of EVENTS in the UI language, read on first use (after Relatives has set the culture).
    internal static string[] EVENT_DEFS {
      get {
        return eventDefs??=Array.ConvertAll(EVENTS, e => Properties.EVENT.ResourceManager.GetString(e, Properties.EVENT.Culture));
      }
    }
    internal static readonly string[] GED_MONTH={"JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC"};
    // GEDCOM 5.5 standard tags, with CONT, CONC, TRLR and SCHEMA; LABL and DEFN are the schema
    // fields that the export writes.
    internal static readonly HashSet<string> TAGS=new HashSet<string>(("ABBR ADDR ADR1 ADR2 ADOP AFN AGE AGNC ALIA ANCE ANCI "+
      "ANUL ASSO AUTH BAPL BAPM BARM BASM BIRT BLES BLOB BURI CALN CAST CAUS CENS CHAN CHAR CHIL CHR CHRA CITY CONC CONF "+
      "CONL CONT COPR CORP CREM CTRY DATA DATE DEAT DESC DESI DEST DIV DIVF DSCR EDUC EMIG ENDL ENGA EVEN FAM FAMC FAMF "+
      "FAMS FCOM FILE FORM GEDC GIVN GRAD HEAD HUSB IDNO IMMI INDI LANG LEGA MARB MARC MARL MARR MARS MEDI NAME NATI NATU "+
      "NCHI NICK NMR NOTE NPFX NSFX OBJE OCCU ORDI ORDN PAGE PEDI PHON PLAC POST PROB PROP PUBL QUAY REFN RELA RELI REPO "+
      "RESI RESN RETI RFN RIN ROLE SEX SLGC SLGS SOUR SPFX SSN STAE STAT SUBM SUBN SURN TEMP TEXT TIME TITL TRLR TYPE VERS "+
      "WIFE WILL SCHEMA LABL DEFN").Split(' '));
    // Fields of a SCHEMA tag definition (SchemaTemp.addField).
    internal static readonly HashSet<string> SCHEMA_TAGS=new HashSet<string>(
      new string[]{"LABL", "DEFN", "_HLP", "_LEN", "_MIN", "_MAX", "_TYPE", "_REF", "_VAL"});
    // Image formats shown as thumbnails, lower case without the dot.
    internal static readonly HashSet<string> REG_EXT=new HashSet<string>(
      new string[]{"bmp", "gif", "jpg", "jpeg", "png", "tif", "tiff"});
    // Where media files are looked for when not found beside the tree.
    internal static readonly string[] SYSTEM_FOLDERS={
      Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
      Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
      Environment.GetFolderPath(Environment.SpecialFolder.Desktop)};
    static Dictionary<string, string> chPedi;
    // PEDI values and their display names.
    internal static Dictionary<string, string> CH_PEDI {
      get {
        return chPedi??=new Dictionary<string, string> {
          {"adopted", Properties.X.adopted}, {"birth", Properties.X.birth},
          {"foster", Properties.X.foster}, {"sealing", Properties.X.sealing}};
      }
    }

    // ---- helpers ----
    // Runs a on the UI thread of c; a disposed or closed control is left alone.
    internal static void CALL_SAFE(Control c, Action a) {
      if (c.IsDisposed) return;
      try {
        if (c.InvokeRequired) c.Invoke(a); else a();
      } catch (ObjectDisposedException) {
      } catch (InvalidOperationException) when (c.IsDisposed || !c.IsHandleCreated) {}
    }

    // Like the above, returning f's result; a disposed or closed control gives true (stop).
    internal static bool CALL_SAFE(Control c, Func<bool> f) {
      if (c.IsDisposed) return true;
      try {
        return c.InvokeRequired ? (bool)c.Invoke(f) : f();
      } catch (ObjectDisposedException) {
      } catch (InvalidOperationException) when (c.IsDisposed || !c.IsHandleCreated) {}
      return true;
    }

    // Opens the help file of the UI language at topic (null: its contents).
    internal static void CALL_HELP(Control owner, string topic, HelpEventArgs ev) {
      if (ev!=null) ev.Handled=true;
      string file=EXEDIR+"lang\\"+LANG+"\\help.chm";
      try {
        if (topic==null) Help.ShowHelp(owner, file);
        else Help.ShowHelp(owner, file, HelpNavigator.Topic, topic);
      } catch (Exception) {}   // no help viewer
    }

    // Widens a combo box to its widest item.
    internal static void CalcSize(ComboBox c) {
      int w=0;
      foreach (object o in c.Items)
        w=Math.Max(w, TextRenderer.MeasureText(c.GetItemText(o), c.Font).Width);
      c.Width=w+SystemInformation.VerticalScrollBarWidth+8;
    }

    internal static bool IsMatchN(Regex r, string s) {
      return s!=null && r.IsMatch(s);
    }

    // A search word as a pattern: * stands for any text, ? for one character, the rest is literal.
    internal static string MAKE_REGEX(string s) {
      return Regex.Escape(s).Replace(@"\*", ".*").Replace(@"\?", ".");
    }

    // Text as HTML: markup characters escaped, line breaks as <br>.
    internal static string HtmlClean(string s) {
      if (s==null) return "";
      return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;")
        .Replace("\r\n", "<br>").Replace("\n", "<br>");
    }

    // A file path for an href: forward slashes, and characters that break a URL escaped.
    internal static string UrlClean(string s) {
      return s.Replace('\\', '/').Replace("%", "%25").Replace(" ", "%20").Replace("#", "%23").Replace("\"", "%22");
    }

    internal static bool IS_URL(string s) {
      return s!=null && Regex.IsMatch(s, @"^\s*(https?|ftp)://", RegexOptions.IgnoreCase);
    }

    // -1 not a valid path, 0 absolute path of an existing file or folder, 1 URL, 2 absolute path
    // not found (its drive or folder has changed), 3 a name or relative path.
    internal static int PATH_TYPE(string s) {
      if (s==null || s.Trim().Length==0) return -1;
      if (IS_URL(s)) return 1;
      foreach (char ch in s)
        if (ch<' ' || "\"<>|*?".IndexOf(ch)>=0) return -1;
      if (Path.IsPathRooted(s) || Regex.IsMatch(s, @"^[A-Za-z]:[\\/]"))
        return File.Exists(s) || Directory.Exists(s) ? 0 : 2;
      return 3;
    }

    // [0] the folder part of a URL (without the last '/'), [1] its file name.
    internal static string[] URL_PARTS(Uri u) {
      string s=u.GetLeftPart(UriPartial.Path);
      int i=s.LastIndexOf('/');
      return new string[]{s.Substring(0, i), s.Substring(i+1)};
    }

    internal static string FIND_IN_SYSTEM_FOLDERS(string name) {
      foreach (string d in SYSTEM_FOLDERS) {
        if (d.Length==0) continue;
        string p=Path.Combine(d, name);
        if (File.Exists(p)) return p;
      }
      return null;
    }

    internal static DialogResult ShowFolderBrowser(FolderBrowserDialog d, IWin32Window owner) {
      return d.ShowDialog(owner);
    }

    // GEDCOM FORM of a file or URL from its extension ("" when it has none).
    internal static string GET_FORMAT(string s) {
      s=s.Split('?', '#')[0];
      int i=s.LastIndexOf('.');
      if (i<0 || s.IndexOfAny(new char[]{'/', '\\'}, i)>=0) return "";
      string e=s.Substring(i+1).Trim().ToLowerInvariant();
      return e=="jpg" ? "jpeg" : e=="tif" ? "tiff" : e;
    }

    // Today as a GEDCOM date, e.g. "5 MAR 2024".
    internal static string GET_DATE() {
      DateTime d=DateTime.Now;
      return d.Day+" "+GED_MONTH[d.Month-1]+" "+d.Year;
    }

    // Now as a GEDCOM time, e.g. "09:05:30".
    internal static string GET_TIME() {
      return DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
    }

    internal static System.Security.Cryptography.MD5 GET_MD5() {
      return System.Security.Cryptography.MD5.Create();
    }

    // [0] display names and [1] charset names of the encodings offered for GEDCOM and HTML files
    // (Unicode, Western and Cyrillic), then ANSEL if asked. The first flag is false at every call.
    internal static string[][] GET_CHARSETS(bool all, bool ansel) {
      List<string> lab=new List<string>(), ids=new List<string>();
      foreach (string id in new string[]{"utf-8", "utf-16", "windows-1252", "iso-8859-1", "windows-1251"}) {
        string l=Encoding.GetEncoding(id).EncodingName;
        lab.Add(char.IsDigit(l[0]) ? id : l);   // Mono names iso-8859-1 by its number only
        ids.Add(id);
      }
      if (ansel) { lab.Add("ANSEL"); ids.Add("ANSEL"); }
      return new string[][]{lab.ToArray(), ids.ToArray()};
    }

    // GEDCOM "Given /Surname/ Suffix" as [given, surname, suffix]; a missing or empty part is null.
    internal static string[] SPLIT_NAME(string s) {
      string[] r=new string[3];
      if (s==null) return r;
      int i=s.IndexOf('/');
      int j=i<0 ? -1 : s.IndexOf('/', i+1);
      r[0]=i<0 ? s : s.Substring(0, i);
      if (i>=0) r[1]=j<0 ? s.Substring(i+1) : s.Substring(i+1, j-i-1);
      if (j>=0) r[2]=s.Substring(j+1);
      for (int k=0; k<3; ++k)
        if (r[k]!=null && (r[k]=r[k].Trim()).Length==0) r[k]=null;
      return r;
    }

    // The year of a GEDCOM date for display ("ABT 12 MAR 1900" gives "1900"); a date without a
    // year is shown as it is.
    internal static string CLEAN_DATE(string s) {
      if (string.IsNullOrEmpty(s)) return s;
      Match m=Regex.Match(s, @"\b\d{3,4}\b");
      return m.Success ? m.Value : s.Trim();
    }

    // "John Paul" gives "J.P.", "Jean-Luc" gives "J.L.".
    internal static string INITIALS(string s) {
      StringBuilder sb=new StringBuilder();
      foreach (string w in s.Split(new char[]{' ', '-'}, StringSplitOptions.RemoveEmptyEntries))
        sb.Append(w[0]).Append('.');
      return sb.ToString();
    }

    internal static int COMP(string a, string b) {
      return string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
    }

    // s cut to len characters, with "..." marking the cut.
    internal static string SHORT_OF(string s, int len) {
      if (s==null || s.Length<=len) return s;
      return s.Substring(0, len-3)+"...";
    }

    // A long path shortened to 80 characters, keeping its start and its end.
    internal static string ELLIPSIS(string s) {
      if (s.Length<=80) return s;
      return s.Substring(0, 20)+"..."+s.Substring(s.Length-57);
    }

    // Shows a modeless window and brings it to the front.
    internal static void showUp(Form f) {
      if (!f.Visible) f.Show();
      if (f.WindowState==FormWindowState.Minimized) f.WindowState=FormWindowState.Normal;
      f.BringToFront();
      f.Activate();
    }

    // "RRGGBB", read back by COLOR(string).
    internal static string ToHexString(Color c) {
      return c.R.ToString("X2")+c.G.ToString("X2")+c.B.ToString("X2");
    }

    // An opaque colour from 0xRRGGBB; the alpha byte is ignored.
    internal static Color COLOR(int rgb) {
      return Color.FromArgb(rgb|unchecked((int)0xFF000000));
    }

    internal static Color COLOR(string hex) {
      return COLOR(Convert.ToInt32(hex, 16));
    }

    // 0xRRGGBB as a GDI COLORREF 0x00BBGGRR.
    internal static int GET_DC_CLR(int rgb) {
      return ((rgb&0xFF)<<16)|(rgb&0xFF00)|((rgb>>16)&0xFF);
    }

    // key=value lines of a file; other lines are skipped, a missing file gives an empty dictionary.
    internal static Dictionary<string, string> LOAD_DICT(string path) {
      Dictionary<string, string> d=new Dictionary<string, string>();
      if (!File.Exists(path)) return d;
      foreach (string l in File.ReadAllLines(path)) {
        int i=l.IndexOf('=');
        if (i>0) d[l.Substring(0, i).Trim()]=l.Substring(i+1).Trim();
      }
      return d;
    }

    // Whether the segment (x1,y1)-(x2,y2) may touch the area X0..X1, Y0..Y1 (exact for the
    // horizontal and vertical lines of the tree).
    internal static bool INTER(float X0, float Y0, float X1, float Y1, float x1, float y1, float x2, float y2) {
      return Math.Max(x1, x2)>=X0 && Math.Min(x1, x2)<=X1 && Math.Max(y1, y2)>=Y0 && Math.Min(y1, y2)<=Y1;
    }
  }
}
