/*
 * Keeps the file header as a record tree built from the header template. The full constructor adds
 * source, destination and format sub-records only where they are missing. getGedcomHeader edits a
 * copy, replacing those entries plus charset and submitter and stamping the current date and time,
 * so the stored header is not changed. write and read use a 16-bit child count followed by the
 * children, and read treats a leading SCHEMA record as template data rather than a header child.
 * update applies the _BG color to the tree canvas.
 */
using System;

namespace TelnoRia {

  internal class Header:Record {
    /// <summary>
    /// Background color as an integer, set by update from the hex _BG value or from the default
    /// color.
    /// </summary>
    internal int bg;

    internal Header() {
      id="Header";
      tag="HEAD";
      RecTemplate.getTemplate(this);
    }

    internal Header(bool full) {
      id="Header";
      tag="HEAD";
      RecTemplate.getTemplate(this);
      if (full) {
        if (get("SOUR")==null) addSOUR();
        if (get("DEST")==null) addDEST();
        if (get("GEDC")==null) addGEDC();
      }
    }

    internal Header getGedcomHeader(Record subm, string charset) {
      // Editing a copy keeps this header's own SOUR, DEST, GEDC, CHAR and SUBM children unchanged
      // by the export.
      Header h=(Header)Copy();
      h.remove("SOUR");
      h.addSOUR();
      h.remove("DEST");
      h.addDEST();
      h.remove("GEDC");
      h.addGEDC();
      h.remove("CHAR");
      h.add("CHAR", null, charset);
      if (subm!=null) {
        h.remove("SUBM");
        h.add("SUBM", subm.id, null);
      }
      h.setDate();
      return h;
    }

    internal void setFile(string f) {
      // An existing FILE child is updated in place, so repeated calls never add a second one.
      Record fr=get("FILE");
      if (fr==null) add("FILE",null,f);
      else fr.val=f;
    }

    private void addDEST() {
            add("DEST", null, "Relatives");
    }

    private void addSOUR() {
      Record s=add("SOUR", null, "Relatives");
      s.add("VERS", null, "1.1");
      s.add("NAME", null, "Relatives");
      s.add("CORP", null, "J.Smith").add("ADDR", null, "support@vendor.example");
    }

    private void addGEDC() {
      Record gr=add("GEDC", null, null);
      gr.add("VERS", null, "5.5");
      gr.add("FORM" , null, "LINEAGE-LINKED");
    }

    internal void setDate() {
      Record date=get("DATE");
      if (date==null)
        add("DATE", null, U.GET_DATE()).add("TIME", null, U.GET_TIME());
      else {
        date.val=U.GET_DATE();
        Record t=date.get("TIME");
        if (t==null)
          date.add("TIME", null, U.GET_TIME());
        else
          t.val=U.GET_TIME();
      }
    }

    internal override void write(MBinaryWriter dos) {
      if (recs!=null) {
        int n=recs.Length;
        dos.WriteUInt16LE((ushort)n);
        for (int i=0; i<n; ++i)
          recs[i].write(dos);
      } else
        dos.WriteUInt16LE(0);
    }

    internal static Header read(MBinaryReader dis) {
      Header h=new Header();
      int n=dis.ReadUInt16LE();
      if (n>0) {
        Record fr=Record.read(h, dis);
        // A SCHEMA record uses one of the n counted slots, so the header keeps n-1 children; for
        // example, n=3 with SCHEMA first leaves two header records.
        if (fr.tag.Equals("SCHEMA")) {
          Relatives.addUserTemplsFromSchemaRec(fr, null);
          Relatives.tmplChgd=true;
          h.recs=new Record[n-1];
          for (int i=0; i<n-1; ++i) 
            h.recs[i]=Record.read(h, dis);
        } else {
          h.recs=new Record[n];
          h.recs[0]=fr;
          for (int i=1; i<n; ++i)
            h.recs[i]=Record.read(h, dis);
        }
      }
      return h;
    }

    public override Record Copy() {
      Header h=new Header();
      if (recs!=null) {
        int n=recs.Length;
        h.recs=new Record[n];
        for (int i=0; i<n; ++i)
          h.recs[i]=recs[i].Copy(h);
      }
      return h;
    }

    internal void update(TreeCanvas tc) {
      string cc=getVal("_BG");
      if (cc!=null) {
        // The value is parsed as hexadecimal, so "FFFFFF" gives 16777215.
        bg=Convert.ToInt32(cc, 16);
      } else
        bg=U.BG_CLR.ToArgb();
      tc.BackColor=U.COLOR(bg);
    }

    public override int GetHashCode() {
      return id.GetHashCode();
    }
  }
}
