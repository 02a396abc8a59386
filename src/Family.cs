/*
 * Holds a family as a Record whose sub-records list its members, and moves it to and from a binary
 * stream. read mirrors write field for field: an ASCII id, a 16-bit little-endian count, then each
 * sub-record. After reading, read derives fg from the hexadecimal "_FG" value, and update repeats
 * that step after edits. Equality and hashing look only at the id, and the remaining methods count
 * or resolve the HUSB, WIFE and CHIL entries.
 */
using System;
using System.Collections.Generic;

namespace TelnoRia
{
    [Serializable]
    class Family : Record       // Members are stored in recs[] as HUSB, WIFE and CHIL entries.
    {
        /// <summary>
        /// Derived from the hexadecimal "_FG" entry by read and update, and 0 when that entry is
        /// absent. Copy carries it over rather than recomputing it.
        /// </summary>
        internal int fg;

        /// <summary>
        /// Sets only the tag; id and recs stay unset.
        /// </summary>
        internal Family()
        {
            tag = "FAM";
        }
        /// <summary>
        /// Sets id and tag before calling RecTemplate.getTemplate, so that call already sees both.
        /// </summary>
        internal Family(string i)
        {
            id = i;
            tag = "FAM";
            RecTemplate.getTemplate(this);
        }

        /// <summary>
        /// The count is written as 16 bits, so the format holds at most 65535 sub-records. A family
        /// whose recs is null is written with count 0, and read then reads no sub-records for it.
        /// </summary>
        internal override void write(MBinaryWriter dos)
        {
            dos.WriteASCII(id);
            if (recs != null)
            {
                int nRec = recs.Length;
                dos.WriteUInt16LE((ushort)nRec);
                for (int i = 0; i < nRec; i++)
                {
                    recs[i].write(dos);
                }
            }
            else
            {
                dos.WriteUInt16LE(0);
            }
        }

        /// <summary>
        /// When the count is 0, recs is left as the constructor set it. Convert.ToInt32 with base
        /// 16 throws FormatException on a non-hex "_FG" value; for example "1A" parses to 26.
        /// </summary>
        internal static Family read(MBinaryReader dis)
        {
            Family r = new Family(dis.ReadASCII());
            int m = dis.ReadUInt16LE();
            if (m > 0)
            {
                r.recs = new Record[m];
                for (int i = 0; i < m; i++)
                {
                    r.recs[i] = Record.read(r, dis);
                }
            }
            string a = r.getVal("_FG");
            if (a != null)
            {
                r.fg = U.GET_DC_CLR(Convert.ToInt32(a, 16));
            }
            else
            {
                r.fg = 0;
            }
            return r;
        }

        /// <summary>
        /// Two families are equal when their ids match, whatever their sub-records hold.
        /// </summary>
        public override bool Equals(Object f)
        {
            return f is Family && id.Equals(((Family)f).id);
        }

        /// <summary>
        /// Returns true as soon as a second member entry is seen, so any mix of two works, for
        /// example one WIFE and one CHIL. Entries with other tags are not counted, and a null recs
        /// gives false.
        /// </summary>
        internal bool isValid()
        {
            if (recs == null)
            {
                return false;
            }
            int n = 0;
            foreach (Record r in recs)
            {
                if (r.tag.Equals("HUSB"))
                {
                    n++;
                }
                else
                {
                    if (r.tag.Equals("WIFE"))
                    {
                        n++;
                    }
                    else
                    {
                        if (r.tag.Equals("CHIL"))
                        {
                            n++;
                        }
                    }
                }
                if (n > 1)
                {
                    return true;
                }
            }
            return false;
        }

        internal void update()
        {
            string v = getVal("_FG");
            if (v != null)
            {
                fg = U.GET_DC_CLR(Convert.ToInt32(v, 16));
            }
            else
            {
                fg = 0;
            }
        }

        /// <summary>
        /// Returns "" when there are no member entries and the tag of the single member when there
        /// is exactly one. It returns null as soon as a second member is met. For example, HUSB
        /// followed by a non-member entry gives "HUSB".
        /// </summary>
        internal string remains()
        {                           // If one and only one Spouse or Child: Return tag
            string role = "";
            int n = 0;
            if (recs != null)
            {
                foreach (Record r in recs)
                {
                    if (r.tag.Equals("HUSB"))
                    {
                        n++;
                        role = "HUSB";
                    }
                    else
                    {
                        if (r.tag.Equals("WIFE"))
                        {
                            n++;
                            role = "WIFE";
                        }
                        else
                        {
                            if (r.tag.Equals("CHIL"))
                            {
                                n++;
                                role = "CHIL";
                            }
                        }
                    }
                    if (n > 1)
                    {
                        return null;
                    }
                }
            }
            return role;
        }

        /// <summary>
        /// Deep copy: each sub-record is copied with the new family as its owner.
        /// </summary>
        public override Record Copy()
        {
            Family f = new Family(id);
            if (recs != null)
            {
                int nRec = recs.Length;
                f.recs = new Record[nRec];
                for (int i = 0; i < nRec; i++)
                {
                    f.recs[i] = recs[i].Copy(f);
                }
            }
            f.fg = fg;
            return f;
        }

        /// <summary>
        /// Hashes the same id that Equals compares, so dictionaries and sets agree with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        /// <summary>
        /// Returns null, not an empty list, when there are no member entries. Each rfr goes through
        /// the Dictionary indexer, which throws KeyNotFoundException if the person is missing. A
        /// person listed twice appears twice.
        /// </summary>
        internal List<Person> getMembers(Dictionary<string, Person> pers)
        {
            List<Person> mem = null;
            if (recs != null)
            {
                foreach (Record r in recs)
                {
                    if (r.tag.Equals("HUSB") || r.tag.Equals("WIFE") || r.tag.Equals("CHIL"))
                    {
                        if (mem == null)
                        {
                            mem = new List<Person>();
                        }
                        mem.Add(pers[r.rfr]);
                    }
                }
            }
            return mem;
        }
    }
}
