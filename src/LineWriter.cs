using System;

namespace TelnoRia {
	/// <summary>
	/// A GEDCOM target written in pieces; NewLine ends the current line. AnselWriter and
	/// EncLineWriter implement it.
	/// </summary>
	interface LineWriter : IDisposable {
		void Write(string s);
		void NewLine();
		void Flush();
	}
}
