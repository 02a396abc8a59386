/*
 * Edits the list of children of one family in a modal dialog. showRec() resets the form, set()
 * copies the family's CHIL records into newChilds, and the button handler edits that array; the
 * family itself is rewritten only when edit() runs. newChilds and lstChilds stay parallel, so list
 * index i is newChilds[i], and each add, change, removal or move updates both. Each child person
 * gains or loses its FAMC link on a copy kept in red.clones.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using TelnoRia.Properties;

namespace TelnoRia {

    internal class Edit16 : Edit
    {
	internal ListBox lstChilds;
	internal Button bAdd;
	internal Button bEdit;
	internal Button bRem;
	internal Button bUp;
	internal Button bDn;
	internal ChildEdit chEdit;
	internal Record[] oldChilds;
	internal Record[] newChilds;
	internal Person[] toChoose;
	
	public Edit16(Relatives rl, RecEditor re) : base(rl, re)
	{
	    SuspendLayout();
	    Text = X.ChldrnOfFam;
	    int FORM_WIDTH = 450;
	    bAdd = new Button();
	    bAdd.Text = X.Add;
	    bAdd.AutoSize = true;
	    int btnsWidth = bAdd.Width;
	    bAdd.Anchor = AnchorStyles.Top | AnchorStyles.Right;
	    bAdd.Click += btn_Click;
	    bEdit = new Button();
	    bEdit.Text = X.Edit;
	    bEdit.AutoSize = true;
	    if (bEdit.Width > btnsWidth) {
		btnsWidth = bEdit.Width;
	    }
	    bEdit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
	    bEdit.Click += btn_Click;
	    bRem = new Button();
	    bRem.Text = X.Rem;
	    bRem.AutoSize = true;
	    if (bRem.Width > btnsWidth) {
		btnsWidth = bRem.Width;
	    }
	    bRem.Anchor = AnchorStyles.Top | AnchorStyles.Right;
	    bRem.Click += btn_Click;
	    bUp = new Button();
	    bUp.Text = X.Up;
	    bUp.AutoSize = true;
	    if (bUp.Width > btnsWidth) {
		btnsWidth = bUp.Width;
	    }
	    bUp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
	    bUp.Click += btn_Click;
	    bDn = new Button();
	    bDn.Text = X.Down;
	    bDn.AutoSize = true;
	    if (bDn.Width > btnsWidth) {
		btnsWidth = bDn.Width;
	    }
	    bDn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
	    bDn.Click += btn_Click;
	    // All buttons share one x, so the column is as wide as the widest label plus a 5-pixel
	    // gap.
	    btnsWidth += 5;
	    lstChilds = new ListBox();
	    lstChilds.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
	    int btnY = 5;
	    int x = FORM_WIDTH - btnsWidth;
	    bAdd.Location = new Point(x, btnY);
	    btnY += bAdd.Height;
	    bEdit.Location = new Point(x, btnY);
	    btnY += bAdd.Height;
	    bRem.Location = new Point(x, btnY);
	    btnY += bAdd.Height;
	    bUp.Location = new Point(x, btnY);
	    btnY += bAdd.Height;
	    bDn.Location = new Point(x, btnY);
	    btnY += bAdd.Height;
	    // The list spans the full height of the stacked buttons, each step being bAdd's height.
	    lstChilds.Bounds = new Rectangle(5, 5, FORM_WIDTH - 10 - btnsWidth, btnY - 5);
	    ClientSize = new Size(FORM_WIDTH, btnY + pS.Height);

	    Controls.Add(bAdd);
	    Controls.Add(bEdit);
	    Controls.Add(bRem);
	    Controls.Add(bDn);
	    Controls.Add(bUp);
	    Controls.Add(lstChilds);
	    MinimumSize = Size;
	    ResumeLayout();
	}

	private void btn_Click(object btn, EventArgs e)
	{
	    // Add, Edit, Remove, Up and Down all share this handler and are told apart by the sender.
	    if (btn == bAdd) {
		if (chEdit == null) {
		    getChildEdit();
		}
		chEdit.chCs.SelectedIndex = 0;
		chEdit.ok = false;
		chEdit.ShowDialog(this);
		if (chEdit.ok) {
		    // getChildEdit() filled toChoose and the dialog's items in the same order, so the
		    // combo index maps straight to a person.
		    Person s = toChoose[chEdit.chCs.SelectedIndex];
		    if (newChilds != null) {
			foreach (Record ch in newChilds) {
			    if (ch.rfr.Equals(s.id)) {
				MessageBox.Show(this, X.AlreadyExistAsChild, X.Warning);
				return;
			    }
			}
		    }
		    Record newChld = new Record(par, null, "CHIL", s.id, null);
		    // newChilds is null when the family has no children, so the first add creates a
		    // one-element array instead of growing one.
		    if (newChilds == null) {
			newChilds = new Record[] { newChld };
		    } else {
			int l = newChilds.Length;
			Record[] buf = new Record[l+1];
			Array.Copy(newChilds, 0, buf, 0, l);
			buf[l] = newChld;
			newChilds = buf;
		    }
		    lstChilds.Items.Add(rel.perToString(s, 7, red.clones));
		    string sref = s.id;
		    if (red.clones.ContainsKey(sref)) {
			s = (Person)red.clones[sref];
		    } else {
			s = (Person)s.Copy();
			red.clones.Add(sref, s);
		    }
		    // The FAMC link is made on the copy at once, although the CHIL list reaches the family
		    // only in edit().
		    s.add("FAMC", par.id, null);
		}
	    } else if (btn == bEdit) {
		int selectedIdx = lstChilds.SelectedIndex;
		if (selectedIdx < 0) {
		    return;
		}
		if (chEdit == null) {
		    getChildEdit();
		}
		int n = toChoose.Length;
		for (int i = 0; i < n; i++) {
		    // If no person in toChoose has this id, the dialog keeps whatever index it showed last
		    // time.
		    if (toChoose[i].id.Equals(newChilds[selectedIdx].rfr)) {
			chEdit.chCs.SelectedIndex = i;
			break;
		    }
		}
		chEdit.ok = false;
		chEdit.ShowDialog(this);
		// A choice that was not confirmed, or an unchanged one, leaves everything as it was.
		if (!chEdit.ok) {
		    return;
		}
		string oldref = newChilds[selectedIdx].rfr;
		string newref = toChoose[chEdit.chCs.SelectedIndex].id;
		if (!oldref.Equals(newref)) {
		    // This loop also meets the edited entry itself, which cannot match because its id
		    // differs from newref.
		    foreach (Record c in newChilds) {
			if (c.rfr.Equals(newref)) {
			    MessageBox.Show(this, X.AlreadyExistAsChild, X.Warning);
			    return;
			}
		    }
		    Person p;
		    if (red.clones.ContainsKey(oldref)) {
			p = (Person)red.clones[oldref];
		    } else {
			p = (Person)rel.pers[oldref].Copy();
			red.clones.Add(oldref, p);
		    }
		    newChilds[selectedIdx].rfr = newref;
		    p.removeRef("FAMC", par.id);
		    Person s;
		    if (red.clones.ContainsKey(newref)) {
			s = (Person)red.clones[newref];
		    } else {
			s = (Person)rel.pers[newref].Copy();
			red.clones.Add(newref, s);
		    }
		    s.add("FAMC", par.id, null);
		    lstChilds.Items[selectedIdx] = rel.perToString(s, 7, red.clones);
		}
	    } else if (btn == bRem) {
		int selectedIdx = lstChilds.SelectedIndex;
		if (selectedIdx < 0) {
		    return;
		}
		if (MessageBox.Show(this, X.RemoveChild, X.Removing, MessageBoxButtons.YesNo) == DialogResult.Yes) {
		    Person p;
		    string cref = newChilds[selectedIdx].rfr;
		    if (red.clones.ContainsKey(cref)) {
			p = (Person)red.clones[cref];
		    } else {
			p = (Person)rel.pers[cref].Copy();
			red.clones.Add(cref, p);
		    }
		    p.removeRef("FAMC", par.id);
		    lstChilds.Items.RemoveAt(selectedIdx);
		    int l = newChilds.Length;
		    // Removing the last child sets newChilds back to null, the same state set() produces
		    // for a family without children.
		    if (l == 1) {
			newChilds = null;
			return;
		    }
		    Record[] buf = new Record[l-1];
		    int j = 0;
		    for (int i = 0; i < l; i++) {
			if (i != selectedIdx) {
			    buf[j++] = newChilds[i];
			}
		    }
		    newChilds = buf;
		}
	    } else if (btn == bUp) {
		int selIdx = lstChilds.SelectedIndex;
		// Index 0 is already at the top, and -1 means nothing is selected; both are ignored.
		if (selIdx <= 0) {
		    return;
		}
		string buft = (string)lstChilds.Items[selIdx];
		lstChilds.Items.RemoveAt(selIdx);
		lstChilds.Items.Insert(selIdx - 1, buft);
		Record brec = newChilds[selIdx];
		newChilds[selIdx] = newChilds[selIdx-1];
		newChilds[selIdx-1] = brec;
		lstChilds.SelectedIndex = selIdx - 1;
	    } else if (btn == bDn) {
		int selIdx = lstChilds.SelectedIndex;
		if (selIdx < 0 || selIdx == (lstChilds.Items.Count-1)) {
		    return;
		}
		string buft = (string)lstChilds.Items[selIdx];
		lstChilds.Items.RemoveAt(selIdx);
		lstChilds.Items.Insert(selIdx + 1, buft);
		Record brec = newChilds[selIdx];
		newChilds[selIdx] = newChilds[selIdx+1];
		newChilds[selIdx+1] = brec;
		lstChilds.SelectedIndex = selIdx + 1;
	    }
	}

	internal override void showRec(Record pr, Record r, RecTemplate tmp)
	{
	    par = pr;
	    rec = null;
	    if (rt == null) {
		rt = par.tmpl.get("CHIL");
	    }
	    editRec = false;
	    newRec = true;
	    // clear() drops chEdit, so the choice list is rebuilt from the current clones the next
	    // time Add or Edit is pressed.
	    clear();
	    set();
	    ShowDialog(red);
	}

	internal override bool clear()
	{
	    lstChilds.Items.Clear();
	    chEdit = null;
	    return true;
	}

	internal override bool set()
	{
	    oldChilds = par.getAll("CHIL");
	    newChilds = null;
	    if (oldChilds != null) {
		int n = oldChilds.Length;
		newChilds = new Record[n];
		for (int i = 0; i < n; i++) {
		    newChilds[i] = oldChilds[i].Copy();
		    Person p;
		    if (red.clones.ContainsKey(newChilds[i].rfr)) {
			p = (Person)red.clones[newChilds[i].rfr];
		    } else {
			// The original person is only read here; a copy is made later, when a link is actually
			// changed.
			p = rel.pers[newChilds[i].rfr];
		    }
		    lstChilds.Items.Add(rel.perToString(p, 7, red.clones));
		}
	    }
	    return true;
	}

	internal override bool edit()
	{
	    // All CHIL records are replaced by newChilds in its current order, which keeps the moves
	    // made with Up and Down; with no children left, addAll receives null.
	    par.remove("CHIL");
	    par.addAll(newChilds);
	    // With children, rec becomes the first child record; otherwise it becomes the family
	    // record itself.
	    rec = newChilds != null ? newChilds[0]:par;
	    return true;
	}

	private void getChildEdit()
	{
	    Person[] ps = red.fromSel && newRec ? rel.tc.sel.ToArray() : rel.pers.Values.ToArray();
	    int n = ps.Count();
	    toChoose = new Person[n];
	    int i = 0;
	    foreach (Person p in ps) {
		string r = p.id;
		// A person already copied into red.clones is offered in its edited form instead of the
		// original.
		if (red.clones.ContainsKey(r)) {
		    toChoose[i] = (Person)red.clones[r];
		} else {
		    toChoose[i] = p;
		}
		i++;
	    }
	    Array.Sort(toChoose, new PersonCompare(0));
	    chEdit = new ChildEdit();
	    foreach (Person p in toChoose) {
		chEdit.chCs.Items.Add(rel.perToString(p, 7, red.clones));
	    }
	}
    }
}
