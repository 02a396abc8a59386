using System;

namespace TelnoRia {
	/// <summary>
	/// A GEDCOM source read line by line; ReadLine gives null at the end. AnselReader and
	/// EncLineReader implement it.
	/// </summary>
	interface LineReader : IDisposable {
		string ReadLine();
	}
}
