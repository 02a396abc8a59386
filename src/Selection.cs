/*
 * Holds a chosen set of persons, their families and the shared records they point to, all taken
 * from a Relatives window. set stores copies of the persons, their bounding coordinates and copies
 * of their families. Unless ext is true, set also strips references to people outside the set and
 * drops families that become invalid. addShared then collects every record in rel.records that can
 * be reached through rfr references, optionally including the header. set has to run before
 * addShared, because addShared reads the stored persons and families.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRia
{
    class Selection
    {
        internal Relatives rel;
        internal Dictionary<string, Person> persons;
        internal Dictionary<string, Family> families;
        internal Dictionary<string, Record> records;
        internal int xMin, xMax, yMin, yMax;

        internal Selection(Relatives r)
        {
            rel = r;
            persons = new Dictionary<string, Person>();
            families = new Dictionary<string, Family>();
        }

        internal void set(List<Person> ps, bool ext)
        {
            persons.Clear();
            // Each person is stored as the result of Copy, keyed by id. A duplicate id in ps makes
            // Add throw ArgumentException.
            foreach (Person p in ps) persons.Add(p.id, (Person)p.Copy());
            families.Clear();
            int[] r = Relatives.getBounds(ps);
            xMin = r[0]; xMax = r[1]; yMin = r[2]; yMax = r[3];
            foreach (Person p in ps)
            {
                List<Family> lst = p.getFamilies(rel.fams);
                if (lst == null) continue;
                for (int i = 0; i < lst.Count; i++)
                {
                    Family f = lst[i];
                    // A family shared by two selected persons is copied only once.
                    if (families.ContainsKey(f.id)) continue;
                    f = (Family)f.Copy();
                    // Without ext, the family copy loses its references to members outside the
                    // selection. For example, a family with A, B and C where only A and B are
                    // selected loses its reference to C.
                    if (!ext)
                        foreach (Person m in f.getMembers(rel.pers))
                            if (!persons.ContainsKey(m.id)) f.removeRef(m.id);
                    families.Add(f.id, f);
                }
            }
            // With ext, families keep all their members and no validity check is made.
            if (ext) return;
            // ToArray takes a snapshot, so families can be removed from the dictionary during the
            // loop.
            foreach (Family f in families.Values.ToArray())
                if (!f.isValid())
                {
                    List<Person> lst = f.getMembers(rel.pers);
                    if (lst != null)
                        for (int i = 0; i < lst.Count; i++)
                        {
                            // Members are looked up among this selection's stored persons, and
                            // their references to the dropped family are removed.
                            Person p = persons[lst[i].id];
                            if (p != null) p.removeRef(f.id);
                        }
                    families.Remove(f.id);
                }
        }

        internal void addShared(bool head)
        {
            HashSet<string> rset = new HashSet<string>();
            foreach (Person p in persons.Values)
                if (p.recs != null)
                    foreach (Record r in p.recs) addShared(rset, r);
            foreach (Family f in families.Values)
                if (f.recs != null)
                    foreach (Record r in f.recs) addShared(rset, r);
            if (head) addShared(rset, rel.head);
            // records is rebuilt on each call, and rset holds each referenced id once, so it has
            // no duplicates.
            records = new Dictionary<string, Record>();
            foreach (string item in rset) records.Add(item, rel.records[item]);
        }

        /// <summary>
        /// The record's own rfr is followed first, then its sub-records. Ids missing from
        /// rel.records are ignored. The rset check stops cycles, so two records that refer to each
        /// other are each visited once.
        /// </summary>
        private void addShared(HashSet<string> rset, Record rec)
        {
            string id = rec.rfr;
            if (id != null && rel.records.ContainsKey(id) && !rset.Contains(id))
            {
                rset.Add(id);
                addShared(rset, rel.records[id]);
            }
            if (rec.recs != null)
                foreach (Record r in rec.recs) addShared(rset, r);
        }
    }
}
