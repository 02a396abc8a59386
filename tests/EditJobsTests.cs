using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static TelnoRia.Tests.TestTree;

namespace TelnoRia.Tests {
	// The Edit menu's jobs and the mouse on the canvas, on a small tree, through the handlers the
	// menus and the canvas call.
	public class EditJobsTests {
		internal static Person person(Relatives rel, string id, string name, int x, int y) {
			Person p = new Person(id, x, y);
			p.add("NAME", null, name);
			p.update(1);
			p.x0 = x - 30; p.x1 = x + 30; p.y1 = y + 40;
			rel.pers.Add(id, p);
			return p;
		}

		// Erik and Maria with children Karl and Anna in F1.
		static Relatives tree() {
			Relatives rel = TestTree.Main();
			rel.head = new Header(true);
			Person e = person(rel, "I1", "Erik /Lund/", 100, 100), m = person(rel, "I2", "Maria /Holm/", 200, 100);
			Person k = person(rel, "I3", "Karl /Lund/", 100, 300), a = person(rel, "I4", "Anna /Lund/", 200, 300);
			Family f = new Family("F1");
			f.add("HUSB", "I1", null); f.add("WIFE", "I2", null);
			f.add("CHIL", "I3", null); f.add("CHIL", "I4", null);
			rel.fams.Add("F1", f);
			e.add("FAMS", "F1", null); m.add("FAMS", "F1", null);
			k.add("FAMC", "F1", null); a.add("FAMC", "F1", null);
			return rel;
		}

		internal static void menu(Relatives rel, string handler, string item) {
			TestTree.call(rel, handler, get(rel, item), null);
		}

		static void mouse(TreeCanvas tc, string what, int x, int y) {
			TestTree.call(tc, what, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
		}

		// A move by key, an alignment and a deletion are undone one by one and redone.
		[Fact]
		public void MoveAlignDeleteUndoAndRedo() {
			Relatives rel = tree();
			Person k = rel.pers["I3"], a = rel.pers["I4"];
			rel.tc.sel.Add(a);
			rel.tc.DownKey((int) Keys.Down);
			Assert.Equal(310, a.y0);
			rel.tc.sel.Add(k);
			rel.tc.hitP = k;
			menu(rel, "menuViewClicked", "miAlignHor");
			Assert.Equal(300, a.y0);
			rel.tc.sel.Remove(k);
			rel.deleteSel(false);
			Assert.False(rel.pers.ContainsKey("I4"));
			Assert.Single(rel.fams["F1"].getAll("CHIL"));
			menu(rel, "menuEditClicked", "miUnDo");
			Assert.Equal(2, rel.fams["F1"].getAll("CHIL").Length);
			Assert.Equal("F1", rel.pers["I4"].getRef("FAMC"));
			menu(rel, "menuEditClicked", "miUnDo");
			Assert.Equal(310, rel.pers["I4"].y0);
			menu(rel, "menuEditClicked", "miUnDo");
			Assert.Equal(300, rel.pers["I4"].y0);
			Assert.False(rel.miUnDo.Enabled);
			for (int i = 0; i < 3; i++) menu(rel, "menuEditClicked", "miReDo");
			Assert.False(rel.pers.ContainsKey("I4"));
			Assert.False(rel.miReDo.Enabled);
		}

		// Redo waits while another action is still being collected, as undo does: that action is
		// neither mixed into the redone step nor lost.
		[Fact]
		public void RedoWaitsForAPendingAction() {
			Relatives rel = tree();
			Person k = rel.pers["I3"], a = rel.pers["I4"];
			rel.tc.sel.Add(a);
			rel.tc.DownKey((int) Keys.Down);
			menu(rel, "menuEditClicked", "miUnDo");
			rel.undoredo.add(0, k.copyPos());
			k.y0 += 10; k.y1 += 10;
			menu(rel, "menuEditClicked", "miReDo");
			Assert.Equal(300, a.y0);
			rel.undoredo.complete();
			menu(rel, "menuEditClicked", "miUnDo");
			Assert.Equal(new[] { 300, 300 }, new[] { k.y0, a.y0 });
		}

		// A copied couple pastes as a new couple with its own family; undo takes the pasted
		// records away and redo brings them back joined as pasted.
		[Fact]
		public void CopiedSelectionPastesAndUndoes() {
			Relatives rel = tree();
			rel.tc.sel.AddRange(new[] { rel.pers["I1"], rel.pers["I2"] });
			menu(rel, "menuEditClicked", "miCopy");
			rel.paste(500, 100);
			Assert.Equal(6, rel.pers.Count);
			Person e = rel.pers.Values.Last(p => p.name == "Erik");
			Family f = rel.fams[e.getRef("FAMS")];
			Assert.Equal(e.id, f.getRef("HUSB"));
			Assert.Null(f.get("CHIL"));
			rel.undoredo.undo();
			Assert.Equal(4, rel.pers.Count);
			Assert.Single(rel.fams);
			rel.undoredo.redo();
			e = rel.pers[e.id];
			Assert.Equal(e.id, rel.fams[e.getRef("FAMS")].getRef("HUSB"));
		}

		// Copy of Erik alone leaves his family out; the copied note's links to that family and to
		// Maria go with it, and its link to Erik gets his copy's id.
		[Fact]
		public void CopiedNoteLinksFollowTheCopiedPersons() {
			Relatives rel = tree();
			Record n = new Record(null, "N1", "NOTE", null, "About the Lund family");
			n.add("_FAM", "F1", null);
			n.add("_PER", "I2", null);
			n.add("_PER", "I1", null);
			rel.records.Add("N1", n);
			rel.pers["I1"].add("NOTE", "N1", null);
			ThreeOne d = new FullSelection(rel, rel.pers["I1"]).getData();
			Assert.Empty(d.families);
			Assert.Equal(new[] { "P1" }, d.persons.Keys);
			Assert.Equal(new[] { "_PER P1" }, d.records["N1"].recs.Select(r => r.tag + " " + r.rfr));
		}

		// The tree pop-up's Cut takes one person out of the tree and Paste puts it back at the
		// clicked point as a new person without the family links.
		[Fact]
		public void PopUpCutAndPasteOnePerson() {
			Relatives rel = tree();
			rel.tc.hitP = rel.pers["I4"];
			menu(rel, "menuPopUp_Click", "mPopCut");
			Assert.False(rel.pers.ContainsKey("I4"));
			rel.xPop = 400; rel.yPop = 50;
			menu(rel, "menuPopUp_Click", "mPopPaste");
			Person a = rel.pers.Values.Single(p => p.name == "Anna");
			Assert.Equal(new[] { 400, 50 }, new[] { a.x0, a.y0 });
			Assert.Null(a.get("FAMC"));
		}

		// Each "where" of the search dialog looks in its own field, for persons and for families.
		[Fact]
		public void SearchLooksInEachField() {
			Relatives rel = tree();
			Person e = rel.pers["I1"];
			e.add("BIRT", null, null).add("PLAC", null, "Uppsala");
			e.add("NOTE", null, "Farmer");
			e.add("OBJE", null, null).add("FILE", null, "photo.png");
			rel.pers["I2"].add("DEAT", null, null).add("DATE", null, "1970");
			rel.pers["I3"].add("OCCU", null, "Carpenter");
			Family f = rel.fams["F1"];
			f.add("NOTE", null, "Married in church");
			f.add("OBJE", null, null).add("FILE", null, "wedding.png");
			f.add("MARR", null, null).add("DATE", null, "1928");
			SearchDlg dlg = new SearchDlg(rel);
			string[] per = { "ERIK", "Erik", "holm", "Maria", "upp*la", "Erik", "1970", "Maria", "farm", "Erik",
				"photo", "Erik", "carp?nter", "Karl" };
			for (int i = 0; i < per.Length; i += 2) {
				dlg.tfS1.Text = per[i];
				dlg.chS1.SelectedIndex = i / 2 + 1;
				TestTree.call(dlg, "button_Click", dlg.bSearch, null);
				Assert.Equal(new[] { per[i + 1] }, ((List<Person>) get(rel.persList, "list")).Select(p => p.name));
			}
			dlg.cbFam.Checked = true;
			string[] fam = { "church", "wedding", "1928", "lund" };
			for (int i = 0; i < fam.Length; i++) {
				dlg.tfS1.Text = fam[i];
				dlg.chS1.SelectedIndex = i % 3 + 1;
				TestTree.call(dlg, "button_Click", dlg.bSearch, null);
				Assert.Equal(i < 3 ? new[] { f } : new Family[0], (List<Family>) get(rel.famList, "list"));
			}
			dlg.Close();
		}

		// Return in the menu bar's search box lists the persons in whom every word is found.
		[Fact]
		public void QuickSearchFindsAllWords() {
			Relatives rel = tree();
			rel.pers["I3"].add("BIRT", null, null).add("PLAC", null, "Malmo");
			QuickSearch qs = new QuickSearch(rel);
			qs.Text = "lund malm*";
			TestTree.call(qs, "OnKeyDown", new KeyEventArgs(Keys.Return));
			Assert.Equal(new[] { "Karl" }, ((List<Person>) get(rel.persList, "list")).Select(p => p.name));
		}

		// Dragging a selected box moves the whole selection in one undo step; dragging the empty
		// canvas moves the view only.
		[Fact]
		public void DraggedSelectionMovesTogetherAndUndoes() {
			Relatives rel = tree();
			TreeCanvas tc = rel.tc;
			tc.reset();
			tc.saveView();
			tc.sel.AddRange(new[] { rel.pers["I3"], rel.pers["I4"] });
			mouse(tc, "OnMouseDown", 200, 320);
			mouse(tc, "OnMouseMove", 250, 340);
			mouse(tc, "OnMouseUp", 250, 340);
			Assert.Equal(new[] { 150, 320, 250, 320 }, new[] { tc.sel[0].xC, tc.sel[0].y0, tc.sel[1].xC, tc.sel[1].y0 });
			rel.undoredo.undo();
			Assert.Equal(new[] { 100, 300, 200, 300 }, new[] { tc.sel[0].xC, tc.sel[0].y0, tc.sel[1].xC, tc.sel[1].y0 });
			mouse(tc, "OnMouseDown", 400, 400);
			mouse(tc, "OnMouseMove", 380, 390);
			mouse(tc, "OnMouseUp", 380, 390);
			Assert.Equal(new[] { 20f, 10f }, new[] { tc.sX, tc.sY });
			Assert.Equal(100, rel.pers["I3"].xC);
		}

		// A rubber band selects the boxes lying wholly inside it and unselects those already
		// selected; Deselect clears the selection.
		[Fact]
		public void RubberBandSelectsAndDeselectClears() {
			Relatives rel = tree();
			TreeCanvas tc = rel.tc;
			tc.sel.Add(rel.pers["I2"]);
			TestTree.set(tc, "select", true);
			TestTree.set(tc, "firstX", 60);
			TestTree.set(tc, "firstY", 90);
			mouse(tc, "OnMouseUp", 240, 200);
			Assert.Equal(new[] { "I1" }, tc.sel.Select(p => p.id));
			Assert.True(rel.miCopy.Enabled);
			menu(rel, "menuEditClicked", "miDeselect");
			Assert.Empty(tc.sel);
			Assert.False(rel.miCopy.Enabled);
		}
	}
}
