using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Xunit;

namespace TelnoRia.Tests {
	public class GedcomTests {
		// File › Export › GEDCOM in ANSEL, then the import's own reader.
		[Fact]
		public void ExportedTreeImportsBack() {
			Relatives rel = TestTree.Main();
			rel.head = new Header(true);
			string[] names = { "José /Müller/", "Zoë /Łęcka/", "Ǖlő /Müller/" };
			for (int i = 0; i < 3; i++) {
				Person p = new Person("I" + (i + 1), 100 + 80 * i, 100 + 100 * i);
				p.add("NAME", null, names[i]);
				p.add(i < 2 ? "FAMS" : "FAMC", "F1", null);
				rel.pers.Add(p.id, p);
			}
			// a note long enough to be split into CONC lines
			string note = string.Concat(Enumerable.Repeat("Écrit à Łódź. ", 30)).Trim();
			rel.pers["I1"].add("NOTE", null, note);
			Family f = new Family("F1");
			f.add("HUSB", "I1", null);
			f.add("WIFE", "I2", null);
			f.add("CHIL", "I3", null);
			rel.fams.Add("F1", f);
			ExpGedDialog d = (ExpGedDialog) FormatterServices.GetUninitializedObject(typeof(ExpGedDialog));
			TestTree.set(d, "rel", rel);
			string fn = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ged");
			try {
				Assert.True((bool) TestTree.call(d, "writeGedcom", fn, null, "ANSEL"));
				GedcomReader rgr = new GedcomReader(rel, fn, "ANSEL", false, false, false, false, null);
				Assert.Null(rgr.error);
				Assert.Equal(names, new[] { "I1", "I2", "I3" }.Select(id => rgr.pers[id].getVal("NAME")));
				Assert.Equal(note, rgr.pers["I1"].getVal("NOTE"));
				Assert.Equal(new[] { "I1", "I2", "I3" }, rgr.fams["F1"].recs.Select(r => r.rfr));
			} finally {
				File.Delete(fn);
			}
		}

		// File › Import of text written as a file, read in enc, with "Remove empty elements" as
		// given.
		static GedcomReader import(string text, string enc, bool remEmpty) {
			string fn = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ged");
			File.WriteAllText(fn, text);
			try {
				return new GedcomReader(TestTree.Main(), fn, enc, false, false, false, remEmpty, null);
			} finally {
				File.Delete(fn);
			}
		}

		// An ANSEL file whose last line, a CONC continuation, has no line break after it.
		[Fact]
		public void AnselLastLineWithoutLineBreakIsRead() {
			GedcomReader rgr = import("0 HEAD\r\n1 CHAR ANSEL\r\n0 @I1@ INDI\r\n1 NAME Anna /Berg/\r\n1 NOTE First part\r\n2 CONC  and the end", "ANSEL", false);
			Assert.Null(rgr.error);
			Assert.Equal("First part and the end", rgr.pers["I1"].getVal("NOTE"));
		}

		// "Remove empty elements": a birth with a value and two empty lines under it keeps its
		// value and loses the lines.
		[Fact]
		public void EmptyLinesUnderAValueAreRemoved() {
			GedcomReader rgr = import("0 HEAD\n1 CHAR UTF-8\n0 @I1@ INDI\n1 NAME Karin /Berg/\n1 BIRT Y\n2 DATE\n2 PLAC\n0 TRLR\n", "UTF-8", true);
			Assert.Null(rgr.error);
			Record b = rgr.pers["I1"].get("BIRT");
			Assert.Equal("Y", b.val);
			Assert.Null(b.recs);
		}
	}
}
