/*
 * Provides a toolbar text box that shows gray hint text until it is focused. On Enter it lists
 * every person who matches all the typed words. Each space-separated word becomes a
 * case-insensitive regex, and a person is kept only if SearchDlg.isAnywhere matches each one. The
 * result goes to the owner's person list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TelnoRia { 
  
  internal class QuickSearch:ToolStripTextBox {
    private Relatives rel;
    private static string hint=Properties.X.QSlabel;
    private char[] del=new char[]{' '};

    internal QuickSearch(Relatives r) {
      rel=r;
      Text=hint;
      ForeColor=Color.Gray;
      BorderStyle=BorderStyle.FixedSingle;
      AutoSize=false; 
      Width=150; 
      ToolTip tt=new ToolTip();
      tt.AutoPopDelay=5000; tt.InitialDelay=500;
      tt.SetToolTip(TextBox, Properties.X.QStooltip);
    }

    protected override void OnGotFocus(EventArgs e) {
      // Only the hint is cleared, so text the user typed is kept when focus returns.
      if (Text.Equals(hint)) {
        Text="";
        ForeColor=Color.Black;
      }
      base.OnGotFocus(e);
    }

    protected override void OnLostFocus(EventArgs e) {
      if (Text.Equals("")) {
        Text=hint;
        ForeColor=Color.Gray;
      }
    }
    
    protected override void OnKeyDown(KeyEventArgs e) {
      if (e.KeyCode==Keys.Return) {
        string[] sa=Text.Split(del, StringSplitOptions.RemoveEmptyEntries);
        int len=sa.Length;
        // Blank or all-space input does nothing.
        if (len==0) return;
        rel.Cursor=Cursors.WaitCursor;
        Regex[] re=new Regex[len];
        for (int i=0; i<len; ++i)
          re[i]=new Regex(U.MAKE_REGEX(sa[i]),
            RegexOptions.IgnoreCase);
        List<Person> slist=new List<Person>();
        foreach (Person p in rel.pers.Values) {
          // brk ends true only if every regex matched; the first miss resets it and stops the
          // inner loop.
          bool brk=false;
          foreach (Regex r in re) {
            if (!SearchDlg.isAnywhere(p, r)) {
              brk=false;
              break;
            } else 
              brk=true;
          }
          if (brk) slist.Add(p);
        }    
        rel.persList.show(slist, null);
        rel.Cursor=Cursors.Default;
      }
    }
  }
}
