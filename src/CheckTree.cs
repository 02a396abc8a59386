using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TelnoRia.Properties;

namespace TelnoRia
{
	// the class of a window to find duplicated families:
	// families with the same spouses or families with the same children

	public class CheckTree : Form
	{
		private Relatives rel;
		private IContainer components;
		private TextBox tbMess;
		private RadioButton rbDuplFams;
		private Button bStart;
		private Button bOptions;
		private RadioButton rbDuplChilds;
		// ==== end of fields

		public CheckTree(Relatives rl)
		{
			InitializeComponent ();
			rel = rl;
			Owner = rel;
			Icon = X.RelIcon;
			// Setting this fires rb_CheckedChanged, which fills tbMess with the matching
			// explanation.
			rbDuplFams.Checked = true;
		} // ctor


		/// <summary>
		/// Every matching pair is added as two entries, so a family that matches several others
		/// shows up more than once.
		/// </summary>
		private void bStart_Click(object sender, EventArgs e)
		{
			List<Family> duplfams = new List<Family>();
			HashSet<string> skipfams = new HashSet<string>();
			Record famhusbR, famwifeR, duphusbR, dupwifeR;

			if (rbDuplFams.Checked)
			{ // a family contains a husband and a wife
				foreach (Family fam in rel.fams.Values)
				{
					// Families lacking either spouse take no part in this check.
					if ((famhusbR = fam.get("HUSB")) == null) continue;
					if ((famwifeR = fam.get("WIFE")) == null) continue;

					// Adding the family before the inner loop stops it being compared with itself,
					// and each pair is compared once because later outer families skip it.
					skipfams.Add(fam.id);
					foreach (Family dup in rel.fams.Values)
						if (!skipfams.Contains(dup.id))
						{ // other family, a marriage record
							if ((duphusbR = dup.get("HUSB")) == null) continue;
							if ((dupwifeR = dup.get("WIFE")) == null) continue;

							// compare reference ids of records
							if (famhusbR.rfr == duphusbR.rfr && famwifeR.rfr == dupwifeR.rfr)
								{
								duplfams.Add(fam);
								duplfams.Add(dup);
								}
						} // other family
				} // main family

				if (duplfams.Count > 0)
					rel.famList.show(duplfams, null); // a list of all
				else MessageBox.Show(X.NoFamSameSpous);
			} // CheckDuplFams

			else if (rbDuplChilds.Checked)
			{ // a family contains a husband or a wife and children
				foreach (Family fam in rel.fams.Values)
				{ // the first family
					Record famspouse;
					Record[] famchilds;
					int spcnt = 0;
					famspouse = null;

					Record husb = fam.get("HUSB");
					if (husb != null)
					{
						famspouse = husb;
						++spcnt;
					}

					Record wife = fam.get("WIFE");
					if (wife != null)
					{
						// With one spouse, famspouse holds that one; with neither it stays null.
						famspouse = wife;
						++spcnt;
					}

					// if there are both parents, skip the family
					if (spcnt > 1) continue;

					famchilds = fam.getAll("CHIL");
					skipfams.Add(fam.id);

					foreach (Family dup in rel.fams.Values)
						if (!skipfams.Contains(dup.id))
						{ // other family
							spcnt = 0;
							Record duspouse = null;

							Record dpHusb = dup.get("HUSB");
							if (dpHusb != null)
							{
								duspouse = dpHusb;
								++spcnt;
							}

							Record dpWife = dup.get("WIFE");
							if (dpWife != null)
							{
								duspouse = dpWife;
								++spcnt;
							}

							// if there are both parents, skip the family
							if (spcnt > 1) continue;

							Record[] duchilds = dup.getAll("CHIL");

							// A match needs the same children and either no spouse in both or a
							// single spouse with the same reference.
							if (areSameRecs(famchilds, duchilds))
								if ((famspouse == null && duspouse == null) ||
									(famspouse != null && duspouse != null &&
									famspouse.rfr == duspouse.rfr))
								{
									duplfams.Add(fam);
									duplfams.Add(dup);
								}
						} // other family
				} // main family

				if (duplfams.Count > 0)
					rel.famList.show(duplfams, null); // a list of all
				else MessageBox.Show(X.NoFamSameChils);
			} // CheckDuplChilds
		}  // bStart_Click

		// whether two arrays of record references contain same references

		private bool areSameRecs(Record[] one, Record[] two)
		{
			// any of an absent list is not OK
			if (one == null && two == null) return true;
			if (one == null || two == null) return false;

			// two different size lists are not OK
			if (one.Length != two.Length) return false;

			// The break counts each element of one at most once, and order is ignored: {A,B}
			// against {B,A} gives 2 == 2.
			int sameCnt = 0;

			foreach (Record rone in one)
				foreach (Record rtwo in two)
				{
					if (rone.rfr == rtwo.rfr)
					{
						++sameCnt;
						break; // inner loop
					}
				}

			return sameCnt == one.Length;
		}

		private void rb_CheckedChanged(object sender, EventArgs e)
		{
			if (rbDuplFams.Checked)
				tbMess.Text = X.CheckDuplFamsMess;
			else if (rbDuplChilds.Checked)
				tbMess.Text = X.CheckDuplChildsMess;
			// Clears any selection so the new text is not shown highlighted.
			tbMess.SelectionStart = 0;
			tbMess.SelectionLength = 0;
		} // rb_CheckedChanged


		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		} // Dispose


		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CheckTree));
			tbMess = new TextBox();
			rbDuplFams = new RadioButton();
			bStart = new Button();
			bOptions = new Button();
			rbDuplChilds = new RadioButton();
			SuspendLayout();

			resources.ApplyResources(tbMess, "tbMess");
			tbMess.Name = "tbMess";
			tbMess.ReadOnly = true;

			resources.ApplyResources(rbDuplFams, "rbDuplFams");
			rbDuplFams.Name = "rbDuplFams";
			rbDuplFams.UseVisualStyleBackColor = true;
			rbDuplFams.CheckedChanged += new EventHandler(rb_CheckedChanged);

			resources.ApplyResources(bStart, "bStart");
			bStart.Name = "bStart";
			bStart.UseVisualStyleBackColor = true;
			bStart.Click += new EventHandler(bStart_Click);

			resources.ApplyResources(bOptions, "bOptions");
			bOptions.Name = "bOptions";
			bOptions.UseVisualStyleBackColor = true;

			resources.ApplyResources(rbDuplChilds, "rbDuplChilds");
			rbDuplChilds.Name = "rbDuplChilds";
			rbDuplChilds.TabStop = true;
			rbDuplChilds.UseVisualStyleBackColor = true;
			rbDuplChilds.CheckedChanged += new EventHandler(rb_CheckedChanged);

			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = SystemColors.Control;
			Controls.Add(rbDuplChilds);
			Controls.Add(bOptions);
			Controls.Add(bStart);
			Controls.Add(rbDuplFams);
			Controls.Add(tbMess);
			Name = "CheckTree";
			ResumeLayout(false);
			PerformLayout();
		} // InitializeComponent

		// ==== end of methods
	} // class CheckTree
} // namespace TelnoRia
