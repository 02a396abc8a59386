/*
 * Reads a GEDCOM file on a worker thread into people, families, a header and other shared level-0
 * records, then checks and repairs the result. The constructor starts run on a new thread and then
 * blocks on the modal progress dialog, which run closes when done. Failures are kept in error
 * rather than thrown. convert splits each line into level, ID, tag, reference and value, and hands
 * them to createRec, which builds the record tree. It then renames temporary IDs, copies
 * references to duplicated records, repairs or drops broken references, optionally removes empty
 * elements and fixes families with missing members, collecting every finding as text in warning.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Linq;
using System.IO.Compression;

using TelnoRia.Properties;

using static TelnoRia.U;

namespace TelnoRia
{
  /// <summary>
  /// Holds the options and results for one file. By the time construction returns, the progress
  /// dialog has closed, normally from run at the end of its work, so the fields then hold the
  /// outcome.
  /// </summary>
  class GedcomReader
  {

    Relatives rel;

    /// <summary>
    /// Created from rel.tc in the constructor and used to measure persons through calc. run
    /// disposes it in its finally block, after convert and cleanFams are done with it.
    /// </summary>
    Graphics graph;

    /// <summary>
    /// Replaced by the Arranger's message when the file is not in this program's own format.
    /// </summary>
    internal string message = "Done";

    /// <summary>
    /// Set by run when conversion throws, since the worker thread has no caller to rethrow to.
    /// </summary>
    internal Exception error;

    /// <summary>
    /// Filled only through addWarning, which puts a blank line before each entry.
    /// </summary>
    internal StringBuilder warning;

    /// <summary>
    /// Set when a level-0 HEAD line is read; a later HEAD replaces it. convert throws if none was
    /// read.
    /// </summary>
    internal Header head;

    internal Dictionary<string, Family> fams;

    internal Dictionary<string, Person> pers;

    /// <summary>
    /// Shared level-0 records other than INDI, FAM, HEAD and OBJE, keyed by ID. Keys may contain
    /// NEW_ID until convert renames them.
    /// </summary>
    internal Dictionary<string, Record> records;

    /// <summary>
    /// Records with a user-defined tag that carry a reference. After parsing, their template is
    /// told what kind of record the reference points to.
    /// </summary>
    internal List<Record> user_ref;

    /// <summary>
    /// "ANSEL" selects AnselReader; any other value is passed to Encoding.GetEncoding.
    /// </summary>
    internal string encoding;

    /// <summary>
    /// True from a SCHEMA line directly under the header until the next line of level below 2, when
    /// createRec removes SCHEMA from the header.
    /// </summary>
    internal bool inSchema;

    /// <summary>
    /// True when the header's DEST value is "Relatives". Such files carry person positions in _X
    /// and _Y and skip the Arranger.
    /// </summary>
    internal bool myFormat;

    /// <summary>
    /// When set, unknown tags become user tags by prefixing '_' and are counted, instead of
    /// aborting the read.
    /// </summary>
    internal bool corrTags;

    /// <summary>
    /// When set, cleanFams removes every family that remains reports, not only empty ones.
    /// </summary>
    internal bool remEmpFam;

    /// <summary>
    /// When set, CONC values are joined with a space.
    /// </summary>
    internal bool concSp;

    internal bool remEmpElem;

    /// <summary>
    /// Counts children removed by remEmpty, reported in one warning.
    /// </summary>
    internal int remEmpNbr;

    /// <summary>
    /// Count per unknown tag that got a '_' prefix while lines were parsed.
    /// </summary>
    Dictionary<string, int?> wrong_to_user;

    /// <summary>
    /// Count per level-0 tag that has no standard template and got a '_' prefix.
    /// </summary>
    Dictionary<string, int?> std0_to_user;

    /// <summary>
    /// Maps a repeated shared-record ID to the IDs its later copies end up with, so checkDupl can
    /// add matching references.
    /// </summary>
    Dictionary<string, List<string>> duplicates;

    /// <summary>
    /// Marker placed inside temporary IDs. convert finds it after parsing and replaces it with a
    /// free number.
    /// </summary>
    const string NEW_ID = "<новый айди>";

    internal Progress progress;

    internal string file;

    /// <summary>
    /// Cleared by run when the file is not in this program's own format.
    /// </summary>
    internal ViewState tp;

    /// <summary>
    /// Blocks the caller. The worker thread starts before ShowDialog, and ShowDialog returns only
    /// when the dialog closes, normally from run's finally block. The wait cursor is then restored.
    /// </summary>
    internal GedcomReader(Relatives rl, string f, string enc, bool remEmFam, bool concSpace, bool correctTags, bool remEmEl, ViewState tp)
    {
      rel = rl;
      this.tp = tp;
      graph = rel.tc.CreateGraphics();
      file = f;
      encoding = enc;
      remEmpFam = remEmFam;
      remEmpElem = remEmEl;
      concSp = concSpace;
      corrTags = correctTags;
      progress = new Progress(rel);
      pers = new Dictionary<string, Person>();
      fams = new Dictionary<string, Family>();
      records = new Dictionary<string, Record>();
      user_ref = new List<Record>();
      warning = new StringBuilder(1000);
      wrong_to_user = new Dictionary<string, int?>();
      std0_to_user = new Dictionary<string, int?>();
      duplicates = new Dictionary<string, List<string>>();
      rel.tc.Cursor = Cursors.WaitCursor;
      new Thread(run).Start();
      progress.ShowDialog(rel);
      rel.tc.Cursor = Cursors.Default;

    }

    /// <summary>
    /// Entry point of the worker thread. Arranger is applied only to files not in this program's
    /// format, whose persons got no positions from _X and _Y. Template warnings are appended after
    /// conversion. The finally block closes the dialog when needEnd says so, and disposes graph
    /// even if conversion failed.
    /// </summary>
    public void run()
    {
      try
      {
        convert();
        if (!myFormat)
        {
          Arranger arrange = new Arranger(pers, fams, progress);
          message = arrange.message;
          tp = null;
        }
        string warn = RecTemplate.Warnings;
        if (warn != null)
        {
          addWarning(warn);
        }
      }
      catch (Exception ex)
      {
        error = ex;
      }
      finally
      {
        if (CALL_SAFE(progress, () => progress.needEnd()))
        {
          CALL_SAFE(progress, delegate() { progress.Close(); });
        }
        graph.Dispose();
      }
    }

    /// <summary>
    /// Works in two phases, line parsing and then checking, each with its own progress steps. A
    /// true result from a progress tick returns at once and leaves the remaining steps undone.
    /// Parse errors are rethrown with the line number.
    /// </summary>
    internal void convert()
    {
      // The progress calls below need the dialog's handle, which ShowDialog creates on the other
      // thread; this waits for it.
      while (!progress.IsHandleCreated)
      {
        Thread.Sleep(10);
      }
      // The file length is split into ten parts to match the ten steps set by reset. For example,
      // a 5,000-byte file gives all = 500, so a tick falls each time the counted characters pass
      // 500, 1000 and so on.
      int all = (int)new FileInfo(file).Length / 10;
      int bord = all;
      int char_nbr = 0;
      CALL_SAFE(progress, delegate()
      {
        progress.reset(X.ReadGedc_, 10);
      });
      LineReader rd = null;
      int line_nbr = 0;
      int lev = 0;
      Record record = null;
      try
      {
        if (encoding.Equals("ANSEL"))
        {
          rd = new AnselReader(file, null);
        }
        else
        {
          rd = new EncLineReader(file, Encoding.GetEncoding(encoding));
        }
        for (string line = rd.ReadLine(); line != null; line = rd.ReadLine())
        {
          // Trimming turns blank lines into empty ones and ensures the space-skipping loops below
          // stop at a non-space before the end of the line.
          line = line.Trim();
          line_nbr++;
          int nchars = line.Length;
          if (nchars == 0)
          {
            continue;
          }
          // Two is added for the line ending, so the count follows the file size roughly.
          char_nbr += nchars + 2;
          if (char_nbr > bord)
          {
            if (CALL_SAFE(progress, () => progress.tick(1)))
            {
              return;
            }
            bord += all;
          }
          // A line has the form level, optional @ID@, tag, then an @reference@ or a value. For
          // example, '0 @I1@ INDI' gives lev 0, id I1, tag INDI; '1 FAMS @F1@' gives tag FAMS, rf
          // F1; '2 DATE 1 JAN 1900' gives tag DATE, vl '1 JAN 1900'.
          string id = null, tg = null, rf = null, vl = null;
          int ind = line.IndexOf(' ');
          // A line without any space has no tag; its own text becomes the error message.
          if (ind < 0)
          {
            throw new Exception(line);
          }
          string s = line.Substring(0, ind);
          try
          {
            lev = Convert.ToInt32(s);
          }
          catch (FormatException)
          {
            throw new Exception(string.Format(X.NotNbrBegOfLine, line));
          }
          int i = ind + 1;
          while (line[i] == ' ') i++;
          int j = line.IndexOf(' ', i);
          // With only two tokens, the second is the tag and there is no value.
          if (j < 0)
          {
            tg = line.Substring(i).Trim();
            // A tag that is not in TAGS and does not start with '_' is either counted and turned
            // into a user tag, or stops the read when corrTags is off.
            if (!TAGS.Contains(tg) && tg[0] != '_')
            {
              if (corrTags)
              {
                if (!wrong_to_user.ContainsKey(tg))
                {
                  wrong_to_user.Add(tg, 1);
                }
                else
                {
                  wrong_to_user[tg] = wrong_to_user[tg] + 1;
                }
                tg = "_" + tg;
              }
              else
              {
                throw new Exception(string.Format(X.NotStdNorUser, tg));
              }
            }
          }
          else
          {
            s = line.Substring(i, j - i).Trim();
            // The second token may be a tag or an @ID@; a known or user tag is checked before
            // isAddress.
            if (TAGS.Contains(s) || s[0] == '_')
            {
              tg = s;
            }
            else if (isAddress(s))
            {
              id = s.Substring(1, s.Length - 2);
            }
            else if (corrTags)
            {
              if (!wrong_to_user.ContainsKey(s))
              {
                wrong_to_user.Add(s, 1);
              }
              else
              {
                wrong_to_user[s] = wrong_to_user[s] + 1;
              }
              tg = "_" + s;
            }
            else
            {
              throw new Exception(string.Format(X.NotIdNorStdNorUser, s));
            }

            i = j + 1;
            while (line[i] == ' ')
            {
              i++;
            }
            // After an ID, the next token is the tag and anything past it is the value.
            if (id != null)
            {
              int k = line.IndexOf(' ', i);
              if (k > 0)
              {
                tg = line.Substring(i, k - i);
                vl = line.Substring(k).Trim();
              }
              else
              {
                tg = line.Substring(i).Trim();
              }
              if (!TAGS.Contains(tg) && tg[0] != '_')
              {
                if (corrTags)
                {
                  if (!wrong_to_user.ContainsKey(tg))
                  {
                    wrong_to_user.Add(tg, 1);
                  }
                  else
                  {
                    wrong_to_user[tg] = wrong_to_user[tg] + 1;
                  }
                  tg = "_" + tg;
                }
                else
                {
                  throw new Exception(string.Format(X.NotStdNorUser, tg));
                }
              }
            }
            else
            {
              // After a tag, the rest is either one @reference@ or a plain value; spaces inside a
              // value are kept.
              s = line.Substring(i).Trim();
              if (isAddress(s))
              {
                rf = s.Substring(1, s.Length - 1 - 1);
              }
              else
              {
                vl = s;
              }
            }
          }
          // record is the previous line's record, and createRec climbs from it to find the parent.
          // A null result means TRLR and ends reading, ignoring any later lines.
          Record recent = createRec(record, lev, id, tg, rf, vl);
          if (recent == null)
          {
            break;
          }
          record = recent;
          // SCHEMA directly under the header starts schema mode; createRec drops it from the
          // header once the level falls below 2.
          if (record.parent == head && tg.Equals("SCHEMA"))
          {
            inSchema = true;
          }
          if (record.tmpl.user && record.rfr != null)
          {
            user_ref.Add(record);
          }
        }

      }
      catch (Exception ex)
      {
        // Wraps any error from the reading loop with the number of the line being read.
        throw new Exception(string.Format(X.ErrInLine, line_nbr, ex.Message));
      }
      finally
      {
        if (rd != null)
        {
          rd.Dispose();
        }
      }

      CALL_SAFE(progress, delegate()
      {
        progress.reset(X.Checking_, 6);
      });
      if (head == null)
      {
        throw new Exception(string.Format(X.NoHead, file));
      }

      // Files whose header has DEST 'Relatives' carry saved positions, so _X and _Y are read as
      // coordinates and rounded to integers.
      myFormat = "Relatives".Equals(head.getVal("DEST"));

      foreach (Person p in pers.Values)
      {
        if (myFormat)
        {
          string sn = p.getVal("_X");
          if (sn != null)
          {
            p.xC = (int)Math.Round(Convert.ToSingle(sn, FP));
          }
          sn = p.getVal("_Y");
          if (sn != null)
          {
            p.y0 = (int)Math.Round(Convert.ToSingle(sn, FP));
          }
        }
        p.update(15);
        p.calc(graph);
      }

      if (CALL_SAFE(progress, () => progress.tick(1)))
      {
        return;
      }

      // Temporary IDs are replaced once all records are known. For a record without ID, 'NOTE' +
      // NEW_ID + '1' becomes NOTE1, or NOTE2 if NOTE1 is taken. For a second record with ID X1,
      // 'X1_' + NEW_ID + '1' becomes X1_1, or the next free number.
      string[] ids = records.Keys.ToArray();
      for (int m = 0; m < ids.Length; m++)
      {
        Record rec = records[ids[m]];
        int p = ids[m].IndexOf(NEW_ID, StringComparison.Ordinal);
        if (p > 0)
        {
          string pref = ids[m].Substring(0, p);
          int q = Convert.ToInt32(ids[m].Substring(p + NEW_ID.Length));
          string first = pref + q;
          // A duplicate's ID that createRec put into duplicates may have been taken by a later
          // record; the list then gets the ID chosen here.
          List<string> dl = duplicates.Values.FirstOrDefault(l => l.Contains(first));
          int k = dl == null ? -1 : dl.IndexOf(first);
          while (records.ContainsKey(first))
          {
            q++;
            first = pref + q;
          }
          if (k >= 0)
          {
            dl[k] = first;
          }
          records.Remove(ids[m]);
          rec.id = first;
          records.Add(first, rec);
        }
      }

      // Duplicated references are added before checkRefs runs, so the copies are checked as well.
      checkDupl(head, head);
      foreach (Person p in pers.Values)
      {
        checkDupl(p, p);
      }
      foreach (Family f in fams.Values)
      {
        checkDupl(f, f);
      }
      foreach (Record r in records.Values)
      {
        checkDupl(r, r);
      }

      checkRefs(head, head);
      if (remEmpElem)
      {
        remEmpty(head);
      }

      // Families are checked before persons, so HUSB, WIFE and CHIL are repaired from the persons'
      // links first. Persons' FAMS and FAMC are then checked against the repaired families.
      ids = fams.Keys.ToArray();
      for (int i = 0; i < ids.Length; i++)
      {
        Family f = fams[ids[i]];
        f.update();
        checkRefs(f, f);
        if (remEmpElem)
        {
          remEmpty(f);
        }
      }

      if (CALL_SAFE(progress, () => progress.tick(1)))
      {
        return;
      }

      ids = pers.Keys.ToArray();
      for (int i = 0; i < ids.Length; i++)
      {
        Person p = pers[ids[i]];
        checkRefs(p, p);
        if (remEmpElem)
        {
          remEmpty(p);
        }
      }

      if (CALL_SAFE(progress, () => progress.tick(1)))
      {
        return;
      }

      ids = records.Keys.ToArray();
      for (int i = 0; i < ids.Length; i++)
      {
        Record r = records[ids[i]];
        checkRefs(r, r);
        if (remEmpElem)
        {
          remEmpty(r);
        }
      }

      if (CALL_SAFE(progress, () => progress.tick(1)))
      {
        return;
      }

      // cleanFams runs after reference repair, so it works on families whose broken member
      // references were already fixed or removed.
      cleanFams();

      if (CALL_SAFE(progress, () => progress.tick(1)))
      {
        return;
      }


      // Parsing counts are reported per tag, one warning each.
      if (wrong_to_user.Count > 0)
      {
        foreach (string s in wrong_to_user.Keys)
        {
          addWarning(string.Format(X.WrongTagToUser, s, wrong_to_user[s]));
        }
      }
      if (std0_to_user.Count > 0)
      {
        foreach (string s in std0_to_user.Keys)
        {
          addWarning(string.Format(X.ZeroLevTagToUser, s, std0_to_user[s]));
        }
      }
      if (remEmpNbr > 0)
      {
        addWarning(string.Format(X.NbrOfEmptyRemvd, remEmpNbr));
      }

      if (CALL_SAFE(progress, () => progress.tick(1)))
      {
        return;
      }


      // Each user tag with a reference gets its template's rfr set from the kind of record the
      // reference resolves to, or UNKNOWN, plus a matching help text.
      foreach (Record urfr in user_ref)
      {
        string rf = urfr.rfr;
        if (pers.ContainsKey(rf))
        {
          urfr.tmpl.rfr = "INDI";
        }
        else if (fams.ContainsKey(rf))
        {
          urfr.tmpl.rfr = "FAM";
        }
        else if (records.ContainsKey(rf))
        {
          urfr.tmpl.rfr = records[rf].tag;
        }
        else
        {
          urfr.tmpl.rfr = "UNKNOWN";
        }
        urfr.tmpl.help = "This user defined tag has type of reference to a record of " + urfr.tmpl.rfr + " tag.";
      }

    }

    /// <summary>
    /// Builds one record from a parsed line and returns the record that later lines attach to. It
    /// climbs from the previous record until it reaches one of lower level; for example, after a
    /// level-2 DATE, a level-1 line climbs to the level-0 record. No parent left means a level-0
    /// record, stored by kind in pers, fams, head or records.
    /// </summary>
    internal Record createRec(Record parent, int lev, string id, string tag, string rfr, string val)
    {
      // Any line below level 2 ends the schema block under the header.
      if (inSchema && lev < 2)
      {
        inSchema = false;
        head.remove("SCHEMA");
      }
      while (parent != null && parent.lev >= lev)
      {
        parent = parent.parent;
      }
      if (parent == null)
      {
        if (tag.Equals("INDI"))
        {
          if (id == null)
          {
            throw new Exception(X.PerWithoutID);
          }
          // Dictionary.Add throws if the ID was already used, and convert reports that as an error
          // in this line.
          Person p = new Person(id, 0, 0);
          pers.Add(p.id, p);
          return p;
        }
        else if (tag.Equals("FAM"))
        {
          if (id == null)
          {
            throw new Exception(X.FamWithoutID);
          }
          Family f = new Family(id);
          fams.Add(f.id, f);
          return f;
        }
        else if (tag.Equals("HEAD"))
        {
          head = new Header();
          return head;
        }
        else if (tag.Equals("TRLR"))
        {
          // TRLR returns null so convert stops reading.
          return null;
        }
        else if (tag.Equals("OBJE"))
        {
          addWarning(string.Format(X.OBJESkipped, id));
          // The OBJE record is not stored in any dictionary, so it and all its subrecords are read
          // and then discarded.
          return new Record(null, id, tag, rfr, val);
        }
        else
        {
          // A shared record without ID gets tag + NEW_ID + n; the warning names tag + n, the form
          // convert turns it into, with a higher number if that one is taken.
          if (id == null)
          {
            int n = 1;
            id = tag + NEW_ID + n;
            while (records.ContainsKey(id))
            {
              n++;
              id = tag + NEW_ID + n;
            }
            addWarning(string.Format(X.SharRecWithoutID, tag, tag + n));
          }
          // A level-0 tag without a standard template becomes a user tag when corrTags is on.
          if (tag[0] != '_' && !Relatives.stdtempls.ContainsKey(tag))
          {
            if (corrTags)
            {
              if (!std0_to_user.ContainsKey(tag))
              {
                std0_to_user.Add(tag, 1);
              }
              else
              {
                std0_to_user[tag] = std0_to_user[tag] + 1;
              }
              Record rec = new Record(null, id, "_" + tag, rfr, val);
              records.Add(rec.id, rec);
              return rec;
            }
            else
            {
              throw new Exception(X.ZeroLevRecNotStd);
            }
          }
          else
          {
            Record rec = new Record(null, id, tag, rfr, val);
            // A repeated ID is stored under id_ + NEW_ID + n for now, with n the lowest number
            // free in both the temporary form and the final form id_n, which goes into duplicates.
            // For example, a second record with ID N1 becomes N1_1 and a third N1_2.
            if (records.ContainsKey(id))
            {
              int n = 1;
              while (records.ContainsKey(id + "_" + NEW_ID + n) || records.ContainsKey(id + "_" + n))
              {
                n++;
              }
              string id2 = id + "_" + n;
              if (duplicates.ContainsKey(id))
              {
                duplicates[id].Add(id2);
              }
              else
              {
                List<string> ids = new List<string>();
                ids.Add(id2);
                duplicates.Add(id, ids);
              }
              addWarning($"* Found shared record with the same ID {id} as was already read from the file. This record has been saved with new ID = {id2}.");
              rec.id = id + "_" + NEW_ID + n;
            }
            records.Add(rec.id, rec);
            return rec;
          }
        }
      }
      else if (tag.Equals("CONT"))
      {
        // CONT and CONC are merged into the parent's value instead of becoming records, and the
        // parent is returned so further continuation lines find the same parent. CONT joins with a
        // line break; when the parent had no value, the text is taken without one.
        if (parent.val == null)
        {
          parent.val = val;
        }
        else
        {
          parent.val = parent.val + "\r\n" + (val == null ? "" : val);
        }
        return parent;
      }
      else if (tag.Equals("CONC"))
      {
        // CONC joins without a separator unless concSp is set.
        if (parent.val == null)
        {
          parent.val = val;
        }
        else
        {
          parent.val = parent.val + (concSp ? " " : "") + (val == null ? "" : val);
        }
        return parent;
      }
      // Any other tag becomes a child of the parent through add.
      return parent.add(tag, rfr, val);
    }

    /// <summary>
    /// Two line breaks before each warning leave a blank line between entries, and also before the
    /// first.
    /// </summary>
    internal void addWarning(string warn)
    {
      warning.Append("\r\n\r\n").Append(warn);
    }

    /// <summary>
    /// Walks a record tree. For each reference of template type 3 to an ID in duplicates, it adds a
    /// copy of the reference to the parent for each new ID, pointing at that ID. This happens only
    /// while the parent's template, looked up by the duplicated record's tag, allows more such
    /// children than it already has. rec0 is passed down unchanged.
    /// </summary>
    private void checkDupl(Record rec0, Record rec)
    {
      if (rec.parent != null && rec.tmpl.type == 3 && rec.rfr != null && duplicates.ContainsKey(rec.rfr))
      {
        foreach (string key in duplicates[rec.rfr])
        {
          string tg = records[key].tag;
          RecTemplate rt = rec.parent.tmpl.get(tg);
          if (rt != null && rt.max > rec.parent.getNbrOf(tg))
          {
            Record rcd = rec.Copy(rec.parent);
            rcd.rfr = key;
            rec.parent.add(rcd);
            addWarning($"* Reference to a shared record with ID {rec.rfr} that was found duplicate of already existed one (see above) has been duplicated as well so that new reference {rcd.rfr} refers now to that new shared record.");
          }
        }
      }
      if (rec.recs != null)
      {
        foreach (Record r in rec.recs)
        {
          checkDupl(rec0, r);
        }
      }
    }

    /// <summary>
    /// Walks the children of rec, with rec0 the level-0 record used in messages and searches. A
    /// reference of template type 15 not found in pers, or type 19 not found in fams, is repaired
    /// by finding a record that links back, chosen by the template's edit value. If none is found,
    /// it is removed. Other references to unknown IDs, and type-3 entries without an ID, are
    /// removed too. Kept children are checked recursively.
    /// </summary>
    private void checkRefs(Record rec0, Record rec)
    {
      if (rec.recs != null)
      {
        int n = rec.recs.Length;
        bool altered = false;
        for (int i = 0; i < n; i++)
        {
          bool remov = false;
          Record r = rec.recs[i];
          if (((r.tmpl.type == 15 && (r.rfr == null || !pers.ContainsKey(r.rfr))) ||
            (r.tmpl.type == 19 && (r.rfr == null || !fams.ContainsKey(r.rfr)))))
          {
            switch (r.tmpl.type)
            {

              case 15:
                switch (r.tmpl.edit)
                {
                  case 1:
                    // The husband is the first male person whose FAMS points back to this family;
                    // the wife case below matches SEX F the same way.
                    Person husb = pers.Values.FirstOrDefault(p => "M".Equals(p.getVal("SEX")) &&
                      p.getAll("FAMS")?.Any(fs => rec0.id.Equals(fs.rfr)) == true);
                    if (husb != null)
                    {
                      if (r.rfr == null)
                      {
                        addWarning(string.Format(X.HusbRefToNothing, rec0.id, husb.id));
                      }
                      else
                      {
                        addWarning(string.Format(X.HusbRefToNonExist, rec0.id, r.rfr, husb.id));
                      }
                      r.rfr = husb.id;
                    }
                    else
                    {
                      remov = true;
                      if (r.rfr == null)
                      {
                        addWarning(string.Format(X.HusbRefToNothingNotFound, rec0.id));
                      }
                      else
                      {
                        addWarning(string.Format(X.HusbRefToNotExistNotFound, rec0.id, r.rfr));
                      }
                    }
                    break;
                  case 2:
                    Person wife = pers.Values.FirstOrDefault(p => "F".Equals(p.getVal("SEX")) &&
                      p.getAll("FAMS")?.Any(fs => rec0.id.Equals(fs.rfr)) == true);
                    if (wife != null)
                    {
                      if (r.rfr == null)
                      {
                        addWarning(string.Format(X.WifeRefToNothing, rec0.id, wife.id));
                      }
                      else
                      {
                        addWarning(string.Format(X.WifeRefToNonExist, rec0.id, r.rfr, wife.id));
                      }
                      r.rfr = wife.id;
                    }
                    else
                    {
                      remov = true;
                      if (r.rfr == null)
                      {
                        addWarning(string.Format(X.WifeRefToNothingNotFound, rec0.id));
                      }
                      else
                      {
                        addWarning(string.Format(X.WifeRefToNotExistNotFound, rec0.id, r.rfr));
                      }
                    }
                    break;
                  case 3:
                    // Children already listed in CHIL are excluded so the same person is not
                    // linked twice; the first other person with a FAMC to this family is taken.
                    HashSet<string> ids = new HashSet<string>();
                    Record[] chils = rec0.getAll("CHIL");
                    if (chils != null)
                    {
                      foreach (Record chil in chils)
                      {
                        if (chil.rfr != null)
                        {
                          ids.Add(chil.rfr);
                        }
                      }
                    }
                    Person child = pers.Values.FirstOrDefault(p => !ids.Contains(p.id) &&
                      p.getAll("FAMC")?.Any(fc => rec0.id.Equals(fc.rfr)) == true);
                    if (child != null)
                    {
                      if (r.rfr == null)
                      {
                        addWarning(string.Format(X.ChildRefToNothing, rec0.id, child.id));
                      }
                      else
                      {
                        addWarning(string.Format(X.ChildRefToNonExist, rec0.id, r.rfr, child.id));
                      }
                      r.rfr = child.id;
                    }
                    else
                    {
                      remov = true;
                      if (r.rfr == null)
                      {
                        addWarning(string.Format(X.ChildRefToNothingNotFound, rec0.id));
                      }
                      else
                      {
                        addWarning(string.Format(X.ChildRefToNotExistNotFound, rec0.id, r.rfr));
                      }
                    }
                    break;
                }
                break;
              case 19:
                switch (r.tmpl.edit)
                {
                  case 1:
                    // A family already linked by another FAMS of this person is not taken again.
                    Family spouseFam = fams.Values.FirstOrDefault(f =>
                      rec0.getAll("FAMS").All(fs => !f.id.Equals(fs.rfr)) &&
                      (rec0.id.Equals(f.get("HUSB")?.rfr) || rec0.id.Equals(f.get("WIFE")?.rfr)));
                    if (spouseFam != null)
                    {
                      if (rec0.id.Equals(spouseFam.get("HUSB")?.rfr))
                      {
                        if (r.rfr == null)
                        {
                          addWarning(string.Format(X.FamHusbRefToNothing, rec0.id, spouseFam.id));
                        }
                        else
                        {
                          addWarning(string.Format(X.FamHusbRefToNonExist, rec0.id, r.rfr, spouseFam.id));
                        }
                      }
                      else
                      {
                        if (r.rfr == null)
                        {
                          addWarning(string.Format(X.FamWifeRefToNothing, rec0.id, spouseFam.id));
                        }
                        else
                        {
                          addWarning(string.Format(X.FamWifeRefToNonExist, rec0.id, r.rfr, spouseFam.id));
                        }
                      }
                      r.rfr = spouseFam.id;
                    }
                    else
                    {
                      remov = true;
                      if (r.rfr == null)
                      {
                        addWarning(string.Format(X.FamsRefToNothingNotFound, rec0.id));
                      }
                      else
                      {
                        addWarning(string.Format(X.FamsRefToNotExistNotFound, rec0.id, r.rfr));
                      }
                    }
                    break;
                  case 2:
                    // Families already in this person's FAMC are excluded; the first other family
                    // listing this person as CHIL is taken.
                    HashSet<string> ids = new HashSet<string>();
                    Record[] famcs = rec0.getAll("FAMC");
                    if (famcs != null)
                    {
                      foreach (Record famc in famcs)
                      {
                        if (famc.rfr != null)
                        {
                          ids.Add(famc.rfr);
                        }
                      }
                    }
                    Family childFam = fams.Values.FirstOrDefault(f => !ids.Contains(f.id) &&
                      f.getAll("CHIL")?.Any(ch => rec0.id.Equals(ch.rfr)) == true);
                    if (childFam != null)
                    {
                      if (r.rfr == null)
                      {
                        addWarning(string.Format(X.FamChildRefToNothing, rec0.id, childFam.id));
                      }
                      else
                      {
                        addWarning(string.Format(X.FamChildRefToNonExist, rec0.id, r.rfr, childFam.id));
                      }
                      r.rfr = childFam.id;
                    }
                    else
                    {
                      remov = true;
                      if (r.rfr == null)
                      {
                        addWarning(string.Format(X.FamChildRefToNothingNotFound, rec0.id));
                      }
                      else
                      {
                        addWarning(string.Format(X.FamChildRefToNotExistNotFound, rec0.id, r.rfr));
                      }
                    }
                    break;
                }
                break;
            }
          }
          else if (r.rfr != null && !pers.ContainsKey(r.rfr) && !fams.ContainsKey(r.rfr) &&
            !records.ContainsKey(r.rfr))
          {
            // A reference to an ID unknown to pers, fams and records is dropped.
            remov = true;
            addWarning(string.Format(X.RefToNotExist, r.tag, r.tmpl.def, rec0.tmpl.def,
              rec0.id, r.GetType().Name, r.rfr, r.tag + ": " + r));
          }
          else if (r.rfr == null && r.tmpl.type == 3)
          {
            // A type-3 entry without a reference is dropped.
            remov = true;
            addWarning(string.Format(X.RefToNothing, r.tag, r.tmpl.def, rec0.tmpl.def,
              rec0.id, r.tag + ": " + r));
          }
          // Removal shifts later children left and repeats index i, so the shifted child is
          // checked next; for example, removing index 1 of 4 leaves n = 3. The array is cut to n
          // after the loop. When the only child is removed, recs becomes null.
          if (remov)
          {
            if (n == 1)
            {
              rec.recs = null;
              return;
            }
            for (int j = i; j < n - 1; j++)
            {
              rec.recs[j] = rec.recs[j + 1];
            }
            altered = true;
            i--;
            n--;
            continue;
          }
          // Children of a kept entry are checked with the same rec0.
          if (r.recs != null)
          {
            foreach (Record r1 in r.recs)
            {
              checkRefs(rec0, r1);
            }
          }
        }
        if (altered)
        {
          Record[] rs = new Record[n];
          Array.Copy(rec.recs, 0, rs, 0, n);
          rec.recs = rs;
        }
      }
    }

    /// <summary>
    /// Returns true when rec has no value, no reference and no children, so its caller removes it.
    /// Children are handled first, so a child that becomes empty after losing its own empty
    /// children is removed too. Removals are counted in remEmpNbr, except when the last child goes
    /// and recs is set to null. convert ignores the top-level result.
    /// </summary>
    private bool remEmpty(Record rec)
    {
      if (rec.val == null && rec.rfr == null && rec.recs == null)
      {
        return true;
      }
      if (rec.recs != null)
      {
        bool altered;
        int n = rec.recs.Length;
        altered = false;
        for (int i = 0; i < n; i++)
        {
          Record r = rec.recs[i];
          if (remEmpty(r))
          {
            if (n == 1)
            {
              rec.recs = null;
              if (rec.val != null || rec.rfr != null)
              {
                return false;
              }
              return true;
            }
            for (int j = i; j < n - 1; j++)
            {
              rec.recs[j] = rec.recs[j + 1];
            }
            altered = true;
            remEmpNbr++;
            i--;
            n--;
          }
        }
        if (altered)
        {
          Record[] rs = new Record[n];
          Array.Copy(rec.recs, 0, rs, 0, n);
          rec.recs = rs;
        }
      }
      return false;
    }

    /// <summary>
    /// A null from remains leaves a family alone, and an empty string removes it. With remEmpFam
    /// set, any other result also removes it, and the person named by the remaining tag loses its
    /// first record referencing the family. Otherwise, CHIL adds an unnamed father and mother, WIFE
    /// adds a husband and HUSB adds a wife. Each new person gets a fresh P-number ID and a FAMS
    /// link back.
    /// </summary>
    internal void cleanFams()
    {
      string rem;
      bool removed = false;
      string[] ids = fams.Keys.ToArray();
      for (int i = 0; i < ids.Length; i++)
      {
        Family f = fams[ids[i]];
        rem = f.remains();
        if (rem != null)
        {
          if (remEmpFam || rem.Length == 0)
          {
            fams.Remove(ids[i]);
            removed = true;
            if (rem.Length == 0)
            {
              addWarning(string.Format(X.EmptyFamRemoved, f.id, "FAM: " + f));
            }
            else
            {
              addWarning(string.Format(X.OneMemFamRemoved, f.id, "FAM: " + f));
              Record r = f.get(rem);
              Person p = pers[r.rfr];
              // Only the first reference from this person to the family is removed.
              foreach (Record r1 in p.recs)
              {
                if (r1.rfr != null && r1.rfr.Equals(f.id))
                {
                  p.remove(r1);
                  break;
                }
              }
            }
          }
          else if (rem.Equals("CHIL"))
          {
            // The father is added to pers before the mother's ID is chosen, so getNewID gives them
            // different IDs.
            Person pp = new Person(getNewID(pers.Keys.AsEnumerable(), "P"), 0, 0);
            pp.add("NAME", null, "//");
            pp.add("SEX", null, "M");
            pp.fam = X.unknown;
            pp.sex = 'M';
            pp.bg = 0xFFD2D2;
            pp.calc(graph);
            pp.add("FAMS", f.id, null);
            f.add("HUSB", pp.id, null);
            pers.Add(pp.id, pp);
            Person pp2 = new Person(getNewID(pers.Keys.AsEnumerable(), "P"), 0, 0);
            pp2.add("NAME", null, "//");
            pp2.add("SEX", null, "F");
            pp2.fam = X.unknown;
            pp2.sex = 'F';
            pp2.bg = 0xA0FFFF;
            pp2.calc(graph);
            pp2.add("FAMS", f.id, null);
            f.add("WIFE", pp2.id, null);
            pers.Add(pp2.id, pp2);
            addWarning(string.Format(X.FathMothAdded, pp.id, pp2.id, f.id));
          }
          else
          {
            Person pp = new Person(getNewID(pers.Keys.AsEnumerable(), "P"), 0, 0);
            // The new spouse gets the empty name '//', and its sex and background are set from
            // which partner remains.
            pp.add("NAME", null, "//");
            if (rem.Equals("WIFE"))
            {
              pp.add("SEX", null, "M");
              f.add("HUSB", pp.id, null);
              pp.sex = 'M';
              pp.bg = 0xFFD2D2;
            }
            else if (rem.Equals("HUSB"))
            {
              pp.add("SEX", null, "F");
              f.add("WIFE", pp.id, null);
              pp.sex = 'F';
              pp.bg = 0xA0FFFF;
            }
            pp.fam = X.unknown;
            pp.calc(graph);
            pers.Add(pp.id, pp);
            pp.add("FAMS", f.id, null);
            addWarning(string.Format(X.MissSpouseAdded, pp.id, f.id));
          }
        }
      }
      // One note follows all removals.
      if (removed)
      {
        addWarning(X.MembNotRemoved);
      }
    }

    /// <summary>
    /// Returns the prefix, without a leading '_', followed by the smallest number from 1 that is
    /// not in set; for example, with P1 and P2 taken and prefix P, it returns P3. prefix must not
    /// be empty, since its first character is read.
    /// </summary>
    public static string getNewID(IEnumerable<string> set, string prefix)
    {
      if (prefix[0] == '_')
      {
        prefix = prefix.Substring(1);
      }

      int i = 1;
      string first = prefix + i;
      while (set.Contains(first))
      {
        first = prefix + ++i;
      }
      return first;
    }

    private static bool isAddress(string str)
    {
      int len = str.Length;
      if (len > 2 && str[0] == '@' && str[1] != '#' && str[len - 1] == '@')
      {
        return true;
      }
      return false;
    }

  }

}
