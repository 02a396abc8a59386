/*
 * Attaches a RecTemplate to each parsed Record. Top-level records share one template per tag from
 * Relatives.stdtempls, and child records use an entry in their parent template's rts. A new
 * user-defined template is made when none matches, and Relatives.tmplChgd is then set. getTemplate
 * reads par.tmpl, so it must run on a parent before its children. While attaching templates it
 * counts top-level tags that start with '_' and standard tags met outside their usual place in two
 * static dictionaries. Warnings turns those counts into text and resets them, and clear drops
 * them.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Int = System.Int32;
using Str = System.String;
using Bool = System.Boolean;

namespace TelnoRia
{
    /// <summary>
    /// Describes one tag: its display name def, flags, limits, help texts and the templates of its
    /// allowed subtags.
    /// </summary>
    [Serializable]
    class RecTemplate
    {
        /// <summary>
        /// user0 maps a top-level underscore tag to its count. std_not_in_place maps keys
        /// "TAG|ROOT/.../PARENT" to counts. Both stay null until their first entry and are set back
        /// to null by Warnings and clear.
        /// </summary>
        private static   Dictionary<Str,Int?> user0, std_not_in_place;

        internal   Str        tag;
        internal   Bool       user;
        internal   Int        pos;
        internal   Int        min, max;
        /// <summary>
        /// The Record constructor sets 3 for a record with a reference, 2 for one with a text value
        /// and leaves 0 otherwise; RecTree and RecordList keep nodes of type -2 or lower out of
        /// their trees.
        /// </summary>
        internal   Int        type;
        internal   Int        edit, len;
        internal   Str        comment, help, def;
        internal   Str        rfr;
        internal   Str[]      val;
        /// <summary>
        /// Child templates in the order they were added; one tag may appear more than once, for
        /// example once with rfr and once without.
        /// </summary>
        internal   RecTemplate[] rts;

        /// <summary>
        /// Builds a user-defined template from a sample record, using its tag both as tag and as
        /// display name def; len is 22 for references and Int.MaxValue for text values.
        /// </summary>
        internal RecTemplate(Record r)
        {
            tag = def = r.tag;
            max = 65535;
            user = true;
            if (r.rfr != null) { type = 3; len = 22; }
            else if (r.val != null)
          { type = 2; len = Int.MaxValue; help = "This user defined tag has text value."; }
            else help = "This user defined tag has no value.";
            comment = "User defined tag.";
        }

        /// <summary>
        /// Sets only the tag, so every other field keeps its default of null, 0 or false.
        /// </summary>
        internal RecTemplate(Str tg)
        {
            tag = tg;
        }

        internal static void getTemplate(Record rec)
        {
            Record par = rec.parent;
            if (par == null)
            {
                RecTemplate t = null;
                // The first top-level record with a new tag creates the template. OBJE templates
                // are attached but never registered, so each top-level OBJE record gets a template
                // of its own.
                if (!Relatives.stdtempls.ContainsKey(rec.tag))
                {
                    t = new RecTemplate(rec);
                    if (!rec.tag.Equals("OBJE"))
                        Relatives.stdtempls.Add(rec.tag, t);
                    Relatives.tmplChgd = true;
                    // A record without an id gets the tag followed by its hash code as id.
                    if (rec.id == null)
                        rec.id = rec.tag + rec.GetHashCode();
                    if (rec.tag[0] == '_')
                    {
                        if (user0 == null)
                        {
                            user0 = new Dictionary<Str,Int?>();
                            user0.Add(rec.tag, 1);
                        }
                        else if (!user0.ContainsKey(rec.tag))
                            user0.Add(rec.tag, 1);
                        else user0.Add(rec.tag, user0[rec.tag] + 1);
                    }
                } else t = Relatives.stdtempls[rec.tag];
                rec.tmpl = t;
            }
            else
            {
                RecTemplate pt = par.tmpl;
                // The match count decides the path: with 1 the single match is taken at once; with
                // more, a match is taken only when both or neither carry rfr, and the loop does
                // not stop, so the last such match wins; with 0 a new template is built below.
                int count = pt.getSubsCount(rec.tag);
                if (count > 0)
                {
                    foreach (RecTemplate t in pt.rts)
                        if (t.tag.Equals(rec.tag))
                        {
                            if (count > 1)
                            {
                                if ((rec.rfr != null && t.rfr != null) || (rec.rfr == null && t.rfr == null))
                                    rec.tmpl = t;
                            }
                            else { rec.tmpl = t; return; }
                                    // beware of multiple occurrences with rfr and without it
                        }
                    return;
                }
                rec.tmpl = new RecTemplate(rec);
                Relatives.tmplChgd = true;
                // A template under HEAD/SCHEMA is attached to the record but not added to the
                // parent's rts.
                Bool inPlace = inSchema(rec);
                if (!inPlace)
                    if (pt.rts == null) pt.rts = new RecTemplate[] { rec.tmpl };
                    else
                    {
                        // Grows rts by one slot, copying the old entries, so the next record with
                        // this tag under the same parent template finds it.
                        Int l = pt.rts.Length;
                        RecTemplate[] rt = new RecTemplate[l+1];
                        Array.Copy(pt.rts, 0, rt, 0, l);
                        rt[l] = rec.tmpl;
                        pt.rts = rt;
                    }
                    // "SCHEMA" substitutions must be done at place
                bool known = U.TAGS.Contains(rec.tag);
                bool subst = rec.tag[0] == '_' || inPlace;
                // Counts a misplaced tag only when the parent template is not user-defined, the
                // tag is in U.TAGS, and the tag neither starts with '_' nor sits under
                // HEAD/SCHEMA.
                if (!pt.user & known && !subst)
                {
                    Record rp = par;
                    Str s = "";
                    // Builds the path from the root down to the parent: for parents BIRT under
                    // root INDI, s becomes "BIRT/", then "INDI/BIRT/", and the trailing slash is
                    // cut to "INDI/BIRT".
                    for (; ; )
                    {
                        s = rp.tag + "/" + s;
                        if (rp.parent == null) { s = s.Substring(0, s.Length-1); break; }
                        rp = rp.parent;
                    }
                    s = rec.tag + "|" + s;
                    if (std_not_in_place == null)
                        std_not_in_place = new Dictionary<Str,Int?>();
                    if (!std_not_in_place.ContainsKey(s))
                        std_not_in_place.Add(s, 1);
                    else std_not_in_place[s] = std_not_in_place[s] + 1;
                }
            }
        }

        /// <summary>
        /// True when any ancestor is a SCHEMA record whose own parent is HEAD.
        /// </summary>
        internal static bool inSchema(Record r)
        {
            for (Record par = r.parent;  par != null; par = par.parent)
                if (par.tag.Equals("SCHEMA") && par.parent != null && par.parent.tag.Equals("HEAD"))
                    return true;
            return false;
        }
        /// <summary>
        /// Puts a blank line before each message and returns null when nothing was counted. Reading
        /// it empties both counters, so a second read returns null until new counts arrive.
        /// </summary>
        internal static Str Warnings
        {
            get
            {
                StringBuilder buf = new StringBuilder();
                if (user0 != null)
                {
                    foreach (Str k in user0.Keys)
                        buf.Append("\r\n\r\n").Append(String.Format(Properties.X.OLevNonStdFound, k, user0[k]));
                    user0 = null;
                }
                if (std_not_in_place != null)
                {
                    foreach (Str k in std_not_in_place.Keys)
                    {
                        // Splits the key at its first '|' back into the tag and its path.
                        int ind = k.IndexOf('|');
                        Str tag = k.Substring(0, ind);
                        Str where = k.Substring(ind+1);
                        buf.Append("\r\n\r\n").Append(String.Format(Properties.X.StdTagFoundNotInPlace, tag, where, std_not_in_place[k]));
                    }
                    std_not_in_place = null;
                }
                return buf.Length > 0 ? buf.ToString() : null;
            }
        }

        internal static void clear()
        {
            user0 = null;
            std_not_in_place = null;
        }

        /// <summary>
        /// Returns the first child template with this tag, or null when rts is null or has no
        /// match.
        /// </summary>
        internal RecTemplate get(Str tag)
        {
            if (rts == null) return null;
            int n = rts.Length;
            for (int i = 0; i < n; i++)
                if (rts[i].tag.Equals(tag))
                    return rts[i];
            return null;
        }

        /// <summary>
        /// Returns 0 when there are no child templates, otherwise the number of entries with this
        /// tag.
        /// </summary>
        internal Int getSubsCount(Str tag)
        {
            if (rts == null) return 0;
            Int cnt = 0;
            foreach (RecTemplate t in rts)
                if (t.tag.Equals(tag)) ++cnt;
            return cnt;
        }
    }
}
