using System.IO;
using Xunit;

namespace TelnoRia.Tests {
	public class RelFileTests {
		// A tree saved as .rel opens again with the same persons, family, positions and header.
		[Fact]
		public void SavedTreeOpensAgain() {
			Relatives rel = TestTree.Main();
			rel.head = new Header(true);
			Person a = new Person("I1", 100, 80);
			a.add("NAME", null, "Anna /Berg/");
			Person b = new Person("I2", 260, 80);
			b.add("NAME", null, "Olof /Berg/");
			Family f = new Family("F1");
			f.add("HUSB", "I2", null);
			f.add("WIFE", "I1", null);
			a.add("FAMS", "F1", null);
			b.add("FAMS", "F1", null);
			rel.pers.Add("I1", a);
			rel.pers.Add("I2", b);
			rel.fams.Add("F1", f);
			string path = Path.GetTempFileName();
			Assert.True(rel.saveFile(path));

			Relatives back = TestTree.Main();
			Assert.True(back.openFile(path, null, null));
			Assert.Equal(new[] { "I1", "I2" }, back.pers.Keys);
			Assert.Equal("Anna /Berg/", back.pers["I1"].getVal("NAME"));
			Assert.Equal(a.xC - b.xC, back.pers["I1"].xC - back.pers["I2"].xC);
			Assert.Equal("I2", back.fams["F1"].getRef("HUSB"));
			Assert.Equal(rel.head.getVal("DEST"), back.head.getVal("DEST"));
		}

		// A person id longer than the 255 bytes its length byte can tell is written cut there, so
		// the person and the family after it read back as saveFile wrote them.
		[Fact]
		public void LongIdKeepsTheFileReadable() {
			TestTree.Main();
			string id = new string('X', 300);
			Person a = new Person(id, 100, 80);
			a.add("NAME", null, "Long /Id/");
			a.add("FAMS", "F1", null);
			Family f = new Family("F1");
			f.add("HUSB", id, null);
			MemoryStream ms = new MemoryStream();
			MBinaryWriter w = new MBinaryWriter(ms);
			a.write(w);
			f.write(w);
			ms.Position = 0;
			MBinaryReader r = new MBinaryReader(ms);
			Person back = Person.read(r);
			Assert.Equal(id.Substring(0, 255), back.id);
			Assert.Equal("Long /Id/", back.getVal("NAME"));
			Assert.Equal(back.id, Family.read(r).getRef("HUSB"));
		}
	}
}
