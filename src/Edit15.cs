/*
 * Lets the user pick a person for a family's spouse or child link and writes the link on both
 * sides. set() fills a drop-down with "id: description" entries, filtered by sex from rt.edit, and
 * preselects the person already linked. edit() reads the id back from the chosen entry. Persons
 * are changed here only through copies: each one is copied once into red.clones, and later edits
 * reuse that copy.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using TelnoRia.Properties;

namespace TelnoRia {

    internal class Edit15 : Edit
    {

	internal ComboBox chP;
	internal bool fromSel;
	internal String oldref;
	
	public Edit15(Relatives rl, RecEditor re) : base(rl, re)
	{
	    SuspendLayout();
	    chP = new ComboBox();
	    chP.DropDownStyle = ComboBoxStyle.DropDownList;
	    chP.Location = new Point(5, 5);
	    chP.Width = 390;
	    chP.Anchor = AnchorStyles.Left | AnchorStyles.Right;
	    ClientSize = new Size(400, chP.Height + pS.Height + 15);
	    Controls.Add(chP);
	    MinimumSize = Size;
	    MaximumSize = new Size(1200, Size.Height);
	    ResumeLayout(false);
	    PerformLayout();
	}

	internal override bool clear()
	{
	    return set();
	}

	internal override bool set()
	{
	    chP.Items.Clear();
	    fromSel = red.fromSel;
	    // rt.edit 1 keeps only 'M' persons and 2 only 'F'. Any other value gives 'U', which turns
	    // the filter off rather than matching persons of unknown sex.
	    char sex = rt.edit == 1 ? 'M' : rt.edit == 2 ? 'F' : 'U';
	    bool sexU = sex == 'U';
	    Person[] ps = fromSel && newRec ? rel.tc.sel.ToArray() : rel.pers.Values.ToArray();
	    Array.Sort(ps, new PersonCompare(0));
	    int selectIdx = -1;
	    oldref = editRec ? rec.rfr : null;
	    bool selected = editRec;
	    foreach (Person p in ps) {
		if (sexU || p.sex == sex) {
		    chP.Items.Add(p.id + ": " + rel.perToString(p, 7, red.clones));
		    // selected turns false on the first match, so it also tells whether the old person was
		    // found; if not, the else branch below falls back to the first entry.
		    if (selected && oldref.Equals(p.id)) {
			selectIdx = chP.Items.Count - 1;
			selected = false;
		    }
		}
	    }
	    if (chP.Items.Count == 0) {
		return false;
	    }
	    if (editRec && !selected) {
		chP.SelectedIndex = selectIdx;
	    } else {
		chP.SelectedIndex = 0;
	    }
	    return true;
	}


	internal override bool edit() {
	    string refP = (string)chP.SelectedItem;
	    // The id is everything before the first ':', as built in set(); "I12: Smith" gives "I12".
	    refP = refP.Substring(0, refP.IndexOf(':'));
	    if (editRec && refP.Equals(oldref)) {
		return false;
	    }
	    Record[] chls = par.getAll("CHIL");
	    bool isChild = false;
	    if (chls != null) {
		foreach (Record chl in chls) {
		    if (chl.rfr.Equals(refP)) {
			isChild = true;
			break;
		    }
		}
	    }
	    if (isChild && rt.edit == 3) {
		MessageBox.Show(rel, X.AlreadyExistAsChild, X.Warning);
		return false;
	    }
	    Family fam = (Family)par;
	    if (editRec) {
		Person op;
		if (red.clones.ContainsKey(oldref)) {
		    op = (Person)red.clones[oldref];
		} else {
		    op = (Person)rel.pers[oldref].Copy();
		    red.clones.Add(oldref, op);
		}
		op.remFam(fam);
		rec.rfr = refP;
	    } else {
		rec = par.add(rt.tag, refP, null);
	    }
	    Person p;
	    if (red.clones.ContainsKey(refP)) {
		p = (Person)red.clones[refP];
	    } else {
		p = (Person)rel.pers[refP].Copy();
		red.clones.Add(refP, p);
	    }
	    p.add(rt.edit == 1 || rt.edit == 2 ? "FAMS":"FAMC", fam.id, null);
	    return true;
	}
    }
}
