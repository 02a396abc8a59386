/*
 * Gives StreamReader's reading of a file in the given encoding the LineReader interface.
 */
using System.IO;
using System.Text;
using Symbols = TelnoRia.Properties.X;

namespace TelnoRia
{
  class EncLineReader : StreamReader, LineReader
  {
    internal EncLineReader (string path, Encoding enc) :
      base (path, enc) {}
  }
}
