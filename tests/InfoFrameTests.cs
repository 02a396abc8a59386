using System;
using System.Drawing;
using System.IO;
using System.Text;
using Xunit;

namespace TelnoRia.Tests {
	// The info window on a tree built in memory.
	public class InfoFrameTests {
		static Relatives tree(string img) {
			Relatives rel = TestTree.Main();
			rel.head = new Header(true);
			rel.pers.Add("I1", person("I1", img));
			return rel;
		}

		static Person person(string id, string img) {
			Person p = new Person(id);
			p.add("NAME", null, "Anna /Berg/");
			p.add("NOTE", null, "Born on the farm");
			Record o = p.add("OBJE", null, null);
			o.add("FORM", null, "png");
			o.add("TITL", null, "Portrait");
			o.add("FILE", null, img);
			p.update(15);
			return p;
		}

		static string png() {
			string f = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
			using (Bitmap b = new Bitmap(20, 10)) b.Save(f, System.Drawing.Imaging.ImageFormat.Png);
			return f;
		}

		[Fact]
		public void InfoShowsThePersonsPageAndImage() {
			string img = png();
			Relatives rel = tree(img);
			Person p = rel.pers["I1"];
			StringBuilder sb = new StringBuilder();
			rel.recAsHtml(sb, p, false, false, null, null);
			string html = sb.ToString();
			Assert.Contains("<a name=I1>", html);
			Assert.Contains("Anna Berg", html);
			Assert.Contains("Born on the farm", html);
			Assert.Contains(img, html);
			InfoFrame ifr = new InfoFrame(rel);
			try {
				ifr.show(rel, p);
				Assert.True(ifr.Visible);
				Assert.Same(p, ifr.rec);
				ifr.pf.Visible = true; // the photo tab
				Assert.Equal(img, ifr.pf.Items[0].ImageKey);
				Assert.Equal(img, ifr.pf.Items[0].Tag);
				ifr.cbOnTop.Checked = false;
				Assert.Null(ifr.Owner);
				ifr.cbOnTop.Checked = true;
				Assert.Same(rel, ifr.Owner);
			} finally {
				ifr.Dispose();
				rel.Dispose();
				File.Delete(img);
			}
		}

		// Undo puts another object under the same id; update shows that one, and hides the window
		// when the record is gone.
		[Fact]
		public void UpdateFollowsTheTree() {
			Relatives rel = tree("a.png");
			InfoFrame ifr = new InfoFrame(rel);
			try {
				ifr.show(rel, rel.pers["I1"]);
				ifr.pf.Visible = true;
				Person p2 = person("I1", "b.png");
				rel.pers["I1"] = p2;
				ifr.update();
				Assert.Same(p2, ifr.rec);
				Assert.Equal("b.png", ifr.pf.Items[0].ImageKey);
				rel.pers.Remove("I1");
				ifr.update();
				Assert.False(ifr.Visible);
			} finally {
				ifr.Dispose();
				rel.Dispose();
			}
		}
	}
}
