using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace TelnoRia.Tests {
	// File menu jobs through the code behind their dialogs (the dialogs only collect choices).
	public class FileJobsTests {
		// Olof + Anna with child Karin; Anna has a shared note and a photo link, Olof cites a source.
		static Relatives Tree() {
			Relatives rel = TestTree.Main();
			rel.head = new Header(true);
			string[][] ps = { new[] { "I1", "Anna /Berg/", "F", "FAMS" }, new[] { "I2", "Olof /Berg/", "M", "FAMS" },
				new[] { "I3", "Karin /Berg/", "F", "FAMC" } };
			for (int i = 0; i < 3; i++) {
				Person p = new Person(ps[i][0], 100 + 80 * i, 100 + 100 * (i / 2));
				p.add("NAME", null, ps[i][1]);
				p.add("SEX", null, ps[i][2]);
				p.add(ps[i][3], "F1", null);
				rel.pers.Add(p.id, p);
			}
			rel.pers["I1"].add("NOTE", "N1", null);
			rel.pers["I1"].add("OBJE", null, null).add("FILE", null, "anna.png");
			rel.pers["I2"].add("SOUR", "S1", null);
			Family f = new Family("F1");
			f.add("HUSB", "I2", null);
			f.add("WIFE", "I1", null);
			f.add("CHIL", "I3", null);
			rel.fams.Add("F1", f);
			rel.records.Add("N1", new Record(null, "N1", "NOTE", null, "Anna was a teacher."));
			Record s = new Record(null, "S1", "SOUR");
			s.add("TITL", null, "Parish book");
			rel.records.Add("S1", s);
			System.Drawing.Graphics g = rel.tc.CreateGraphics();
			foreach (Person p in rel.pers.Values) p.calc(g);
			g.Dispose();
			return rel;
		}

		static string TempDir() {
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		}

		// File › Export › HTML of everything into dir/tree.html, as its Export button leaves it
		// for the writer thread.
		static ExportHtml html(Relatives rel, string dir, bool oneFile) {
			ExportHtml x = (ExportHtml) FormatterServices.GetUninitializedObject(typeof(ExportHtml));
			TestTree.set(x, "rel", rel);
			x.dirName = dir;
			x.fileName = "tree";
			x.encoding = "utf-8";
			x.oneFile = oneFile;
			x.infoAll = true;
			x.mdirs = rel.head.getVals("_MDIR");
			x.progress = new Progress(rel);
			Assert.NotEqual(IntPtr.Zero, x.progress.Handle); // run() waits for it
			return x;
		}

		// Opens the export dialog of job and, from timers in the message loops, does what a user
		// does: types a submitter's name and clicks Export; a save dialog that then comes up is
		// read for the file name it suggests and cancelled, and Export is clicked once more.
		// Returns that name, or what a click threw.
		static object export(Action job) {
			object got = null;
			bool asked = false;
			Timer user = new Timer { Interval = 100 };
			Timer save = new Timer { Interval = 100 };
			user.Tick += (s, e) => {
				user.Stop();
				Form f = Application.OpenForms.Cast<Form>().Single(d => d is ExpGedDialog || d is ExportHtml);
				if (f is ExpGedDialog g && g.tfSubm != null) g.tfSubm.Text = "Anna Berg";
				for (int i = 0; i < 2 && (i == 0 || asked) && !(got is Exception); i++)
					try { TestTree.call(f, "button_Click", TestTree.get(f, "bOk"), null); } catch (Exception x) { got = x.InnerException; }
				f.Close();
			};
			save.Tick += (s, e) => {
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(d => d.Modal && !(d is ExpGedDialog || d is ExportHtml)).ToArray()) {
					got = named(f)?.Text ?? got;
					asked = true;
					f.Close();
				}
			};
			user.Start();
			save.Start();
			try { job(); } finally { user.Dispose(); save.Dispose(); }
			return got;
		}

		static Control named(Control c) {
			if ((c is ComboBox || c is TextBox) && (c.Text.EndsWith(".ged") || c.Text.EndsWith(".html"))) return c;
			return c.Controls.Cast<Control>().Select(named).FirstOrDefault(n => n != null);
		}

		// File › Open with an http:// address: FileLoader.load fetches the file behind its modal
		// progress window, which the download thread closes; openFile reads the copy.
		[Fact]
		public void RelFromWebServerOpens() {
			string dir = TempDir();
			string rf = Path.Combine(dir, "tree.rel");
			Assert.True(Tree().saveFile(rf));
			HttpListener http = TestTree.Serve(path => File.ReadAllBytes(rf));
			try {
				Relatives rel = TestTree.Main();
				Uri url = new Uri(http.Prefixes.Single() + "tree.rel");
				FileInfo copy = new FileLoader(rel).load(url);
				Assert.True(rel.openFile(url.ToString(), copy.FullName, null));
				Assert.Equal(new[] { "I1", "I2", "I3" }, rel.pers.Keys);
				Assert.Equal("tree.rel", rel.fileName);
				Assert.Null(rel.fileExt); // File › Save asks for a local name
			} finally {
				http.Stop();
				Directory.Delete(dir, true);
			}
		}

		// File › Export › GEDCOM, range "Selected": the selected persons, their family and the
		// records they point to, nobody else.
		[Fact]
		public void GedcomOfSelectionHoldsOnlyIt() {
			Relatives rel = Tree();
			rel.tc.sel.Add(rel.pers["I1"]);
			rel.tc.sel.Add(rel.pers["I2"]);
			ExpGedDialog d = (ExpGedDialog) FormatterServices.GetUninitializedObject(typeof(ExpGedDialog));
			TestTree.set(d, "rel", rel);
			string fn = Path.GetTempFileName();
			try {
				Assert.True((bool) TestTree.call(d, "writeGedcomSel", fn, null, "UTF-8"));
				string[] tops = File.ReadAllLines(fn).Where(l => l.StartsWith("0 ")).ToArray();
				Assert.Equal(new[] { "0 @I1@ INDI", "0 @I2@ INDI", "0 @F1@ FAM", "0 @N1@ NOTE Anna was a teacher.",
					"0 @S1@ SOUR", "0 TRLR" }, tops.Skip(1));
				Assert.DoesNotContain("@I3@", File.ReadAllText(fn));
			} finally {
				File.Delete(fn);
			}
		}

		// File › Export › GEDCOM and HTML of a tree imported from a file without an extension
		// suggest its name with theirs, again after the save dialog was cancelled.
		[Fact]
		public void ExportsOfAFileWithoutExtensionSuggestItsName() {
			Relatives rel = Tree();
			rel.fileName = "family";
			Assert.Equal("family.ged", export(() => new ExpGedDialog(rel, null)));
			Assert.Equal("family.html", export(() => new ExportHtml(rel)));
		}

		// File › Export › GEDCOM when the header points to a submitter record that the tree does
		// not hold: the typed name goes out in a submitter record with the header's id.
		[Fact]
		public void GedcomWithMissingSubmitterRecordNamesIt() {
			Relatives rel = Tree();
			rel.head.add("SUBM", "U9", null);
			string fn = Path.GetTempFileName();
			try {
				Assert.Null(export(() => new ExpGedDialog(rel, fn)));
				string[] ged = File.ReadAllLines(fn);
				Assert.Contains("1 SUBM @U9@", ged);
				Assert.Equal("1 NAME Anna Berg", ged[Array.IndexOf(ged, "0 @U9@ SUBM") + 1]);
			} finally {
				File.Delete(fn);
			}
		}

		// File › Export › HTML of a tree whose tag label, media file and name hold markup: the
		// page shows them as text.
		[Fact]
		public void HtmlShowsMarkupInValuesAsText() {
			Relatives rel = Tree();
			Person anna = rel.pers["I1"];
			anna.add("_HOBBY", null, "chess").tmpl.def = "<i>Hobby</i>";
			anna.get("OBJE").get("FILE").val = "<b>anna</b>.png";
			rel.pers["I2"].get("NAME").val = "Olof <Ole> /Berg/";
			rel.pers["I2"].update(1);
			string dir = TempDir();
			ExportHtml x = html(rel, dir, true);
			try {
				x.run();
				string page = File.ReadAllText(Path.Combine(dir, "tree.html"));
				Assert.Contains("&lt;i&gt;Hobby&lt;/i&gt;", page);
				Assert.Contains("&lt;b&gt;anna&lt;/b&gt;.png", page);
				Assert.Contains("Olof &lt;Ole&gt;", page);
				Assert.DoesNotContain("<i>", page);
				Assert.DoesNotContain("<b>anna", page);
				Assert.DoesNotContain("<Ole>", page);
			} finally {
				Directory.Delete(dir, true);
			}
		}

		// File › Export › HTML, many files: a page per person, family and record, holding the
		// note and the link.
		[Fact]
		public void HtmlInManyFilesWritesEveryPage() {
			Relatives rel = Tree();
			string dir = TempDir();
			ExportHtml x = html(rel, dir, false);
			try {
				x.run();
				string main = File.ReadAllText(Path.Combine(dir, "tree.html"));
				Assert.Contains("tree_files/I3.html", main);
				Assert.Contains("Anna was a teacher.", main);
				string[] pages = Directory.GetFiles(Path.Combine(dir, "tree_files")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
				Assert.Equal(new[] { "F1.html", "I1.html", "I2.html", "I3.html", "N1.html", "S1.html", "header.html", "style.css" }, pages);
				string anna = File.ReadAllText(Path.Combine(dir, "tree_files", "I1.html"));
				Assert.Contains("anna.png", anna);
				Assert.Contains("N1.html", anna);
				Assert.Contains("Anna was a teacher.", File.ReadAllText(Path.Combine(dir, "tree_files", "N1.html")));
			} finally {
				Directory.Delete(dir, true);
			}
		}

		// File › Print after a change of printer: the paper source chosen is the page's, and the
		// preview's sheet takes the shape of the paper size chosen.
		[Fact]
		public void NewPrintersSourceAndSizeGoToThePageAndPreview() {
			string trays = PrinterSettings.InstalledPrinters.Cast<string>().FirstOrDefault(n => new PrinterSettings { PrinterName = n }.PaperSources.Count > 1);
			if (trays == null) return; // needs a printer with two paper sources
			Relatives rel = Tree();
			string chosen = null, paged = null;
			float paper = 0, sheet = 0;
			Exception ex = null;
			Timer t = new Timer { Interval = 50 };
			t.Tick += delegate {
				PrintDialog d = Application.OpenForms.OfType<PrintDialog>().FirstOrDefault();
				if (d == null) return;
				t.Stop();
				try {
					d.chPrinter.SelectedItem = trays;
					d.chSrc.SelectedIndex = (d.chSrc.SelectedIndex + 1) % d.chSrc.Items.Count;
					chosen = (string) d.chSrc.SelectedItem;
					paged = d.pageSettings.PaperSource.SourceName;
					PaperSize first = d.pageSettings.PaperSize;
					PaperSize other = ((System.Collections.Generic.List<PaperSize>) TestTree.get(d, "papers")).First(p => Math.Abs((float) p.Width / p.Height - (float) first.Width / first.Height) > 0.05f);
					d.chSize.SelectedItem = other.PaperName;
					paper = (float) other.Width / other.Height;
					Bitmap b = new Bitmap(d.can.Width, d.can.Height);
					d.can.DrawToBitmap(b, new Rectangle(0, 0, b.Width, b.Height));
					int[] across = Enumerable.Range(0, b.Width).Where(x => b.GetPixel(x, b.Height / 2).ToArgb() == Color.White.ToArgb()).ToArray();
					int[] down = Enumerable.Range(0, b.Height).Where(y => b.GetPixel(b.Width / 2, y).ToArgb() == Color.White.ToArgb()).ToArray();
					sheet = (float) (across.Last() - across.First()) / (down.Last() - down.First());
				} catch (Exception e) {
					ex = e;
				} finally {
					d.Close();
				}
			};
			t.Start();
			new PrintDialog(rel, PrinterSettings.InstalledPrinters);
			t.Dispose();
			Assert.Null(ex);
			Assert.Equal(chosen, paged);
			Assert.InRange(sheet, paper - 0.02f, paper + 0.02f);
		}

		// File › Print: the print area of two landscape A4 sheets side by side.
		[Fact]
		public void PrintAreaOfLandscapeSheetsAcross() {
			if (PrinterSettings.InstalledPrinters.Count == 0) return; // Mono makes no page settings without a printer
			PrintDialog d = (PrintDialog) FormatterServices.GetUninitializedObject(typeof(PrintDialog));
			PageSettings ps = new PageSettings();
			ps.PaperSize = new PaperSize("A4", 827, 1169);
			ps.Landscape = true;
			if (!ps.PrintableArea.IsEmpty) return; // a real printer's margins: no fixed answer
			Assert.Equal(Properties.X.PrnArea2 + " 23.4 × 8.3", TestTree.call(d, "getlbSizeText", ps, 2, 1, 0, true));
		}
	}
}
