/*
 * Shows a modal dialog that saves the people of a pedigree view into a new .rel file. The
 * constructor builds the controls and fills the spouse combo box together with the parallel
 * spouses list. It then blocks in ShowDialog, and checkEnables keeps the spouse and sibling
 * options in step with what the pedigree holds. On OK, button_Click asks for a file name and
 * gathers copies of the central person, ancestors, descendants, spouses and siblings as chosen,
 * each stamped with its on-screen position. It builds a Selection from them and writes the header,
 * persons, families and records in that order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using TelnoRia.Properties;
using System.Linq;
using System.IO;
using System.Text;

namespace TelnoRia {
  // Child interface of Pedigree.
  class PedigreeSave : Form {
    /// <summary>
    /// rel supplies person formatting, the file location and the header; ped is the pedigree whose
    /// laid-out Structs are read.
    /// </summary>
    private Relatives rel; private Pedigree ped;

    // Elements of the child interface.
    internal ComboBox chSpous;
    internal CheckBox cbSpous, cbSibl;
    internal RadioButton cbAll, cbSel;
    private Button bOk, bCanc, bHelp;

    // List of the passed as parameter spouses.
    internal List<Struct> spouses;

    // Constructor.
    internal PedigreeSave(Relatives rl, Pedigree pd) {
      rel = rl; ped = pd;
      this.Icon = X.RelIcon;
      this.ShowInTaskbar = false;
      this.Text = X.SavePedAs;
      this.Margin = new Padding(10, 15, 10, 10);
      // 1.
      FlowLayoutPanel p1 = new FlowLayoutPanel();
      cbSpous = new CheckBox();
      cbSpous.Text = X.InclSpouses;
      cbSpous.AutoSize = true;
      p1.Controls.Add(cbSpous);
      // cbAll and cbSel share one group, so checking one clears the other; cbAll starts checked.
      RadioButtonGroup bg = new RadioButtonGroup();
      cbAll = new RadioButton();
      cbAll.Text = X.All;
      cbAll.AutoSize = true;
      cbAll.Checked = true;
      bg.add(cbAll);
      p1.Controls.Add(cbAll);
      cbSel = new RadioButton();
      cbSel.AutoSize = true;
      bg.add(cbSel);
      p1.Controls.Add(cbSel);
      chSpous = new ComboBox();
      chSpous.DropDownStyle = ComboBoxStyle.DropDownList;
      // spouses is filled in the same order as chSpous items, so chSpous.SelectedIndex picks the
      // matching Struct in button_Click.
      spouses = new List<Struct>();
      foreach (Struct s in ped.spous) {
        chSpous.Items.Add(rel.perToString(s.per, 1, null));
        spouses.Add(s);
      }
      U.CalcSize(chSpous);
      // The index is set only when there is an item, because an empty combo box has no index 0.
      if (chSpous.Items.Count > 0) chSpous.SelectedIndex = 0;
      p1.Controls.Add(chSpous);
      p1.AutoSize = true;
      p1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.Controls.Add(p1);
      // 2.
      FlowLayoutPanel p2 = new FlowLayoutPanel();
      cbSibl = new CheckBox();
      cbSibl.Text = X.InclSibl;
      cbSibl.AutoSize = true;
      p2.Controls.Add(cbSibl);
      p2.AutoSize = true;
      p2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      // Rows are stacked using p1's preferred height as the step: p2 one step down, the buttons at
      // twice that step.
      p2.Location = new Point(0, p1.PreferredSize.Height);
      this.Controls.Add(p2);
      // 3.
      CenterLayoutPanel p3 = new CenterLayoutPanel(3);
      bOk = new Button();
      bOk.Text = "   OK   ";
      p3.Controls.Add(bOk);
      bCanc = new Button();
      bCanc.Text = X.Cancel;
      p3.Controls.Add(bCanc);
      bHelp = new Button();
      bHelp.Text = X.Help;
      p3.Controls.Add(bHelp);
      p3.Location = new Point(0, p1.PreferredSize.Height * 2);
      this.Controls.Add(p3);
      this.AutoSize = true;
      this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      // Called before the dialog opens so the first enabled states match the pedigree's spouse and
      // sibling counts.
      checkEnables();
      // Events.
      this.StartPosition = FormStartPosition.CenterParent;
      cbSpous.CheckedChanged += cbSpous_CheckedChanged;
      bOk.Click += button_Click;
      bCanc.Click += button_Click;
      bHelp.Click += button_Click;
      // ShowDialog blocks, so the constructor returns only after the dialog closes; the event
      // handlers are attached before this for that reason.
      this.ShowDialog(ped);
    }

    // cbSpous changed.
    void cbSpous_CheckedChanged(object sender, EventArgs e) {
      checkEnables();
    }

    // Some button pressed.
    void button_Click(object src, EventArgs e) {
      if (src == bOk) {
        // Frames are switched with checkFrames(false) around the file dialog and back with true
        // once a file is chosen.
        rel.checkFrames(false);
        SaveFileDialog fileD = new SaveFileDialog();
        fileD.Title = X.SaveFileAs;
        fileD.Filter = "Relatives file|*.rel";
        fileD.FileName = rel.perToString(ped.person, 0, null) + "_pedigree.rel";
        // Only a local folder is offered as the starting directory; a URL file location is
        // ignored.
        if (rel.fileDir != null && !U.IS_URL(rel.fileDir))
          fileD.InitialDirectory = rel.fileDir;
        if (fileD.ShowDialog() != DialogResult.OK) return;
        rel.checkFrames(true);
        string fName = fileD.FileName;
        // The extension is appended when the typed name lacks it in any case, so "tree" becomes
        // "tree.rel" and "tree.REL" stays.
        if (!fName.EndsWith(".rel", StringComparison.OrdinalIgnoreCase)) fName += ".rel";
        Cursor = Cursors.WaitCursor;
        // In mode 1 the pedigree is first switched to mode 0 and refreshed, so the x, y and w
        // values copied below come from the mode 0 layout.
        if (Pedigree.mode == 1) {
          Pedigree.mode = 0;
          ped.cbV.Checked = true;
          ped.refresh();
        }
        // Keyed by person id, so each person is saved once; the first Struct seen for an id wins,
        // in the order central person, ancestors, descendants or spouses, siblings.
        var map = new Dictionary<string, Person>();
        // Central person.
        Struct cntr = ped.anc == null ? ped.des : ped.anc;
        Person cPers = (Person) cntr.per.Copy();
        cPers.y0 = (int) cntr.y;
        // xC is the truncated horizontal centre of the box, and y0 is its top: x = 40, w = 90
        // gives 40 + 45 = 85.
        cPers.xC = (int)(cntr.x + cntr.w / 2f);
        if(!map.ContainsKey(cPers.id)) map.Add(cPers.id, cPers);
        // Ancestors.
        foreach (Struct st in ped.ancList) {
          Person p = (Person) st.per.Copy();
          p.y0 = (int) st.y;
          p.xC = (int)(st.x + st.w / 2f);
          if(!map.ContainsKey(p.id)) map.Add(p.id, p);
        }
        // All/selected descendants, or one spouse.
        if (cbSpous.Checked) {
          // With all spouses chosen, or when only one spouse exists, every descendant and every
          // spouse is taken.
          if (cbAll.Checked || spouses.Count == 1) {
            foreach (Struct st in ped.desList) {
              Person p = (Person) st.per.Copy();
              p.y0 = (int) st.y;
              p.xC = (int)(st.x + st.w / 2f);
              if(!map.ContainsKey(p.id)) map.Add(p.id, p);
            }
            foreach (Struct st in ped.spous) {
              Person p = (Person) st.per.Copy();
              p.y0 = (int) st.y;
              p.xC = (int)(st.x + st.w / 2f);
              if(!map.ContainsKey(p.id)) map.Add(p.id, p);
            }
          }
          else {
            Struct spo2 = spouses[chSpous.SelectedIndex];
            Person p = (Person) spo2.per.Copy();
            p.y0 = (int) spo2.y;
            p.xC = (int)(spo2.x + spo2.w / 2f);
            if(!map.ContainsKey(p.id)) map.Add(p.id, p);
            // selectCommon marks the descendants tied to this spouse; only those with sel set are
            // copied next.
            ped.selectCommon(spo2);
            foreach (Struct st in ped.desList) {
              if (!st.sel) continue;
              Person p2 = (Person) st.per.Copy();
              p2.y0 = (int) st.y;
              p2.xC = (int)(st.x + st.w / 2f);
              if(!map.ContainsKey(p2.id)) map.Add(p2.id, p2);
            }
          }
        }
        else {
          // Without spouses, all descendants still go in, but no spouse Struct is added.
          foreach (Struct st in ped.desList) {
            Person p = (Person) st.per.Copy();
            p.y0 = (int) st.y;
            p.xC = (int)(st.x + st.w / 2f);
            if(!map.ContainsKey(p.id)) map.Add(p.id, p);
          }
        }
        // Siblings.
        if (cbSibl.Checked) {
          foreach (Struct st in ped.sibl) {
            Person p = (Person) st.per.Copy();
            p.y0 = (int) st.y;
            p.xC = (int)(st.x + st.w / 2f);
            if(!map.ContainsKey(p.id)) map.Add(p.id, p);
          }
        }
        // Saving.
        Selection nSel = new Selection(rel);
        nSel.set(map.Values.ToList(), false);
        nSel.addShared(true);
        MBinaryWriter os = null;
        try {
          os = new MBinaryWriter(new FileStream(fName,
            FileMode.Create, FileAccess.Write));
          // The file starts with a fixed signature text and two single bytes, then the header.
          os.Write(Encoding.GetEncoding(1252).GetBytes(
                                                    "Relatives©A.Pritator-1998"));
          os.Write((byte) 5);
          os.Write((byte) 5);
          // When the template changed, a copy of the header is written with the current schema
          // record at index 0, ahead of the existing records (3 records become 4); otherwise the
          // header is written as it is.
          if (Relatives.tmplChgd) {
            Header h2 = (Header) rel.head.Copy();
            Record sm = rel.getSchema();
            int len = h2.recs.Length;
            Record[] recs = new Record[len + 1];
            recs[0] = sm;
            Array.Copy(h2.recs, 0, recs, 1, len);
            h2.recs = recs;
            h2.write(os);
          }
          else
            rel.head.write(os);
          // Each of the three blocks is a little-endian Int32 count followed by that many items,
          // so a reader loads them in this order; a count of 0 writes only the count.
          int nP = nSel.persons.Count;
          os.WriteInt32LE(nP);
          foreach (Person p in nSel.persons.Values)
            p.write(os);
          int nF = nSel.families.Count;
          os.WriteInt32LE(nF);
          if (nF > 0)
            foreach (Family f in nSel.families.Values)
              f.write(os);
          int nR = nSel.records.Count;
          os.WriteInt32LE(nR);
          if (nR > 0)
            foreach (Record r in nSel.records.Values)
              r.write(os);
          // Reached only when every write succeeded, so only a completed save is added to the
          // recent files.
          rel.updateRecent(fName);
        }
        catch (Exception e2) {
          // Write errors are shown in a message box; the finally block still closes the stream and
          // restores the cursor, and the dialog closes either way.
          MessageBox.Show(this, string.Format(X.FileWriteErr, e2.Message), X.Error);
        }
        finally {
          if (os != null) os.Close();
          Cursor = Cursors.Default;
        }
        this.Close();
      }
      else if (src == bCanc) {
        this.Close();
      }
      else if (src == bHelp)
        OnHelpRequested(null);
    }

    // Help.
    protected override void OnHelpRequested(HelpEventArgs ev) {
      U.CALL_HELP(this, "pedigree.htm", ev);
    }

    // Checks working of the controls of the interface.
    internal void checkEnables() {
      // Siblings can be included only when the pedigree has some.
      cbSibl.Enabled = ped.sibl.Count > 0;
      bool spouses = ped.spous.Count > 0, spouseSel = cbSpous.Checked;
      cbSpous.Enabled = spouses;
      // The all/selected choice and the spouse combo box matter only when spouses exist and are to
      // be included.
      cbAll.Enabled = spouses & spouseSel;
      cbSel.Enabled = spouses & spouseSel;
      chSpous.Enabled = spouses & spouseSel;
    }
  }
}
