using System.IO;
using System.Text;

namespace TelnoRia {
	/// <summary>
	/// Writes the lines in the given encoding; Write and Flush come from StreamWriter.
	/// </summary>
	class EncLineWriter : StreamWriter, LineWriter {
		internal EncLineWriter(string path, Encoding enc) : base(path, false, enc) {}

		public new void NewLine() {
			WriteLine();
		}
	}
}
