using System.Collections.Generic;
using System.IO;
using System.Text;
using Symbols = TelnoRia.Properties.X;

namespace TelnoRia
{
  /// <summary>
  /// Reads ANSEL bytes and converts them to Unicode strings, joining continuation lines into the
  /// line before.
  /// </summary>
  class AnselReader : FileStream, IEqualityComparer<byte[]>, LineReader
  {
    private ByteBuffer bb;
    private char[] code;
    private Dictionary<byte[], char> AnsToUni;

    public AnselReader (string path, Encoding enc) :
      base(path, FileMode.Open, FileAccess.Read)
    {
      bb = new ByteBuffer(1024);
      code = new char[256];
      // Bytes below 128 map to themselves; codes not set below stay '\0'.
      for (int j = 0; j < 128; j++)
        code[j] = (char) j;
      code[0xa1] = 'Ł';
      code[0xa2] = 'Ø';
      code[0xa3] = 'Đ';
      code[0xa4] = 'Þ';
      code[0xa5] = 'Æ';
      code[0xa6] = 'Œ';
      code[0xa7] = 'ʹ';
      code[0xa8] = '·';
      code[0xa9] = '♭';
      code[0xaa] = '®';
      code[0xab] = '±';
      code[0xac] = 'Ơ';
      code[0xad] = 'Ư';
      code[0xae] = 'ʼ';
      code[0xb0] = 'ʻ';
      code[0xb1] = 'ł';
      code[0xb2] = 'ø';
      code[0xb3] = 'đ';
      code[0xb4] = 'þ';
      code[0xb5] = 'æ';
      code[0xb6] = 'œ';
      code[0xb7] = 'ʺ';
      code[0xb8] = 'ı';
      code[0xb9] = '£';
      code[0xba] = 'ð';
      code[0xbc] = 'ơ';
      code[0xbd] = 'ư';
      code[0xbe] = '\x25A1';
      code[0xbf] = '\x25A0';
      code[0xc0] = '°';
      code[0xc1] = 'ℓ';
      code[0xc2] = '℗';
      code[0xc3] = '©';
      code[0xc4] = '♯';
      code[0xc5] = '¿';
      code[0xc6] = '¡';
      code[0xc7] = 'ß';
      code[0xc8] = '€';
      code[0xcf] = 'ß';
      // ANSEL puts combining marks before the base letter, which is the reverse of Unicode order;
      // ReadLine swaps them.
      code[0xe0] = '\x0309'; // COMBINING HOOK ABOVE
      code[0xe1] = '\x0300'; // COMBINING GRAVE ACCENT
      code[0xe2] = '\x0301'; // COMBINING ACUTE ACCENT
      code[0xe3] = '\x0302'; // COMBINING CIRCUMFLEX ACCENT
      code[0xe4] = '\x0303'; // COMBINING TILDE
      code[0xe5] = '\x0304'; // COMBINING MACRON
      code[0xe6] = '\x0306'; // COMBINING BREVE
      code[0xe7] = '\x0307'; // COMBINING DOT ABOVE
      code[0xe8] = '\x0308'; // COMBINING DIAERESIS
      code[0xe9] = '\x030C'; // COMBINING CARON
      code[0xea] = '\x030A'; // COMBINING RING ABOVE
      code[0xeb] = '\xfe20'; // COMBINING LIGATURE LEFT HALF
      code[0xec] = '\xfe21'; // COMBINING LIGATURE RIGHT HALF
      code[0xed] = '\x0315'; // COMBINING COMMA ABOVE RIGHT
      code[0xee] = '\x030B'; // COMBINING DOUBLE ACUTE ACCENT
      code[0xef] = '\x0310'; // COMBINING CANDRABINDU
      code[0xf0] = '\x0327'; // COMBINING CEDILLA
      code[0xf1] = '\x0328'; // COMBINING OGONEK
      code[0xf2] = '\x0323'; // COMBINING DOT BELOW
      code[0xf3] = '\x0324'; // COMBINING DIAERESIS BELOW
      code[0xf4] = '\x0325'; // COMBINING RING BELOW
      code[0xf5] = '\x0333'; // COMBINING DOUBLE LOW LINE
      code[0xf6] = '\x0332'; // COMBINING LOW LINE
      code[0xf7] = '\x0326'; // COMBINING COMMA BELOW
      code[0xf8] = '\x031c'; // COMBINING LEFT HALF RING BELOW
      code[0xf9] = '\x032e'; // COMBINING BREVE BELOW
      code[0xfa] = '\xfe22'; // COMBINING DOUBLE TILDE LEFT HALF
      code[0xfb] = '\xfe23'; // COMBINING DOUBLE TILDE RIGHT HALF
      code[0xfc] = '\x0338'; // COMBINING LONG SOLIDUS OVERLAY
      code[0xfe] = '\x0313'; // COMBINING COMMA ABOVE
      int j1 = AnselWriter.pcChars.Length;
      // This object is the comparer so byte-array keys match by content rather than by reference.
      AnsToUni = new Dictionary<byte[], char> (j1, this);
      for (int j = 0; j < j1; j++)
        AnsToUni.Add (AnselWriter.pcBytes[j], AnselWriter.pcChars[j]);
    }

    /// <summary>
    /// XOR ignores byte order, so permuted sequences collide; Equals still tells them apart.
    /// </summary>
    public int GetHashCode (byte[] bs)
    { 
      int j = 255;
      foreach (byte b in bs)
        j ^= b;
      return j;
    }

    public bool Equals (byte[] b1, byte[] b2)
    { 
      if (b1.Length != b2.Length)
        return false;
      for (int j = 0; j < b1.Length; j++)
        if (b1[j] != b2[j])
          return false;
      return true;
    }

    public string ReadLine ()
    {
      bb.pos = 0;
      bool iseof = false;
      int j = ReadByte();
      while (true)
      {
        if (j < 0)
        { // end of file: the line read so far is the last one, bb.pos on its last byte as below
          iseof = bb.pos == 0;
          bb.pos--;
          break;
        }
        if (j != 13 && j != 10)
        {
          bb.Append ((byte) j);
          j = ReadByte();
          continue;
        }
        // skip line end and blanks before the next line
        do
          j = ReadByte();
        while (j >= 0 && j <= 32);
        if (j < 0)
        { // the last line: bb.pos on its last byte, as below
          bb.pos--;
          break;
        }
        bb.Append ((byte) j);
        // Remembers where the next line's level number begins so the stream can rewind to it if
        // the line is not a continuation.
        long pos = Position - 1;
        int beg = bb.pos - 1;
        while (j > 32)
        {
          j = ReadByte();
          if (j < 0)
            break;
          bb.Append ((byte) j);
        }
        if (j < 0)
          break;
        // Every byte of the token before the delimiter must be a digit, otherwise the line is
        // rejected.
        for (int p = bb.pos - 2; p >= beg; p--)
          if (bb.buf[p] < 48 || bb.buf[p] > 57)
            throw (new System.Exception (Symbols.NotNbrBegOfLine));
        while (j <= 32)
        {
          j = ReadByte();
          if (j < 0)
            break;
        }
        if (j < 0)
          break;
        int j1 = ReadByte();
        int j2 = ReadByte();
        int j3 = ReadByte();
        int j4 = ReadByte();
        // The token after the number must be "CONC " for the line to be joined.
        if (j != 67 || j1 != 79 || j2 != 78 || j3 != 67 || j4 != 32)
        { // not a continuation line
          Position = pos;
          // Leaves bb.pos on the last byte of the current line; m below adds one to get the byte
          // count.
          bb.pos = beg - 1;
          break;
        }
        // Continuation text overwrites the level number, so it is appended with no separator.
        bb.pos = beg;
        j = ReadByte();
      }
      if (iseof)
        return null;
      int nc = 0;
      int m = bb.pos+1;
      StringBuilder sb = new StringBuilder (m);
      byte[] two = new byte[2];
      byte[] three = new byte[3];
      // Marks (0xE0 and above) are counted until a base byte arrives; then one or two marks plus
      // the base are looked up as a precomposed character, else emitted base first, marks after in
      // reverse order.
      for (int k = 0; k < m; k++)
      {
        byte b = bb.buf[k];
        if (b >= 0xE0)
          nc++;
        else if (nc > 0)
        { //convert
          if (nc == 1)
          {
            two[0] = bb.buf[k - nc];
            two[1] = bb.buf[k - nc + 1];
            if (AnsToUni.ContainsKey (two))
              sb.Append (AnsToUni[two]);
            else
              sb.Append (code[two[1]]).
                 Append (code[two[0]]);
          }
          else if (nc == 2)
          {
            three[0] = bb.buf[k - nc];
            three[1] = bb.buf[k - nc + 1];
            three[2] = bb.buf[k - nc + 2];
            if (AnsToUni.ContainsKey (three))
              sb.Append (AnsToUni[three]);
            else
              sb.Append (code[three[2]]).
                 Append (code[three[1]]).
                 Append (code[three[0]]);
          }
          nc = 0;
        }
        else
          sb.Append (code[b]);
      }
      return sb.ToString();
    }
  }
}
