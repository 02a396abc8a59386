/*
 * Collects the settings for a GEDCOM export and then writes the file. The constructor builds every
 * control with a running x/y cursor. It tracks the widest row in xMax, sizes the form from that,
 * and shows itself modally, so all setup has to come before that call. When the header's submitter
 * does not lead to a stored record with a NAME, extra controls let the user type a name or pick an
 * existing named SUBM record. On Export, button_Click settles the submitter and charset, asks for
 * a file name if none was given, and calls writeGedcom or writeGedcomSel. Both write the header,
 * persons, families, other records and the trailer in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using TelnoRia.Properties;

namespace TelnoRia {

  /// <summary>
  /// The constructor ends in ShowDialog, so creating an instance blocks until the dialog closes.
  /// </summary>
  internal class ExpGedDialog : Form {

    private Relatives rel;
    internal TextBox tfSubm;
    internal ComboBox chSubm;
    internal ComboBox chEnc;
    internal RadioButton cbSubm, cbRec, cbAll, cbSel;
    internal Button bOk, bCanc, bHelp;

    /// <summary>
    /// Holds the named SUBM records found in rel.records, in the same order as the items in chSubm.
    /// It is filled only when the submitter controls are built.
    /// </summary>
    internal List<Record> subms;
    /// <summary>
    /// Holds the charset identifiers parallel to the labels in chEnc, so chEnc.SelectedIndex
    /// indexes this array directly.
    /// </summary>
    private string[] charsets;

    /// <summary>
    /// subm is the header's SUBM line, whose rfr names the stored record. submName is that record's
    /// NAME line, and it stays null if either is missing.
    /// </summary>
    internal Record subm, submName;
    internal string chaR;
    /// <summary>
    /// A null file name means the user picks the file, and a successful export is then added to the
    /// recent list.
    /// </summary>
    internal string fileName;

    internal ExpGedDialog(Relatives rl, string fn) {
      rel = rl;
      Icon = X.RelIcon;
      ShowInTaskbar = false;
      Text = X.ExportToGEDCOM;
      fileName = fn;
      SuspendLayout();
      subm = rel.head.get("SUBM");
      // x and y mark where the next control goes. xMax keeps the rightmost edge, which later sets
      // the client width and centres the buttons.
      int x = 10, y = 10, xMax = 0;
      if (subm != null && rel.records.ContainsKey(subm.rfr)) {
        submName = rel.records[subm.rfr].get("NAME");
      }
      // Export starts enabled only if the header's submitter resolves to a named record, or if the
      // block below finds named records to choose from.
      bool ok = subm != null && submName != null;
      if (subm == null || submName == null) {
        Label lb0 = new Label();
        lb0.Text = X.SubmNotFound;
        lb0.TextAlign = ContentAlignment.MiddleCenter;
        lb0.Font = new Font(lb0.Font, FontStyle.Bold);
        lb0.Width = lb0.PreferredWidth;
        lb0.Location = new Point(x, y);
        x += lb0.Width + 10;
        xMax = x;
        x = 10;
        y += lb0.Height + 10;
        ICollection<Record> col = rel.records.Values;
        subms = new List<Record>();
        foreach (Record r in col) {
          if (r.tag.Equals("SUBM") && r.get("NAME") != null) {
            subms.Add(r);
          }
        }
        // When named records exist, the pick-a-record option is preselected; otherwise the
        // type-a-name option is.
        bool existSubmRec = subms.Count > 0;
        cbSubm = new RadioButton();
        // The wording depends on whether the header has a SUBM line at all or only lacks a name.
        cbSubm.Text = subm == null ? X.CreateSubm : X.NameSubm;
        cbSubm.AutoSize = true;
        cbSubm.Checked = !existSubmRec;
        cbSubm.Location = new Point(x, y);
        x += cbSubm.Width + 10;
        if (x > xMax) xMax = x;
        x = 50;
        y += cbSubm.Height + 5;
        Label lb1 = new Label();
        lb1.Text = X.EnterSubm;
        lb1.Width = lb1.PreferredWidth;
        lb1.Location = new Point(x, y);
        x += lb1.Width + 10;
        tfSubm = new TextBox();
        tfSubm.Width = 180;
        tfSubm.Location = new Point(x, y);
        x += tfSubm.Width + 10;
        if (x > xMax) xMax = x;
        x = 10;
        y += tfSubm.Height + 10;
        cbRec = new RadioButton();
        cbRec.Checked = existSubmRec;
        cbRec.Text = X.SubmRecs;
        cbRec.AutoSize = true;
        cbRec.Location = new Point(x, y);
        x += cbRec.Width + 10;
        if (x > xMax) xMax = x;
        x = 50;
        y += cbRec.Height + 5;
        Label lb2 = new Label();
        lb2.Text = X.ChooseSubm;
        lb2.Width = lb2.PreferredWidth;
        lb2.Location = new Point(x, y);
        x += lb2.Width + 10;
        chSubm = new ComboBox();
        chSubm.DropDownStyle = ComboBoxStyle.DropDownList;
        // Item i shows subms[i] cut to 30 characters. Preselecting index 0 gives a valid choice,
        // so Export can start enabled.
        if (existSubmRec) {
          foreach (Record r in subms) {
            chSubm.Items.Add(r.toStringOf(30));
          }
          chSubm.SelectedIndex = 0;
          ok = true;
        }
        if (!existSubmRec || chSubm.Items.Count == 0) {
          chSubm.Enabled = false;
          cbRec.Enabled = false;
          lb2.Enabled = false;
        }
        chSubm.Width = 160;
        chSubm.Location = new Point(x, y);
        x += chSubm.Width + 10;
        if (x > xMax) xMax = x;
        x = 10;
        y += chSubm.Height + 10;
        // Widening the centred warning to the full dialog width centres its text over the form.
        lb0.Width = xMax;
        Controls.Add(lb0);
        Controls.Add(cbSubm);
        Controls.Add(lb1);
        Controls.Add(tfSubm);
        Controls.Add(cbRec);
        Controls.Add(lb2);
        Controls.Add(chSubm);
      }
      chEnc = new ComboBox();
      chEnc.DropDownStyle = ComboBoxStyle.DropDownList;
      chaR = rel.head.getVal("CHAR");
      string charsetEn = null;
      // cs[0] holds the labels shown to the user and cs[1] holds the charset names compared with
      // the header's CHAR at the same index.
      string[][] cs = U.GET_CHARSETS(false, true);
      charsets = cs[1];
      for (int i = 0; i < cs[0].Length; i++) {
        string label = cs[0][i];
        chEnc.Items.Add(label);
        if (cs[1][i].Equals(chaR, StringComparison.InvariantCultureIgnoreCase)) {
          charsetEn = label;
        }
      }
      U.CalcSize(chEnc);
      // Falls back to the first entry when CHAR is missing or matches no identifier.
      if (charsetEn != null) {
        chEnc.SelectedItem = charsetEn;
      } else {
        chEnc.SelectedIndex = 0;
      }
      Label lb3 = new Label();
      // ANSEL counts as supported without an Encoding lookup because the writers handle it with
      // AnselWriter. A null chaR throws ArgumentNullException, which the ArgumentException catch
      // also takes.
      bool knownCharset = chaR != null && chaR.Equals("ANSEL", StringComparison.InvariantCultureIgnoreCase);
      if (!knownCharset) {
        try { Encoding.GetEncoding(chaR); knownCharset = true; }
        catch (ArgumentException) { }
      }
      lb3.Text = chaR == null ?
        X.CharsetNotDefined :
        string.Format(X.CharsetForFile, chaR, knownCharset ? charsetEn : X.not_supported);
      lb3.Font = new Font(lb3.Font, FontStyle.Bold);
      lb3.TextAlign = ContentAlignment.MiddleCenter;
      lb3.Width = lb3.PreferredWidth;
      lb3.Location = new Point(x, y);
      x += lb3.Width + 10;
      if (x > xMax) xMax = x;
      x = 10;
      y += lb3.Height + 10;
      Label lb4 = new Label();
      lb4.Text = chaR == null ? X.ChooseCharset : X.CharetForExport;
      lb4.Width = lb4.PreferredWidth;
      lb4.Location = new Point(x, y);
      x += lb4.Width + 10;
      chEnc.Location = new Point(x, y);
      x += chEnc.Width + 10;
      if (x > xMax) xMax = x;
      x = 10;
      y += chEnc.Height + 10;
      Label lb5 = new Label();
      lb5.Text = X.ExportRange;
      lb5.Location = new Point(x, y);
      x += lb5.Width + 10;
      // The panel puts All/Selected in their own container, so they form a radio group apart from
      // the submitter options on the form.
      Panel p = new Panel();
      cbAll = new RadioButton();
      cbAll.Text = X.All;
      cbAll.AutoSize = true;
      cbAll.Checked = true;
      cbSel = new RadioButton();
      cbSel.Text = X.Selected;
      cbSel.AutoSize = true;
      // Selected can be chosen only when the tree has a current selection.
      cbSel.Enabled = rel.tc.sel.Count > 0;
      p.Size = new Size(cbAll.Width + 10 + cbSel.Width, cbAll.Height);
      cbSel.Location = new Point(cbAll.Width + 10, 0);
      p.Controls.Add(cbAll);
      p.Controls.Add(cbSel);
      p.Location = new Point(x, y);
      x += p.Width + 10;
      if (x > xMax) xMax = x;
      y += p.Height + 10;
      lb3.Width = xMax;
      bOk = new Button();
      bOk.Text = X.Export;
      bOk.Enabled = ok;
      bCanc = new Button();
      bCanc.Text = X.Cancel;
      bHelp = new Button();
      bHelp.Text = X.Help;
      // All three buttons get the widest preferred width among them.
      int bwd = bOk.PreferredSize.Width;
      int bht = Math.Max(bwd, bCanc.PreferredSize.Width);
      bwd = Math.Max(bht, bHelp.PreferredSize.Width);
      bOk.Size = bCanc.Size = bHelp.Size = new Size(bwd, bOk.PreferredSize.Height);
      // Centres the row of buttons: with xMax 400 and width 80, x = (400 - 240 - 20) / 2 = 70.
      x = (xMax - bwd * 3 - 20) / 2;
      bOk.Location = new Point(x, y);
      x += bwd + 10;
      bCanc.Location = new Point(x, y);
      x += bwd + 10;
      bHelp.Location = new Point(x, y);
      ClientSize = new Size(xMax, y + bOk.Height + 10);
      Controls.Add(lb3);
      Controls.Add(lb4);
      Controls.Add(chEnc);
      Controls.Add(lb5);
      Controls.Add(p);
      Controls.Add(bOk);
      Controls.Add(bCanc);
      Controls.Add(bHelp);
      // Fixes the window at its computed size.
      MaximumSize = MinimumSize = Size;
      ResumeLayout();
      // These controls exist only when the submitter block was built, hence the null checks.
      if (tfSubm != null) tfSubm.TextChanged += tfSubm_TextChanged;
      if (cbSubm != null) cbSubm.CheckedChanged += SubmOrRec_CheckedChanged;
      if (cbRec != null) cbRec.CheckedChanged += SubmOrRec_CheckedChanged;
      bOk.Click += button_Click;
      bCanc.Click += button_Click;
      bHelp.Click += button_Click;
      StartPosition = FormStartPosition.CenterParent;
      ShowDialog(rel);
    }

    private void button_Click(object btn, EventArgs e) {
      if (btn == bOk) {
        // The submitter to write is worked out afresh at each click; the field keeps the header's.
        Record subm = this.subm;
        if (cbSubm != null && cbSubm.Checked) {
          string nm = tfSubm.Text.Trim();
          // The header has no SUBM line, so a new record with a fresh id carries the typed name.
          if (subm == null) {
            string id = rel.getNewId("SUBM");
            subm = new Record(null, id, "SUBM");
            subm.add("NAME", null, nm);
          } else if (submName == null) {
            // The stored SUBM record has no NAME, or the header points to no stored record. A copy
            // (or a new record with the header's id) gets the typed name, so the database record is
            // left unchanged and only the exported file carries the name.
            subm = rel.records.ContainsKey(subm.rfr) ? rel.records[subm.rfr].Copy() :
              new Record(null, subm.rfr, "SUBM");
            subm.add("NAME", null, nm);
          }
        } else if (cbRec != null && cbRec.Checked) {
          // The combo index lines up with subms because the items were added in that order.
          subm = subms[chSubm.SelectedIndex];
        } else {
          // Reached when the submitter controls were never built or neither option is checked, so
          // the writers add no submitter record of their own.
          subm = null;
        }
        string charset = charsets[chEnc.SelectedIndex];
        bool hist = fileName == null;
        if (hist) {
          SaveFileDialog dlg = new SaveFileDialog();
          dlg.Title = X.ExportToGEDCOM;
          // Suggests the database name with .ged, for example family.ged or, for a selection,
          // family_selection.ged.
          dlg.FileName = rel.fileName == null ? "*.ged" :
            Path.GetFileNameWithoutExtension(rel.fileName) +
            (cbSel.Checked ? "_selection" : "") + ".ged";
          if (rel.fileDir != null) dlg.InitialDirectory = rel.fileDir;
          // If the save dialog is cancelled, this returns without closing, so the export dialog
          // stays open.
          if (dlg.ShowDialog(this) != DialogResult.OK) {
            dlg.Dispose();
            return;
          }
          fileName = dlg.FileName;
          dlg.Dispose();
        }
        bool success = cbSel.Checked ?
          writeGedcomSel(fileName, subm, charset) : writeGedcom(fileName, subm, charset);
        // The recent list is updated only for a file the user picked here and that was written
        // without error.
        if (success & hist) {
          rel.updateRecent(fileName);
        }
        // The dialog closes even after a failed write, once the error message has been shown.
        Close();
      } else if (btn == bCanc) {
        Close();
      } else if (btn == bHelp) {
        OnHelpRequested(null);
      }
    }

    protected override void OnHelpRequested(HelpEventArgs ev) {
      U.CALL_HELP(this, "menuFileExpGED55.htm", ev);
    }

    private void SubmOrRec_CheckedChanged(object sender, EventArgs e) {
      // Because && binds tighter than ||, Export is enabled for a non-blank typed name or for the
      // record option.
      bOk.Enabled = cbSubm.Checked && tfSubm.Text.Trim().Length > 0 || cbRec.Checked;
    }

    private void tfSubm_TextChanged(object sender, EventArgs e) {
      bOk.Enabled = cbSubm.Checked && tfSubm.Text.Trim().Length > 0 || cbRec.Checked;
    }

    /// <summary>
    /// Writes the whole database and returns false after showing a message if any step throws. The
    /// writer is disposed in every case.
    /// </summary>
    private bool writeGedcom(string fn, Record subm, string charset) {
      LineWriter sw = null;
      try {
        // ANSEL has its own writer. For other names, Encoding.GetEncoding throws on an unknown
        // name, and that lands in the catch.
        sw = charset.Equals("ANSEL", StringComparison.InvariantCultureIgnoreCase) ?
        new AnselWriter(fn) : new EncLineWriter(fn, Encoding.GetEncoding(charset));
        Header hd = rel.head.getGedcomHeader(subm, charset);
        // The header's file entry gets only the bare name, for example b.ged for a path ending in
        // b.ged.
        int ind = fn.LastIndexOf(Path.DirectorySeparatorChar);
        hd.setFile(ind >= 0 ? fn.Substring(ind + 1) : fn);
        // When the template has changed, the schema record is appended after the header's existing
        // records.
        if (Relatives.tmplChgd) {
          Record sch = rel.getSchema();
          int n = hd.recs.Length;
          Record[] nr = new Record[n + 1];
          Array.Copy(hd.recs, 0, nr, 0, n);
          nr[n] = sch;
          hd.recs = nr;
        }
        hd.printGedcom55(sw);
        List<Person> plst = new List<Person>(rel.pers.Values);
        plst.Sort(new PersonCompare(2));
        foreach (Person p in plst) {
          p.downdate();
          p.printGedcom55(sw);
        }
        if (rel.fams.Count > 0) {
          List<Family> flst = new List<Family>(rel.fams.Values);
          flst.Sort(new FamilyCompare(rel.pers, 2));
          foreach (Family f in flst) {
            f.printGedcom55(sw);
          }
        }
        // null_subm is true while a submitter still has to be written. A stored record with the
        // same id is replaced in its sorted place by subm, so the submitter is never written
        // twice.
        bool null_subm = subm != null;
        if (rel.records.Count > 0) {
          List<Record> rlst = new List<Record>(rel.records.Values);
          rlst.Sort(new RecordCompare(3));
          foreach (Record r in rlst) {
            if (null_subm && subm.id.Equals(r.id)) {
              subm.printGedcom55(sw);
              null_subm = false;
            } else {
              r.printGedcom55(sw);
            }
          }
        }
        // A submitter whose id matches no stored record, such as a newly created one, goes after
        // all the other records.
        if (null_subm) {
          subm.printGedcom55(sw);
        }
        // The trailer must be the last line, after everything is flushed to the writer.
        sw.Write("0 TRLR");
        sw.Flush();
      } catch (Exception e) {
        MessageBox.Show(this, string.Format(X.ErrExportGedcom, e.Message), X.Error);
        return false;
      } finally {
        if (sw != null) sw.Dispose();
      }
      return true;
    }

    private bool writeGedcomSel(string fn, Record subm, string charset) {
      // The selection is built from the tree's selected persons, with addShared called before
      // writing. The output then follows writeGedcom but takes its persons, families and records
      // from sel.
      Selection sel = new Selection(rel);
      sel.set(rel.tc.sel, false);
      sel.addShared(true);
      LineWriter sw = null;
      try {
        sw = charset.Equals("ANSEL", StringComparison.InvariantCultureIgnoreCase) ?
        new AnselWriter(fn) : new EncLineWriter(fn, Encoding.GetEncoding(charset));
        Header hd = rel.head.getGedcomHeader(subm, charset);
        int ind = fn.LastIndexOf(Path.DirectorySeparatorChar);
        hd.setFile(ind >= 0 ? fn.Substring(ind + 1) : fn);
        if (Relatives.tmplChgd) {
          Record sch = rel.getSchema();
          int n = hd.recs.Length;
          Record[] nr = new Record[n + 1];
          Array.Copy(hd.recs, 0, nr, 0, n);
          nr[n] = sch;
          hd.recs = nr;
        }
        hd.printGedcom55(sw);
        List<Person> plst = new List<Person>(sel.persons.Values);
        plst.Sort(new PersonCompare(2));
        // Shifts every exported person so the selection's top-left corner lands at (100, 100). For
        // example, xMin 340 gives xshift 240, and a person at xC 400 is written at 160. The
        // persons are the selection's copies, so the tree itself does not move.
        int xshift = sel.xMin - 100, yshift = sel.yMin - 100;
        foreach (Person p in plst) {
          p.xC -= xshift;
          p.y0 -= yshift;
          p.downdate();
          p.printGedcom55(sw);
        }
        if (sel.families.Count > 0) {
          List<Family> flst = new List<Family>(sel.families.Values);
          // Families come from the selection, but the comparer still gets the full person table
          // rel.pers.
          flst.Sort(new FamilyCompare(rel.pers, 2));
          foreach (Family f in flst) {
            f.printGedcom55(sw);
          }
        }
        bool null_subm = subm != null;
        if (sel.records.Count > 0) {
          List<Record> rlst = new List<Record>(sel.records.Values);
          rlst.Sort(new RecordCompare(3));
          foreach (Record r in rlst) {
            if (null_subm && subm.id.Equals(r.id)) {
              subm.printGedcom55(sw);
              null_subm = false;
            } else {
              r.printGedcom55(sw);
            }
          }
        }
        // A submitter not among the selection's records, for example one picked from the full
        // list, is still appended before the trailer.
        if (null_subm) {
          subm.printGedcom55(sw);
        }
        sw.Write("0 TRLR");
        sw.Flush();
      } catch (Exception e) {
        MessageBox.Show(this, string.Format(X.ErrExportGedcom, e.Message), X.Error);
        return false;
      } finally {
        if (sw != null) sw.Dispose();
      }
      return true;
    }
  }
}
