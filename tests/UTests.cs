using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TelnoRia.Tests {
	public class UTests {
		static Record R(string tag, string val, params Record[] subs) {
			return new Record { tag = tag, val = val, recs = subs.Length > 0 ? subs : null };
		}

		[Fact]
		public void PersonShowsNamePartsAndYears() {
			Person p = new Person();
			p.recs = new Record[] { R("NAME", "John /Smith/ Jr"), R("BIRT", null, R("DATE", "ABT 12 MAR 1900")),
				R("DEAT", null, R("DATE", "BET 1969 AND 1970")) };
			p.update(1);
			Assert.Equal("John Jr", p.name);
			Assert.Equal("Smith", p.fam);
			Assert.Equal(" (1900 - 1969)", p.getDates(1));
			Assert.Equal("M.A.", U.INITIALS("Mary Ann"));
		}

		[Theory]
		[InlineData("Mary Ann /Brown/", "Mary Ann", "Brown", null)]
		[InlineData("/Smith/", null, "Smith", null)]
		[InlineData("John", "John", null, null)]
		[InlineData("John /Smith", "John", "Smith", null)]
		[InlineData(null, null, null, null)]
		public void NameSplitsIntoGivenSurnameSuffix(string ged, string given, string sur, string suffix) {
			Assert.Equal(new[] { given, sur, suffix }, U.SPLIT_NAME(ged));
		}

		[Fact]
		public void DateShowsItsYear() {
			Assert.Equal("1900", U.CLEAN_DATE("12 MAR 1900"));
			Assert.Equal("1850", U.CLEAN_DATE("FROM 1850 TO 1860"));
			Assert.Equal("(unknown)", U.CLEAN_DATE("(unknown)"));
			Assert.Null(U.CLEAN_DATE(null));
			Assert.Matches(@"^\d{1,2} (JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC) \d{4}$", U.GET_DATE());
			Assert.Matches(@"^\d\d:\d\d:\d\d$", U.GET_TIME());
		}

		[Fact]
		public void SearchWordMatchesCaseInsensitively() {
			Func<string, string, bool> m = (w, s) => U.IsMatchN(new Regex(U.MAKE_REGEX(w), RegexOptions.IgnoreCase), s);
			Assert.True(m("smi", "John Smith"));
			Assert.False(m("smi", null));
			Assert.True(m("J*n", "JOHN"));
			Assert.True(m("J?hn", "John"));
			Assert.False(m("J?hn", "Jhn"));
			Assert.False(m("a.c", "abc"));
			Assert.True(m("O'(Brien", "o'(brien"));
		}

		[Fact]
		public void PathTypes() {
			string f = Path.GetTempFileName();
			try {
				Assert.Equal(1, U.PATH_TYPE("http://example.org/tree/a.jpg"));
				Assert.Equal(0, U.PATH_TYPE(f));
				Assert.Equal(2, U.PATH_TYPE(f + "x"));
				Assert.Equal(3, U.PATH_TYPE("photos/a.jpg"));
				Assert.Equal(-1, U.PATH_TYPE("a<b"));
				Assert.Equal(-1, U.PATH_TYPE(" "));
			} finally {
				File.Delete(f);
			}
			Assert.Equal("http://example.org/tree", U.URL_PARTS(new Uri("http://example.org/tree/t.rel?x=1"))[0]);
			Assert.Equal("jpeg", U.GET_FORMAT(@"C:\photos.old\A.JPG"));
			Assert.Equal("png", U.GET_FORMAT("http://example.org/a.png?s=2"));
			Assert.Equal("", U.GET_FORMAT("photos.old/readme"));
		}

		[Fact]
		public void ColourSetInConfigurationIsReadBack() {
			Color c = Color.FromArgb(0x12, 0xAB, 0xEF);
			string ini = Path.GetTempFileName();
			try {
				// as ConfigEdit writes it: the note line, then key=value lines
				File.WriteAllText(ini, Properties.X.ConfigNote + "\r\nundo_lev=8\r\nbgcolor=" + U.ToHexString(c));
				var d = U.LOAD_DICT(ini);
				Assert.Equal(2, d.Count);
				Assert.Equal(c, U.COLOR(d["bgcolor"]));
			} finally {
				File.Delete(ini);
			}
			Assert.Empty(U.LOAD_DICT(ini));
			Assert.Equal(Color.FromArgb(0x12, 0x34, 0x56), U.COLOR(unchecked((int)0x80123456)));
			Assert.Equal(0x563412, U.GET_DC_CLR(0x123456));
			Assert.Equal(16765650, U.GET_DC_CLR(U.M_CLR.ToArgb() & 0xFFFFFF));   // Person's default for M
		}

		[Fact]
		public void HtmlTextAndLinksAreEscaped() {
			Assert.Equal("a&lt;b &amp; &quot;c&quot;<br>d", U.HtmlClean("a<b & \"c\"\r\nd"));
			Assert.Equal("C:/My%20photos/a%231.jpg", U.UrlClean(@"C:\My photos\a#1.jpg"));
		}

		[Fact]
		public void CallSafeRunsOnUiThreadAndLeavesDisposedAlone() {
			Form f = new Form();
			IntPtr h = f.Handle;
			int ran = 0;
			bool stop = true;
			Thread t = new Thread(() => {
				U.CALL_SAFE(f, delegate { ran = Thread.CurrentThread.ManagedThreadId; });
				stop = U.CALL_SAFE(f, () => false);
			});
			t.Start();
			while (t.IsAlive) Application.DoEvents();
			Assert.Equal(Thread.CurrentThread.ManagedThreadId, ran);
			Assert.False(stop);
			f.Dispose();
			bool called = false;
			U.CALL_SAFE(f, delegate { called = true; });
			Assert.True(U.CALL_SAFE(f, () => called = true));
			Assert.False(called);
		}
	}
}
