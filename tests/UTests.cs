/*
 * Checks two things: Person.update turning NAME, BIRT and DEAT records into given name, surname
 * and years, and what U.LOAD_DICT and U.COLOR give for a file written as the configuration is.
 */
using System.Drawing;
using System.IO;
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
			// ABT is dropped, and for BET 1969 AND 1970 only the first year is kept.
			Assert.Equal(" (1900 - 1969)", p.getDates(1));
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
			// Once the file is deleted, loading it gives an empty dictionary, not an exception.
			Assert.Empty(U.LOAD_DICT(ini));
		}
	}
}
