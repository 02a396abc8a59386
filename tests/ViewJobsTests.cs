using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static TelnoRia.Tests.TestTree;
using static TelnoRia.Tests.EditJobsTests;

namespace TelnoRia.Tests {
	// The View menu, the tree pop-up and the Tools menu on a small tree, through the handlers the
	// menus call.
	public class ViewJobsTests {
		static Family family(Relatives rel, string id, string husb, string wife, params string[] chil) {
			Family f = new Family(id);
			if (husb != null) { f.add("HUSB", husb, null); rel.pers[husb].add("FAMS", id, null); }
			if (wife != null) { f.add("WIFE", wife, null); rel.pers[wife].add("FAMS", id, null); }
			foreach (string c in chil) { f.add("CHIL", c, null); rel.pers[c].add("FAMC", id, null); }
			rel.fams.Add(id, f);
			return f;
		}

		// Adam and Berta with Carl and Dora; Carl and Eva with Fred and Greta. Adam refers to the
		// note N1 and the source S1. Made ready as an opened file is.
		static Relatives tree() {
			Relatives rel = TestTree.Main();
			rel.head = new Header(true);
			person(rel, "I1", "Adam /Stone/", 100, 100); person(rel, "I2", "Berta /Wood/", 200, 100);
			person(rel, "I3", "Carl /Stone/", 100, 300); person(rel, "I4", "Dora /Stone/", 200, 300);
			person(rel, "I5", "Eva /Hill/", 330, 300);
			person(rel, "I6", "Fred /Stone/", 150, 500); person(rel, "I7", "Greta /Stone/", 250, 500);
			family(rel, "F1", "I1", "I2", "I3", "I4");
			family(rel, "F2", "I3", "I5", "I6", "I7");
			rel.records.Add("N1", new Record(null, "N1", "NOTE", null, "Adam was a mason."));
			Record s = new Record(null, "S1", "SOUR", null, null);
			s.add("TITL", null, "Parish book");
			rel.records.Add("S1", s);
			rel.pers["I1"].add("NOTE", "N1", null);
			rel.pers["I1"].add("SOUR", "S1", null);
			TestTree.call(rel, "getReady", new object[] { null });
			rel.tc.saveView();
			return rel;
		}

		static void view(Relatives rel, string item) { menu(rel, "menuViewClicked", item); }

		static void popup(Relatives rel, string item, string hit) {
			rel.tc.hitP = rel.pers[hit];
			menu(rel, "menuPopUp_Click", item);
		}

		static void select(Relatives rel, params string[] ids) {
			rel.tc.sel.Clear();
			foreach (string id in ids) rel.tc.sel.Add(rel.pers[id]);
			rel.tc.hitP = rel.tc.sel.Last();
		}

		// Fit shows every box inside the canvas; 1:1 sets the scale to 1; Zoom in and out scale by
		// the square root of 2; Back and Forward walk through those views.
		[Fact]
		public void ZoomJobsAndViewHistory() {
			Relatives rel = tree();
			TreeCanvas tc = rel.tc;
			view(rel, "miZoomFit");
			foreach (Person p in rel.pers.Values) {
				Assert.InRange(p.x0 * tc.k - tc.sX, 0, tc.Width);
				Assert.InRange(p.x1 * tc.k - tc.sX, 0, tc.Width);
				Assert.InRange(p.y0 * tc.k - tc.sY, 0, tc.Height);
				Assert.InRange(p.y1 * tc.k - tc.sY, 0, tc.Height);
			}
			float fit = tc.k;
			view(rel, "miOneToOne");
			Assert.Equal(1, tc.k, 4);
			view(rel, "miScaleUp");
			Assert.Equal(1.4142, tc.k, 3);
			view(rel, "miScaleDown");
			view(rel, "miScaleDown");
			Assert.Equal(0.7071, tc.k, 3);
			view(rel, "miViewBack");
			view(rel, "miViewBack");
			view(rel, "miViewBack");
			Assert.Equal(1, tc.k, 4);
			view(rel, "miViewBack");
			Assert.Equal(fit, tc.k, 4);
			Assert.True(rel.miViewForw.Enabled);
			view(rel, "miViewForw");
			Assert.Equal(1, tc.k, 4);
		}

		// The magnifier follows the mouse over the canvas in tree coordinates and hides when it is
		// switched off.
		[Fact]
		public void MagnifierFollowsMouse() {
			Relatives rel = tree();
			ToolStripMenuItem lupa = (ToolStripMenuItem) get(rel, "miLupa");
			lupa.Checked = true;
			TreeCanvas tc = rel.tc;
			TestTree.call(tc, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 200, 150, 0));
			Assert.True(rel.lupa.Visible);
			Assert.Equal((int) ((200 + tc.sX) / tc.k), rel.lupa.cX);
			Assert.Equal((int) ((150 + tc.sY) / tc.k), rel.lupa.cY);
			lupa.Checked = false;
			Assert.False(rel.lupa.Visible);
		}

		// Aligning moves the other selected boxes to the row and then the column of the last one
		// clicked, keeping their size.
		[Fact]
		public void AlignToClickedBox() {
			Relatives rel = tree();
			Person fred = rel.pers["I6"], dora = rel.pers["I4"];
			select(rel, "I6", "I4");
			view(rel, "miAlignHor");
			Assert.Equal(new[] { dora.y0, dora.y1 }, new[] { fred.y0, fred.y1 });
			view(rel, "miAlignVer");
			Assert.Equal(new[] { dora.x0, dora.xC, dora.x1 }, new[] { fred.x0, fred.xC, fred.x1 });
			Assert.Equal(200, dora.xC);
		}

		// Equal spacing makes the gaps between boxes equal, equal centres the distances between
		// centres; the outer boxes stay. Mirror swaps the boxes left to right within their bounds.
		[Fact]
		public void DistributeAndMirror() {
			Relatives rel = tree();
			Person carl = rel.pers["I3"], dora = rel.pers["I4"], eva = rel.pers["I5"];
			select(rel, "I5", "I3", "I4");
			view(rel, "miEqSpace");
			Assert.Equal(dora.x0 - carl.x1, eva.x0 - dora.x1);
			Assert.Equal(new[] { 70, 360 }, new[] { carl.x0, eva.x1 });
			view(rel, "miEqCent");
			Assert.Equal(dora.xC - carl.xC, eva.xC - dora.xC);
			view(rel, "miSwap");
			Assert.Equal(new[] { 300, 360 }, new[] { carl.x0, carl.x1 });
			Assert.Equal(new[] { 70, 130 }, new[] { eva.x0, eva.x1 });
			rel.undoredo.undo();
			Assert.Equal(70, carl.x0);
		}

		// Header info, Person list and Family list open on the whole file.
		[Fact]
		public void HeaderInfoAndLists() {
			Relatives rel = tree();
			view(rel, "miViewHead");
			Assert.True(rel.infoFrame.Visible);
			Assert.Same(rel.head, get(rel.infoFrame, "rec"));
			view(rel, "miPersList");
			Assert.Equal(7, rel.persList.lstPers.Items.Count);
			Assert.Equal("1) Hill, Eva", rel.persList.lstPers.Items[0]);
			view(rel, "miFamList");
			Assert.Equal(2, rel.famList.lstFams.Items.Count);
		}

		// The records list shows the shared records; "Referrers" lists who refers to the chosen
		// one with the first shown, and Back returns to it. A copied record pastes into another tree.
		[Fact]
		public void RecordsListRefersCopiesAndPastes() {
			Relatives rel = tree();
			view(rel, "miRecords");
			RecordList rl = rel.recList;
			Assert.Equal(new object[] { "Note: N1", "Source: S1" }, rl.lstRecs.Items.Cast<object>());
			rl.lstRecs.SelectedIndex = 1;
			TestTree.call(rl, "button_Click", rl.bRef, null);
			Assert.True(rl.refmode);
			Assert.Equal("Person: I1", rl.lstRecs.SelectedItem);
			TestTree.call(rl, "button_Click", rl.bBack, null);
			Assert.Equal("Source: S1", rl.lstRecs.SelectedItem);
			TestTree.call(rl, "button_Click", rl.bCopy, null);
			Relatives other = TestTree.Main();
			other.head = new Header(true);
			view(other, "miRecords");
			TestTree.call(other.recList, "button_Click", other.recList.bPaste, null);
			Assert.Single(other.recList.lstRecs.Items);
			Assert.Equal("Parish book", other.records.Values.Single().getVal("TITL"));
		}

		// The pop-up's Families lists the families of the clicked person; Pedigree opens on him
		// with his ancestors and siblings, and a second Pedigree moves the same window.
		[Fact]
		public void PopupFamiliesAndPedigree() {
			Relatives rel = tree();
			popup(rel, "mPopFams", "I3");
			Assert.Equal(2, rel.famList.lstFams.Items.Count);
			popup(rel, "mPopPed", "I6");
			Pedigree ped = rel.pedigree;
			Assert.Same(rel.pers["I6"], ped.person);
			Assert.Equal(new[] { "I1", "I2", "I3", "I5" }, ped.ancList.Select(s => s.per.id).OrderBy(i => i));
			Assert.Equal("I7", ped.sibl.Single().per.id);
			popup(rel, "mPopPed", "I3");
			Assert.Same(ped, rel.pedigree);
			Assert.Same(rel.pers["I3"], ped.person);
			ped.Close(); // a closed pedigree is left alone by later changes
			rel.delete(rel.pers["I7"]);
			Assert.True(ped.IsDisposed);
		}

		// Back, then another person's pedigree: he is the last in the history, Forward is off and
		// Back goes to the one before him. An edit of the shown person is laid out from the edited
		// record; when he is deleted the window is cleared, and so is a step back to him, which
		// sets Back and Forward for where it stands.
		[Fact]
		public void PedigreeHistoryEditAndDeletion() {
			Relatives rel = tree();
			popup(rel, "mPopPed", "I6");
			popup(rel, "mPopPed", "I3");
			Pedigree ped = rel.pedigree;
			TestTree.call(ped, "button_Click", ped.bBack, null);
			Assert.Same(rel.pers["I6"], ped.person);
			popup(rel, "mPopPed", "I1");
			Assert.False(ped.bForw.Enabled);
			TestTree.call(ped, "button_Click", ped.bBack, null);
			Assert.Same(rel.pers["I3"], ped.person);
			RecEditor red = rel.recEdit;
			red.begin(rel.pers["I3"].Copy(), false, false);
			red.rec0.get("NAME").val = "Carlton /Stone/";
			Assert.Null(red.check());
			Assert.True(red.apply());
			Assert.Same(rel.pers["I3"], ped.anc.per);
			rel.delete(rel.pers["I3"]);
			Assert.Null(ped.person);
			TestTree.call(ped, "button_Click", ped.bForw, null);
			Assert.Same(rel.pers["I1"], ped.person);
			TestTree.call(ped, "button_Click", ped.bBack, null);
			Assert.Null(ped.person);
			Assert.True(ped.bForw.Enabled);
			rel.delete(rel.pers["I1"]);
			TestTree.call(ped, "button_Click", ped.bForw, null);
			Assert.False(ped.bForw.Enabled);
		}

		// The members list of a family stays through the family's removal and later changes.
		[Fact]
		public void MembersListOutlivesItsFamily() {
			Relatives rel = tree();
			rel.persList.show(null, rel.fams["F2"]);
			Assert.Equal(4, rel.persList.lstPers.Items.Count);
			foreach (string id in new[] { "I5", "I6", "I7", "I4" }) rel.delete(rel.pers[id]);
			Assert.False(rel.fams.ContainsKey("F2")); // Carl was left alone in it
			Assert.Null(rel.persList.famId);
		}

		// "Place above children" puts the box centred 60 above the top of its children; "Place
		// below parents" centred 60 below the lowest parent. Each is a change of the tree, whose
		// size is taken anew (Eva was the rightmost box).
		[Fact]
		public void PlaceAboveChildrenAndBelowParents() {
			Relatives rel = tree();
			Person eva = rel.pers["I5"], fred = rel.pers["I6"], greta = rel.pers["I7"];
			popup(rel, "mPopToChilds", "I5");
			Assert.Equal((fred.x0 + greta.x1) / 2, eva.xC);
			Assert.Equal(fred.y0 - 60, eva.y1);
			Assert.True(rel.treeChgd);
			Assert.Equal(rel.pers.Values.Max(p => p.x1), rel.tc.xMax);
			rel.treeChgd = false;
			popup(rel, "mPopToParents", "I6");
			Person carl = rel.pers["I3"];
			Assert.Equal((carl.x0 + eva.x1) / 2, fred.xC);
			Assert.Equal(Math.Max(carl.y1, eva.y1) + 60, fred.y0);
			Assert.True(rel.treeChgd);
		}

		// Tools > Templates opens one template tree (a second click brings it up again), whose every
		// kind of template (value type and reference) can be shown.
		[Fact]
		public void TemplateViewShowsEveryKind() {
			Relatives rel = tree();
			menu(rel, "menuToolsClicked", "miTemplView");
			menu(rel, "menuToolsClicked", "miTemplView");
			TemplTreeView tv = rel.OwnedForms.OfType<TemplTreeView>().Single();
			TreeView tview = (TreeView) get(tv, "treeView");
			var kinds = new HashSet<string>();
			foreach (var kv in (Dictionary<TreeNode, RecTemplate>) get(tv, "templs")) {
				if (!kinds.Add(kv.Value.type + " " + kv.Value.rfr)) continue;
				TestTree.call(tv, "treeView_AfterSelect", tview, new TreeViewEventArgs(kv.Key));
				Assert.Equal(kv.Value.def, ((Label) get(tv, "lbDef")).Text);
			}
		}

		// Check tree lists the families that share both spouses, and the families with one or no
		// parent that have the same children in any order.
		[Fact]
		public void CheckTreeFindsDuplicates() {
			Relatives rel = tree();
			family(rel, "F3", "I1", "I2");
			person(rel, "I8", "Hanna /Lake/", 500, 100);
			person(rel, "I9", "Ivo /Lake/", 450, 300); person(rel, "I10", "Jan /Lake/", 550, 300);
			family(rel, "F4", null, "I8", "I9", "I10");
			family(rel, "F5", null, "I8", "I10", "I9");
			CheckTree ct = new CheckTree(rel);
			TestTree.call(ct, "bStart_Click", null, null);
			Assert.Equal(new[] { "F1", "F3" }, ((List<Family>) get(rel.famList, "list")).Select(f => f.id).OrderBy(i => i));
			((RadioButton) get(ct, "rbDuplChilds")).Checked = true;
			TestTree.call(ct, "bStart_Click", null, null);
			Assert.Equal(new[] { "F4", "F5" }, ((List<Family>) get(rel.famList, "list")).Select(f => f.id).OrderBy(i => i));
		}
	}
}
