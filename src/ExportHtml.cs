/*
 * Shows a fixed-size modal dialog for exporting the open data to HTML, then writes the export on a
 * worker thread. Creating the object opens the dialog, so the constructor blocks until it closes.
 * On Export, button_Click asks for a target file, copies the chosen options into fields, builds a
 * Selection when only selected entries are wanted, hides the form and starts run on a new thread
 * while a Progress dialog is shown modally. run writes an index of persons, families and shared
 * records, either with every record inline in one file or beside a folder of pages. It then closes
 * the progress dialog, which lets button_Click close this form.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using TelnoRia.Properties;
using Resources = TelnoRia.Properties.X;

namespace TelnoRia {
  using static U;

  /*
    Export in HTML format
  */
  internal class ExportHtml: Form {
    //----------------------------------------------------------------------
    private Relatives rel;
    internal RadioButton cbOne, cbMany,              //Make one/many html files
      cbTree, cbNL, cbAll, cbSel;                    //Info to include
    internal CheckBox cbExt;                         //Keep references to consistent objects
    internal ComboBox chEnc;                         //Character encoding
    private Button bOk, bCanc, bHelp;
    //---------------------------------------------------------------------
    internal bool selOnly, oneFile, infoAll;
    internal Selection s;
    internal String[] mdirs;
    internal Progress  progress;                     //Progress bar dialog box
    //---------------------------------------------------------------------
    private String[] charsets;
    internal String dirName, fileName;
    internal String encoding;                        //Selected encoding
    //---------------------------------------------------------------------
    internal ExportHtml(Relatives r) {
      // Every control is created, placed and sized here before ShowDialog at the end, because that
      // call blocks until the dialog closes.
      rel = r;
      Icon = Resources.RelIcon;
      ShowInTaskbar = false;
      mdirs = rel.head.getVals("_MDIR");

      Text = Resources.ExpToHTML;
      // y is the running top of the next row and grows by each row's height plus a gap; wi is the
      // client width and is replaced by the measured width of the range row.
      int x = 10, y = 10, wi = 100;
      SuspendLayout();

      Label L1 = new Label();
      L1.Text = Resources.CREATE2;
      L1.Size = L1.PreferredSize;
      L1.Location = new Point(x, y);
      y += L1.Height + 6;

      Panel pOut = new Panel();
      cbOne = new RadioButton();
      cbOne.Checked = true;
      cbOne.Text = Resources.OneBigFile;
      cbOne.Size = cbOne.PreferredSize;
      cbMany = new RadioButton();
      cbMany.Text = Resources.ManyFiles;
      cbMany.Size = cbMany.PreferredSize;
      cbMany.Location = new Point(0, cbOne.Height + 6);
      // The radio panels sit at x = 60 so their buttons are indented under their label, and each
      // panel is just tall enough for two buttons with a 6 px gap.
      pOut.Bounds = new Rectangle(60, y, Math.Max(cbMany.Width, cbOne.Width), cbOne.Height + 6 + cbMany.Height);
      pOut.Controls.Add(cbOne);
      pOut.Controls.Add(cbMany);

      x = 10; y += pOut.Height + 6;
      Label L2 = new Label();
      L2.Text = Resources.INCLinfo;
      L2.Size = L2.PreferredSize;
      L2.Location = new Point(x, y);
      y += L2.Height + 6;

      Panel pInfo = new Panel();
      cbTree = new RadioButton();
      cbTree.Checked = true;
      cbTree.Text = Resources.AllInfo;
      cbTree.Size = cbTree.PreferredSize;
      cbNL = new RadioButton();
      cbNL.Text = Resources.NotesAndLinks;
      cbNL.Size = cbNL.PreferredSize;
      cbNL.Location = new Point(0, cbTree.Height + 6);
      pInfo.Bounds = new Rectangle(60, y, Math.Max(cbTree.Width, cbNL.Width), cbTree.Height + 6 + cbNL.Height);
      pInfo.Controls.Add(cbTree);
      pInfo.Controls.Add(cbNL);

      x = 10; y += pInfo.Height + 6;

      Panel pSel = new Panel();
      Label L3 = new Label();
      L3.Text = Resources.ExportRange;
      L3.Size = L3.PreferredSize;
      L3.Location = new Point(0, 2);
      int wx = L3.Width + 10;
      cbAll = new RadioButton();
      cbAll.Checked = true;
      cbAll.Text = Resources.All;
      cbAll.Size = cbAll.PreferredSize;
      cbAll.Location = new Point(wx, 0);
      wx += cbAll.Width + 10;
      cbSel = new RadioButton();
      cbSel.Text = Resources.Selected;
      // Exporting only the selection is offered only when the tree has at least one selected
      // entry.
      cbSel.Enabled = r.tc.sel.Count > 0;
      cbSel.Size = cbSel.PreferredSize;
      cbSel.Location = new Point(wx, 0);
      wx += cbSel.Width + 10;
      cbExt = new CheckBox();
      cbExt.Text = Resources.KeepExtRef;
      // The keep-references box starts disabled because All is checked first; All_Sel_Changed
      // enables it when Selected is checked.
      cbExt.Enabled = false;
      cbExt.Size = cbExt.PreferredSize;
      cbExt.Location = new Point(wx, 0);
      // The width adds the four controls plus 30 for the three 10 px gaps between them.
      pSel.Bounds = new Rectangle(x, y, L3.Width + cbAll.Width + cbSel.Width + cbExt.Width + 30, cbAll.Height);
      pSel.Controls.Add(L3);
      pSel.Controls.Add(cbAll);
      pSel.Controls.Add(cbSel);
      pSel.Controls.Add(cbExt);
      wx += cbExt.Width + 20;
      wi = wx;

      y += pSel.Height + 10;
      Label L4 = new Label();
      L4.Text = Resources.Encoding2;
      L4.Size = L4.PreferredSize;
      L4.Location = new Point(x, y + 3);
      x += L4.Width + 10;

      chEnc = new ComboBox();
      chEnc.DropDownStyle = ComboBoxStyle.DropDownList;
      String currCharset = rel.head.getVal("CHAR");
      String defEncoding = null;
      // Two parallel arrays come back: index 0 holds the names shown in the list and index 1 the
      // charset names used for comparing and writing.
      String[][] csets = GET_CHARSETS(false, false);
      charsets = csets[1];
      for(int i = 0; i < csets[0].Length; i++) {
        String ch = csets[0][i];
        chEnc.Items.Add(ch);
        // The file header's CHAR value is matched case-insensitively; if several entries match,
        // the last one wins.
        if(csets[1][i].Equals(currCharset, StringComparison.InvariantCultureIgnoreCase)) {
          defEncoding = ch;
        }
      }
      CalcSize(chEnc);
      if(defEncoding != null) {
        chEnc.SelectedItem = defEncoding;
      }
      else {
        // With no match, falls back to the system default encoding's display name; if that name is
        // not in the list either, the first entry is selected.
        chEnc.SelectedItem = Encoding.Default.EncodingName;
        if(chEnc.SelectedIndex < 0) {
          chEnc.SelectedIndex = 0;
        }
      }
      chEnc.Location = new Point(x, y);
      x += chEnc.Width + 10;
      // The form widens if the encoding row is wider than the range row.
      if(x > wi) {
        wi = x;
      }
      y += chEnc.Height + 20;

      bOk = new Button();
      bOk.Text = Resources.Export;
      bCanc = new Button();
      bCanc.Text = Resources.Cancel;
      bHelp = new Button();
      bHelp.Text = Resources.Help;
      int maxwi = Math.Max(bOk.PreferredSize.Width, bCanc.PreferredSize.Width);
      maxwi = Math.Max(maxwi, bHelp.PreferredSize.Width);
      bOk.Size = bCanc.Size = bHelp.Size = new Size(maxwi, bOk.PreferredSize.Height);
      // Centres the three equal buttons with two 10 px gaps: for wi = 400 and maxwi = 80, x = (400
      // - 240 - 20) / 2 = 70, so they start at 70, 160 and 250, leaving 70 px on the right.
      x = (wi - maxwi * 3 - 20) / 2;
      bOk.Location = new Point(x, y);
      x += maxwi + 10;
      bCanc.Location = new Point(x, y);
      x += maxwi + 10;
      bHelp.Location = new Point(x, y);
      y += bOk.Height + 8;

      ClientSize = new Size(wi, y);
      Controls.Add(L1);
      Controls.Add(pOut);
      Controls.Add(L2);
      Controls.Add(pInfo);
      Controls.Add(pSel);
      Controls.Add(L4);
      Controls.Add(chEnc);
      Controls.Add(bOk);
      Controls.Add(bCanc);
      Controls.Add(bHelp);
      // Setting both limits to the current size makes the window impossible to resize.
      MaximumSize = MinimumSize = Size;

      cbSel.CheckedChanged += new EventHandler(All_Sel_Changed);
      cbAll.CheckedChanged += new EventHandler(All_Sel_Changed);
      bOk.Click += new EventHandler(button_Click);
      bCanc.Click += new EventHandler(button_Click);
      bHelp.Click += new EventHandler(button_Click);
      ResumeLayout();

      StartPosition = FormStartPosition.CenterParent;
      // Opens modally over the main window; control returns to whoever created this object only
      // after the dialog closes.
      ShowDialog(rel);
    } //ExportHtml

    //----------------------------------------------------------------------
    private void button_Click(Object btn, EventArgs e) {
      if(btn == bOk) {
        SaveFileDialog dialog = new SaveFileDialog();
        dialog.Title = Resources.SaveAs_;
        // Offers the open file's base name with .html, or "*.html" when the data has no file name
        // yet.
        dialog.FileName = (rel.fileName == null? "*": Path.GetFileNameWithoutExtension(rel.fileName)) + ".html";
        if(rel.fileDir != null) {
          dialog.InitialDirectory = rel.fileDir;
        }
        DialogResult r = dialog.ShowDialog(this);
        // Cancelling the save dialog leaves this export dialog open so the options can be changed.
        if(r != DialogResult.OK) {
          dialog.Dispose();
          return;
        }
        // Only the base name and folder are kept; run adds ".html" itself and derives the
        // companion folder name from the base name.
        fileName = Path.GetFileNameWithoutExtension(dialog.FileName);
        dirName = Path.GetDirectoryName(dialog.FileName);
        dialog.Dispose();

        encoding = charsets[chEnc.SelectedIndex];
        selOnly = cbSel.Checked;
        oneFile = cbOne.Checked;
        infoAll = cbTree.Checked;
        // The Selection is built from the tree selection, with the keep-references choice, and its
        // shared records are added so run can count and list them.
        if(selOnly) {
          s = new Selection(rel);
          s.set(rel.tc.sel, cbExt.Checked);
          s.addShared(true);
        }
        Visible = false;
        progress = new Progress(rel);
        // The thread starts before progress.ShowDialog creates the progress window, which is why
        // run first waits for its handle; ShowDialog blocks here until run closes the dialog.
        new Thread(run).Start();
        progress.ShowDialog(rel);
        Close();
      }
      else if(btn == bCanc) {
        Close();
      }
      else if(btn == bHelp) {
        OnHelpRequested(null);
      }
    } //button_Click
    //----------------------------------------------------------------------
    protected override void OnHelpRequested(HelpEventArgs ev) {
      CALL_HELP(this, "menuFileExpHTML.htm", ev);
    } //OnHelpRequested

    //----------------------------------------------------------------------
    //Run in new thread
    public virtual void run() {
      StringBuilder sb;
      try {

      // Polls every 10 ms until the progress dialog has a window handle, because ShowDialog on the
      // UI thread may not have created it yet.
      while(!progress.IsHandleCreated) {
        Thread.Sleep(10);
      }
      int psize = selOnly? s.persons.Count: rel.pers.Count;
      int fsize = selOnly? s.families.Count: rel.fams.Count;
      // In selection mode s.records holds the shared records that addShared found.
      int rsize = selOnly? (s.records != null? s.records.Count: 0): rel.records.Count;
      // The step total is 6 in one-file mode, matching the six tick calls below; otherwise it is 3
      // plus the record counts, so 10 persons, 4 families and 2 records give 19.
      CALL_SAFE(progress, delegate { progress.reset(Resources.WriteFiles_, oneFile ? 6 : 3 + psize + fsize + rsize); });
      // The folder is named relative to the index page, so the links below work as long as the
      // page and folder stay side by side.
      String fdir = fileName + "_files";

      sb = new StringBuilder(10000);
      String title = rel.head.getVal("_TITL");
      sb.Append("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\"");
      sb.Append(" \"http://www.w3.org/TR/html4/loose.dtd\">\r\n");
      // Titles longer than 60 characters are cut to 60 and get "..." appended; without a title the
      // file name is used as it stands.
      sb.Append("<html><head><title>").
        Append(title == null? fileName: title.Length > 60? HtmlClean(title.Substring(0, 60)) + "...": HtmlClean(title)).
        Append("</title>\r\n");
      sb.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=").Append(encoding).Append("\">\r\n");
      // One file carries its style inline; many-file output links to style.css inside the
      // companion folder.
      if(oneFile) {
        sb.Append("<style type=\"text/css\"><!--\r\n");
        sb.Append("body, p, table {font-family: Helvetica, Arial, sans-serif; font-size: 11pt}\r\n");
        sb.Append("table {margin-top: -2pt}\r\n");
        sb.Append("--></style>\r\n");
      }
      else {
        sb.Append("<link rel=stylesheet type=\"text/css\" href=\"").Append(fdir).Append("/style.css\">");
      }
      sb.Append("</head>\r\n<body bgcolor=\"#FFFFCC\">\r\n");

      bool info_any = infoAll || rel.head.hasInfo();
      sb.Append("<p>[<a href=\"#perlist\">").Append(Resources.ListOfPers).Append("</a>] [<a href=\"#famlist\">").Append(Resources.ListOfFams).Append("</a>] [<a href=\"#reclist\">").Append(Resources.ListOfRecs).Append("</a>]</p>");
      // The header link appears in many-file mode, and in one-file mode only when all info is
      // included or the header has info of its own.
      if(infoAll || !oneFile || info_any) {
        sb.Append("<ol><li>");
        if(oneFile) {
          sb.Append("<a href=\"#header\">");
        }
        else {
          sb.Append("<a href=\"" + fdir + "/header.html\">");
        }
        sb.Append(Resources.FILE_HEAD + "</a></li></ol>");
      }

      Person[] persons = (selOnly ? s.persons.Values.ToArray() : rel.pers.Values.ToArray());
      Array.Sort(persons, new PersonCompare(0));
      sb.Append("\r\n<p><strong><a name=perlist></a>").Append(oneFile? "<a href=\"#persons_ref\">": "").Append(Resources.PERS_).
        Append(" (").Append(persons.Length).Append(")").Append(oneFile? "</a>": "").
        Append("</strong></p>\r\n<ol>");
      foreach(Person p in persons) {
        info_any = infoAll || p.hasInfo();
        sb.Append("<li>");
        // A person is linked only when it will get its own section or page, that is when all info
        // is included or it has info.
        if(info_any) {
          if(oneFile) {
            sb.Append("<a href=\"#").Append(p.id).Append("\">");
          }
          else {
            sb.Append("<a href=\"").Append(fdir).Append('/').Append(p.id).Append(".html\">");
          }
        }
        sb.Append(HtmlClean(rel.perToString(p, 7, null)));
        if(info_any) {
          sb.Append("</a>");
        }
        sb.Append("</li>\r\n");
      }
      sb.Append("</ol>");

      Family[] fams = (selOnly ? s.families.Values.ToArray() : rel.fams.Values.ToArray());
      Array.Sort(fams, new FamilyCompare(rel.pers, 0)); //by husband
      sb.Append("\r\n<p><strong><a name=famlist></a>").Append(oneFile ? "<a href=\"#families_ref\">" : "").Append(Resources.FAMS_).
        Append(" (").Append(fams.Length).Append(")").Append(oneFile ? "</a>" : "").
        Append("</strong></p>\r\n<ol>");
      foreach(Family f in fams) {
        info_any = infoAll || f.hasInfo();
        sb.Append("<li>");
        if(info_any) {
          if(oneFile) {
            sb.Append("<a href=\"#").Append(f.id).Append("\">");
          }
          else {
            sb.Append("<a href=\"").Append(fdir).Append('/').Append(f.id).Append(".html\">");
          }
        }
        sb.Append(HtmlClean(rel.famToString(f, 0, null)));
        if(info_any) {
          sb.Append("</a>");
        }
        sb.Append("</li>\r\n");
      }
      sb.Append("</ol>");

      // s.records is never null here: addShared made it before the writer started.
      Record[] records = (selOnly ? s.records.Values.ToArray() : rel.records.Values.ToArray());
      Array.Sort(records, new RecordCompare(2));
      sb.Append("\r\n<p><strong><a name=reclist></a>").Append(oneFile ? "<a href=\"#shared_ref\">" : "").Append(Resources.RECS_).
        Append(" (").Append(records.Length).Append(")").Append(oneFile ? "</a>" : "").
        Append("</strong></p>\r\n<ol>");
      foreach(Record r in records) {
        info_any = infoAll || r.hasInfo();
        sb.Append("<li>");
        // Unlike persons and families, every shared record is linked, in-page by id in one file or
        // to its own page otherwise.
        if(oneFile) {
          sb.Append("<a href=\"#").Append(r.id).Append("\">");
        }
        else {
          sb.Append("<a href=\"").Append(fdir).Append('/').Append(r.id).Append(".html\">");
        }
        // The label shows the template name and the value shortened by SHORT_OF to 80, or the id
        // when there is no value.
        sb.Append("<b>").Append(HtmlClean(r.tmpl.def)).Append(":</b> ").Append(r.val == null ? r.id : HtmlClean(SHORT_OF(r.val, 80)));
        sb.Append("</a></li>\r\n");
      }
      sb.Append("</ol>");

      // After each stage the progress bar advances, and a true result from tick ends the export at
      // once; the finally block still runs.
      if(oneFile) {
        if(CALL_SAFE(progress, delegate { return progress.tick(1); })) {
          return;
        }
        // Full sections follow in the same sorted order as the lists, passing s (null for a full
        // export) and the media folders read in the constructor.
        rel.recAsHtml(sb, rel.head, false, infoAll, s, mdirs);
        if(CALL_SAFE(progress, delegate { return progress.tick(1); })) {
          return;
        }
        sb.Append("\r\n<p><a name=persons_ref></a><strong>").Append(Resources.PERS_).Append("</strong></p>\r\n");
        foreach(Person p in persons) {
          rel.recAsHtml(sb, p, false, infoAll, s, mdirs);
        }
        if(CALL_SAFE(progress, delegate { return progress.tick(1); })) {
          return;
        }
        sb.Append("\r\n<p><a name=families_ref></a><strong>").Append(Resources.FAMS_).Append("</strong></p>\r\n");
        foreach(Family f in fams) {
          rel.recAsHtml(sb, f, false, infoAll, s, mdirs);
        }
        if(CALL_SAFE(progress, delegate { return progress.tick(1); })) {
          return;
        }
        sb.Append("\r\n<p><a name=shared_ref></a><strong>").Append(Resources.RECS_).Append("</strong></p>\r\n");
        foreach(Record r in records) {
          rel.recAsHtml(sb, r, false, infoAll, s, mdirs);
        }
        if(CALL_SAFE(progress, delegate { return progress.tick(1); })) {
          return;
        }
        sb.Append("\r\n</body></html>");
        // Encoding.GetEncoding throws on an unknown name, and like any failure in this block that
        // lands in the catch and is reported as a write error.
        rel.writeInfoFile(dirName + '\\' + fileName + ".html", sb, Encoding.GetEncoding(encoding));
        if(CALL_SAFE(progress, delegate { return progress.tick(1); })) {
          return;
        }
      }
      else { //many files
        // In many-file mode the index page is finished and written first; the record pages go into
        // the folder afterwards.
        sb.Append("\r\n</body></html>");
        rel.writeInfoFile(dirName + '\\' + fileName + ".html", sb, Encoding.GetEncoding(encoding));
        if(CALL_SAFE(progress, delegate { return progress.tick(1); })) {
          return;
        }
        // Dropping the builder lets the index text be collected while the folder is filled.
        sb = null; //to free memory
        String dir = rel.createInfoDir(dirName + '\\' + fdir);
        if(CALL_SAFE(progress, delegate { return progress.tick(1); })) {
          return;
        }
        // fillInfoDir gets the folder path returned by createInfoDir and the progress dialog to
        // advance.
        rel.fillInfoDir(dir, s, infoAll, encoding, progress);
      }
      }
      catch(Exception e) {
        // Any exception while building or writing is shown as a message on the main window, and
        // the export stops.
        CALL_SAFE(rel, delegate { rel.showMess(String.Format(Resources.FileWriteErr, e.Message), Resources.Error, MessageBoxButtons.OK); });
      }
      finally {
        // Runs on every exit, including early returns after tick, and closes the progress dialog
        // only when needEnd says so, which ends the ShowDialog wait in button_Click.
        if(CALL_SAFE(progress, delegate { return progress.needEnd(); })) {
          CALL_SAFE(progress, delegate { progress.Close(); });
        }
      }
    } //run
    //----------------------------------------------------------------------

    //All/Sel changed
    private void All_Sel_Changed(Object src, EventArgs e) {
      // Both range radio buttons share this handler, so the keep-references box is enabled exactly
      // while Selected is checked.
      cbExt.Enabled = cbSel.Checked;
    }

  } //class ExportHtml

} //namespace TelnoRia
