using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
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

		static byte[] bytes(Image i) {
			using (MemoryStream ms = new MemoryStream()) {
				i.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				return ms.ToArray();
			}
		}

		// Runs the window's messages, and so the downloads' calls, until done or 20 s have passed.
		static void pump(Func<bool> done) {
			for (DateTime end = DateTime.Now.AddSeconds(20); !done() && DateTime.Now < end; Thread.Sleep(20))
				Application.DoEvents();
		}

		// Pictures from a web server: a picture is kept under its own extension, so a double-click
		// can open it; a page that is no picture, and a kept copy since deleted, show as not found
		// at the next redraw. A double-click beside the pictures does nothing.
		[Fact]
		public void NetworkPicturesShowAndOpen() {
			string img = png();
			HttpListener http = TestTree.Serve(path => path == "/a.png" ? File.ReadAllBytes(img) : Encoding.ASCII.GetBytes("<html>Not found</html>"));
			string a = http.Prefixes.Single() + "a.png", b = http.Prefixes.Single() + "b.png";
			Relatives rel = tree(a);
			Record o = rel.pers["I1"].add("OBJE", null, null);
			o.add("FORM", null, "png");
			o.add("FILE", null, b);
			InfoFrame ifr = new InfoFrame(rel);
			try {
				ifr.show(rel, rel.pers["I1"]);
				ifr.pf.Visible = true;
				ImageList.ImageCollection imgs = ifr.pf.imgCash.Images;
				byte[] loading = bytes(imgs[b]);
				Func<bool> done = () => PhotoFrame.netImages.ContainsKey(a) && !bytes(imgs[b]).SequenceEqual(loading);
				pump(done);
				string file = PhotoFrame.netImages[a];
				Assert.Equal(".png", Path.GetExtension(file));
				Assert.Equal(file, ifr.pf.Items[0].Tag);
				Assert.False(PhotoFrame.netImages.ContainsKey(b));
				File.Delete(file);
				ifr.update();
				pump(done);
				Assert.Null(ifr.pf.Items[0].Tag);
				TestTree.call(ifr.pf, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 300, 400, 0));
			} finally {
				ifr.Dispose();
				rel.Dispose();
				http.Stop();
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
