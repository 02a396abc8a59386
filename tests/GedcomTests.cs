using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace TelnoRia.Tests {
	public class GedcomTests {
		const string NAME = "1 NAME José Ǖlő /Müller-Łęcki/";

		static string Temp() {
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ged");
		}

		[Fact]
		public void AnselWrittenIsReadBack() {
			string f = Temp();
			try {
				using (LineWriter w = new AnselWriter(f)) {
					w.Write(NAME);
					w.NewLine();
					// a decomposed letter: the mark follows the base in Unicode
					w.Write("1 NAME Rene\u0301");
					w.NewLine();
				}
				byte[] b = File.ReadAllBytes(f);
				string s = Encoding.GetEncoding("ISO-8859-1").GetString(b);
				// ANSEL puts the marks before the base letter: é is E2 'e', Ǖ (U, diaeresis, macron) E5 E8 'U'
				Assert.Contains("Jos\u00E2e", s);
				Assert.Contains("\u00E5\u00E8U", s);
				Assert.Contains("/M\u00E8uller-\u00A1\u00F1ecki/", s);
				using (LineReader r = new AnselReader(f, null)) {
					Assert.Equal(NAME, r.ReadLine());
					Assert.Equal("1 NAME René", r.ReadLine());
					Assert.Null(r.ReadLine());
				}
			} finally {
				File.Delete(f);
			}
		}

		[Fact]
		public void EachOfferedCharsetIsReadBack() {
			string[] ids = U.GET_CHARSETS(false, true)[1];
			Assert.Contains("ANSEL", ids);
			foreach (string id in ids.Where(c => c != "ANSEL")) {
				string f = Temp();
				try {
					string name = id == "windows-1251" ? "1 NAME Пётр /Иванов/" : "1 NAME Jérôme /Dübois/";
					using (LineWriter w = new EncLineWriter(f, Encoding.GetEncoding(id))) {
						w.Write(name);
						w.NewLine();
					}
					using (LineReader r = new EncLineReader(f, Encoding.GetEncoding(id))) {
						Assert.Equal(name, r.ReadLine());
						Assert.Null(r.ReadLine());
					}
				} finally {
					File.Delete(f);
				}
			}
		}

		// Export as ExpGedDialog.writeGedcom does it, then the import's own reader, on a main window
		// whose Relatives constructor is skipped (it looks for lang/ beside the test host).
		[Fact]
		public void ExportedTreeImportsBack() {
			RecTemplate.clear();
			Relatives.fillStdTemplsBin(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang", "en"));
			Relatives rel = (Relatives) FormatterServices.GetUninitializedObject(typeof(Relatives));
			typeof(Form).GetConstructor(Type.EmptyTypes).Invoke(rel, null);
			rel.tc = new TreeCanvas(rel);
			string[] names = { "José /Müller/", "Zoë /Łęcka/", "Ǖlő /Müller/" };
			Person[] ps = new Person[3];
			for (int i = 0; i < 3; i++) {
				ps[i] = new Person("I" + (i + 1), 100 + 80 * i, 100 + 100 * i);
				ps[i].add("NAME", null, names[i]);
				ps[i].add(i < 2 ? "FAMS" : "FAMC", "F1", null);
			}
			// a note long enough to be split into CONC lines
			ps[0].add("NOTE", null, string.Concat(Enumerable.Repeat("Écrit à Łódź. ", 30)).Trim());
			Family f = new Family("F1");
			f.add("HUSB", "I1", null);
			f.add("WIFE", "I2", null);
			f.add("CHIL", "I3", null);
			string fn = Temp();
			try {
				using (LineWriter w = new AnselWriter(fn)) {
					new Header(true).getGedcomHeader(null, "ANSEL").printGedcom55(w);
					foreach (Person p in ps) {
						p.downdate();
						p.printGedcom55(w);
					}
					f.printGedcom55(w);
					w.Write("0 TRLR");
				}
				GedcomReader rgr = new GedcomReader(rel, fn, "ANSEL", false, false, false, false, null);
				Assert.Null(rgr.error);
				Assert.Equal(names, rgr.pers.Values.Select(p => p.getVal("NAME")));
				Assert.Equal(ps[0].getVal("NOTE"), rgr.pers["I1"].getVal("NOTE"));
				Assert.Equal(new[] { "I1", "I2", "I3" }, rgr.fams["F1"].recs.Select(r => r.rfr));
			} finally {
				File.Delete(fn);
			}
		}
	}
}
