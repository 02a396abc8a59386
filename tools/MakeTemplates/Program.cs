// Makes the template files of one language from its readable listing:
//   MakeTemplates <lang-src/xx/templates.txt> <output folder>
// It writes vals.bin, subs.bin and temps.bin in the layout that Relatives.fillStdTemplsBin and
// readTemp read, through the program's own MBinaryWriter. Groups are copied in where they are
// used, so subs.bin holds no lists (the single byte 00).
//
// Listing: two spaces of indentation per level; blank lines and lines starting with '#' are skipped.
//   TAG MIN MAX TYPE EDIT LEN [ref=TAG] [vals=NAME] | label | definition | help
//       MAX '*' = any number (65535), LEN '*' = unbounded (255, wrapped with CONT/CONC)
//   - value       an inline value of the template above it
//   @vals NAME    a shared value list; its values follow, indented
//   @group NAME   a block of templates, indented; '+NAME' copies it in at that place
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TelnoRia;

class Tmpl {
	public string tag, def, comment = "", help = "", rfr, vals;
	public int min, max, type, edit, len;
	public List<string> val = new List<string>();
	public List<Tmpl> rts = new List<Tmpl>();
}

static class Program {
	record Line(int ind, string text, int no);

	static string file;
	static Dictionary<string, List<string>> vals = new Dictionary<string, List<string>>();
	static Dictionary<string, List<Line>> groups = new Dictionary<string, List<Line>>();

	static int Main(string[] args) {
		file = args[0];
		try {
			List<Tmpl> roots = parse(File.ReadAllLines(file));
			Directory.CreateDirectory(args[1]);
			using (MBinaryWriter w = new MBinaryWriter(File.Create(Path.Combine(args[1], "vals.bin")))) {
				w.Write((byte) vals.Count);
				foreach (KeyValuePair<string, List<string>> kv in vals) {
					w.WriteASCII(kv.Key);
					w.Write((byte) kv.Value.Count);
					foreach (string s in kv.Value) utf(w, s);
				}
			}
			using (MBinaryWriter w = new MBinaryWriter(File.Create(Path.Combine(args[1], "subs.bin"))))
				w.Write((byte) 0);
			using (MBinaryWriter w = new MBinaryWriter(File.Create(Path.Combine(args[1], "temps.bin")))) {
				w.Write((byte) roots.Count);
				foreach (Tmpl t in roots) write(w, t);
			}
			return 0;
		} catch (Exception e) {
			Console.Error.WriteLine(e is FormatException ? e.Message : file + ": error: " + e.Message);
			return 1;
		}
	}

	static List<Tmpl> parse(string[] lines) {
		List<Line> top = new List<Line>(), cur = top;
		List<string> vl = null;
		for (int i = 0; i < lines.Length; i++) {
			string raw = lines[i].TrimEnd(), text = raw.TrimStart();
			if (text.Length == 0 || text[0] == '#') continue;
			int ind = raw.Length - text.Length;
			if (ind % 2 != 0 || raw[0] == '\t') throw err(i + 1, "indent by two spaces per level");
			if (ind == 0) {
				vl = null;
				string[] w = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (w[0] == "@vals") vals.Add(w[1], vl = new List<string>());
				else if (w[0] == "@group") groups.Add(w[1], cur = new List<Line>());
				else (cur = top).Add(new Line(0, text, i + 1));
			} else if (vl != null) vl.Add(text);
			else cur.Add(new Line(cur == top ? ind : ind - 2, text, i + 1));
		}
		List<Line> all = new List<Line>();
		expand(top, 0, all);

		List<Tmpl> roots = new List<Tmpl>(), open = new List<Tmpl>();
		foreach (Line l in all) {
			int lev = l.ind / 2;
			if (l.text.StartsWith("- ")) {
				if (lev == 0 || lev > open.Count) throw err(l.no, "a value needs a template above it");
				open[lev - 1].val.Add(l.text.Substring(2));
				continue;
			}
			if (lev > open.Count) throw err(l.no, "indented too far");
			open.RemoveRange(lev, open.Count - lev);
			Tmpl t = template(l);
			(lev == 0 ? roots : open[lev - 1].rts).Add(t);
			open.Add(t);
		}
		return roots;
	}

	static void expand(List<Line> src, int baseInd, List<Line> dst) {
		foreach (Line l in src) {
			if (l.text[0] != '+') { dst.Add(l with { ind = baseInd + l.ind }); continue; }
			string g = l.text.Substring(1);
			if (!groups.ContainsKey(g)) throw err(l.no, "no @group " + g);
			expand(groups[g], baseInd + l.ind, dst);
		}
	}

	static Tmpl template(Line l) {
		string[] p = l.text.Split('|');
		string[] f = p[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (f.Length < 6) throw err(l.no, "TAG MIN MAX TYPE EDIT LEN expected");
		Tmpl t = new Tmpl { tag = f[0], min = int.Parse(f[1]), max = f[2] == "*" ? 65535 : int.Parse(f[2]),
			type = int.Parse(f[3]), edit = int.Parse(f[4]), len = f[5] == "*" ? 255 : int.Parse(f[5]) };
		foreach (string o in f.Skip(6)) {
			if (o.StartsWith("ref=")) t.rfr = o.Substring(4);
			else if (o.StartsWith("vals=") && vals.ContainsKey(o.Substring(5))) t.vals = o.Substring(5);
			else throw err(l.no, "unknown " + o);
		}
		t.def = p.Length > 1 ? p[1].Trim() : t.tag;
		if (p.Length > 2) t.comment = p[2].Trim();
		if (p.Length > 3) t.help = p[3].Trim();
		return t;
	}

	static void write(MBinaryWriter w, Tmpl t) {
		w.WriteASCII(t.tag);
		w.Write((sbyte) t.min);
		w.WriteUInt16LE((ushort) t.max);
		w.Write((sbyte) t.type);
		w.Write((byte) t.len);
		w.Write((sbyte) t.edit);
		utf(w, t.def);
		utf(w, t.comment);
		utf(w, t.help);
		w.WriteASCII(t.rfr);
		if (t.vals == null) w.Write((sbyte) 0);
		else {
			w.Write((sbyte) 1);
			w.WriteASCII(t.vals);
		}
		w.Write((byte) t.val.Count);
		foreach (string s in t.val) utf(w, s);
		w.WriteUInt16LE((ushort) t.rts.Count);
		foreach (Tmpl c in t.rts) write(w, c);
	}

	// ReadJavaUTF: a 2-byte length, then UTF-8
	static void utf(MBinaryWriter w, string s) {
		byte[] b = Encoding.UTF8.GetBytes(s);
		w.WriteUInt16LE((ushort) b.Length);
		w.Write(b);
	}

	static FormatException err(int no, string msg) {
		return new FormatException(file + "(" + no + "): error: " + msg);
	}
}
