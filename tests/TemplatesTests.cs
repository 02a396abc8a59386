using System.IO;
using System.Linq;
using Xunit;

namespace TelnoRia.Tests {
	// The template files that the build makes from lang-src/en/templates.txt, read by the program's own reader.
	public class TemplatesTests {
		static void load() {
			RecTemplate.clear();
			Relatives.fillStdTemplsBin(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "lang", "en"));
		}

		static RecTemplate at(string path) {
			string[] t = path.Split('.');
			RecTemplate rt = Relatives.stdtempls[t[0]];
			foreach (string s in t.Skip(1)) rt = rt.get(s);
			return rt;
		}

		[Fact]
		public void FilesGiveTheTemplatesTheEditorsRestOn() {
			load();
			Assert.Equal(new[] { "FAM", "HEAD", "INDI", "NOTE", "OBJE", "REPO", "SOUR", "SUBM", "SUBN" }, Relatives.stdtempls.Keys.OrderBy(k => k));
			// path, type, edit
			foreach (var (p, type, edit) in new[] { ("INDI.BIRT", 13, 0), ("INDI.BIRT.DATE", 9, 1), ("INDI.DEAT.DATE", 9, 2),
					("FAM.MARR", 21, 0), ("FAM.MARR.DATE", 9, 0), ("INDI.SEX", 5, 1), ("INDI.FAMS", 19, 1), ("INDI.FAMC", 19, 2),
					("FAM.HUSB", 15, 1), ("FAM.WIFE", 15, 2), ("FAM.CHIL", 15, 3), ("INDI.OBJE", 22, 0), ("INDI.OBJE.FILE", 1, 3),
					("INDI.NCHI", 4, 0), ("HEAD._BG", 17, 2), ("INDI._FG", 17, 3), ("INDI._BG", 17, 4), ("FAM._FG", 17, 5),
					("HEAD._MDIR", 18, 0), ("HEAD.SCHEMA", -2, 0), ("INDI._X", -2, 0), ("SOUR.DATA.EVEN", 10, 0), ("NOTE", 2, 0) }) {
				Assert.True(at(p) != null, p);
				Assert.Equal((p, type, edit), (p, at(p).type, at(p).edit));
			}
			Assert.Equal(new[] { "M = male", "F = female", "U = undetermined" }, at("INDI.SEX").val);
			Assert.Matches(at("INDI.NCHI").val[0], "12");
			Assert.Equal(int.MaxValue, at("NOTE").len);
		}

		// Every template, built as a record the way an import builds it, gets back that template:
		// no user templates and no "standard tag not in place" warnings.
		[Fact]
		public void EveryTemplateIsValidAndFoundAgainForItsRecord() {
			load();
			int n = 0;
			void walk(Record par, RecTemplate t, string path) {
				n++;
				Assert.InRange(t.type, -2, 22);
				Assert.True(t.rfr == null || Relatives.stdtempls.ContainsKey(t.rfr), t.tag + " ref=" + t.rfr);
				Assert.True(t.tag[0] == '_' || U.TAGS.Contains(t.tag), t.tag + " is not in U.TAGS");
				Assert.NotNull(t.comment);
				Assert.NotNull(t.help);
				Record r = new Record(par, par == null ? "X1" : null, t.tag, t.rfr == null ? null : "X1", null);
				Assert.True(r.tmpl == t, path + " gets another template");
				if (t.rts != null)
					for (int k = 0; k < t.rts.Length; k++) {
						Assert.Equal(k, t.rts[k].pos);
						walk(r, t.rts[k], path + "." + t.rts[k].tag);
					}
			}
			foreach (RecTemplate t in Relatives.stdtempls.Values) walk(null, t, t.tag);
			Assert.False(Relatives.tmplChgd);
			Assert.Null(RecTemplate.Warnings);
			Assert.True(n > 1000);
		}

		// A new tree: the header the program makes and a person as it is saved use standard templates only.
		[Fact]
		public void NewTreeNeedsNoUserTemplates() {
			load();
			Header h = new Header(true).getGedcomHeader(new Record(null, "S1", "SUBM"), "UTF-8");
			h.setFile("tree.rel");
			Person p = new Person("P1", 100, 50);
			p.add("NAME", null, "John /Smith/").add("NSFX", null, "Jr.");
			p.add("SEX", null, "M");
			p.write(new MBinaryWriter(new MemoryStream()));
			Assert.NotNull(p.get("_X"));
			Assert.NotNull(h.get("SOUR").get("CORP").get("ADDR"));
			Assert.False(Relatives.tmplChgd);
			Assert.Null(RecTemplate.Warnings);
		}
	}
}
