using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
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

		// act runs inside the modal loop of the dialog that is opened next, at a timer's first tick.
		static Timer whenShown(Action act) {
			Timer t = new Timer { Interval = 100 };
			t.Tick += (o, e) => { t.Stop(); t.Dispose(); act(); };
			t.Start();
			return t;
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
			// A child edited to another person and then cancelled stays the child.
			person(rel, "Paul /Green/", "M", 400, 300);
			red.begin(rel.fams["F1"].Copy(), false, false);
			Edit16 e = new Edit16(rel, red);
			e.par = red.rec0;
			e.set();
			TestTree.call(e, "getChildEdit");
			e.lstChilds.SelectedIndex = 0;
			whenShown(() => {
				e.chEdit.chCs.SelectedIndex = Array.FindIndex(e.toChoose, c => c.id == "P4");
				TestTree.call(e.chEdit, "btn_Click", e.chEdit.bCanc, null);
			});
			TestTree.call(e, "btn_Click", e.bEdit, null);
			Assert.Equal("P3", e.newChilds[0].rfr);
			Assert.Equal(new[] { "F1" }, red.clones.Keys);
		}

		// The spouses-or-siblings box grows with a message that wraps: its buttons stay below it.
		[Fact]
		public void QuestionBoxFitsALongMessage() {
			Relatives rel = TestTree.Main();
			string mess = string.Join(" ", Enumerable.Repeat(X.SiblOrHW, 6));
			Rectangle text = Rectangle.Empty, button = Rectangle.Empty, client = Rectangle.Empty;
			whenShown(() => {
				MessBox b = Application.OpenForms.OfType<MessBox>().Single();
				text = b.Controls.OfType<Label>().First().Bounds;
				button = ((Button) TestTree.get(b, "b2")).Bounds;
				client = b.ClientRectangle;
				((Button) TestTree.get(b, "b2")).PerformClick();
			});
			Assert.Equal(X.Sibls, new MessBox(rel, X.HusbAndWife, X.Sibls, mess, X.NewFamFromSel).result);
			Assert.True(text.Bottom <= button.Top, text + " over " + button);
			Assert.True(button.Bottom <= client.Bottom, button + " out of " + client);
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

		// The date panel offers all thirteen months of the Hebrew and French calendars, and the
		// Gregorian months when it has no calendar box.
		[Fact]
		public void DatePanelHasEveryMonth() {
			DateEdit d = new DateEdit(true, true);
			d.Date = "@#DHEBREW@ 3 ELL 5700";
			Assert.Equal("@#DHEBREW@ 3 ELL 5700", d.Date);
			d.chCal.SelectedIndex = 3;
			Assert.Equal("COMP", d.chMonth.SelectedItem);
			d.chCal.SelectedIndex = 0;
			Assert.Null(d.Date);
			DateEdit g = new DateEdit(false, false);
			g.Date = "5 MAR 1900";
			Assert.Equal("5 MAR 1900", g.Date);
		}

		// A date range without BET, BEF or AFT is refused with an error; the dialog stays open and
		// the field keeps its date.
		[Fact]
		public void DateRangeNeedsItsKind() {
			Relatives rel = TestTree.Main();
			Edit9 ed = new Edit9(rel, rel.recEdit);
			TextBox tf = new TextBox { Text = "12 MAR 1900" };
			string error = null;
			bool open = false;
			Timer box = null;
			whenShown(() => {
				DateAdvanced da = Application.OpenForms.OfType<DateAdvanced>().Single();
				da.cb83.Checked = true;
				da.de84.Date = "1850";
				box = whenShown(() => {
					Form mb = Application.OpenForms.Cast<Form>().Last();
					error = mb.Text;
					mb.Close();
				});
				TestTree.call(da, "btn_Click", da.bOk, null);
				open = da.Visible;
				da.Close();
			});
			new DateAdvanced(rel, ed, tf);
			box.Dispose(); // not fired when no error box opened
			Assert.Equal(X.Error, error);
			Assert.True(open);
			Assert.Equal("12 MAR 1900", tf.Text);
		}

		// A role that is empty or only "(" opens as an empty free text.
		[Fact]
		public void EmptyRoleOpens() {
			Relatives rel = TestTree.Main();
			Person p = person(rel, "John /Smith/", "M", 100, 100);
			Record role = p.add("SOUR", "S1", null).add("EVEN", null, "BIRT").add("ROLE", null, "(");
			Edit12 e = new Edit12(rel, rel.recEdit);
			e.rec = role;
			Assert.True(e.set());
			Assert.Equal("", e.tf.Text);
			Assert.True(e.cb2.Checked);
			role.val = null;
			Assert.True(e.set());
			Assert.Equal("", e.tf.Text);
		}

		// The colour typed in is the one saved, whether or not the dialog has been painted since.
		[Fact]
		public void TypedColourIsSaved() {
			Relatives rel = TestTree.Main();
			Person p = person(rel, "John /Smith/", "M", 100, 100);
			Edit17 e = new Edit17(rel, rel.recEdit);
			e.par = p;
			e.rt = p.tmpl.get("_BG");
			e.clear();
			e.tfR.Text = "0";
			e.tfG.Text = "128";
			e.tfB.Text = "255";
			Assert.True(e.edit());
			Assert.Equal("0080FF", p.getVal("_BG"));
			Assert.Equal(0x0080FF, p.bg);
		}
	}
}
