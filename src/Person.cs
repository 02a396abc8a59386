/*
 * Represents an individual as an INDI record tree plus cached layout and display fields: position,
 * box bounds, name parts, sex, date text and colors. read rebuilds a person from the stream, turns
 * _X and _Y into the box center and top, and splits NAME into given name, family name and suffix.
 * It then calls update(10) for sex and colors. write first calls downdate so the current position
 * is stored back in the _X and _Y records. calc measures text to set the box bounds, and copyPos
 * and setPos save and restore those bounds. Equality and hashing use only id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;

namespace TelnoRia {

  [System.SerializableAttribute()]
  internal class Person:Record {
    /// <summary>
    /// xC is the horizontal center and y0 the top of the box; x0, x1 and y1 are derived from them
    /// by calc.
    /// </summary>
    internal int x0=0, y0=0, xC=0;
    internal int x1=0, y1=0;
    internal char sex='U';
    internal string fam="";
    internal string name="";
    internal string dates="";
    internal int sn=0, sf=0, sd=0;
    internal int fg, bg;

    internal Person() {
      tag="INDI";
    }

    internal Person(string i) {
      id=i;
      tag="INDI";
      RecTemplate.getTemplate(this);
    }

		internal Person(string i, int x, int y) {
			id=i;
			xC=x;
			y0=y;
			tag="INDI";
			RecTemplate.getTemplate(this);
		}

    internal override void write(MBinaryWriter dos) {
      downdate();
      dos.WriteASCII(id);
      if (recs!=null) {
        int n=recs.Length;
        dos.WriteUInt16LE((ushort)n);
        for (int i=0; i<n; ++i)
          recs[i].write(dos);
      } else
        dos.WriteUInt16LE(0);
    }

    internal static Person read(MBinaryReader dis) {
      Person p=new Person(dis.ReadASCII());
      int n=dis.ReadUInt16LE();
      if (n>0) {
        p.recs=new Record[n];
        for (int i=0; i<n; ++i) 
          p.recs[i]=Record.read(p, dis);
      }
      // Coordinates are parsed as floats with U.FP and rounded to the nearest integer, so 12.6
      // becomes 13.
      p.xC=(int)Math.Round(Convert.ToSingle(
        p.getVal("_X"), U.FP));
      p.y0=(int)Math.Round(Convert.ToSingle(
        p.getVal("_Y"), U.FP));
      Record nr=p.get("NAME");
      if (nr!=null) {
        string[] np=U.SPLIT_NAME(nr.val);
        if (np[0]!=null) p.name=np[0];
        if (np[1]!=null) p.fam=np[1];
        // A suffix found in the name string is added as an NSFX child only when none exists, so it
        // is never duplicated.
        if (np[2]!=null) {
          Record r2=nr.get("NSFX");
          if (r2==null) nr.add("NSFX", null, np[2]);
        }
      }
      // 10 sets bits 2 and 8, sex then colors; that order lets the default background depend on
      // sex. Name and dates are not refreshed here.
      p.update(10);
      return p;
    }

    public override bool Equals(object p) {
      if (!(p is Person)) return false;
      return id.Equals(((Person)p).id);
    }

    /// <summary>
    /// Removes only the first FAMS link to f, or failing that the first FAMC link, and reports
    /// whether a link was removed.
    /// </summary>
    internal bool remFam(Family f) {
      Record[] pfs=getAll("FAMS");
      if (pfs!=null) {
        for (int i=0; i<pfs.Length; ++i) {
          if (f.id.Equals(pfs[i].rfr)) {
            remove(pfs[i]);
            return true;
          }
        }
      }  
      pfs=getAll("FAMC");
      if (pfs!=null) {
        for (int i=0; i<pfs.Length; ++i) {
          if (f.id.Equals(pfs[i].rfr)) {
            remove(pfs[i]);
            return true;
          }
        }      
      } 
      return false;
    } 

    /// <summary>
    /// Returns null, not an empty list, when there are no family links. fams must hold every linked
    /// id, or the dictionary indexer throws.
    /// </summary>
    internal List<Family> getFamilies(Dictionary<string, Family> fams) {
      List<Family> pfams=null;
      if (recs!=null) {
        foreach (Record f in recs) {
          if (f.tag.Equals("FAMS") || f.tag.Equals("FAMC")) {
            if (pfams==null) pfams=new List<Family>();
            pfams.Add(fams[f.rfr]);
          }
        }
      }   
      return pfams;
    }

    public override Record Copy() {
      // The constructor applies the template first; recs is then replaced by deep copies owned by
      // the new person.
      Person p=new Person(id, xC, y0);
      p.x1=x1; p.y1=y1; 
      p.x0=x0;
      p.sex=sex;
      p.fam=fam;
      p.name=name;
      if (recs!=null) {
        int n=recs.Length;
        p.recs=new Record[n];
        for (int i=0; i<n; ++i)
          p.recs[i]=recs[i].Copy(p);
      }
      p.sn=sn; p.sf=sf; p.sd=sd;
      p.dates=dates;
      p.fg=fg; p.bg=bg;
      return p;
    }

    public override int GetHashCode() {
      return id.GetHashCode();
    }

    /// <summary>
    /// Form 0 gives empty text. Form 1 wraps the dates in parentheses with labels, such as " (1900
    /// - 1980)". Form 2 starts a new line with a longer label. Form 3 is the compact text that calc
    /// uses.
    /// </summary>
    internal string getDates(int form) {
      if (form==0) return "";
      StringBuilder d=new StringBuilder();
      string b=U.CLEAN_DATE(getVal(new string[]{"BIRT", "DATE"}));
      bool hb=!string.IsNullOrEmpty(b);
      string e=U.CLEAN_DATE(getVal(new string[]{"DEAT", "DATE"}));
      bool he=!string.IsNullOrEmpty(e);
      switch (form) {
      case 1:
        if (hb|he) d.Append(" (");
        if (hb & he) d.Append(b).Append(" - ").Append(e);
        else if (hb & !he) d.Append(Properties.X.b).Append(" ").Append(b);
        else if (!hb & he) d.Append(Properties.X.d).Append(" ").Append(e);
        if (hb|he) d.Append(")");
        break;
      case 2:
        if (hb & !he)
          d.Append("\r\n").Append(Properties.X.BirthDate2).Append(b);
        else if (he & !hb) 
          d.Append("\r\n").Append(Properties.X.DeathDate2).Append(e);
        else if (hb & he)
          d.Append("\r\n").
            Append(Properties.X.YearsLife).
            Append(b).Append(" - ").Append(e);
        break;
      case 3:
        if (hb & he) d.Append(b).Append(" - ").Append(e);
        else if (hb & !he) d.Append(Properties.X.b).Append(b);
        else if (!hb & he) d.Append(Properties.X.d).Append(e);
        break;
      }
      return d.ToString();
    }

    internal void calc(Graphics g) {
      dates=getDates(3);
      Size s=System.Drawing.Size.Empty;
      IntPtr hdc=g.GetHdc();
      U.SelectObject(hdc, U.pFONT);
      U.GetTextExtentPoint32(hdc, name, name.Length, out s);
      int mxw=s.Width;
      U.GetTextExtentPoint32(hdc, fam, fam.Length, out s);
      int fw=s.Width;
      U.GetTextExtentPoint32(hdc, dates, dates.Length, out s);
      int dw=s.Width;
      g.ReleaseHdc();

      int w=mxw; 
      if (fw>w) w=fw;
      if (dw>w) w=dw; 
      // The width is the widest of the three text lines plus 9, centered on xC with a 2-pixel left
      // shift; for example, xC=200 with widest 91 gives w=100, x0=148 and x1=248.
      w=w+9;

      x0=xC-w/2-2; x1=x0+w; y1=y0+U.HEI; //boundaries
    }

    internal void update(int what) {
      // Bits choose what to refresh: 1 name, 2 sex, 4 dates, 8 colors.
      if ((what&1)==1) {//name
        Record nr=get("NAME");
        if (nr!=null) {
          string[] np=U.SPLIT_NAME(nr.val);
          name=np[0]==null?"":np[0];
          fam=np[1]==null?"":np[1];
          // An empty name is replaced with placeholder text, both on screen and in the NAME
          // record.
          if (fam.Length==0 && name.Length==0) {
            fam=Properties.X.unknown;
            nr.val=Properties.X._unknown_;
          }
          if (np[2]!=null) name=name+" "+np[2];
        } else {//something wrong!!!
          name="";
          fam=Properties.X.unknown;
          add("NAME", null, Properties.X._unknown_);
        }
      }

      if ((what&2)==2) {//sex
        string s=getVal("SEX");
        sex=(s!=null && s.Length>0)?s[0]:'U';
      }

      if ((what&4)==4) {//dates
        dates=getDates(3);
      }

      // Colors are stored as hexadecimal. Without _BG the default depends on sex, which is why the
      // sex bit is handled earlier in the same call.
      if ((what&8)==8) {//colors   
        string c=getVal("_FG");
        if (c!=null)
          fg=U.GET_DC_CLR(Convert.ToInt32(c, 16));
        else fg=0;
        c=getVal("_BG");
        if (c!=null)
          bg=U.GET_DC_CLR(Convert.ToInt32(c, 16));
        else 
          bg=sex=='M'?16765650:
            (sex=='F'?10551295:13816530);
      }
    }

    /// <summary>
    /// Stores the center and top as strings so write saves them; read parses them again.
    /// </summary>
    internal void downdate() {
      string ss=xC.ToString();
      Record sr=get("_X");
      if (sr==null)
        add("_X", null, ss);
      else 
        sr.val=ss;
      ss=y0.ToString();
      sr=get("_Y");
      if (sr==null)
        add("_Y", null, ss);
      else 
        sr.val=ss;
    }

    internal PersonPos copyPos() {
      PersonPos pp=new PersonPos();
      pp.id=id;
      pp.x0=x0; pp.y0=y0; pp.xC=xC;
      pp.x1=x1; pp.y1=y1; 
      return pp;
    }

    /// <summary>
    /// Applies the given bounds and returns the previous ones, so the returned value can undo the
    /// change.
    /// </summary>
    internal PersonPos setPos(PersonPos pp) {
      PersonPos pold=new PersonPos();
      pold.id=id;
      pold.x0=x0; pold.y0=y0; pold.xC=xC;
      pold.x1=x1; pold.y1=y1; 
      x0=pp.x0; y0=pp.y0; xC=pp.xC;
      x1=pp.x1; y1=pp.y1; 
      return pold;
    }
  }

  internal class PersonPos {
    internal string id;
    internal int x0, y0, xC, x1, y1;

    public override int GetHashCode() {
      return id.GetHashCode();
    }
  }
}
