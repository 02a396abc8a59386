/*
 * Holds the RecEditor pages built on Edit. One edits a single string value, one the NOTE children
 * of a record, one a family's marriage DATE and PLAC, one an OBJE link with its notes, and one the
 * target ID of a link record. Each page follows one protocol: clear empties the controls, set
 * loads them from par and rec, and edit writes the entered values back. edit returns false when
 * input is empty, invalid or unchanged, and leaves rec on the record that was written. The notes
 * page works on a private array and writes it to the parent only in edit, while the link page
 * changes rec's NOTE children at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TelnoRia.Properties;

namespace TelnoRia
{
	//* RecEditor page for TEXT, NOTE, or _NAME tag, i.e. a wrapped or unwrapped string. */
		internal class Edit2 : Edit
		{
			/// <summary>
			/// The only input of the page: one multiline box that holds the whole value, wrapped or
			/// not, and that receives the initial focus.
			/// </summary>
			internal TextBox ta;

			public Edit2 (Relatives rl, RecEditor re) : base (rl, re)
			{
				SuspendLayout();
				ta = new TextBox();
				ta.Multiline = true;
				ta.ScrollBars = ScrollBars.Vertical;
				ta.SetBounds(10, 10, 380, 250);
				ta.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
				// The client height is the box height plus pS.Height, so the area that pS takes
				// stays below the box; anchoring on all four sides makes the box grow with the
				// dialog.
				ClientSize = new Size(400, 250 + pS.Height);
				Controls.Add(ta);
				ResumeLayout();
				// MinimumSize is read after layout, so the dialog cannot shrink below the size
				// just computed.
				MinimumSize = Size;
				focused = ta;
			}

			internal override bool clear ()
			{
				ta.Text = "";
				return true;
			}

			internal override bool @set ()
			{
				ta.Text = rec.val;
				return true;
			}

			internal override bool edit ()
			{
				// The text is trimmed, so input of only spaces counts as empty and edit returns
				// false without storing or adding anything.
				string text = ta.Text.Trim();
				if (text.Length == 0)
					return false;
				// In edit mode the existing record's value is replaced; otherwise a child tagged
				// rt.tag, with no reference, is added to par and becomes rec.
				if (editRec)
				rec.val = text;
				else
					rec = par.add(rt.tag, null, text);
				return true;
			}
		} //*" class Edit2";

	/** Page to edit a group of NOTE records. */
		internal class Edit20 : Edit
		{
		/// <summary>
		/// lstNotes shows one line per entry in notes at the same index, and taNote shows the full
		/// text of the selected entry.
		/// </summary>
		internal ListBox lstNotes;
		internal Button bAdd, bEdit, bRem, bUp, bDn;
		/// <summary>
		/// Chooses what Add creates: a plain text note (cbNote) or a reference to an existing NOTE
		/// record (cbRef).
		/// </summary>
		internal RadioButton cbNote, cbRef;
		internal TextBox taNote;
		/** Child NOTE records before editing. */
		internal Record[] olds;
		/** Current value of NOTE subrecords. */
		internal Record[] notes;
		/** Index of the currently selected note. */
		internal int ind = -1;

		/// <summary>
		/// Every control in the right column gets the width w1, the largest preferred width among
		/// them. For example, if the widest is 80, the list is 450 - 80 - 25 = 345 wide.
		/// </summary>
		public Edit20 (Relatives rl, RecEditor re) : base (rl, re)
			{
			topic = "notes.htm";
			SuspendLayout();
			this.Text = X.Notes_;
			int W = 450, w;
			bAdd = new Button();
			bAdd.Text = X.Add;
			bAdd.Click += button_Click;
			int w1 = bAdd.PreferredSize.Width;
			bAdd.Anchor = AnchorStyles.Right | AnchorStyles.Top;
			// Both radio buttons are added to one group object, and the plain note option starts
			// checked.
			RadioButtonGroup bgr = new RadioButtonGroup();
			cbNote = new RadioButton();
			cbNote.Text = X.Plain;
			cbNote.TextAlign = ContentAlignment.MiddleLeft;
			if (cbNote.PreferredSize.Width > w1)
				w1 = cbNote.PreferredSize.Width;
			cbNote.Anchor = AnchorStyles.Right | AnchorStyles.Top;
			cbNote.Checked = true;
			bgr.add(cbNote);
			cbRef = new RadioButton();
			cbRef.Text = X.Record;
			cbRef.TextAlign = ContentAlignment.MiddleLeft;
			if (cbRef.PreferredSize.Width > w1)
				w1 = cbRef.PreferredSize.Width;
			cbRef.Anchor = AnchorStyles.Right | AnchorStyles.Top;
			bgr.add(cbRef);
			bEdit = new Button();
			bEdit.Text = X.Edit;
			bEdit.Click += button_Click;
			if (bEdit.PreferredSize.Width > w1)
				w1 = bEdit.PreferredSize.Width;
			bEdit.Anchor = AnchorStyles.Right | AnchorStyles.Top;
			bRem = new Button();
			bRem.Text = X.Rem;
			bRem.Click += button_Click;
			if (bRem.PreferredSize.Width > w1)
				w1 = bRem.PreferredSize.Width;
			bRem.Anchor = AnchorStyles.Right | AnchorStyles.Top;
			bUp = new Button();
			bUp.Text = X.Up;
			bUp.Click += button_Click;
			if (bUp.PreferredSize.Width > w1)
				w1 = bUp.PreferredSize.Width;
			bUp.Anchor = AnchorStyles.Right | AnchorStyles.Top;
			bDn = new Button();
			bDn.Text = X.Down;
			bDn.Click += button_Click;
			if (bDn.PreferredSize.Width > w1)
				w1 = bDn.PreferredSize.Width;
			bDn.Anchor = AnchorStyles.Right | AnchorStyles.Top;
			bUp.Width = bDn.Width = w = w1;
			bRem.Width = w;
			bEdit.Width = w;
			cbRef.Width = w;
			cbNote.Width = w;
			bAdd.Width = w;
			// H is one button row. The right column has seven rows, each H + 2 apart from y = 10,
			// so taNote starts at 7H + 24, and the list height 7H + 14 from y = 10 ends at that
			// same line (for H = 23, at 185).
			int H = bAdd.PreferredSize.Height;
			lstNotes = new ListBox();
			lstNotes.Width = W - w1 - 25;
			lstNotes.Height = H * 7 + 14;
			lstNotes.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			lstNotes.SelectedIndexChanged += lstNotes_SelectedIndexChanged;
			taNote = new TextBox();
			taNote.Multiline = true;
			taNote.ScrollBars = ScrollBars.Vertical;
			taNote.ReadOnly = true;
			taNote.BackColor = Color.White;
			taNote.Width = W - 20;
			taNote.Height = 100;
			taNote.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			int x = 10, y = 10;
			lstNotes.Location = new Point(x, y);
			// The right column starts w1 + 10 from the right edge, so it ends 10 pixels inside the
			// client area.
			x = W - w1 - 10;
			bAdd.Location = new Point(x, y);
			y += H + 2;
			cbNote.Location = new Point(x, y);
			y += H + 2;
			cbRef.Location = new Point(x, y);
			y += H + 2;
			bEdit.Location = new Point(x, y);
			y += H + 2;
			bRem.Location = new Point(x, y);
			y += H + 2;
			bUp.Location = new Point(x, y);
			y += H + 2;
			bDn.Location = new Point(x, y);
			y += H + 2;
			taNote.Location = new Point(10, y);
			// 103 is the 100-pixel taNote height plus a 3-pixel gap before the area that pS takes.
			y += 103;
			ClientSize = new Size(W, y + pS.Height);
			Controls.Add(lstNotes);
			Controls.Add(bAdd);
			Controls.Add(cbNote);
			Controls.Add(cbRef);
			Controls.Add(bEdit);
			Controls.Add(bRem);
			Controls.Add(bUp);
			Controls.Add(bDn);
			Controls.Add(taNote);
			MinimumSize = Size;
			ResumeLayout();
		} //*" constructor Edit20";

	/// <summary>
	/// Starts a new session: it marks the page as adding, clears the list and the array, loads
	/// copies of the parent's notes, and shows the dialog modally over red.
	/// </summary>
	internal override void showRec (Record pr, Record r, RecTemplate tmp)
		{
		par = pr;
		rec = r;
		editRec = false;
		newRec = true;
		clear();
		set();
		ind = -1;
		ShowDialog(red);
		} //*" void showRec (Record,Record,RecTemplate)";

	/// <summary>
	/// A reference note is shown as the full text of the record that its rfr names in rel.records;
	/// a plain note is shown as its own text.
	/// </summary>
	void  lstNotes_SelectedIndexChanged (object sender, EventArgs e)
		{
		if (lstNotes.SelectedIndex < 0) //? no selection
			{
			taNote.Text = "";
			return;
			}
		if (notes != null)
			{
			Record note = notes[lstNotes.SelectedIndex];
			taNote.Text = note.rfr == null ? note.ToString() : rel.records[note.rfr].ToString();
			}
		} //*" void lstNotes_SelectedIndexChanged (Object,EventArgs)";

	void  button_Click (object btn, EventArgs e)
		{
		if (btn == bAdd) //* add a note?
			{
			// In reference mode, only records tagged NOTE in rel.records are offered. If there are
			// none, a warning is shown and nothing is added.
			bool isRef = cbRef.Checked;
			ICollection<Record> notes = new List<Record> ();
			if (isRef)
			{
			foreach (Record r in rel.records.Values)
				if (r.tag.Equals("NOTE"))
					notes.Add(r);
			if (notes.Count == 0)
				{
				MessageBox.Show(this, X.NoNoteRecs, X.Warning);
				return;
				}
			}
			NoteEdit dlg = new NoteEdit(notes, null, isRef);
			dlg.ShowDialog(this);
			// A null result from the dialog means nothing is added.
			string res = dlg.note;
			if (res == null)
				return;
			Record rec = new Record();
			rec.tag = "NOTE";
			// Takes the first NOTE template of the parent's template whose rfr presence matches
			// the kind of note. If none matches, rec.tmpl stays unset.
			foreach (RecTemplate rt in par.tmpl.rts) //* find suitable substructure template
				if (rt.tag.Equals("NOTE"))
					{
					if (isRef && rt.rfr != null)
						{
						rec.tmpl = rt;
						break;
						}
					if (!isRef && rt.rfr == null)
						{
						rec.tmpl = rt;
						break;
						}
					}
			// The new note is a level 1 record, a direct child of par.
			rec.lev = 1;
			// A plain note keeps its text in val; a reference note keeps the chosen ID in rfr.
			rec.val = isRef ? null : res;
			rec.rfr = isRef ? res : null;
			// The array grows by one copy each time. The new note is added at the end, and
			// selecting it shows it in taNote through the selection handler.
			if (this.notes == null)
				this.notes = new Record[] {rec};
			else
				{
				int L = this.notes.Length;
				Record[] newNotes = new Record[L + 1];
				Array.Copy(this.notes, 0, newNotes, 0, L);
				newNotes[L] = rec;
				this.notes = newNotes;
				}
			lstNotes.Items.Add(noteAsString(rec));
			lstNotes.SelectedIndex = lstNotes.Items.Count - 1;
			}
		else if (btn == bEdit) //* edit an old substructure?
			{
			int ind = lstNotes.SelectedIndex;
			if (ind < 0) // nothing is selected in the list
				return;
			Record note = notes[ind];
			// The kind of note is fixed by the existing rfr, so editing cannot turn a plain note
			// into a reference or back.
			bool isRef = note.rfr != null;
			NoteEdit dlg = new NoteEdit(rel.records.Values, isRef ? note.rfr : note.val, isRef);
			dlg.ShowDialog(this);
			string res = dlg.note;
			if (res == null)
				return;
			if (isRef)
				note.rfr = res;
			else
				note.val = res;
			notes[ind] = note;
			// The list line is rebuilt so that it matches the changed entry at the same index.
			lstNotes.Items[ind] = noteAsString(note);
			lstNotes.SelectedIndex = ind;
			}
		else if (btn == bRem) //* remove a note
			{
			int ind = lstNotes.SelectedIndex;
			if (ind < 0) // nothing is selected in the list
				return;
			if (MessageBox.Show(this, X.RemNoteQ, X.Removing, MessageBoxButtons.YesNo) == DialogResult.No)
				return;
			int L = notes.Length;
			// Removing the last note sets notes back to null, the same empty state that clear
			// produces and that the other handlers test for.
			if (L == 1)
				{
				notes = null;
				lstNotes.Items.Clear();
				taNote.Text = "";
				return;
				}
			// Copies every entry except the one at ind. For example, with L = 4 and ind = 1, the
			// new array holds the old entries 0, 2 and 3.
			Record[] newNotes = new Record[L-1];
			int i = 0, j = 0;
			for (; i < L; i ++)
				if (i != ind)
					newNotes[j ++] = notes[i];
			notes = newNotes;
			lstNotes.Items.RemoveAt(ind);
			lstNotes.SelectedIndex = -1;
			}
		else if (btn == bUp) //* move up
			{
			int ind = lstNotes.SelectedIndex;
			// A value of 0 or less covers both no selection and the first item. The array and the
			// list are swapped together so that their indices stay aligned.
			if (ind <= 0) return;
			Record note = notes[ind - 1];
			notes[ind - 1] = notes[ind];
			notes[ind] = note;
			object o = lstNotes.Items[ind - 1];
			lstNotes.Items[ind - 1] = lstNotes.Items[ind];
			lstNotes.Items[ind] = o;
			lstNotes.SelectedIndex = ind - 1;
			}
		else if (btn == bDn) //* move down
			{
			int ind = lstNotes.SelectedIndex;
			// The second test keeps the last note from moving down.
			if (ind < 0 || ind == notes.Length - 1) return;
			Record note = notes[ind + 1];
			notes[ind + 1] = notes[ind];
			notes[ind] = note;
			object o = lstNotes.Items[ind + 1];
			lstNotes.Items[ind + 1] = lstNotes.Items[ind];
			lstNotes.Items[ind] = o;
			lstNotes.SelectedIndex = ind + 1;
			}
		} //*" void button_Click (Object,EventArgs)";
	/// <summary>
	/// A reference note is shown as its ID followed by the text of the referenced record; a plain
	/// note is shown by its own toStringOf(40).
	/// </summary>
	string  noteAsString (Record note)
		{
		return note.rfr != null ? note.rfr + ": " + rel.records[note.rfr].toStringOf(40) : note.toStringOf(40);
		} //*" String noteAsString (Record)";

	internal override bool clear ()
		{
		lstNotes.Items.Clear();
		taNote.Text = "";
		notes = null;
		return true;
		} //*" boolean clear ()";

	internal override bool set ()
		{
		// olds keeps the parent's NOTE records. The page edits the results of Copy() instead, so
		// par changes only when edit runs.
		olds = par.getAll("NOTE");
		if (olds != null)
			{
			int cnt = olds.Length;
			notes = new Record[cnt];
			for (int i = 0; i < cnt; i ++)
				{
				notes[i] = olds[i].Copy();
				Record note = notes[i];
				lstNotes.Items.Add(noteAsString(note));
				}
			}
		return true;
		} //*" boolean set ()";

	internal override bool edit ()
		{
		// Every NOTE child of par is replaced by the current array in its current order. rec then
		// becomes the first note, or par when no notes remain.
		par.remove("NOTE");
		par.addAll(notes);
		rec = notes != null ? notes[0] : par;
		return true;
		} //*" boolean edit ()";
		} //*" class Edit20";

	/** Editor for events DATE/PLAC. */
		internal class Edit21 : Edit
		{
		/// <summary>
		/// tfMD holds the marriage date, tfMP the place, and bMA opens a DateAdvanced helper for
		/// the date box.
		/// </summary>
		internal TextBox tfMD, tfMP;
			internal Button bMA;
			/// <summary>
			/// The MARR record of par and its DATE and PLAC children, found by set and null when
			/// absent. edit keeps these fields in step with what it adds or removes.
			/// </summary>
			internal Record marr, rmd, rmp;
			// When there are multiple options for events, remember the last used option
			internal RecTemplate currTemp, dateTemp, placeTemp;

			public Edit21 (Relatives rl, RecEditor re) : base (rl, re)
			{
				SuspendLayout();
				this.Text = X.MarrDatePlace;
				int W = 350, h, w;
				Label lm1 = new Label();
				lm1.Text = X.Date2;
				lm1.Anchor = AnchorStyles.Left;
				int w1 = lm1.PreferredWidth;
				Label lp1 = new Label();
				lp1.Text = X.Place2;
				lp1.Anchor = AnchorStyles.Left;
				if (lp1.PreferredWidth > w1)
					w1 = lp1.PreferredWidth;
				lp1.Width = lm1.Width = w1;
				bMA = new Button();
				bMA.Text = X.Date_;
				bMA.Size = bMA.PreferredSize;
				bMA.Anchor = AnchorStyles.Right;
				bMA.Click += bMA_Click;
				
				h = bMA.Height;
				tfMD = new TextBox();
				// The date box leaves room for bMA. For example, with W = 350, w1 = 40 and a
				// 60-pixel button, the box is 220 wide from x = 55, and the button sits at x =
				// 280.
				tfMD.Width = W - w1 - bMA.Width - 30;
				tfMD.Anchor = AnchorStyles.Left | AnchorStyles.Right;
				tfMP = new TextBox();
				tfMP.Width = W - w1 - 25;
				tfMP.Anchor = AnchorStyles.Left | AnchorStyles.Right;
				
				lm1.Location = new Point(10, 12);
				lp1.Location = new Point(10, h + 17);
				tfMD.Location = new Point(w1 + 15, 11);
				tfMP.Location = new Point(w1 + 15, h + 16);
				bMA.Location = new Point(W - bMA.Width - 10, 10);
				ClientSize = new Size(W, bMA.Height * 2 + pS.Height + 25);
				Controls.Add(lm1);
				Controls.Add(lp1);
				Controls.Add(tfMD);
				Controls.Add(tfMP);
				Controls.Add(bMA);
				ResumeLayout();
				focused = tfMD;
				MinimumSize = Size;
				// Only the width can change, up to 800; the height stays fixed at the computed
				// size.
				MaximumSize = new Size(800, Size.Height);
			} //*" constructor Edit21";

		void  bMA_Click (Object src, EventArgs e)
			{
			// Constructs a DateAdvanced with rel, this page and the date box.
			new DateAdvanced(rel, this, tfMD);
			} //*" bMA_Click (Object, EventArgs)";

		internal override void  showRec (Record pr, Record r, RecTemplate tmp)
			{
			newRec = true;
			editRec = false;
			par = pr;
			rec = r;
			// The templates are resolved only on the first showRec, from the DATE and PLAC
			// templates under MARR in par's template. Later calls reuse them, and rt points at the
			// DATE template.
			if (currTemp == null)  // initialize to DATE:PLAC
			{
				currTemp = dateTemp = rt = par.tmpl.get("MARR").get("DATE");
				placeTemp = par.tmpl.get("MARR").get("PLAC");
			}
			clear();
			set();
			ShowDialog(red);
			} //*" void showRec (Record,Record,RecTemplate)";

		internal override bool clear ()
			{
			tfMD.Text = "";
			tfMP.Text = "";
			rmp = rmd = marr = null;
			return true;
			} //*" boolean clear ()";

		/** Copy values from the DB. */
		internal override bool set ()
			{
				marr = par.get("MARR");
				if (marr != null)
				{
					rmd = marr.get("DATE");
					if (rmd != null)
						tfMD.Text = rmd.val;
					rmp = marr.get("PLAC");
					if (rmp != null)
						tfMP.Text = rmp.val;
				}
				return true;
			} //*" boolean set ()";

		internal override bool edit ()
			{
				// The cast requires par to be a Family.
				Family fam = (Family)par;

				string md = tfMD.Text.Trim();
				string mp = tfMP.Text.Trim();
				bool hasD = md.Length > 0;
				// A date that DateAdvanced.pat does not match is stored in parentheses, so
				// "spring" becomes "(spring)".
				if (hasD && !DateAdvanced.pat.IsMatch(md))
					md = "(" + md + ")";
				bool hasP = mp.Length > 0;
				// There are three cases. With no MARR and some input, MARR and the children that
				// were entered are created. With an existing MARR and some input, each child is
				// set, added or removed. With no input at all, both children are removed.
				if (marr == null && (hasD || hasP))
				{
					// previously nonexisting marriage
					marr = fam.add("MARR", null, null);
					if (hasD)
						rmd = marr.add("DATE", null, md);
					if (hasP)
						rmp = marr.add("PLAC", null, mp);
				}
				else if (hasD || hasP)
				{
					if (hasD)
					{
						if (rmd == null)
							rmd = marr.add("DATE", null, md);
						else
							rmd.val = md;
					}
					else
					{
						marr.remove(rmd);
						rmd = null;
					}
					if (hasP)
					{
						if (rmp == null)
							rmp = marr.add("PLAC", null, mp);
						else
							rmp.val = mp;
					}
					else
					{
						marr.remove(rmp);
						rmp = null;
					}
					// MARR is removed only when it has no subrecords left; any other child keeps
					// it.
					if (marr.recs == null)
					{
						fam.remove(marr);
						marr = null;
					}
				}
				else if (marr != null)
				{
					// must remove MARR
					marr.remove(rmd);
					rmd = null;
					marr.remove(rmp);
					rmp = null;
					if (marr.recs == null)
					{
						fam.remove(marr);
						marr = null;
					}
				}
				
				// rec becomes the most specific record that remains: DATE, else PLAC, else MARR,
				// else the family itself.
				if (rmd != null)
					rec = rmd;
				else
				if (rmp != null)
					rec = rmp;
				else
				if (marr != null)
					rec = marr;
				else
					rec = par;
				return true;
			} //*" boolean edit ()";
		} //*" class Edit21";
	
	/** Page to edit OE record. Displays links to external sources. */
		internal class Edit22 : Edit
		{
			/// <summary>
			/// All controls belong to a LinkPanel; the page keeps references to them and wires up
			/// their events.
			/// </summary>
			internal TextBox tfName, tfURL, tfForm, taNote;
			internal ListBox lstNotes; //? of String: NOTEn
			/// <summary>
			/// The current NOTE children of rec, rebuilt by fillNotes after every change so that
			/// list indices match.
			/// </summary>
			internal Record[] notes;
			internal RadioButton cbNote, cbRef;
			internal Button bBrowse, bAdd, bEdit, bRem, bUp, bDn;

			public Edit22 (Relatives rl, RecEditor re) : base (rl, re)
			{
				topic = "links.htm#editor";
				SuspendLayout();
				LinkPanel pl = new LinkPanel();
				tfName = pl.tfName;
				tfURL = pl.tfURL;
				tfForm = pl.tfForm;
				taNote = pl.taNote;
				lstNotes = pl.lstNotes;
				cbNote = pl.cbNote;
				cbRef = pl.cbRef;
				bBrowse = pl.bBrowse;
				bAdd = pl.bAdd;
				bEdit = pl.bEdit;
				bRem = pl.bRem;
				bUp = pl.bUp;
				bDn = pl.bDn;
				ClientSize = new Size(pl.Width, pl.Height + pS.PreferredSize.Height);
				Controls.Add(pl);
				MinimumSize = Size;
				ResumeLayout();
				focused = tfName;
				bBrowse.Click += button_Click;
				bAdd.Click += button_Click;
				bEdit.Click += button_Click;
				bRem.Click += button_Click;
				bUp.Click += button_Click;
				bDn.Click += button_Click;
				tfURL.TextChanged += tfURL_TextChanged;
				lstNotes.SelectedIndexChanged += lstNotes_SelectedIndexChanged;
			} //*" constructor Edit22";

			protected override void OnHelpRequested(HelpEventArgs ev)
				{
				U.CALL_HELP(this, "links.htm#editor", ev);
				} //*" void OnHelpRequested (HelpEventArgs)";

			void tfURL_TextChanged (object sender, EventArgs e)
				{
				// The format box is recomputed from the URL on every change, so it overwrites any
				// format typed by hand.
				tfForm.Text = U.GET_FORMAT(tfURL.Text);
				} //*" void tfURL_TextChanged (Object,EventArgs)";

			void  lstNotes_SelectedIndexChanged (object sender, EventArgs e)
				{
				if (notes != null && lstNotes.SelectedIndex >= 0) NoteText = notes[lstNotes.SelectedIndex];
				} //*" void lstNotes_SelectedIndexChanged (Object,EventArgs)";
			void  button_Click (object src, EventArgs e)
			{
			int L;
			// The chosen path is made relative where possible: first to each _MDIR directory under
			// rel.fileDir, then to rel.fileDir itself. For example, with fileDir C:\tree and _MDIR
			// img, C:\tree\img\a.jpg becomes a.jpg and C:\tree\doc\b.pdf becomes doc\b.pdf.
			if (src == bBrowse) //* NOTE, browse for file
			{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Title = X.ChooseFile;
			if (dlg.ShowDialog() != DialogResult.OK)
				return;
			string ret = dlg.FileName;
			string[] dirs = rel.head.getVals("_MDIR");
			string s = null;
			if (dirs != null)
			foreach (string dir in dirs)
				{
				string dir1 = rel.fileDir + "\\" + dir;
				if (ret.StartsWith(dir1 + System.IO.Path.DirectorySeparatorChar))
					{
					s = ret.Substring(dir1.Length + 1);
					break;
					} // found relative path
				}
			if (s == null && ret.StartsWith(rel.fileDir + System.IO.Path.DirectorySeparatorChar))
				s = ret.Substring(rel.fileDir.Length + 1);
			tfURL.Text = s == null ? ret.ToString() : s;
			}
		else if (src == bAdd) //* NOTE, add a NOTE subrecord
			{
			bool isRef = cbRef.Checked;
			ICollection<Record> notes = new List<Record> ();
			if (isRef)
			{
			foreach (Record r in rel.records.Values)
				if (r.tag.Equals("NOTE"))
					notes.Add(r);
			if (notes.Count == 0)
				{
				MessageBox.Show(this, X.NoNoteRecs, X.Warning);
				return;
				}
			}
			NoteEdit dlg = new NoteEdit(notes, null, isRef);
			dlg.ShowDialog(this);
			string res = dlg.note;
			if (res == null)
				return;
			// The note is added to rec at once, not collected as in the notes-only page. After the
			// list is refilled, the new child is found by reference identity, with index 0 as the
			// fallback.
			Record child = rec.add("NOTE", isRef ? res : null, isRef ? null : res);
			fillNotes();
			L = this.notes.Length;
			int ind = 0;
			for (int i = 0; i < L; i ++)
				if (this.notes[i] == child)
					{
					ind = i;
					break;
					}
			lstNotes.SelectedIndex = ind;
			}
		else if (src == bEdit) //* NOTE, replace existing NOTE
			{
			int ind = lstNotes.SelectedIndex;
			if (ind < 0) // nothing is selected in the list
				return;
			// The NOTE child of rec is changed in place, so the refilled list shows the new text.
			Record note = notes[ind];
			bool isRef = note.rfr != null;
			NoteEdit dlg = new NoteEdit(rel.records.Values, isRef ? note.rfr : note.val, isRef);
			dlg.ShowDialog(this);
			string res = dlg.note;
			if (res == null)
				return;
			if (isRef)
				note.rfr = res;
			else
				note.val = res;
			fillNotes();
			lstNotes.SelectedIndex = ind;
			}
		else if (src == bRem) //* NOTE, remove a note
			{
			int ind = lstNotes.SelectedIndex;
			if (ind < 0) // nothing is selected in the list
				return;
			// The child is removed from rec at once, with no confirmation step.
			rec.remove(notes[ind]);
			fillNotes();
			lstNotes.SelectedIndex = -1;
			taNote.Text = "";
			}
		else if (src == bUp) //* NOTE, move up
			{
			int ind = lstNotes.SelectedIndex;
			if (ind <= 0) return;
			Record nt = notes[ind];
			int i = 0, j;
			// rec.recs holds all subrecords, not only NOTEs, so the note's position there must be
			// searched; the swap exchanges it with the previous NOTE, wherever that sits in rec.recs.
			j = rec.recs.Length; //~ SLOW!
			for (; i < j; i ++)
				if (rec.recs[i] == nt) break;
			Record r = notes[ind - 1];
			// k is the position of the previous NOTE. Swapping positions i and k moves only these
			// two records. For example, [TITL, NOTE a, FILE, NOTE b] becomes [TITL, NOTE b, FILE,
			// NOTE a] when b moves up.
			int k = Array.IndexOf(rec.recs, r);
			rec.recs[k] = nt;
			rec.recs[i] = r;
			fillNotes();
			lstNotes.SelectedIndex = ind - 1;
			// The detail box is set directly from the moved note.
			NoteText = notes[ind - 1];
			}
		else if (src == bDn) //* NOTE, move down
			{
			int ind = lstNotes.SelectedIndex;
			if (ind < 0 || ind == notes.Length - 1) return;
			Record nt = notes[ind];
			int i = 0, j;
			j = rec.recs.Length; //~ SLOW!
			for (; i < j; i ++)
				if (rec.recs[i] == nt) break;
			// ind is not the last NOTE, so a later NOTE exists; it need not be the next subrecord.
			Record r = notes[ind + 1];
			// As with moving up, only the two NOTE positions in rec.recs are exchanged.
			int k = Array.IndexOf(rec.recs, r);
			rec.recs[k] = nt;
			rec.recs[i] = r;
			fillNotes();
			lstNotes.SelectedIndex = ind + 1;
			NoteText = notes[ind + 1];
			}
			} //*" void button_Click (Object,EventArgs)";

		internal override bool  clear ()
			{
			tfName.Text = "";
			tfURL.Text = "";
			tfForm.Text = "";
			notes = null;
			lstNotes.Items.Clear();
			taNote.Text = "";
			cbNote.Checked = true;
			// rec is replaced by a new OBJE record built with par, so notes added while creating a
			// link go onto this record before edit attaches it.
			rec = new Record(par, null, "OBJE");
			return true;
			} //*" boolean clear ()";

		internal override bool set ()
		{
		string s = rec.getVal("TITL"); //* set name
		tfName.Text = s != null ? s : "";
		s = rec.getVal("FILE"); //* set URL
		tfURL.Text = s != null ? s : "";
		s = rec.getVal("FORM"); //* set FORMAT
		tfForm.Text = s != null ? s : "";
		fillNotes();
		// The first note is selected when any exist, which fills taNote.
		if (notes != null) lstNotes.SelectedIndex = 0;
		return true;
		} //*" boolean set ()";

	/// <summary>
	/// A name and a URL are both required. If the format box is empty, the format is derived from
	/// the URL.
	/// </summary>
	internal override bool edit ()
		{
		string s = tfName.Text.Trim();
		if (s.Length == 0)
			{
			MessageBox.Show(this, X.LinkNameRqrd, X.Error);
			return false;
			}
		string url = tfURL.Text.Trim();
		if (url.Length == 0)
			{
			MessageBox.Show(this, X.LinkUrlRqrd, X.Error);
			return false;
			}
		string form = tfForm.Text;
		if (form.Length == 0) //* auto-compute format
			form = U.GET_FORMAT(url);
		// An existing link is updated field by field, adding any missing TITL or FILE child. FORM
		// is removed when the format is still empty after derivation.
		if (editRec)
			{
			Record r = rec.get("TITL");
			if (r != null)
				r.val = s;
			else
				rec.add("TITL", null, s);
			r = rec.get("FILE");
			if (r != null)
				r.val = url;
			else
				rec.add("FILE", null, url);
			r = rec.get("FORM");
			if (form.Length > 0)
				{
				if (r != null)
					r.val = form;
				else
					rec.add("FORM", null, form);
				}
			else
				rec.remove(r);
			}
		else // new record: all fields needed
			{
			rec.add("FILE", null, url);
			rec.add("TITL", null, s);
			if (form.Length > 0)
				rec.add("FORM", null, form);
			// A new link gets its children first and is then attached with par.add; rec becomes
			// the result of that call.
			rec = par.add(rec);
			}
		newRec = true;
		return true;
		} //*" boolean edit ()";
		/// <summary>
		/// Rebuilds the list from rec's NOTE children. A reference note shows its ID followed by
		/// the note's own toStringOf(40), not the referenced record's text.
		/// </summary>
		void  fillNotes ()
			{
			lstNotes.Items.Clear(); //* fill NOTE list with NOTE-generated strings
			notes = rec.getAll("NOTE");
			if (notes != null)
				foreach (Record note in notes)
					lstNotes.Items.Add((note.rfr == null ? "" : note.rfr + ": ") + note.toStringOf(40));
			} //*" void fillNotes ()";
		/// <summary>
		/// Write-only: setting it shows the full text of a note, using the record named by rfr for
		/// a reference note.
		/// </summary>
		Record  NoteText
			{
			set
				{
				taNote.Text = value.rfr == null ? value.ToString() : rel.records[value.rfr].ToString();
				}
			} //*" Note NoteText []";
		} //*" class Edit22";

	/**	Editor for forward or backward link records. */
		internal class Edit3 : Edit
		{
			/// <summary>
			/// A drop-down list of candidate targets, each as "ID: description", with no free text
			/// allowed.
			/// </summary>
			internal ComboBox ch;
			// old ID
			internal string old;

			public Edit3 (Relatives rl, RecEditor re) : base (rl, re)
			{
				SuspendLayout();
				ch = new ComboBox();
				ch.DropDownStyle = ComboBoxStyle.DropDownList;
				ch.SetBounds(10, 10, 280, ch.PreferredHeight);
				ch.Anchor = AnchorStyles.Left | AnchorStyles.Right;
				ClientSize = new Size(300, ch.Height + pS.Height + 15);
				Controls.Add(ch);
				MinimumSize = Size;
				MaximumSize = new Size(1200, Size.Height);
				ResumeLayout();
			} //*" constructor Edit3";

		/// <summary>
		/// Clearing rebuilds the candidate list, the same as loading.
		/// </summary>
		internal override bool  clear ()
			{
			return set();
			} //*" boolean clear ()";

		/// <summary>
		/// The candidate source depends on rt.rfr: persons for INDI, families for FAM, all records
		/// otherwise. Only records whose tag equals rt.rfr are listed.
		/// </summary>
		internal override bool set ()
			{
				ch.Items.Clear();
				int n = -1;
				// old is the current target ID in edit mode and null when adding.
				old = editRec ? rec.rfr : null;
				Record[] rs;
				bool needN = editRec;
				switch (rt.rfr)
				{
					case "INDI": {
						Person[] recs1 = new Person[rel.pers.Count];
						rel.pers.Values.CopyTo(recs1, 0);
						rs = recs1;
						break;
					}
					case "FAM": {
						Family[] recs = new Family[rel.fams.Count];
						rel.fams.Values.CopyTo(recs, 0);
						rs = recs;
						break;
					}
					default: {
						Record[] recs = new Record[rel.records.Count];
						rel.records.Values.CopyTo(recs, 0);
						rs = recs;
						break;
					}
				}
				int L = rs.Length;
				int j = 0;
				for (int i = 0; i < L; i ++) //* make and insert list choices
				{
					Record r = rs[i];
					if (rt.rfr.Equals(r.tag))
					{
						ch.Items.Add(r.id + ": "
								+ (r is Family ? rel.famToString((Family)r, 0, red.clones) :
								r is Person ? rel.perToString((Person)r, 7, red.clones) :
								r.toStringOf(30)));
						if (needN && old.Equals(r.id))
						{
							n = j;
							needN = false;
						}
						// j counts only the listed records, so n is a list position, not an index
						// into rs.
						j ++;
					}
				}
				// The current target is preselected only when it was found; otherwise nothing is
				// selected.
				if (editRec && !needN) ch.SelectedIndex = n;
				return true;
			} //*" boolean set ()";

		internal override bool edit ()
		{
		Object o = ch.SelectedItem;
		if (o == null)
			return false;
		// The ID is the text before the first colon, so "I12: Smith" gives "I12".
		string s = (string)o;
		s = s.Substring(0, s.IndexOf(':'));
		// Choosing the same target again returns false, so nothing is changed.
		if (editRec && s.Equals(old))
			return false;
		if (editRec)
			rec.rfr = s;
		else
			rec = par.add(rt.tag, s, null);
		return true;
		} //*" boolean edit ()";
		} //*" class Edit3";
} //*" namespace TelnoRia";
