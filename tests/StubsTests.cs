using System.Drawing;
using Xunit;

namespace TelnoRia.Tests {
	public class StubsTests {
		// Person.calc measures the box texts through gdi32's GetTextExtentPoint32 on the HDC of a
		// Graphics (the stand-in in stubs/gdi under Mono); the box must fit the widest line.
		[Fact]
		public void BoxWidthFollowsTheMeasuredName() {
			using (Bitmap bmp = new Bitmap(10, 10))
			using (Graphics g = Graphics.FromImage(bmp)) {
				Person a = new Person { name = "Bo", fam = "Li", xC = 300 };
				Person b = new Person { name = "Maximilian Alexander", fam = "Li", xC = 300 };
				a.calc(g);
				b.calc(g);
				Assert.InRange(a.x1 - a.x0, 15, 40);
				Assert.True(b.x1 - b.x0 > a.x1 - a.x0 + 60);
			}
		}
	}
}
