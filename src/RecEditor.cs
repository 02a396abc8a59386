using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TelnoRia.Properties;

namespace TelnoRia {
	/// <summary>
	/// Modal editor of one person, family, header or shared record. It works on a copy (rec0) and
	/// on copies of the persons and families an edit touches (clones); OK puts them into the tree
	/// as one undo step, Cancel drops them.
	/// </summary>
	class RecEditor : Form {
		Relatives rel;
		internal Dictionary<string, Record> clones = new Dictionary<string, Record>(); // id -> working copy
		internal Record rec0; // Record being edited.
		internal bool fromSel; // New family made from the selected persons.
		internal RecTree tree;
		internal SexChoice scPSex;
		internal Record sel; // Selected element.
		internal bool changed;
		bool isNew;
		Edit[] edits = new Edit[23]; // Dialogs by template type, made when first needed.
		List<RecTemplate> adds = new List<RecTemplate>(); // Parallel to chAdd.
		FlowLayoutPanel pGrp;
		Label lFam, lAdd;
		ComboBox chAdd;
		TextBox taData;
		Button bAdd, bEdit, bRem, bOk, bCanc;

		internal RecEditor(Relatives rl) {
			rel = rl;
			Icon = X.RelIcon;
			ShowInTaskbar = false;
			SuspendLayout();
			tree = new RecTree();
			tree.Dock = DockStyle.Fill;
			tree.AfterSelect += (s, e) => { sel = tree.recs[e.Node]; showRecData(sel); };
			tree.DoubleClick += btn_Click;
			// Group dialogs on the right; each button is shown when the record's template has its tag.
			pGrp = new FlowLayoutPanel();
			pGrp.FlowDirection = FlowDirection.TopDown;
			pGrp.WrapContents = false;
			pGrp.AutoSize = true;
			pGrp.Dock = DockStyle.Right;
			grpButton(X.Name_, "NAME");
			scPSex = new SexChoice();
			scPSex.SexChanged += scPSex_SexChanged;
			pGrp.Controls.Add(scPSex);
			grpButton(X.BirthAndDeath_, "BIRT");
			lFam = new Label();
			lFam.Text = X.AddToFam2;
			lFam.AutoSize = true;
			pGrp.Controls.Add(lFam);
			grpButton(X.Spouse_, "FAMS");
			grpButton(X.Child_, "FAMC");
			grpButton(X.Husb_, "HUSB");
			grpButton(X.Wife_, "WIFE");
			grpButton(X.Children_, "CHIL");
			grpButton(X.Marriage_, "MARR");
			grpButton(X.NotesPlusLinks, "NOTE");
			grpButton(X.Links_, "OBJE");
			grpButton(X.MediaDirs_, "_MDIR");
			// Data of the selected element, and adding, changing or removing elements.
			taData = new TextBox();
			taData.Multiline = true;
			taData.ReadOnly = true;
			taData.ScrollBars = ScrollBars.Vertical;
			taData.BackColor = Color.White;
			taData.Height = 90;
			taData.Dock = DockStyle.Bottom;
			FlowLayoutPanel pEl = new FlowLayoutPanel();
			pEl.AutoSize = true;
			pEl.Dock = DockStyle.Bottom;
			lAdd = new Label();
			lAdd.AutoSize = true;
			lAdd.Margin = new Padding(3, 7, 0, 0);
			pEl.Controls.Add(lAdd);
			chAdd = new ComboBox();
			chAdd.DropDownStyle = ComboBoxStyle.DropDownList;
			chAdd.Width = 180;
			pEl.Controls.Add(chAdd);
			bAdd = button(pEl, X.Add);
			bEdit = button(pEl, X.Edit);
			bRem = button(pEl, X.Delete);
			CenterLayoutPanel pB = new CenterLayoutPanel(2);
			pB.Dock = DockStyle.Bottom;
			bOk = button(pB, X.OK);
			bCanc = button(pB, X.Cancel);
			// Docking goes from the last control added to the first, so the tree takes what is left.
			Controls.Add(tree);
			Controls.Add(pGrp);
			Controls.Add(taData);
			Controls.Add(pEl);
			Controls.Add(pB);
			ClientSize = new Size(600, 460);
			ResumeLayout();
			MinimumSize = Size;
			StartPosition = FormStartPosition.CenterParent;
		}

		Button button(Control pan, string text, EventHandler h = null) {
			Button b = new Button();
			b.Text = text;
			b.AutoSize = true;
			b.Click += h ?? btn_Click;
			pan.Controls.Add(b);
			return b;
		}

		void grpButton(string text, string tag) {
			button(pGrp, text, grp_Click).Tag = tag;
		}

		// Opens the dialog of template type t.
		void edit(int t, Record par, Record r, RecTemplate tmp) {
			if (edits[t] == null) edits[t] = t switch {
				1 => new Edit1(rel, this), 2 => new Edit2(rel, this), 3 => new Edit3(rel, this), 4 => new Edit4(rel, this),
				5 => new Edit5(rel, this), 6 => new Edit6(rel, this), 7 => new Edit7(rel, this), 8 => new Edit8(rel, this),
				9 => new Edit9(rel, this), 10 => new Edit10(rel, this), 11 => new Edit11(rel, this), 12 => new Edit12(rel, this),
				13 => new Edit13(rel, this), 14 => new Edit14(rel, this), 15 => new Edit15(rel, this), 16 => new Edit16(rel, this),
				17 => new Edit17(rel, this), 18 => new Edit18(rel, this), 19 => new Edit19(rel, this), 20 => new Edit20(rel, this),
				21 => new Edit21(rel, this), _ => new Edit22(rel, this)
			};
			edits[t].showRec(par, r, tmp);
		}

		// New person at tree point x, y (p == null), or a person to change.
		internal void show(Person p, int x, int y) {
			begin(p == null ? new Person(rel.getNewId("P"), x, y) : p.Copy(), p == null, false);
			ShowDialog(rel);
		}

		// New family (f == null), with the selected persons when fs is set, or a family to change.
		internal void show(Family f, bool fs) {
			begin(f == null ? new Family(rel.getNewId("F")) : f.Copy(), f == null, fs);
			if (f == null && fs && !fillFromSel()) return;
			ShowDialog(rel);
		}

		// New shared record of tag newTag (r == null), or a shared record to change.
		internal void show(Record r, string newTag) {
			begin(r == null ? new Record(null, rel.getNewId(newTag), newTag) : r.Copy(), r == null, false);
			ShowDialog(rel);
		}

		// The header.
		internal void show(Record r) {
			begin(r.Copy(), false, false);
			ShowDialog(rel);
		}

		internal void begin(Record r, bool nw, bool fs) {
			rec0 = r;
			isNew = nw;
			fromSel = fs;
			changed = false;
			clones.Clear();
			if (r is Person || r is Family) clones.Add(r.id, r);
			showRecord(true, r);
		}

		// The selected persons join the new family: those in the top row as spouses, the rest as
		// children. A single row is siblings, or a couple when it is a man and a woman who are
		// said to be one.
		internal bool fillFromSel() {
			List<Person> ps = rel.tc.sel;
			int top = int.MaxValue;
			foreach (Person p in ps) if (p.y0 < top) top = p.y0;
			List<Person> pars = ps.FindAll(p => p.y0 < top + U.HEI);
			if (pars.Count == ps.Count) {
				if (ps.Count == 2 && ps[0].sex != ps[1].sex && ps[0].sex != 'U' && ps[1].sex != 'U') {
					string res = new MessBox(rel, X.HusbAndWife, X.Sibls, X.SiblOrHW, X.NewFamFromSel).result;
					if (res == null || res == X.Cancel) return false;
					if (res == X.Sibls) pars.Clear();
				} else pars.Clear();
			} else if (pars.Count > 2) {
				MessageBox.Show(rel, X.TooManyPars, X.Error);
				return false;
			}
			foreach (Person p in ps) {
				string role = !pars.Contains(p) ? "CHIL" : p.sex == 'M' ? "HUSB" : p.sex == 'F' ? "WIFE" : null;
				if (role == null) {
					MessageBox.Show(rel, X.PerUncknSex, X.Error);
					return false;
				}
				rec0.add(role, p.id, null);
				clone(p.id, true).add(role == "CHIL" ? "FAMC" : "FAMS", rec0.id, null);
			}
			showRecord(true, rec0);
			changed = true;
			return true;
		}

		// Working copy of a person or family, made on first use.
		Record clone(string id, bool per) {
			if (!clones.ContainsKey(id)) clones.Add(id, per ? rel.pers[id].Copy() : rel.fams[id].Copy());
			return clones[id];
		}

		/// <summary>
		/// Redraws the tree of r. With init set (a record is opened) the group buttons, the sex and
		/// the title are set up for it, and its root is selected.
		/// </summary>
		internal void showRecord(bool init, Record r) {
			tree.show(r);
			if (!init) return;
			RecTemplate t = r.tmpl;
			foreach (Control c in pGrp.Controls) {
				string tg = (string)c.Tag;
				if (tg == "NOTE") c.Visible = t.getSubsCount("NOTE") == 2; // plain and pointer notes
				else if (tg == "OBJE") c.Visible = t.rts != null && Array.Exists(t.rts, x => x.tag == "OBJE" && x.type == 22);
				else if (tg != null) c.Visible = t.get(tg) != null;
			}
			lFam.Visible = t.get("FAMS") != null;
			scPSex.Visible = r is Person;
			if (r is Person) scPSex.setSex(r.getVal("SEX") ?? "U");
			setTitle();
			tree.select(r);
			sel = r;
			showRecData(r);
		}

		void setTitle() {
			if (rec0 is Person)
				Text = rec0.get("NAME") == null ? X.NewPerson : rel.perToString((Person)rec0, 5, clones);
			else if (rec0 is Family)
				Text = isNew ? (fromSel ? X.NewFamFromSel : X.NewFam) : rel.famToString((Family)rec0, 0, clones);
			else
				Text = rec0.tmpl.def + (rec0 is Header ? "" : " " + rec0.id);
		}

		// Shows the data of r and what can be done with it.
		internal void showRecData(Record r) {
			string s = r.ToString();
			if (r.rfr != null) {
				Record t = clones.ContainsKey(r.rfr) ? clones[r.rfr] : rel.find(r.rfr);
				s += ": " + (t is Person ? rel.perToString((Person)t, 5, clones) : t is Family ? rel.famToString((Family)t, 0, clones) :
					t != null ? t.toStringOf(60) : X.NotFound);
			}
			taData.Text = s;
			lAdd.Text = string.Format(X.AddTo0, r.tmpl.def);
			// Sub-templates that are shown and not yet used up to their max.
			adds.Clear();
			chAdd.Items.Clear();
			if (r.tmpl.rts != null) foreach (RecTemplate t in r.tmpl.rts) {
				if (t.type < 0) continue;
				int n = 0;
				if (r.recs != null) foreach (Record c in r.recs) if (c.tag == t.tag && (c.rfr == null) == (t.rfr == null)) n++;
				if (n >= t.max) continue;
				adds.Add(t);
				chAdd.Items.Add(t.def);
			}
			if (adds.Count > 0) chAdd.SelectedIndex = 0;
			bAdd.Enabled = adds.Count > 0;
			bEdit.Enabled = r.tmpl.type > 0;
			bRem.Enabled = r != rec0;
		}

		void btn_Click(object sender, EventArgs e) {
			if (sender == bAdd && chAdd.SelectedIndex >= 0) {
				RecTemplate t = adds[chAdd.SelectedIndex];
				if (t.type > 0) edit(t.type, sel, null, t);
				else { // a tag with no value of its own
					Record r = sel.add(t.tag, null, null);
					showRecord(false, rec0);
					tree.select(r);
					changed = true;
				}
			} else if ((sender == bEdit || sender == tree) && sel != null && sel.tmpl.type > 0) {
				edit(sel.tmpl.type, sel.parent, sel, null);
			} else if (sender == bRem && sel != rec0) {
				remove(sel);
			} else if (sender == bOk) {
				if ((changed || isNew) && !apply()) return;
				rec0 = null;
				Close();
			} else if (sender == bCanc) {
				rec0 = null;
				Close();
			}
		}

		void grp_Click(object sender, EventArgs e) {
			string tg = (string)((Button)sender).Tag;
			RecTemplate t = rec0.tmpl.get(tg);
			Record r = rec0.get(tg);
			switch (tg) {
			case "NAME": case "HUSB": case "WIFE": // change the one there is, else add it
				edit(t.type, rec0, r, r == null ? t : null);
				break;
			case "FAMS": case "FAMC":
				edit(t.type, rec0, null, t);
				break;
			case "_MDIR":
				MediaDirsEdit md = new MediaDirsEdit(rel, this, rec0.getVals("_MDIR"));
				if (md.output == null) return;
				rec0.remove("_MDIR");
				foreach (string d in md.output) rec0.add("_MDIR", null, d);
				showRecord(false, rec0);
				tree.select(rec0);
				changed = true;
				break;
			default: // the dialogs of a group: BIRT 13, MARR 21, and these
				edit(tg == "CHIL" ? 16 : tg == "NOTE" ? 20 : tg == "OBJE" ? 14 : t.type, rec0, null, null);
				break;
			}
		}

		void remove(Record r) {
			Record par = r.parent;
			if (r.tag == "SEX" && rec0 is Person && rec0.get("FAMS") != null) {
				MessageBox.Show(this, X.CantDelSex, X.Error);
				return;
			}
			if (MessageBox.Show(this, string.Format(X.Remove0, r.tmpl.def), X.Removing, MessageBoxButtons.YesNo) != DialogResult.Yes)
				return;
			// A link between a person and a family is dropped on both sides.
			if (par == rec0 && r.rfr != null) {
				if (r.tag == "FAMS" || r.tag == "FAMC") clone(r.rfr, false).removeRef(rec0.id);
				else if (rec0 is Family && (r.tag == "HUSB" || r.tag == "WIFE" || r.tag == "CHIL"))
					((Person)clone(r.rfr, true)).remFam((Family)rec0);
			}
			par.remove(r);
			if (rec0 is Person) ((Person)rec0).update(14);
			showRecord(false, rec0);
			tree.select(par);
			setTitle();
			changed = true;
		}

		void scPSex_SexChanged(object sender, EventArgs e) {
			Record r = rec0.get("SEX");
			string sx = scPSex.sex, old = r == null ? "U" : r.val;
			if (!canChngSex(this, rec0, sx)) {
				MessageBox.Show(this, X.CantChngSex, X.Error);
				scPSex.setSex(old);
				return;
			}
			if (r == null) r = rec0.add("SEX", null, sx);
			else r.val = sx;
			// The spouse role in the family follows the sex.
			Record fs = rec0.get("FAMS");
			if (fs != null) foreach (Record m in clone(fs.rfr, false).recs) {
				if (m.rfr == rec0.id && (m.tag == "HUSB" || m.tag == "WIFE")) {
					m.tag = sx == "M" ? "HUSB" : "WIFE";
					RecTemplate.getTemplate(m);
				}
			}
			((Person)rec0).update(10);
			showRecord(false, rec0);
			tree.select(r);
			changed = true;
		}

		/// <summary>
		/// A person may change sex unless it is a spouse in more than one family, or in a family
		/// that has both spouses, or the new sex is unknown.
		/// </summary>
		internal bool canChngSex(Form caller, Record par, string newSex) {
			Record[] fs = par.getAll("FAMS");
			if (fs == null) return true;
			if (fs.Length > 1 || newSex == "U") return false;
			Record f = clones.ContainsKey(fs[0].rfr) ? clones[fs[0].rfr] : rel.fams[fs[0].rfr];
			return f.getNbrOf("HUSB") + f.getNbrOf("WIFE") < 2;
		}

		// Message of the first rule rec0 breaks, or null.
		internal string check() {
			if (rec0 is Person) {
				if (rec0.recs == null) return X.RecIsEmpty;
				if (rec0.get("NAME") == null && rec0.get("SEX") == null) return X.PerMustHave;
			} else if (rec0 is Family) {
				if (rec0.getNbrOf("HUSB") > 1) return X.NmrOfHusbCantBe;
				if (rec0.getNbrOf("WIFE") > 1) return X.NmrOfWifeCantBe;
				if (!((Family)rec0).isValid()) return X.FamMustHave;
				string h = rec0.getRef("HUSB"), w = rec0.getRef("WIFE");
				if (isNew && h != null && w != null) foreach (Family f in rel.fams.Values)
					if (h == f.getRef("HUSB") && w == f.getRef("WIFE")) return X.FamAlreadyExists;
			} else if (!(rec0 is Header)) {
				if (rec0.recs == null && rec0.val == null) return X.RecIsEmpty;
				if (rec0.tmpl.type > 0 && rec0.val == null) return X.RecMustHave;
			}
			// A person gets no second family of parents here.
			foreach (Record r in clones.Values) {
				int n = r is Person ? r.getNbrOf("FAMC") : 0;
				if (n > 1 && (!rel.pers.ContainsKey(r.id) || rel.pers[r.id].getNbrOf("FAMC") < n)) return X.NmrOfParsCantBe;
			}
			return null;
		}

		/// <summary>
		/// Puts rec0 and the clones into the tree in place of their originals, as one undo step.
		/// false (after a message) if rec0 breaks a rule.
		/// </summary>
		internal bool apply() {
			string err = check();
			if (err != null) {
				MessageBox.Show(this, err, X.Error);
				return false;
			}
			UndoRedo ur = rel.undoredo;
			if (rec0 is Header) {
				ur.add(1, rel.head);
				rel.head = (Header)rec0;
				rel.head.update(rel.tc);
			} else if (!(rec0 is Person || rec0 is Family)) put(rel.records, stamp(rec0));
			Graphics g = rel.tc.CreateGraphics();
			foreach (Record r in clones.Values) {
				stamp(r);
				if (r is Person) {
					Person p = (Person)r;
					p.update(15);
					p.calc(g);
					put(rel.pers, p);
				} else {
					Family f = (Family)r;
					f.update();
					put(rel.fams, f);
				}
			}
			g.Dispose();
			clones.Clear();
			ur.complete();
			rel.treeChgd = true;
			rel.updateLists();
			if (rel.pedigree != null && !rel.pedigree.IsDisposed) rel.pedigree.refresh();
			rel.tc.calcSize();
			rel.tc.Invalidate();
			return true;
		}

		// The change stamp that Settings asks for: CHAN.DATE (U.CHAN_STAMP 1), with its TIME (2).
		static Record stamp(Record r) {
			if (U.CHAN_STAMP == 0) return r;
			Record c = r.get("CHAN") ?? r.add("CHAN", null, null);
			Record d = c.get("DATE") ?? c.add("DATE", null, null);
			d.val = U.GET_DATE();
			if (U.CHAN_STAMP == 2) (d.get("TIME") ?? d.add("TIME", null, null)).val = U.GET_TIME();
			return r;
		}

		// r in place of the record of its id (the old one kept for undo), or added.
		void put<T>(Dictionary<string, T> d, T r) where T : Record {
			if (d.ContainsKey(r.id)) {
				rel.undoredo.add(1, d[r.id]);
				d[r.id] = r;
			} else {
				d.Add(r.id, r);
				rel.undoredo.add(2, r.Copy());
			}
		}

		// Closing the window with changes asks whether to keep them.
		protected override void OnFormClosing(FormClosingEventArgs e) {
			if (rec0 != null && changed) {
				DialogResult res = MessageBox.Show(this, X.RecWasChgd, X.Warning, MessageBoxButtons.YesNoCancel);
				if (res == DialogResult.Cancel || res == DialogResult.Yes && !apply()) {
					e.Cancel = true;
					return;
				}
			}
			rec0 = null;
			base.OnFormClosing(e);
		}
	}
}
