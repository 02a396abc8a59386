/*
 * Links a person to a family chosen from a drop-down of all families, sorted by FamilyCompare and
 * shown as "id: description". rt.edit 1 makes the person a spouse, as HUSB or WIFE depending on
 * sex, and 2 makes them a child through CHIL. edit() updates the chosen family and, if there was
 * an earlier link, the old family, working on copies kept in red.clones. It then points the
 * person's own record at the new family id.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using TelnoRia.Properties;

namespace TelnoRia {

    internal class Edit19 : Edit
    {

	internal ComboBox ch;
	internal String old;
	
	public Edit19(Relatives rl, RecEditor re) : base(rl, re)
	{
	    SuspendLayout();
	    ch = new ComboBox();
	    ch.DropDownStyle = ComboBoxStyle.DropDownList;
	    ch.Width = 500;
	    ch.Location = new Point(10, 10);
	    ch.Anchor = AnchorStyles.Left | AnchorStyles.Right;
	    ClientSize = new Size(520, 10 + ch.PreferredHeight + pS.Height);
	    Controls.Add(ch);
	    MinimumSize = Size;
	    MaximumSize = new Size(1200, Size.Height);
	    ResumeLayout();
	}

	internal override bool clear()
	{
	    return set();
	}

	internal override bool set()
	{
	    ch.Items.Clear();
	    int selectIdx = -1;
	    old = editRec ? rec.rfr : null;
	    bool selected = editRec;
	    switch (rt.edit) {
	    case 1:
		// A spouse link needs a sex to choose between HUSB and WIFE, so a person without a SEX
		// record is refused.
		if (par.get("SEX") == null) {
		    MessageBox.Show(rel, X.PerUncknSex, X.Error);
		    return false;
		}
		goto case 2;
	    case 2:
		Family[] fs = rel.fams.Values.ToArray();
		Array.Sort(fs, new FamilyCompare(rel.pers, 0));
		int n = fs.Length;
		for (int i = 0, j = 0; i < n; i++) {
		    Family f = fs[i];
		    ch.Items.Add(f.id + ": " + rel.famToString(f, 0, red.clones));
		    if (selected && old.Equals(f.id)) {
			selectIdx = j;
			selected = false;
		    }
		    j++;
		}
		break;
	    }
	    // If the old family is not found, SelectedIndex stays -1 after the Clear, and edit()
	    // returns false for the empty choice.
	    if (editRec && !selected) {
		ch.SelectedIndex = selectIdx;
	    }
	    return true;
	}

	internal override bool edit() {
	    string s = (string)ch.SelectedItem;
	    if (s == null) {
		return false;
	    }
	    s = s.Substring(0, s.IndexOf(':'));
	    if (editRec && s.Equals(old)) {
		return false;
	    }
	    switch (rt.edit) {
	    case 1:
		Family fam;
		if (red.clones.ContainsKey(s)) {
		    fam = (Family)red.clones[s];
		} else {
		    fam = (Family)rel.fams[s].Copy();
		    red.clones.Add(s, fam);
		}
		// With a SEX value other than M or F no family is changed, but the person's own record
		// below still moves to the new id.
		Record r = par.get("SEX");
		// If the chosen family already has a husband, he is replaced: his copy loses the FAMS
		// entry for this family, and the HUSB record is pointed at par.
		if ("M".Equals(r.val)) {
		    Record hu = fam.get("HUSB");
		    if (hu == null) {
			fam.add("HUSB", par.id, null);
		    } else {
			Person p;
			if (red.clones.ContainsKey(hu.rfr)) {
			    p = (Person)red.clones[hu.rfr];
			} else {
			    p = (Person)rel.pers[hu.rfr].Copy();
			    red.clones.Add(hu.rfr, p);
			}
			Record[] hufs = p.getAll("FAMS");
			if (hufs != null) {
			    foreach (Record hf in hufs) {
				if (fam.id.Equals(hf.rfr)) {
				    p.remove(hf);
				    break;
				}
			    }
			}
			hu.rfr = par.id;
		    }
		    // The family this person left drops its HUSB reference to them.
		    if (old != null) {
			Family f;
			if (red.clones.ContainsKey(old)) {
			    f = (Family)red.clones[old];
			} else {
			    f = (Family)rel.fams[old].Copy();
			    red.clones.Add(old, f);
			}
			f.removeRef("HUSB", par.id);
		    }
		} else if ("F".Equals(r.val)) {
		    Record wi = fam.get("WIFE");
		    if (wi == null) {
			fam.add("WIFE", par.id, null);
		    } else {
			Person p;
			if (red.clones.ContainsKey(wi.rfr)) {
			    p = (Person)red.clones[wi.rfr];
			} else {
			    p = (Person)rel.pers[wi.rfr].Copy();
			    red.clones.Add(wi.rfr, p);
			}
			Record[] wifs = p.getAll("FAMS");
			if (wifs != null) {
			    foreach (Record wf in wifs) {
				if (fam.id.Equals(wf.rfr)) {
				    p.remove(wf);
				    break;
				}
			    }
			}
			wi.rfr = par.id;
		    }
		    if (old != null) {
			Family f;
			if (red.clones.ContainsKey(old)) {
			    f = (Family)red.clones[old];
			} else {
			    f = (Family)rel.fams[old].Copy();
			    red.clones.Add(old, f);
			}
			f.removeRef("WIFE", par.id);
		    }
		}
		break;
	    case 2:
		Family fc;
		if (red.clones.ContainsKey(s)) {
		    fc = (Family)red.clones[s];
		} else {
		    fc = (Family)rel.fams[s].Copy();
		    red.clones.Add(s, fc);
		}
		// The chosen family gains par as a child, and the old family, if there is one, loses that
		// CHIL reference.
		fc.add("CHIL", par.id, null);
		if (old != null) {
		    Family f;
		    if (red.clones.ContainsKey(old)) {
			f = (Family)red.clones[old];
		    } else {
			f = (Family)rel.fams[old].Copy();
			red.clones.Add(old, f);
		    }
		    f.removeRef("CHIL", par.id);
		}
		break;
	    }
	    if (editRec) {
		rec.rfr = s;
	    } else {
		rec = par.add(rt.tag, s, null);
	    }
	    return true;
	}
    }
}
