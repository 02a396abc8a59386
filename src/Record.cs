/*
 * Models a genealogy record as a tree: each node holds a level, optional id, tag, reference, text
 * value, a template and child records. Nodes are written to and read from a binary stream
 * recursively, printed as GEDCOM 5.5 lines, searched by tag and edited by inserting children
 * ordered by their template position. Each child's parent link and lev must match its place in the
 * tree; the constructors and add methods set both. RecordCompare orders records by template label,
 * template position, tag or id.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace TelnoRia
{
	[Serializable]
	class Record
    {
		/// <summary>
		/// Back link used by remIfEmpty and NbrOf; null only for a root.
		/// </summary>
		internal Record parent;
		/// <summary>
		/// Depth in the tree, 0 for a root; printed as the GEDCOM level number.
		/// </summary>
		internal int lev;
		internal string id;		// id for references
		internal string tag;	// record name
		internal string rfr;	// id reference
		internal string val;	// record contents
		/// <summary>
		/// Supplies pos for ordering children, len to select line splitting in printGedcom55, and
		/// def as the display label.
		/// </summary>
		internal RecTemplate tmpl;
		/// <summary>
		/// Children, or null when there are none; the remove methods set it to null rather than
		/// leaving an empty array.
		/// </summary>
		internal Record[] recs;

		/// <summary>
		/// Skips RecTemplate.getTemplate; Copy assigns tmpl directly instead.
		/// </summary>
		internal Record() { }

		internal Record(Record par, string i, string t) {
			parent = par;
			// Depth follows the parent, e.g. a child of a level-1 record gets 2.
			lev = par == null ? 0 : par.lev + 1;
			id = i;
			tag = t;

			RecTemplate.getTemplate(this);
		}

		internal Record(Record par, string i, string t, string r, string v) {
			parent = par;
			lev = par == null ? 0 : par.lev + 1;
			id = i;
			tag = t;
			rfr = r;
			val = v;

			RecTemplate.getTemplate(this);
		}

		/// <summary>
		/// Writes id, tag, rfr and val, then a two-byte child count and each child recursively;
		/// read consumes exactly this order.
		/// </summary>
		internal virtual void write(MBinaryWriter bw) {
			bw.WriteASCII(id);
			bw.WriteASCII(tag);
			bw.WriteASCII(rfr);
			bw.WriteUTF(val);

			if (recs != null) {
				int nbr = recs.Length;
				bw.WriteUInt16LE((ushort)nbr);
				for (int i = 0; i < nbr; i++)
					recs[i].write(bw);
			}
			else bw.Write((short)0);
		}

		/// <summary>
		/// Builds the record under par before reading its children, so each child is constructed
		/// with r as its parent. A count of 0 leaves recs null.
		/// </summary>
		internal static Record read(Record par, MBinaryReader br) {
			string id = br.ReadASCII();
			string tag = br.ReadASCII();
			string rfr = br.ReadASCII();
			string val = br.ReadUTF();

			Record r = new Record(par, id, tag, rfr, val);

			int nbr = br.ReadUInt16LE();
			if (nbr > 0) {
				r.recs = new Record[nbr];
				for (int i = 0; i < nbr; i++)
					r.recs[i] = read(r, br);
			}

			return r;
		}

		internal void printGedcom55(LineWriter bw) {
			bw.Write(lev.ToString());
			bw.Write(" ");
			if (id != null && !tag.Equals("HEAD")) {
				bw.Write("@");
				bw.Write(id);
				bw.Write("@ ");
			}
			bw.Write(tag);

			if (val != null) {
				bw.Write(" ");
				// A template len of int.MaxValue marks free text that is split: each '\n' starts a
				// "lev+1 CONT" line, and a run of 248 or more characters goes onto "lev+1 CONC"
				// lines. At level 1, NOTE "a\nb" prints "1 NOTE a" then "2 CONT b".
				if (tmpl.len == int.MaxValue) {
					int len = val.Length;
					int i1 = 0;
					int i2 = 0;
					string pre = "";
					while (i2 < len) {
						if (val[i2] == '\n') {
							bw.Write(pre);
							bw.Write(val.Substring(i1, i2 - i1).Trim());
							bw.NewLine();
							pre = (lev + 1) + " CONT ";
							i1 = i2 + 1;
						}
						// inserir um \n sem quebrar uma palavra é impossível, por isso vou fazer o hard enter
						// deixando o espaço no final da linha
						else if ((i2 - i1) >= 248) {
							bw.Write(pre);
							while (val[i2] == ' ' || val[i2 - 1] == ' ') i2--;
							bw.Write(val.Substring(i1, i2 - i1));
							bw.NewLine();
							pre = (lev + 1) + " CONC ";
							// The break character becomes the first character of the next segment;
							// the length check restarts from here.
							i1 = i2;
						}
						i2++;
					}
					// The tail after the last break, prefixed with CONT or CONC if any break
					// occurred.
					bw.Write(pre);
					bw.Write(val.Substring(i1));
				}
				else bw.Write(val);
			}
			else if (rfr != null) {
				bw.Write(" @");
				bw.Write(rfr);
				bw.Write("@");
			}

			bw.NewLine();

			if (recs != null) {
				foreach (Record r in recs)
					r.printGedcom55(bw);
			}
		}

		/// <summary>
		/// Deep copy of the subtree. The copy points to the same parent but is not added to that
		/// parent's recs; children are copied through Copy(par) so they point to the new copy.
		/// Strings and the template are shared.
		/// </summary>
		public virtual Record Copy() {
			Record rec = new Record();
			rec.parent = parent;
			rec.id = id;
			rec.lev = lev;
			rec.tag = tag;
			rec.rfr = rfr;
			rec.val = val;
			rec.tmpl = tmpl;
			if (recs != null) {
				int i, len = recs.Length;
				rec.recs = new Record[len];
				for (i = 0; i < len; i++)
					rec.recs[i] = recs[i].Copy(rec);
			}
			return rec;
		}

		protected internal Record Copy(Record par) {
			Record rec = new Record();
			rec.parent = par;
			rec.id = id;
			rec.lev = lev;
			rec.tag = tag;
			rec.rfr = rfr;
			rec.val = val;
			rec.tmpl = tmpl;
			if (recs != null) {
				int i, len = recs.Length;
				rec.recs = new Record[len];
				for (i = 0; i < len; i++)
					rec.recs[i] = recs[i].Copy(rec);
			}
			return rec;
		}

		/// <summary>
		/// An empty-string val counts as empty here, whereas remIfEmpty's own removal test requires
		/// val to be null.
		/// </summary>
		internal bool isEmpty() {
			return (val == null || val.Length == 0) && rfr == null && recs == null;
		}

		/// <summary>
		/// Detaches this record from its parent when it has no val, rfr or children. With chain
		/// set, it then climbs while each parent isEmpty, stopping at the root. A parent can only
		/// be empty once this record was its last child.
		/// </summary>
		internal void remIfEmpty(bool chain) {
			if (parent != null) {
				if (val == null && rfr == null && recs == null)
					parent.remove(this);
				if (chain && parent.isEmpty())
					parent.remIfEmpty(chain);
			}
		}

		public override String ToString() {
			return ToString(0);
		}

		/// <summary>
		/// Indents five spaces per level and labels nested entries with the template def. Shows
		/// val, else rfr, else id, with children on CRLF-separated lines one level deeper. The
		/// parameter shadows the field.
		/// </summary>
		public String ToString(int lev) {
			StringBuilder bw = new StringBuilder();
			for (int i = 0; i < lev; i++)
				bw.Append("     ");
			if (lev > 0) bw.Append(tmpl.def).Append(": ");

			if (val != null) 
				bw.Append(val);
			else if (rfr != null)
				bw.Append(rfr);
			else if (id != null)
				bw.Append(id);

			if (recs != null) {
				for (int i = 0; i < recs.Length; i++)
					bw.Append("\r\n").Append(recs[i].ToString(lev + 1));
			}
			return bw.ToString();
		}

		/// <summary>
		/// For a record without val, builds a summary from the first subfield present for its tag;
		/// for example, a SOUR with no ABBR but a TITL shows the title. U.SHORT_OF then limits the
		/// result to len.
		/// </summary>
		public string toStringOf(int len) {
			string s = val;

			if (s == null) {
				if (tag.Equals("SOUR"))
					s = getFirstVal("ABBR", "TITL", "AUTH", "TEXT");
				else if (tag.Equals("REPO"))
					s = getFirstVal("NAME", "ADDR", "PHON", "NOTE");
				else if (tag.Equals("SUBN")) {
					Record r = get("SUBM");
					s = r == null ? "..." : r.tmpl.def + ": " + r.rfr;
				}
				else if (tag.Equals("SUBM"))
					s = getFirstVal("NAME", "ADDR", "PHON", "OBJE");
				else
					s = "...";
			}

			return U.SHORT_OF(s, len);
		}

		/// <summary>
		/// A matching field whose val is null is skipped. When nothing is found the result is
		/// "...".
		/// </summary>
		private string getFirstVal(params string[] tag) {
			string s;
			foreach (string t in tag) {
				s = getVal(t);
				if (s != null) return s;
			}
			return "...";
		}

		/// <summary>
		/// Counts siblings that share this tag, including this record; returns 0 for a root.
		/// </summary>
		internal int NbrOf() {
			int nbr = 0;
			if (parent != null) {
				foreach (Record r in parent.recs) {
					if (r.tag.Equals(tag)) nbr++;
				}
			}
			return nbr;
		}

		internal int getNbrOf(string tag) {
			if (recs == null) return 0;
			int nbr = 0;
			foreach (Record r in recs) {
				if (r.tag.Equals(tag)) nbr++;
			}
			return nbr;
		}

		// get link list for record
		internal void getLinks(IDictionary<string, Record> records, List<String[]> list) {
			Record[] list1 = getAll("OBJE");

			if (list1 != null) {
				for (int i1 = list1.Length, i = 0; i < i1; i++) {
					string[] list2 = new string[4];

					string s = list1[i].getVal("FORM");
					list2[0] = s == null ? "" : s;

					s = list1[i].getVal("TITL");
					list2[1] = s == null ? "" : s;

					s = list1[i].getVal("FILE");
					list2[2] = s == null ? "" : s;

					list2[3] = list1[i].getNotes(records);

					list.Add(list2);
				}
			}

			if (recs != null) {
				foreach (Record r in recs)
					r.getLinks(records, list);
			}
		}

		// get [][] links for existing record
		internal String[][] getLinks(IDictionary<string, Record> records) {
			Record[] v = getAll("OBJE");
			if (v == null) return null;

			int sz = v.Length;
			String[][] lks = new String[sz][];

			for (int k = 0; k < sz; k++) {
				Record i = v[k].get("FORM");
				lks[k] = new String[4];
				lks[k][0] = i == null ? "" : i.val;
				i = v[k].get("TITL");
				lks[k][1] = i == null ? "" : i.val;
				i = v[k].get("FILE");
				lks[k][2] = i == null ? "" : i.val;
				lks[k][3] = v[k].getNotes(records);
			}

			return lks;
		}

		/// <summary>
		/// A NOTE record with text returns its own text. Otherwise the NOTE children are gathered,
		/// and a child with rfr takes the text of the referenced record in records. Several notes
		/// are joined with a separator line; no notes gives "".
		/// </summary>
		internal String getNotes(IDictionary<string, Record> records) {
			if (tag.Equals("NOTE") && val != null)
				return val;

			Record[] rl = getAll("NOTE");
			if (rl != null) {
				int sz = rl.Length;
				if (sz == 1) {
					if (rl[0].rfr == null)
						return rl[0].val;
					else return records[rl[0].rfr].val;
				}

				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < sz; i++) {
					sb.Append(rl[i].rfr != null ? records[rl[i].rfr].val : rl[i].val);
					if (i < (sz - 1)) sb.Append("\r\n——————————————————————\r\n");
				}
				return sb.ToString();
			}
			return "";
		}

		internal Record get(string tag) {
			if (recs != null) {
				foreach (Record r in recs) {
					if (r.tag.Equals(tag))
						return r;
				}
			}
			return null;
		}

		/// <summary>
		/// Follows a tag path, taking the first match at each step, e.g. get("BIRT", "DATE").
		/// Returns null when this record has no children, even for an empty path.
		/// </summary>
		internal Record get(params string[] tag) {
			if (recs == null) return null;
			Record r = this;
			for (int i = 0, sz = tag.Length; i < sz; i++) {
				r = r.get(tag[i]);
				if (r == null) return null;
			}
			return r;
		}

		/// <summary>
		/// Sized by getNbrOf first, so the array holds exactly the matches in child order; null
		/// when there are none.
		/// </summary>
		internal Record[] getAll(string tag) {
			int nbr = getNbrOf(tag);
			if (nbr == 0) return null;
			Record[] list = new Record[nbr];
			int i = 0, sz = recs.Length;
			for (int j = 0; i < sz; i++) {
				if (recs[i].tag.Equals(tag))
					list[j++] = recs[i];
			}
			return list;
		}

		internal string getVal(string tag) {
			if (recs != null) {
				foreach (Record r in recs) {
					if (r.tag.Equals(tag))
						return r.val;
				}
			}
			return null;
		}

		/// <summary>
		/// Same path walk as get(params), but returns the final record's val.
		/// </summary>
		internal String getVal(params string[] tag) {
			if (recs == null) return null;
			Record r = this;
			for (int i = 0, sz = tag.Length; i < sz; i++) {
				r = r.get(tag[i]);
				if (r == null) return null;
			}
			return r.val;
		}

		internal string[] getVals(string tag) {
			int nbr = getNbrOf(tag);
			if (nbr == 0) return null;
			string[] list = new string[nbr];
			int i = 0, sz = recs.Length;
			for (int j = 0; i < sz; i++) {
				if (recs[i].tag.Equals(tag))
					list[j++] = recs[i].val;
			}
			return list;
		}

		internal string getRef(string tag) {
			if (recs != null) {
				foreach (Record r in recs) {
					if (r.tag.Equals(tag))
						return r.rfr;
				}
			}
			return null;
		}

		// add a record at the right place
		internal Record add(string tg, string rf, string vl) {
			Record r = new Record(this, null, tg, rf, vl);

			r.lev = lev + 1;

			if (recs == null) {
				recs = new Record[] { r };
				return r;
			}

			int len = recs.Length;
			int pos = r.tmpl.pos;
			Record[] temp = new Record[len + 1];
			bool posNotSet = true;
			int i1 = len - 1;
			int i2 = len;

			while (i1 >= 0) {
				if (posNotSet && pos >= recs[i1].tmpl.pos) {
					temp[i2--] = r;
					posNotSet = false;
				}
				temp[i2--] = recs[i1--];
			}

			if (posNotSet) temp[0] = r;

			recs = temp;

			return r;
		}

		/// <summary>
		/// Scans from the front and inserts before the first child with pos &gt;= r's pos, so ties
		/// go ahead of existing entries: [1,3,3,5] with a new 3 gives [1,new,3,3,5]. Only r's own
		/// lev is reset, not that of its descendants.
		/// </summary>
		internal Record add(Record r) {
			r.parent = this;
			r.lev = lev + 1;

			if (recs == null) {
				recs = new Record[] { r };
				return r;
			}

			int len = recs.Length;
			int pos = r.tmpl.pos;
			Record[] temp = new Record[len + 1];
			bool posNotSet = true;
			int i1 = 0;
			int i2 = 0;

			while (i1 < len) {
				if (posNotSet && pos <= recs[i1].tmpl.pos) {
					temp[i2++] = r;
					posNotSet = false;
				}
				temp[i2++] = recs[i1++];
			}

			if (posNotSet) temp[len] = r;

			recs = temp;

			return r;
		}

		// set the level of each record
		private void setLev(int lv) {
			lev = lv;
			if (recs != null) {
				foreach (Record r in recs)
					r.setLev(lv + 1);
			}
		}

		// is used to add family events to an already sorted register
		// (in the correct place)
		internal void addAll(Record[] r) {
			if (r == null) return;
			int sz = r.Length;
			if (sz == 0) return;

			for (int i = 0; i < sz; i++) {
				r[i].parent = this;
				r[i].lev = lev + 1;
			}

			if (recs == null) {
				recs = r;
				return;
			}

			int len = recs.Length;
			int pos = r[0].tmpl.pos;
			int tg = len;

			for (int i = 0; i < len; i++) {
				if (recs[i].tmpl.pos > pos) {
					tg = i;
					break;
				}
			}

			Record[] temp = new Record[len + sz];
			Array.Copy(recs, 0, temp, 0, tg);
			Array.Copy(r, 0, temp, tg, sz);
			Array.Copy(recs, tg, temp, tg + sz, len - tg);

			recs = temp;
		}

		/// <summary>
		/// Compacts in place by reference, dropping every occurrence of r, then trims to a new
		/// array, or null if nothing remains. recs must be non-null here, unlike remove(string).
		/// </summary>
		internal void remove(Record r) {
			if (r == null) return;
			int len = recs.Length;
			int j = 0;
			for (int i = 0; i < len; i++) {
				if (recs[i] != r)
					recs[j++] = recs[i];
			}
			if (j == len) return;
			if (j == 0) {
				recs = null;
				return;
			}
			Record[] temp = new Record[j];
			Array.Copy(recs, 0, temp, 0, j);
			recs = temp;
		}

		internal void remove(string tag) {
			if (recs == null) return;
			int len = recs.Length;
			int j = 0;
			for (int i = 0; i < len; i++) {
				if (!recs[i].tag.Equals(tag))
					recs[j++] = recs[i];
			}
			if (j == len) return;
			if (j == 0) {
				recs = null;
				return;
			}
			Record[] temp = new Record[j];
			Array.Copy(recs, 0, temp, 0, j);
			recs = temp;
		}

		/// <summary>
		/// Drops children whose rfr equals the given id; children without rfr are kept.
		/// </summary>
		internal void removeRef(string rfr) {
			if (recs == null) return;
			int len = recs.Length;
			int j = 0;
			string s;
			for (int i = 0; i < len; i++) {
				s = recs[i].rfr;
				if (s == null || !rfr.Equals(s))
					recs[j++] = recs[i];
			}
			if (j == len) return;
			if (j == 0) {
				recs = null;
				return;
			}
			Record[] temp = new Record[j];
			Array.Copy(recs, 0, temp, 0, j);
			recs = temp;
		}

		/// <summary>
		/// A child is dropped only when both its tag and its rfr match.
		/// </summary>
		internal void removeRef(string tag, string rfr) {
			if (recs == null) return;
			int len = recs.Length;
			int j = 0;
			string s;
			for (int i = 0; i < len; i++) {
				s = recs[i].rfr;
				if (s == null || !rfr.Equals(s) || !tag.Equals(recs[i].tag))
					recs[j++] = recs[i];
			}
			if (j == len) return;
			if (j == 0) {
				recs = null;
				return;
			}
			Record[] temp = new Record[j];
			Array.Copy(recs, 0, temp, 0, j);
			recs = temp;
		}

		/// <summary>
		/// True for a NOTE with text, or when any direct child is a NOTE or OBJE.
		/// </summary>
		internal bool hasInfo() {
			if (tag.Equals("NOTE") && val != null)
				return true;
			if (recs != null) {
				foreach (Record r in recs) {
					if (r.tag.Equals("NOTE") || r.tag.Equals("OBJE"))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Serializes like write but leaves out this record's own id (children's ids are included).
		/// It takes the MD5 and XORs bytes 8-15 into bytes 0-7 to fold 16 bytes into a 64-bit
		/// value. Any exception gives 0.
		/// </summary>
		internal long hash() {
			MBinaryWriter w = null;
			try {
				MemoryStream ms = new MemoryStream(256);
				w = new MBinaryWriter(ms);
				w.WriteASCII(tag);
				w.WriteASCII(rfr);
				w.WriteUTF(val);

				if (recs != null) {
					int nbr = recs.Length;
					w.WriteUInt16LE((ushort)nbr);
					for (int i = 0; i < nbr; i++)
						recs[i].write(w);
				}
				else w.Write((short)0);

				byte[] b = U.GET_MD5().ComputeHash(ms.ToArray());

				for(int i = 0; i < 8; i++)
					b[i] ^= b[i + 8];

				return BitConverter.ToInt64(b, 0);
			}
			catch { }
			finally {
				if (w != null) w.Close();
			}
			return 0;
		}
	}

	[Serializable]
	class RecordCompare : IComparer<Record>
    {
		/// <summary>
		/// 0 compares template def, 1 template pos, 2 tag, 3 id; any other value treats all records
		/// as equal.
		/// </summary>
		internal int whatComp;

		internal RecordCompare(int wc) {
			whatComp = wc;
		}

		#region IComparer<Records> Members

		public int Compare(Record first, Record second) {
			switch (whatComp) {
				case 0:		// template
					return U.COMP(first.tmpl.def, second.tmpl.def);

				case 1:		// position
					return first.tmpl.pos - second.tmpl.pos;

				case 2:		// tag
					return U.COMP(first.tag, second.tag);

				case 3:		// id
					// first.id must be non-null for this case.
					return first.id.CompareTo(second.id);
			}
			return 0;
		}
		#endregion
	}
}
