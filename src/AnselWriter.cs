using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TelnoRia {
	/// <summary>
	/// Writes ANSEL (ANSI Z39.47): ASCII as it is, any other character by the table pcChars/pcBytes,
	/// which AnselReader shares; a character ANSEL cannot show is written as '?'.
	/// </summary>
	class AnselWriter : FileStream, LineWriter {
		// The spacing characters 0xA1..0xC8 and the combining marks 0xE0..0xFE; '\0' marks a code
		// the standard leaves free.
		const string SPACING = "ŁØĐÞÆŒʹ·♭®±ƠƯʼ\0ʻłøđþæœʺı£ð\0ơư\u25A1\u25A0°ℓ℗©♯¿¡ß€";
		const string MARKS = "\u0309\u0300\u0301\u0302\u0303\u0304\u0306\u0307\u0308\u030C\u030A" +
			"\uFE20\uFE21\u0315\u030B\u0310\u0327\u0328\u0323\u0324\u0325\u0333\u0332\u0326\u031C\u032E" +
			"\uFE22\uFE23\u0338\0\u0313";
		// Parallel tables: the ANSEL bytes in file order (marks before the base letter) and the
		// character they stand for.
		internal static byte[][] pcBytes;
		internal static char[] pcChars;
		private static Dictionary<char, byte[]> uniToAns = new Dictionary<char, byte[]>();

		static AnselWriter() {
			List<byte[]> bs = new List<byte[]>();
			StringBuilder cs = new StringBuilder();
			for (int i = 0; i < SPACING.Length; i++)
				if (SPACING[i] != '\0') { bs.Add(new byte[] {(byte) (0xA1 + i)}); cs.Append(SPACING[i]); }
			for (int i = 0; i < MARKS.Length; i++)
				if (MARKS[i] != '\0') { bs.Add(new byte[] {(byte) (0xE0 + i)}); cs.Append(MARKS[i]); }
			// Each precomposed Latin letter whose canonical decomposition is a base (ASCII or a spacing
			// letter) with one or two marks of the table: the marks go first, the last one leading, so
			// "u\u0308\u0304" (ǖ) is E5 E8 'u'.
			for (int c = 0xC0; c < 0x1F00; c++) {
				string d = ((char) c).ToString().Normalize(NormalizationForm.FormD);
				for (int n = 1; n <= 2 && n < d.Length; n++) {
					string b = d.Substring(0, d.Length - n).Normalize(NormalizationForm.FormC);
					if (b.Length != 1 || b[0] >= 128 && SPACING.IndexOf(b[0]) < 0) continue;
					byte[] ans = new byte[n + 1];
					for (int k = 0; k < n; k++) {
						int m = MARKS.IndexOf(d[d.Length - 1 - k]);
						if (m < 0) { ans = null; break; }
						ans[k] = (byte) (0xE0 + m);
					}
					if (ans == null) continue;
					ans[n] = b[0] < 128 ? (byte) b[0] : (byte) (0xA1 + SPACING.IndexOf(b[0]));
					bs.Add(ans);
					cs.Append((char) c);
					break;
				}
			}
			pcBytes = bs.ToArray();
			pcChars = cs.ToString().ToCharArray();
			for (int i = 0; i < pcChars.Length; i++)
				uniToAns.Add(pcChars[i], pcBytes[i]);
		}

		internal AnselWriter(string path) : base(path, FileMode.Create, FileAccess.Write) {}

		/// <summary>
		/// Unicode puts combining marks after the base letter and ANSEL before it, so the marks that
		/// follow a character are written first, the last one leading.
		/// </summary>
		public void Write(string s) {
			byte[] b;
			for (int i = 0; i < s.Length; i++) {
				int j = i + 1;
				while (j < s.Length && uniToAns.TryGetValue(s[j], out b) && b.Length == 1 && b[0] >= 0xE0)
					j++;
				for (int k = j - 1; k > i; k--)
					WriteByte(uniToAns[s[k]][0]);
				if (s[i] < 128)
					WriteByte((byte) s[i]);
				else if (uniToAns.TryGetValue(s[i], out b))
					Write(b, 0, b.Length);
				else
					WriteByte((byte) '?');
				i = j - 1;
			}
		}

		public void NewLine() {
			Write(Environment.NewLine);
		}
	}
}
