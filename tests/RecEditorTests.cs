using TelnoRia.Properties;
using Xunit;

namespace TelnoRia.Tests {
	// The record editor's work without its modal window: begin() is what show() does before
	// ShowDialog, the changes are made as its dialogs make them, and apply() is its OK.
	public class RecEditorTests {
		// check() first: apply() shows a broken rule in a message box, which would block.
		static void apply(RecEditor red) {
			Assert.Null(red.check());
			Assert.True(red.apply());
		}

		static Person person(Relatives rel, string name, string sex, int x, int y) {
			RecEditor red = rel.recEdit;
			red.begin(new Person(rel.getNewId("P"), x, y), true, false);
			red.rec0.add("NAME", null, name);
			red.rec0.add("SEX", null, sex);
			apply(red);
			return rel.pers[red.rec0.id];
		}

		[Fact]
		public void NewPersonIsPlacedAtThePointAndUndone() {
			Relatives rel = TestTree.Main();
			RecEditor red = rel.recEdit;
			red.begin(new Person(rel.getNewId("P"), 300, 200), true, false);
			Assert.Equal(X.RecIsEmpty, red.check());
			red.rec0.add("NAME", null, "John /Smith/");
			red.rec0.add("BIRT", null, null).add("DATE", null, "12 MAR 1900");
			apply(red);
			Person p = rel.pers["P1"];
			Assert.Equal(300, p.xC);
			Assert.Equal(200, p.y0);
			Assert.True(p.x1 > p.x0);
			Assert.Equal("Smith", p.fam);
			Assert.Contains("1900", p.dates);
			rel.undoredo.undo();
			Assert.Empty(rel.pers);
			rel.undoredo.redo();
			Assert.Equal("John", rel.pers["P1"].name);
		}

		[Fact]
		public void ChangedPersonReplacesTheOriginalUntilUndo() {
			Relatives rel = TestTree.Main();
			Person p = person(rel, "John /Smith/", "M", 100, 100);
			RecEditor red = rel.recEdit;
			red.begin(p.Copy(), false, false);
			red.rec0.get("NAME").val = "Jonathan /Smith/";
			apply(red);
			Assert.Equal("Jonathan", rel.pers["P1"].name);
			Assert.Equal("John", p.name); // the original is kept for undo
			rel.undoredo.undo();
			Assert.Same(p, rel.pers["P1"]);
			rel.undoredo.redo();
			Assert.Equal("Jonathan", rel.pers["P1"].name);
		}

		// The page of a link: its fields and buttons follow the window's width.
		[Fact]
		public void LinkPageFieldsFollowTheWidth() {
			Relatives rel = TestTree.Main();
			Edit22 page = new Edit22(rel, rel.recEdit);
			int right = page.bBrowse.Right, width = page.tfURL.Width;
			page.Width += 100;
			Assert.Equal(right + 100, page.bBrowse.Right);
			Assert.Equal(width + 100, page.tfURL.Width);
		}

		// The change stamp of Settings: the date only (1), the date and time (2).
		[Fact]
		public void ChangeStampFollowsTheSetting() {
			Relatives rel = TestTree.Main();
			try {
				U.CHAN_STAMP = 1;
				Person p = person(rel, "John /Smith/", "M", 100, 100);
				Assert.Equal(U.GET_DATE(), p.get("CHAN", "DATE").val);
				Assert.Null(p.get("CHAN", "DATE", "TIME"));
				U.CHAN_STAMP = 2;
				Assert.NotNull(person(rel, "Ann /Smith/", "F", 200, 100).get("CHAN", "DATE", "TIME"));
			} finally {
				U.CHAN_STAMP = 0;
			}
		}

		[Fact]
		public void FamilyFromSelectionGetsTheSelected() {
			Relatives rel = TestTree.Main();
			person(rel, "John /Smith/", "M", 100, 100);
			person(rel, "Mary /Brown/", "F", 300, 100);
			person(rel, "Peter /Smith/", "M", 200, 300);
			rel.tc.sel.AddRange(rel.pers.Values);
			RecEditor red = rel.recEdit;
			red.begin(new Family(rel.getNewId("F")), true, true);
			Assert.True(red.fillFromSel());
			apply(red);
			Family f = rel.fams["F1"];
			Assert.Equal(new[] { "P1", "P2", "P3" }, new[] { f.getRef("HUSB"), f.getRef("WIFE"), f.getRef("CHIL") });
			Assert.Equal("F1", rel.pers["P2"].getRef("FAMS"));
			Assert.Equal("F1", rel.pers["P3"].getRef("FAMC"));
			rel.undoredo.undo();
			Assert.Empty(rel.fams);
			Assert.Null(rel.pers["P3"].get("FAMC"));
			rel.undoredo.redo();
			Assert.Equal("F1", rel.pers["P1"].getRef("FAMS"));
		}

		[Fact]
		public void HeaderAndSharedRecordsAreStored() {
			Relatives rel = TestTree.Main();
			rel.head = new Header(true);
			Header h0 = rel.head;
			RecEditor red = rel.recEdit;
			red.begin(rel.head.Copy(), false, false);
			red.rec0.add("COPR", null, "J. Smith");
			apply(red);
			Assert.Equal("J. Smith", rel.head.getVal("COPR"));
			red.begin(new Record(null, rel.getNewId("NOTE"), "NOTE"), true, false);
			red.rec0.add("CHAN", null, null).add("DATE", null, "1 JAN 2000");
			Assert.Equal(X.RecMustHave, red.check());
			red.rec0.val = "From Kent";
			apply(red);
			Assert.Equal("From Kent", rel.records["NOTE1"].val);
			rel.undoredo.undo();
			Assert.Empty(rel.records);
			rel.undoredo.undo();
			Assert.Same(h0, rel.head);
		}

		[Fact]
		public void RulesOfPersonsAndFamilies() {
			Relatives rel = TestTree.Main();
			person(rel, "John /Smith/", "M", 100, 100);
			person(rel, "Paul /Smith/", "M", 100, 300);
			RecEditor red = rel.recEdit;
			red.begin(new Person(rel.getNewId("P"), 0, 0), true, false);
			red.rec0.add("NOTE", null, "no name");
			Assert.Equal(X.PerMustHave, red.check());
			red.begin(new Family(rel.getNewId("F")), true, false);
			red.rec0.add("HUSB", "P1", null);
			Assert.Equal(X.FamMustHave, red.check());
			red.rec0.add("HUSB", "P2", null);
			Assert.Equal(X.NmrOfHusbCantBe, red.check());
			// From the selection the upper one becomes the husband, the lower one the child.
			rel.tc.sel.AddRange(rel.pers.Values);
			red.begin(new Family(rel.getNewId("F")), true, true);
			Assert.True(red.fillFromSel());
			apply(red);
			// A husband alone in his family may become a woman, and so its wife; not of unknown sex.
			red.begin(rel.pers["P1"].Copy(), false, false);
			Assert.False(red.canChngSex(red, red.rec0, "U"));
			Assert.True(red.canChngSex(red, red.rec0, "F")); // else a message box
			red.scPSex.rbF.Checked = true;
			Assert.Equal("F", red.rec0.getVal("SEX"));
			Assert.Equal("P1", red.clones["F1"].getRef("WIFE"));
			// Nobody gets a second family of parents.
			red.begin(rel.pers["P2"].Copy(), false, false);
			red.rec0.add("FAMC", "F9", null);
			Assert.Equal(X.NmrOfParsCantBe, red.check());
		}
	}
}
