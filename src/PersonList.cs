/*
 * Shows a reusable, non-modal window listing people: all of the file, a given search result, or
 * the members of one family. show picks the mode and calls updateList. updateList rebuilds list
 * and the list box in the same order, so a list box index always indexes list. The buttons hand
 * the selected person to other windows of rel. Typing in the quick search field moves the
 * selection to the next entry whose fam and name fields match. A close by the user only hides the
 * window.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using TelnoRia.Properties;
using System.Collections.Generic;

namespace TelnoRia {
  // List of people.
  class PersonList : Form {
    // Outdoor link.
    private Relatives rel;

    // Display details in its own control.
    internal ListBox lstPers;

    // List of people.
    private List<Person> list;

    // Identifier of an existing or nonexistent family.
    internal string famId;

    // Mode flag.
    internal int mode = -1;

    // Elements of the list panel and navigation between them.
    internal Button bShow, bFams, bEdit, bDel, bInfo, bPed, bHelp;
    internal CheckBox cbOnTop;
    internal bool updated;
    internal TextBox tfQs;
    /// <summary>
    /// Receives the list box's screen rectangle in WndProc.
    /// </summary>
    private U.RECT R;

    // m[1] Names for quick search by List (part_1, part_2),
    // where the parts are separated by spaces.
    private char[] sep = { ' ' };

    // Case-insensitive search option.
    private StringComparison SC = StringComparison.CurrentCultureIgnoreCase;

    // Constructor.
    internal PersonList(Relatives rl) {
      // Owner = rel keeps the window above the main window, matching cbOnTop starting checked.
      rel = rl; Owner = rel;
      this.Icon = X.RelIcon;
      this.ShowInTaskbar = false;
      this.SuspendLayout();
      // People listing panel.
      // 1.
      CenterLayoutPanel p1 = new CenterLayoutPanel(4);
      bShow = new Button();
      bShow.Text = X.Select;
      p1.Controls.Add(bShow);
      bFams = new Button();
      bFams.Text = X.Families_;
      p1.Controls.Add(bFams);
      bInfo = new Button();
      bInfo.Text = X.Info;
      p1.Controls.Add(bInfo);
      bPed = new Button();
      bPed.Text = X.Pedigree;
      p1.Controls.Add(bPed);
      int width = p1.PreferredSize.Width;
      // 2.
      CenterLayoutPanel p2 = new CenterLayoutPanel(4);
      bEdit = new Button();
      bEdit.Text = X.Edit;
      p2.Controls.Add(bEdit);
      bDel = new Button();
      bDel.Text = X.Delete;
      p2.Controls.Add(bDel);
      bHelp = new Button();
      bHelp.Text = X.Help;
      p2.Controls.Add(bHelp);
      cbOnTop = new CheckBox();
      cbOnTop.Text = X.AlwsOnTop;
      cbOnTop.AutoSize = true;
      cbOnTop.Checked = true;
      p2.Controls.Add(cbOnTop);
      int w = p2.PreferredSize.Width;
      if (w > width) width = w;
      // The client width is the wider of the two button rows, but at least 320.
      if (width < 320) width = 320;
      // 3.
      CenterLayoutPanel p3 = new CenterLayoutPanel(2);
      Label lbl = new Label();
      lbl.Text = X.lblQS;
      lbl.AutoSize = true;
      lbl.TextAlign = ContentAlignment.MiddleRight;
      p3.Controls.Add(lbl);
      tfQs = new TextBox();
      tfQs.Width = 100;
      p3.Controls.Add(tfQs);
      // Layout from the top: quick search row, a 360 pixel list box, then the two button rows;
      // yPos adds each height to place the next and ends as the client height.
      int height = p3.PreferredSize.Height, yPos = height;
      // Placing the panels.
      p3.SetBounds(0, 0, width, height);
      p3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      lstPers = new ListBox();
      lstPers.SetBounds(0, yPos, width, 360);
      // With these anchors the search row stays at the top, the button rows stay at the bottom,
      // and the list box takes all extra height when the window is resized.
      lstPers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom |
                                           AnchorStyles.Left | AnchorStyles.Right;
      yPos += 360; height = p1.PreferredSize.Height;
      p1.SetBounds(0, yPos, width, height);
      p1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      yPos += height; height = p2.PreferredSize.Height;
      p2.SetBounds(0, yPos, width, height);
      p2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      yPos += height;
      this.ClientSize = new Size(width, yPos);
      this.Controls.Add(p3);
      this.Controls.Add(lstPers);
      this.Controls.Add(p1);
      this.Controls.Add(p2);
      this.ResumeLayout();
      // Set after layout so the window cannot shrink below its first size.
      this.MinimumSize = this.Size;
      // Events.
      tfQs.TextChanged += tfQs_TextChanged;
      // Double-clicking an entry does the same as the Select button.
      lstPers.DoubleClick += bShow_Click;
      cbOnTop.CheckedChanged += cbOnTop_CheckedChanged;
      bShow.Click += bShow_Click;
      bHelp.Click += bHelp_Click;
      bFams.Click += bFams_Click;
      bEdit.Click += bEdit_Click;
      bDel.Click += bDel_Click;
      bInfo.Click += bInfo_Click;
      bPed.Click += bPed_Click;
    }

    // Go to pedigree.
    void bPed_Click(object sender, EventArgs e) {
      // Each action button uses lstPers.SelectedIndex as an index into list, which holds because
      // updateList adds items in list order.
      int i = lstPers.SelectedIndex;
      if (i < 0) return;
      Person p = list[i];
      // A new Pedigree window is made when none exists or the old one was disposed; otherwise the
      // open one is switched to this person.
      if (rel.pedigree == null || rel.pedigree.IsDisposed) {
        rel.pedigree = new Pedigree(rel, p);
        return;
      }
      rel.pedigree.set(p, true);
    }

    // Info.
    void bInfo_Click(object sender, EventArgs e) {
      int i = lstPers.SelectedIndex;
      if (i < 0) return;
      Person person = list[i];
      rel.infoFrame.show(rel, person);
    }

    // Delete.
    void bDel_Click(object sender, EventArgs e) {
      int i = lstPers.SelectedIndex;
      if (i < 0) return;
      DialogResult dr = MessageBox.Show(this, X.RemovePers,
        X.Removing, MessageBoxButtons.YesNo);
      if (dr != DialogResult.Yes) return;
      Person person = list[i];
      // Removing at the same index from lstPers and list keeps the two aligned for later clicks.
      lstPers.Items.RemoveAt(i);
      list.Remove(person);
      rel.delete(person);
    }

    // Change.
    void bEdit_Click(object sender, EventArgs e) {
      int i = lstPers.SelectedIndex;
      if (i < 0) return;
      Person p = list[i];
      rel.recEdit.show(p, 0, 0);
    }

    // Families.
    void bFams_Click(object sender, EventArgs e) {
      int i = lstPers.SelectedIndex;
      if (i < 0) return;
      rel.famList.show(null, list[i]);
    }

    // Help.
    private void bHelp_Click(System.Object sender, System.EventArgs e) {
      OnHelpRequested(null);
    }
    protected override void OnHelpRequested(HelpEventArgs ev) {
      U.CALL_HELP(this, "listRel.htm", ev);
    }

    // Hide Window.
    override protected void OnFormClosing(FormClosingEventArgs e) {
      this.Visible = false;
      // Only a close by the user is cancelled, so the hidden window is reused; other close reasons
      // let it close.
      e.Cancel = e.CloseReason == CloseReason.UserClosing;
    }

    // Go to file.
    private void bShow_Click(Object sender, EventArgs e) {
      int i = lstPers.SelectedIndex;
      if (i < 0) return;
      Person p = list[i];
      rel.tc.sel.Clear();
      rel.tc.sel.Add(p);
      float k = rel.tc.k;
      // The scroll offsets centre the person's scaled box in the view: x0 = 100, x1 = 200, k = 1.5
      // and Width = 300 give 150 + (150 - 300) / 2 = 75, so the box centre at 225 sits in the
      // middle of a view running from 75 to 375.
      int sX = (int)(p.x0 * k + ((p.x1 - p.x0) * k - rel.tc.Width) / 2f);
      rel.tc.sX = sX;
      int sY = (int)(p.y0 * k + ((p.y1 - p.y0) * k - rel.tc.Height) / 2f);
      rel.tc.sY = sY;
      rel.tc.Invalidate();
      // The info window follows the selection only when it is already visible.
      if (rel.infoFrame.Visible) rel.infoFrame.show(rel, p);
    }

    // Changing the "always on top" option.
    void cbOnTop_CheckedChanged(object sender, EventArgs e) {
      // Clearing Owner lets the window fall behind the main window.
      this.Owner = cbOnTop.Checked ? rel : null;
      if (Owner == null) RecreateHandle(); // Mono hides a shown window whose Owner is cleared
    }

    // Processing of mouse rotation.
    protected override void WndProc(ref Message m) {
      int x, y; IntPtr ptr;
      switch (m.Msg) {
        // For these two message codes, the message is sent to the list box when the cursor lies
        // strictly inside its screen rectangle, so the list reacts even when it lacks focus.
        case 0x20A: case 0x20E:
          x = Control.MousePosition.X; y = Control.MousePosition.Y;
          ptr = lstPers.Handle;
          U.GetWindowRect(ptr, out R);
          if (x > R.x0 && x < R.x1 && y > R.y0 && y < R.y1) {
            U.SendMessage(ptr, m.Msg, m.WParam, m.LParam);
            return;
          }
          break;
        default:
          base.WndProc(ref m); break;
      }
    }

    // Change of text in quickSearch field.
    void tfQs_TextChanged(object sender, EventArgs e) {
      // An empty or blank query leaves the selection as it is.
      string s = tfQs.Text.Trim(); if (s.Length == 0) return;
      // The query is split at the first space into at most two parts: "Smith Jo" needs fam to
      // start with "Smith" and name to start with "Jo", while a single word is tested against fam
      // only.
      string[] parts = s.Split(sep, 2); int cur = lstPers.SelectedIndex;
      if (cur < 0) cur = 0;
      int lim = lstPers.Items.Count;
      // The search starts at the current selection, so a match that still fits longer text stays
      // selected, and it wraps around. With 10 items and cur = 7 it checks 7 to 9, then 0 to 6,
      // and stops on reaching 7 again; an empty list stops at once.
      for (int i1 = cur; i1 <= lim; ++i1) {
        if (i1 == lim) {
          if (i1 == cur) break;
          i1 = 0; lim = cur;
        }
        // ё is replaced by е on both sides so either spelling matches; comparison ignores case
        // under the current culture.
        string f = list[i1].fam.Replace('ё', 'е'),
               n = list[i1].name.Replace('ё', 'е');
        if ((parts.Length == 1 && f.StartsWith(parts[0].Replace('ё', 'е'), SC))
          || (parts.Length == 2 && f.StartsWith(parts[0].Replace('ё', 'е'), SC)
                                && n.StartsWith(parts[1].Replace('ё', 'е'), SC))) {
          lstPers.SelectedIndex = i1; return;
        }
      }
    }

    // Show on a particular list.
    internal void show(List<Person> ps, Family f) {
      // Both arguments null give mode 0 (all people); a list gives mode 1 even when f is also
      // given; f alone gives mode 2.
      mode = ps == null && f == null ? 0 : (ps != null ? 1 : 2);
      list = ps; famId = f != null ? f.id : null;
      // Clearing tfQs raises tfQs_TextChanged, which returns at once for empty text.
      tfQs.Text = ""; updateList();
      U.showUp(this);
    }

    // Updating the list.
    internal void updateList() {
      // Entries are numbered from 1 as "1) ", "2) " and so on, in list order.
      lstPers.Items.Clear(); int cnt = 1;
      switch (mode) {
        // All.
        case 0:
          // Mode 0 rebuilds list from all persons on every call and sorts by fam, and by name when
          // fam is equal.
          list = rel.pers.Values.ToList();
          list.Sort(new PersonCompare(0));
          this.Text = string.Format(X.PersInFile, list.Count);
          break;
        // Search results.
        case 1:
          list.Sort(new PersonCompare(0));
          this.Text = string.Format(X.Persons2, list.Count);
          break;
        // Clan.
        case 2:
          // If the family is not found, famId is cleared, and the title shows 0 when list is null.
          if (famId != null && rel.fams.ContainsKey(famId))
            list = rel.fams[famId].getMembers(rel.pers);
          else
            famId = null;
          this.Text = string.Format(X.MembersOfFam, list == null ? 0 : list.Count);
          break;
      }
      if (list != null)
        foreach (Person p in list)
          lstPers.Items.Add(cnt++ + ") " + rel.perToString(p, 7, null));
      updated = true;
    }

    // The form of the people shown.
    protected override void OnVisibleChanged(EventArgs e) {
      // Focus moves to the quick search field each time the window is shown.
      if (this.Visible) tfQs.Select();
      base.OnVisibleChanged(e);
    }
  }
}
