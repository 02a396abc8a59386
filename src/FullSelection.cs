using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRia
{
    #region internal FullSelection Class

    /// <summary>
    /// Полный отбор дополняет заданный пользователем список некоторыми объектами,
    /// которые на это указывают (короткие ссылки FAMS и FAMC). Это позволяет получить набор объектов
    /// с полными ссылками друг на друга
    /// </summary>
    internal class FullSelection
    {
        internal Relatives rel;
        internal Dictionary<String, Person> persons = new Dictionary<string, Person>();
        internal Dictionary<String, Family> families = new Dictionary<string, Family>();
        internal Dictionary<String, Record> records = new Dictionary<string, Record>();

        private int N;

        internal FullSelection(Relatives rl, List<Person> ps)
        {
            rel = rl;
            set(ps);
        }

        internal FullSelection(Relatives rl, Person p)
        {
            rel = rl;
            List<Person> ps = new List<Person>(1);
            ps.Add(p);
            set(ps);
        }

        internal FullSelection(Relatives rl, Record rec)
        {
            rel = rl;
            set(rec);
        }

        internal ThreeOne getData()
        {
            return new ThreeOne(this);
        }

        /// <summary>
        /// Builds the selection from a single record and the transitive closure of records it links
        /// to. The Add throws if a record with the same id is already in records. Ids are kept, and
        /// no person or family renumbering happens here.
        /// </summary>
        internal void set(Record rec)
        {
            records.Add(rec.id, getClone(rec));
            HashSet<Record> start_set = new HashSet<Record>();
            HashSet<Record> pre_set = new HashSet<Record>();
            fillRefRecs(pre_set, rec, pre_set);
            HashSet<Record> thm;
            // The same breadth-wise expansion as in set(List<Person>), with start_set as the
            // exclusion pool.
            if (pre_set.Count > 0)
            {
                do // цикл формирования первоначального набора добавляемых записей
                {

                    foreach (Record r in pre_set)
                    {
                        start_set.Add(r);
                    }
                    thm = new HashSet<Record>();
                    foreach (Record r in pre_set)
                    {
                        thm.Add(r);
                    }
                    pre_set.Clear();
                    foreach (Record r in thm)
                    {
                        fillRefRecs(pre_set, r, start_set);
                    }
                    // условие выхода - отсутствие ссылок на новые записи
                }
                while (pre_set.Count != 0); // конец цикла формирования первоначального набора
            }

            foreach (Record r in start_set)
            {
                if (!records.ContainsKey(r.id))
                {
                    records.Add(r.id, getClone(r));
                }
            }
        }

        internal void set(Person p)
        {
            List<Person> ps = new List<Person>(1);
            ps.Add(p);
            set(ps);
        }

        /// <summary>
        /// Builds the selection from persons. No person may appear twice in ps, because the Add
        /// calls into old_new and persons throw on a duplicate id. Persons get ids first, as P1, P2
        /// and so on, in list order. Families get ids later, on first reference, and share the same
        /// counter N. For example, two persons become P1 and P2, and the first family met becomes
        /// F3.
        /// </summary>
        internal void set(List<Person> ps)
        {
            Dictionary<String, String> old_new = new Dictionary<string, string>(); // изменение соответствия старых и новых id
            foreach (Person p in ps) // цикл формирования начальных наборов
            {
                Person clp = getClone(p);
                old_new.Add(p.id, "P" + (++N));
                persons.Add(p.id, clp); // ищем рекорд ссылки на семью
                Record[] dis;
                // обработка ссылок на семьи, в которых личность является родителем
                dis = p.getAll("FAMS");
                if (dis != null)
                {
                    foreach (Record f_rec in dis)
                    {
                        if (!families.ContainsKey(f_rec.rfr))
                        {
                            // The Dictionary indexer throws KeyNotFoundException if a FAMS or FAMC
                            // link names an id absent from rel.fams.
                            families.Add(f_rec.rfr, getClone(rel.fams[f_rec.rfr]));
                        }
                    }
                }
                // обработка ссылок на семьи, в которых личность является ребёнком
                dis = p.getAll("FAMC");
                if (dis != null)
                {
                    foreach (Record f_rec in dis)
                    {
                        if (!families.ContainsKey(f_rec.rfr))
                        {
                            families.Add(f_rec.rfr, getClone(rel.fams[f_rec.rfr]));
                        }
                    }
                }
            }

            // определяем новые id вместо старых в ссылках, указывающих на существующие объекты,
            // старые ссылки помечаем как неверные
            ICollection<Person> ilp = persons.Values;
            // This must run while persons and families are still keyed by old ids, because
            // markEmptyRefs looks them up by old id. Links to persons or families outside the
            // selection become "*пусто*".
            foreach (Person p in ilp)
            {
                markEmptyRefs(rel, p, old_new);
            }
            ICollection<Family> ilf = families.Values;
            foreach (Family f in ilf)
            {
                markEmptyRefs(rel, f, old_new);
            }

            // заменяем id объектов и их ключей в словарях в персонах
            Dictionary<String, Person> new_persons = new Dictionary<string, Person>(persons.Count);
            foreach (Person p in ilp)
            {
                String old_id = p.id;
                String new_id = old_new[old_id];
                p.id = new_id;
                new_persons.Add(new_id, p);
            }
            persons = new_persons;
            new_persons = null; // освобождаем память

            // заменяем id объектов и их ключей в словарях в семьях
            Dictionary<String, Family> new_families = new Dictionary<string, Family>(families.Count);
            // A family gets a new id only if some person or family in the selection links to it.
            // Families never linked this way are left out of new_families.
            foreach (Family f in ilf)
            {
                if (old_new.ContainsKey(f.id))
                {
                    String old_id = f.id;
                    String new_id = old_new[old_id];
                    f.id = new_id;
                    new_families.Add(new_id, f);
                }
                // иначе семья в выборке не содержится, ссылок из записей на неё нет,
                // поэтому для исключения попадания её в новые записи мы просто пропускаем её запись в new_families
            }
            families = new_families;
            new_families = null; // освобождаем память

            // удаление записей о семьях из выборки, если в них содержится менее 2-х общих ссылок на персоны
            HashSet<String> removeList = new HashSet<String>();
            ilf = families.Values; // получим "новые" записи о семьях
            // A family is dropped when it keeps exactly one member link (HUSB, WIFE or CHIL) that
            // is not "*пусто*". A family with no such links at all has last_c null and is kept.
            foreach (Family f in ilf)
            {
                int c_pr = 0; // счётчик общих ссылок на записи о персонах
                String last_c = null;  // id такой общей ссылки
                foreach (Record chr in f.recs)
                {
                    if (chr.tag.Equals("HUSB") || chr.tag.Equals("WIFE") || chr.tag.Equals("CHIL"))
                    {
                        if (chr.rfr != null && !chr.rfr.Equals("*пусто*"))
                        {
                            c_pr++;
                            last_c = chr.rfr;
                        }
                    }
                }
                if (c_pr < 2 && last_c != null)  // недостаточно общих ссылок на записи о персонах
                {
                    removeList.Add(f.id);
                }
            }

            foreach (String fr in removeList) // удаляем ненужные записи о семьях
            {
                families.Remove(fr);
            }

            int rem_c = removeList.Count;
            // если были удалены записи о семьях, то помечаем ссылки на них как неверные
            if (rem_c > 0)
            {
                // ilp still enumerates the same Person objects through the previous dictionary's
                // Values, so marking here affects the objects now held in persons.
                foreach (Person p in ilp)
                {
                    markRefs(p, removeList);
                }
                foreach (Family f in ilf)
                {
                    markRefs(f, removeList);
                }
            }

            HashSet<Record> recs_set = new HashSet<Record>(); // набор записей о связанных объектах из выборки
            HashSet<Record> pre_set = new HashSet<Record>(); // первоначальный набор записей о связанных объектах из выборки
            // Persons and families are cloned copies, but their links are followed through
            // rel.records to the originals. The closure is therefore built from original records,
            // and only its non-person, non-family members are cloned at the end.
            foreach (Record r in ilp)
            {
                fillRefRecs(pre_set, r, pre_set);
            }
            foreach (Record r in ilf)
            {
                fillRefRecs(pre_set, r, pre_set);
            }

            HashSet<Record> thm;
            if (pre_set.Count > 0)
            {
                // This is a breadth-wise expansion. Each pass follows links from the records added
                // in the previous pass only. recs_set is the exclusion pool, so a record is never
                // queued twice, and cycles of links end the loop.
                do // цикл формирования полного набора добавляемых записей
                {
                    foreach (Record r in pre_set)
                    {
                        recs_set.Add(r);
                    }
                    thm = new HashSet<Record>();
                    foreach (Record r in pre_set)
                    {
                        thm.Add(r);
                    }
                    pre_set.Clear();
                    foreach (Record r in thm)
                    {
                        fillRefRecs(pre_set, r, recs_set);
                    }
                    // условие выхода - отсутствие ссылок на новые записи
                }
                while (pre_set.Count != 0); // конец цикла формирования полного набора
            }

            foreach (Record r in recs_set)
            {
                // Persons and families are skipped because they are already held, renumbered, in
                // persons and families. Adding them here would reintroduce old ids.
                if (!(r is Person) && !(r is Family))
                {
                    // добавление только записей, описывающих "некорневые элементы"
                    records.Add(r.id, getClone(r));
                }
            }

            // получим "новые" записи о вышеописанных элементах
            ICollection<Record> ilr = records.Values;
            // Records collected above were cloned after the renumbering and the family removal, so
            // their links to persons and families get the new ids here, and links to removed
            // families are marked.
            foreach (Record r in ilr)
            {
                renumRefs(r, old_new);
            }
            if (rem_c > 0)
            {
                // если были удалены записи о семьях, то помечаем ссылки на них как неверные
                foreach (Record r in ilr)
                {
                    markRefs(r, removeList);
                }
            }

            // Removal comes last so that every marker set by markEmptyRefs and markRefs is seen. A
            // removed subrecord takes its own subrecords with it.
            foreach (Person p in ilp)
            {
                remMarkedRefs(p);
            }
            foreach (Family f in ilf)
            {
                remMarkedRefs(f);
            }
            foreach (Record r in ilr)
            {
                remMarkedRefs(r);
            }
        }

        /// <summary>
        /// Queues into set every record in rel.records that rec or any of its subrecords links to,
        /// unless it is already in pool. When set and pool are the same object, this only prevents
        /// duplicates within the first pass.
        /// </summary>
        private void fillRefRecs(HashSet<Record> set, Record rec, HashSet<Record> pool)
        {
            if (rec.rfr != null && rel.records.ContainsKey(rec.rfr)) // в записи есть ссылка на другую запись
            {
                Record refRec = rel.records[rec.rfr];
                if (!pool.Contains(refRec))
                {
                    set.Add(refRec);
                }
            }
            if (rec.recs != null) // в записи есть подзаписи - перебираем их
            {
                foreach (Record r in rec.recs)
                {
                    fillRefRecs(set, r, pool);
                }
            }
        }

        /// <summary>
        /// Replaces any link to an id in set with the "*пусто*" marker, at every depth. Actual
        /// removal is left to remMarkedRefs.
        /// </summary>
        internal void markRefs(Record rec, HashSet<String> set)
        {
            if (rec.rfr != null && set.Contains(rec.rfr)) // в записи есть ссылка на запись из набора
            {
                rec.rfr = "*пусто*";
            }
            if (rec.recs != null)
            {
                foreach (Record r in rec.recs) // рекурсивно перебираем подзаписи
                {
                    markRefs(r, set);
                }
            }
        }

        /// <summary>
        /// Removes, in place, subrecords whose link is the marker, shifting later entries left and
        /// re-examining the same index. For example, with three subrecords and the middle one
        /// marked, c drops to 2 and a new two-element array replaces recs. If every subrecord is
        /// removed, recs becomes null rather than an empty array.
        /// </summary>
        private void remMarkedRefs(Record rec)
        {
            if (rec.recs != null)
            {
                int c = rec.recs.Length;
                bool rem = false;
                for (int i = 0; i < c; i++) // перебираем подзаписи
                {
                    Record r = rec.recs[i];
                    if (r.rfr != null && r.rfr.Equals("*пусто*")) // ссылка помечена * -> убираем её
                    {
                        for (int j = i; j < c - 1; j++)
                        {
                            rec.recs[j] = rec.recs[j + 1];
                        }
                        c--;
                        i--;
                        rem = true;
                    }
                    else
                    if (r.recs != null) // ссылка не помечена, но у записи есть подзаписи - перебираем их
                    {
                        remMarkedRefs(r);
                    }
                }
                if (rem)
                {
                    if (c == 0)
                    {
                        rec.recs = null;
                    }
                    else
                    {
                        Record[] recs = new Record[c];
                        Array.Copy(rec.recs, 0, recs, 0, c);
                        rec.recs = recs;
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the links in rec and its subrecords in one of three ways. A link to a selected
        /// person or family gets that object's new id, created on first sight with prefix P or F. A
        /// link to a person or family of rel that is not selected becomes "*пусто*". A link to
        /// anything else, such as a non-person record, is left unchanged.
        /// </summary>
        private void markEmptyRefs(Relatives rel, Record rec, Dictionary<String, String> old_new)
        {
            String rf = rec.rfr;
            if (rf != null)
            {
                if (!old_new.ContainsKey(rf)) // если нет соответствия старого и нового id
                {
                    // создаём новый id, заменяем старый и помечаем это соответствие в таблице
                    if (rel.pers.ContainsKey(rf) || rel.fams.ContainsKey(rf))
                    {
                        bool p = persons.ContainsKey(rf);
                        bool f = families.ContainsKey(rf);
                        String new_id;
                        if (p || f) // это запись существует и может быть включена в выборку
                        {
                            // The prefix comes from whether the target is a person or a family,
                            // but the number comes from the single counter N, so ids never collide
                            // across the two kinds.
                            new_id = (p ? "P" : "F") + (++N);
                            if (!old_new.ContainsKey(rf))
                            {
                                old_new.Add(rf, new_id);
                            }
                            rec.rfr = new_id;
                        }
                        else // это запись в выборку не попадает - ссылка становится пустой и не подлежит замене
                        {
                            rec.rfr = "*пусто*";
                        }
                    }
                }
                else // нашлось соответствие старого и нового id - проверяем, можно ли заменить
                {
                    if (persons.ContainsKey(rf) || families.ContainsKey(rf))
                    {
                        rec.rfr = old_new[rf];
                    }
                }
            }
            if (rec.recs != null) // в записи есть подзаписи - перебираем их
            {
                foreach (Record r in rec.recs)
                {
                    markEmptyRefs(rel, r, old_new);
                }
            }
        }

        /// <summary>
        /// Gives a link of rec or its subrecords to a person or family of rel the new id from
        /// old_new, or the "*пусто*" marker when that person or family is not in the selection.
        /// </summary>
        private void renumRefs(Record rec, Dictionary<String, String> old_new)
        {
            if (rec.rfr != null && (rel.pers.ContainsKey(rec.rfr) || rel.fams.ContainsKey(rec.rfr)))
            {
                rec.rfr = old_new.ContainsKey(rec.rfr) ? old_new[rec.rfr] : "*пусто*";
            }
            if (rec.recs != null)
            {
                foreach (Record r in rec.recs)
                {
                    renumRefs(r, old_new);
                }
            }
        }

        /// <summary>
        /// A deep copy of the subrecord tree. parent is copied as a reference, not cloned. tmpl is
        /// carried over only when it is a user template, and otherwise stays at the default for a
        /// new Record.
        /// </summary>
        private Record getClone(Record rec)
        {
            Record r = new Record();
            r.parent = rec.parent;
            r.id = rec.id;
            r.lev = rec.lev;
            r.tag = rec.tag;
            r.rfr = rec.rfr;
            r.val = rec.val;
            if (rec.tmpl.user)
            {
                r.tmpl = rec.tmpl;
            }
            if (rec.recs != null)
            {
                int c = rec.recs.Length;
                r.recs = new Record[c];
                for (int i = 0; i < c; i++)
                {
                    r.recs[i] = getClone(rec.recs[i]);
                }
            }
            return r;
        }

        /// <summary>
        /// Copies the display and layout fields of a Person together with a deep copy of its
        /// subrecords, so that renumbering and link rewriting never touch the tree held in rel.
        /// </summary>
        private Person getClone(Person per)
        {
            Person p = new Person();
            p.id = per.id;
            p.x0 = per.x0;
            p.x1 = per.x1;
            p.xC = per.xC;
            p.y0 = per.y0;
            p.y1 = per.y1;
            p.sex = per.sex;
            p.fam = per.fam;
            p.name = per.name;
            p.sn = per.sn;
            p.sf = per.sf;
            p.sd = per.sd;
            p.dates = per.dates;
            p.fg = per.fg;
            p.bg = per.bg;
            if (per.recs != null)
            {
                int c = per.recs.Length;
                p.recs = new Record[c];
                for (int i = 0; i < c; i++)
                {
                    p.recs[i] = getClone(per.recs[i]);
                }
            }
            return p;
        }

        private Family getClone(Family fam)
        {
            Family f = new Family();
            f.id = fam.id;
            f.fg = fam.fg;
            if (fam.recs != null)
            {
                int c = fam.recs.Length;
                f.recs = new Record[c];
                for (int i = 0; i < c; i++)
                {
                    f.recs[i] = getClone(fam.recs[i]);
                }
            }
            return f;
        }
    }
    #endregion
    #region [Serializable]
    /// <summary>
    ///  объект, сериализуемый в формат обмена БД Генеалогия
    /// </summary>
    [Serializable]
    internal class ThreeOne // метод FullSelection.getData() создаёт этот объект из данных FullSelection
    {
        internal Dictionary<String, Person> persons;
        internal Dictionary<String, Family> families;
        internal Dictionary<String, Record> records;

        /// <summary>
        /// Holds the same dictionary instances as fs, so later changes to fs are visible here.
        /// </summary>
        internal ThreeOne(FullSelection fs)
        {
            persons = fs.persons;
            families = fs.families;
            records = fs.records;
        }
    }
    #endregion
}
