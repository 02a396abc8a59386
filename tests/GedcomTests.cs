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
	}
}
