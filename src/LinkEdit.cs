/*
 * Edits one OBJE link record: a title, a file location, a format and a list of NOTE children that
 * are either plain text or references to NOTE records. The form borrows its input controls from a
 * LinkPanel and adds a Save, Cancel and Help row. A caller calls setRec first, which either starts
 * a fresh record through clear or loads an existing one through set. After that, the note buttons
 * change rec's children directly, and Save runs edit to write the three text fields into rec
 * before the dialog closes. fillNotes refills the notes array and the list box together, so list
 * item i is notes[i].
 */
using System;
using System.Collections;
using System.Windows.Forms;

/// Dialog to define a linked file
namespace TelnoRia {
  class LinkEdit : Form {
    internal Relatives rel;
    internal TextBox tfName,       // file name
       tfURL,        // URL
       tfForm,       // format
       taNote;       // notes    
    internal ListBox lstNotes;
    internal Record[] notes;
    internal RadioButton cbNote,
       cbRef;
    internal Button bBrowse, bAdd, bEdit, bRem, bUp, bDn, bOk, bCanc, bHelp;
    /// <summary>
    /// setRec sets these from which of its record and template arguments is given; when both or
    /// neither are given, both stay false and setRec loads nothing.
    /// </summary>
    internal bool newRec, editRec;
    /// <summary>
    /// par is the record the link belongs to and rec the OBJE record being edited; in new mode rec
    /// is the fresh Record built in clear.
    /// </summary>
    internal Record par, rec;
    internal RecTemplate rt;
    private string topic;

    /// Constructor
    /// @param rl client
    public LinkEdit (Relatives rl) : base () {
      rel = rl;
      Icon = Properties.X.RelIcon;
      ShowInTaskbar = false;
      topic = "links.htm#editor";

      SuspendLayout ();

      // The panel's controls are copied into this form's fields so the handlers below can reach
      // them directly.
      LinkPanel lpnl = new LinkPanel ();
      tfName   = lpnl.tfName;
      tfURL    = lpnl.tfURL;
      tfForm   = lpnl.tfForm;
      taNote   = lpnl.taNote;
      lstNotes = lpnl.lstNotes;
      cbNote   = lpnl.cbNote;
      cbRef    = lpnl.cbRef;
      bBrowse  = lpnl.bBrowse;
      bAdd     = lpnl.bAdd;
      bEdit    = lpnl.bEdit;
      bRem     = lpnl.bRem;
      bUp      = lpnl.bUp;
      bDn      = lpnl.bDn;

      TableLayoutPanel bpnl = new TableLayoutPanel ();
      bpnl.RowCount = 1;
      bpnl.ColumnCount = 3;
      // The two outer columns take 50% each around an auto-sized middle: Save sits in the left
      // column anchored right, Cancel in the middle and Help at the left of the right column, so
      // the row stays centred on Cancel as the form widens.
      bpnl.ColumnStyles.Add (new ColumnStyle (SizeType.Percent, 50));
      bpnl.ColumnStyles.Add (new ColumnStyle ());
      bpnl.ColumnStyles.Add (new ColumnStyle (SizeType.Percent, 50));
      bpnl.AutoSize = true;
      //--------------//
      bOk = new Button ();
      bOk.Text = Properties.X.Save;
      bOk.AutoSize = true;
      bOk.Anchor = AnchorStyles.Right;
      bpnl.Controls.Add (bOk);
      bOk.Click += new EventHandler (btn_Click);
      //--------------//
      bCanc = new Button ();
      bCanc.Text = Properties.X.Cancel;
      bCanc.AutoSize = true;
      bpnl.Controls.Add (bCanc);
      bCanc.Click += new EventHandler (btn_Click);
      //--------------//
      bHelp = new Button ();
      bHelp.Text = Properties.X.Help;
      bHelp.AutoSize = true;
      bpnl.Controls.Add (bHelp);
      bHelp.Click += new EventHandler (btn_Click);
      //--------------//
      bpnl.Dock = DockStyle.Bottom;
      Controls.Add (bpnl);

      // The button row is docked to the bottom and added before the panel; the client area is the
      // panel's size plus the row's preferred height.
      ClientSize = new System.Drawing.Size(
         lpnl.Width,
         lpnl.Height + bpnl.PreferredSize.Height
      );
      Controls.Add (lpnl);
      // Freezing the initial size as the minimum keeps the window from shrinking below the size
      // the panel was laid out for.
      MinimumSize = Size;

      ResumeLayout ();
      bAdd.Click += new EventHandler(button_Click);
      bBrowse.Click += new EventHandler(button_Click);
      bEdit.Click += new EventHandler(button_Click);
      bRem.Click += new EventHandler(button_Click);
      bUp.Click += new EventHandler(button_Click);
      bDn.Click += new EventHandler(button_Click);
      tfURL.TextChanged += new EventHandler(tfURL_TextChanged);
      lstNotes.SelectedIndexChanged += new EventHandler(lstNotes_SelectedIndexChanged);
    }

    /// <summary>
    /// Every URL change, whether typed, browsed or loaded, replaces the format with the one
    /// U.GET_FORMAT derives from the URL.
    /// </summary>
    private void tfURL_TextChanged (object sender, EventArgs e) {
      tfForm.Text = U.GET_FORMAT (tfURL.Text);
    }

    private void lstNotes_SelectedIndexChanged (object sender, EventArgs e) {
      // The guard covers a null array and the index -1, which occurs when the list is cleared or
      // the selection removed.
      if (notes != null && lstNotes.SelectedIndex >= 0 && lstNotes.SelectedIndex < notes.Length) {
        NoteText = notes[lstNotes.SelectedIndex];
      }
    }

    private void btn_Click (object sender, EventArgs e) {
      // Save closes the dialog only when edit () accepts the input; on a validation error the
      // dialog stays open.
      if (sender == bOk && edit ()) Close();
      else if (sender == bHelp) OnHelpRequested (null);
      else if (sender == bCanc) Close();
    }

    protected override void OnHelpRequested (HelpEventArgs ev) {
      U.CALL_HELP (this, topic, ev);
    }

    /// <summary>
    /// Handles the panel buttons: Browse fills the URL, and the others add, edit, remove or reorder
    /// NOTE children of rec in place, then refill the list and restore a selection.
    /// </summary>
    private void button_Click (object src, EventArgs e) {
      if (src == bBrowse) {
        OpenFileDialog ofd = new OpenFileDialog ();
        ofd.Title = Properties.X.ChooseFile;
        if (ofd.ShowDialog () != DialogResult.OK) return;
        string path = ofd.FileName, file;
        string[] mdir = rel.head.getVals ("_MDIR");
        // A file inside rel.fileDir is stored relative to it; with fileDir C:\gen, a pick of
        // C:\gen\img\a.jpg becomes img\a.jpg. Otherwise each _MDIR folder under fileDir is tried
        // in turn and the first prefix match wins, and with no match the absolute path is kept.
        if (path.StartsWith (rel.fileDir + System.IO.Path.DirectorySeparatorChar))
          file = path.Substring (rel.fileDir.Length + 1);
        else if (mdir != null) {
          file = null;
          foreach (string m in mdir) {
            string d = rel.fileDir + "\\" + m;
            if (path.StartsWith (d + System.IO.Path.DirectorySeparatorChar)) {
              file = path.Substring (d.Length + 1);
              break;
            }
          }
        }
        else file = null;
        tfURL.Text = file == null ? path.ToString () : file;
        return;
      }
      if (src == bAdd) {
        // The Record radio button makes the new note a reference to an existing NOTE record, so
        // adding one needs at least one such record to offer.
        bool isRef = cbRef.Checked;
        System.Collections.Generic.ICollection<Record> ids = new System.Collections.Generic.List<Record> ();
        if (isRef) {
          foreach (Record rx in rel.records.Values) {
            if (rx.tag.Equals ("NOTE")) ids.Add (rx);
          }
          if (ids.Count == 0) {
            MessageBox.Show (this, Properties.X.NoNoteRecs,
              Properties.X.Warning);
            return;
          }
        }
        NoteEdit ns = new NoteEdit (ids, null, isRef);
        ns.ShowDialog (this);
        string note = ns.note;
        // A null note means the note dialog produced nothing, and rec is left unchanged.
        if (note == null) return;
        // The note text goes into the value slot of a plain note and into the reference slot of a
        // reference note.
        Record rr = rec.add ("NOTE", isRef ? note : null, isRef ? null : note);
        fillNotes ();
        // After the refill, the new record is looked up by identity so it can be selected; if it
        // is not found, index 0 is selected.
        int i = 0, x = notes.Length;
        for (int j = 0; j < x; j++)
          if (notes [j] == rr) {
            i = j;
            break;
          }
        lstNotes.SelectedIndex = i;
      }
      else if (src == bEdit) {
        int i = lstNotes.SelectedIndex;
        if (i < 0) return;
        Record nr = notes[i];
        // The note keeps its kind: a note with a reference is edited as a reference, otherwise as
        // plain text.
        bool isRef = nr.rfr != null;
        // Unlike Add, the editor here is given all records, not just the NOTE ones.
        NoteEdit ns = new NoteEdit (rel.records.Values, isRef ? nr.rfr : nr.val, isRef);
        ns.ShowDialog (this);
        string note = ns.note;
        if (note == null) return;
        if (isRef) nr.rfr = note;
        else nr.val = note;
        fillNotes ();
        lstNotes.SelectedIndex = i;
      }
      else if (src == bRem) {
        int i = lstNotes.SelectedIndex;
        if (i < 0) return;
        rec.remove (notes[i]);
        fillNotes ();
        // The removed note's text is cleared by hand because no selection is left to show another.
        lstNotes.SelectedIndex = -1;
        taNote.Text = "";
      }
      else if (src == bUp) {
        int i = lstNotes.SelectedIndex;
        // Index 0 cannot move up, and -1 means nothing is selected.
        if (i <= 0) return;
        Record rn = notes[i], r1;
        // notes holds only the NOTE children, while rec.recs holds all children. The swap
        // therefore happens in rec.recs with the previous note, wherever it sits there; the child
        // right before may be a TITL, FILE or FORM entry.
        int k = 0, n = rec.recs.Length;
        for (int j = 0; j < n; j++)
          if (rec.recs[j] == rn) {
            k = j;
            break;
          }
        r1 = notes[i - 1];
        // Example: with recs [FILE, NOTE a, TITL, NOTE b] and b selected, k is 3 and k1 is 1, and
        // the swap gives [FILE, NOTE b, TITL, NOTE a].
        int k1 = Array.IndexOf (rec.recs, r1);
        rec.recs[k1] = rn;
        rec.recs[k] = r1;
        fillNotes ();
        lstNotes.SelectedIndex = i - 1;
        NoteText = notes [i - 1];
      }
      else if (src == bDn) {
        int i = lstNotes.SelectedIndex;
        // Returns when nothing is selected or the last note is selected.
        if (i < 0 || i == notes.Length - 1) return;
        Record rn = notes[i], r2;
        int k = 0, n = rec.recs.Length;
        for (int j = 0; j < n; j++)
          if (rec.recs[j] == rn) {
            k = j;
            break;
          }
        // As with Up, the swap is with the next note, which need not be the next child of rec.
        r2 = notes[i + 1];
        int k2 = Array.IndexOf (rec.recs, r2);
        rec.recs[k2] = rn;
        rec.recs[k] = r2;
        fillNotes ();
        lstNotes.SelectedIndex = i + 1;
        NoteText = notes[i + 1];
      }
    }

    internal void setRec (Record pr, Record r, RecTemplate tmp) {
      // A null record with a template means a new link; a record with no template means editing
      // that record.
      newRec  = r == null && tmp != null;
      editRec = r != null && tmp == null;
      par = pr;
      rec = r;

      if (newRec) {         // adding new link
        // For a new link the OBJE template comes from the parent's template; the tmp argument only
        // selects the mode.
        rt = par.tmpl.get ("OBJE");
        this.Text = string.Format (Properties.X.NewTmplDef, rt.def);
        clear ();     
      } else if (editRec) {	// edit link record
        rt = r.tmpl;
        this.Text = string.Format (Properties.X.Change0, rt.def);
        set ();
      } 
    }

    internal bool clear () {
      tfName.Text   = "";
      tfURL.Text    = "";
      tfForm.Text   = "";
      notes         = null;
      lstNotes.Items.Clear ();
      taNote.Text   = "";
      cbNote.Checked = true;
      // create a new rec instance for ourselves (so rec is never null)
      rec = new Record (par, null, "OBJE");
      rec.lev = 1;                    // level fix for 1st record
      return true;
    }

    internal bool set () {
      string v = rec.getVal ("TITL");
      tfName.Text = v == null ? "" : v;
      v = rec.getVal ("FILE");
      tfURL.Text = v == null ? "" : v;
      // FORM is loaded after FILE because setting the URL has just overwritten the format with a
      // derived one, and loading FORM last keeps the stored format.
      v = rec.getVal ("FORM");
      tfForm.Text = v == null ? "" : v;

      fillNotes ();
      // The first note is selected so its text shows at once.
      if (notes != null) lstNotes.SelectedIndex = 0;
      return true;
    }

    /// <summary>
    /// Validates the trimmed name and URL before any write, so on a false return rec is untouched;
    /// otherwise it writes TITL, FILE and FORM into rec.
    /// </summary>
    internal bool edit () {
      string n = tfName.Text.Trim ();
      if (n.Length == 0) {
        MessageBox.Show (this, Properties.X.LinkNameRqrd, Properties.X.Error);
        return false;
      }
      string l = tfURL.Text.Trim ();
      if (l.Length == 0) {
        MessageBox.Show (this, Properties.X.LinkUrlRqrd, Properties.X.Error);
        return false;
      }
      string f = tfForm.Text;
      // A blank format is derived from the URL; if that also yields an empty string, FORM is left
      // out.
      if (f.Length == 0) f = U.GET_FORMAT (l);

      // An existing record is updated child by child, adding a child only when it is missing; a
      // new record just gets the children appended.
      if (editRec) {
        Record r = rec.get ("TITL");
        if (r != null) r.val = n;
        else rec.add ("TITL", null, n);
        r = rec.get ("FILE");
        if (r != null) r.val = l;
        else rec.add ("FILE", null, l);
        r = rec.get ("FORM");
        if (f.Length > 0) {
          if (r != null) r.val = f;
          else rec.add ("FORM", null, f);
        } else rec.remove (r);
      }
      else { // newRec
        rec.add("FILE", null, l);
        rec.add("TITL", null, n);
        if (f.Length > 0) rec.add("FORM", null, f);
      }

      newRec = true;
      return true;
    }

    private void fillNotes () {
      lstNotes.Items.Clear ();
      // getAll may return null, in which case notes stays null and the list stays empty.
      notes = rec.getAll ("NOTE");
      if (notes != null) {
        // Reference notes are prefixed with their reference and a colon; the row text comes from
        // toStringOf(40).
        foreach (Record r in notes)
          lstNotes.Items.Add ((r.rfr == null ? "" : r.rfr + ": ") +
            r.toStringOf (40));
      }
    }

    /// <summary>
    /// Shows a note in the read-only text area: a plain note's own text, or for a reference the
    /// text of the record it names in rel.records.
    /// </summary>
    private Record NoteText {
      set {
        taNote.Text = value.rfr == null ?
          value.ToString () :
          rel.records[value.rfr].ToString ();
      }
    }

    protected override void OnShown (EventArgs e) {
      tfName.Focus ();
      // Puts the caret after the existing name.
      tfName.Select (tfName.TextLength, 0);
      base.OnShown (e);
    }

  }
}
