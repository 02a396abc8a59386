/*
 * Edits one date string in a modal dialog. The constructor builds one table row per date form:
 * exact, period, range, approximate, interpreted and phrase. Each row is headed by a radio button
 * added to rbg. The Value setter then loads the target text box's current text into those
 * controls. On Save, btn_Click rebuilds one string from the checked row, validates it, keeps the
 * dialog open with an error message on bad input, and writes the result back to the target. The
 * static pat regex decides whether incoming text is a structured date, and text it rejects is
 * loaded as a free phrase.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;
using GenSoftProps = TelnoRia.Properties;

#pragma warning disable CA1416 // Проверка совместимости платформы
#pragma warning disable CS0109 // Член не скрывает доступные элементы.

namespace TelnoRia {

  class DateAdvanced : Form {
    internal Relatives rel;
    internal Edit owner;
    internal TextBox target;
    internal Label lb81;
    internal CheckBox cb82a, cb82b;
    internal ComboBox ch81, ch82;
    internal TextBox tf81, tf82;
    internal RadioButtonGroup rbg;
    internal RadioButton cb81,
       cb82, cb83, cb84, cb85, cb86;
    internal DateEdit de81, de82, de83, de84,
       de85, de86, de87;
    internal Button bOk, bCanc, bHelp;

    /// <summary>
    /// Shows, blocks on and disposes the whole dialog before returning, so callers read the result
    /// from targ rather than from this object.
    /// </summary>
    internal DateAdvanced(Relatives r, Edit d, TextBox targ) {
      rel = r;
      owner = d;
      target = targ;
      Icon = GenSoftProps.X.RelIcon;
      ShowInTaskbar = false;
      SuspendLayout();


      // Column 0 holds the radio buttons, column 1 the qualifiers (checkbox, combo or label),
      // column 2 the first date, column 3 a connector and column 4 the second date.
      TableLayoutPanel tlpmain = new TableLayoutPanel() {
        RowCount = 6,
        ColumnCount = 5,
        AutoSize = true,
        Padding = new Padding(5, 0, 0, 0)
      };

      rbg = new RadioButtonGroup();

      // Checked by default, so empty input, which the Value setter ignores, leaves the exact-date
      // form selected.
      cb81 = new RadioButton() {
        AutoSize = true,
        Anchor = AnchorStyles.Left,
        Checked = true
      };
      rbg.add(cb81);
      cb81.Text = GenSoftProps.X.ExtDate;
      tlpmain.Controls.Add(cb81, 0, 0);
      de81 = new DateEdit(true, true);
      tlpmain.Controls.Add(de81, 2, 0);

      cb82 = new RadioButton() {
        AutoSize = true,
        Anchor = AnchorStyles.Left
      };
      rbg.add(cb82);
      cb82.Text = GenSoftProps.X.DatePeriod;
      tlpmain.Controls.Add(cb82, 0, 1);
      // The FROM and TO boxes let either end of a period be left out; btn_Click rejects the period
      // only when both are unticked.
      cb82a = new CheckBox() {
        AutoSize = true,
        Text = "FROM",
        Anchor = AnchorStyles.Left
      };
      tlpmain.Controls.Add(cb82a, 1, 1);
      de82 = new DateEdit(true, true);
      tlpmain.Controls.Add(de82, 2, 1);
      cb82b = new CheckBox() {
        Text = "TO",
        AutoSize = true,
        Anchor = AnchorStyles.Left
      };
      tlpmain.Controls.Add(cb82b, 3, 1);
      de83 = new DateEdit(true, true);
      tlpmain.Controls.Add(de83, 4, 1);

      cb83 = new RadioButton() {
        AutoSize = true,
        Anchor = AnchorStyles.Left,
        Text = GenSoftProps.X.DateRange
      };
      rbg.add(cb83);
      tlpmain.Controls.Add(cb83, 0, 2);
      ch81 = new ComboBox() {
        Anchor = AnchorStyles.Left,
        DropDownStyle = ComboBoxStyle.DropDownList
      };
      ch81.SelectedValueChanged += ch81_SelectedValueChanged;
      // Item order is relied on elsewhere: index 0 means BET in ch81_SelectedValueChanged, in the
      // btn_Click switch and in the Value setter, with 1 for BEF and 2 for AFT.
      ch81.Items.Add("BET");
      ch81.Items.Add("BEF");
      ch81.Items.Add("AFT");
      U.CalcSize(ch81);
      tlpmain.Controls.Add(ch81, 1, 2);
      de84 = new DateEdit(true, true);
      tlpmain.Controls.Add(de84, 2, 2);
      lb81 = new Label() {
        AutoSize = true,
        Text = "AND",
        TextAlign = ContentAlignment.MiddleCenter,
        Dock = DockStyle.Fill
      };
      tlpmain.Controls.Add(lb81, 3, 2);
      de85 = new DateEdit(true, true);
      tlpmain.Controls.Add(de85, 4, 2);

      cb84 = new RadioButton() {
        AutoSize = true,
        Anchor = AnchorStyles.Left,
        Text = GenSoftProps.X.AproxDate
      };
      rbg.add(cb84);
      tlpmain.Controls.Add(cb84, 0, 3);
      ch82 = new ComboBox() {
        Anchor = AnchorStyles.Left,
        DropDownStyle = ComboBoxStyle.DropDownList
      };
      // The selected item's text is copied verbatim into the result, and the Value setter selects
      // an item by the upper-cased three-letter prefix, so these texts must stay in that exact
      // form.
      ch82.Items.Add("ABT");
      ch82.Items.Add("CAL");
      ch82.Items.Add("EST");
      U.CalcSize(ch82);
      tlpmain.Controls.Add(ch82, 1, 3);
      de86 = new DateEdit(true, true);
      tlpmain.Controls.Add(de86, 2, 3);

      cb85 = new RadioButton() {
        Text = GenSoftProps.X.InterpDate,
        AutoSize = true,
        Anchor = AnchorStyles.Left
      };
      rbg.add(cb85);
      tlpmain.Controls.Add(cb85, 0, 4);
      Label lb82 = new Label() {
        Text = "INT",
        AutoSize = true,
        TextAlign = ContentAlignment.MiddleCenter,
        Dock = DockStyle.Fill
      };
      tlpmain.Controls.Add(lb82, 1, 4);
      de87 = new DateEdit(true, true);
      tlpmain.Controls.Add(de87, 2, 4);
      tf81 = new TextBox();
      tf81.Size = new Size(240, tf81.PreferredHeight);
      TFinPars acttxt1 = new TFinPars(tf81) {
        Anchor = AnchorStyles.Left
      };
      tlpmain.Controls.Add(acttxt1, 3, 4);
      tlpmain.SetColumnSpan(acttxt1, 2);
      cb86 = new RadioButton() {
        AutoSize = true,
        Anchor = AnchorStyles.Left,
        Text = GenSoftProps.X.DatePhrase
      };
      rbg.add(cb86);
      tlpmain.Controls.Add(cb86, 0, 5);
      tf82 = new TextBox();
      tf82.Size = new Size(500, tf82.PreferredHeight);
      TFinPars acttxt2 = new TFinPars(tf82) {
        Anchor = AnchorStyles.Left
      };
      tlpmain.Controls.Add(acttxt2, 1, 5);
      tlpmain.SetColumnSpan(acttxt2, 4);

      Controls.Add(tlpmain);

      TableLayoutPanel tlpbtn = new TableLayoutPanel() {
        RowCount = 1,
        ColumnCount = 3,
        AutoSize = true,
        Dock = DockStyle.Bottom
      };
      // The two percent columns share the spare width equally, which keeps the auto-sized middle
      // column, holding Cancel, centred, with Save pushed to the right edge of the first column.
      tlpbtn.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50.0F));
      tlpbtn.ColumnStyles.Add(new ColumnStyle());
      tlpbtn.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50.0F));

      bOk = new Button() {
        Text = GenSoftProps.X.Save,
        AutoSize = true,
        Anchor = AnchorStyles.Right
      };
      tlpbtn.Controls.Add(bOk);
      bOk.Click += btn_Click;

      bCanc = new Button() {
        Text = GenSoftProps.X.Cancel,
        AutoSize = true
      };
      tlpbtn.Controls.Add(bCanc);
      bCanc.Click += btn_Click;

      bHelp = new Button() {
        Text = GenSoftProps.X.Help,
        AutoSize = true
      };
      tlpbtn.Controls.Add(bHelp);
      bHelp.Click += btn_Click;

      Controls.Add(tlpbtn);

      // Must run after every control exists, because the setter writes into the date edits,
      // combos, checkboxes and radio buttons.
      Value = target.Text.Trim();

      AutoSize = true;
      ResumeLayout();				// after AutoSize=true;
      // Pins the form to its auto-sized size so it cannot be resized.
      MinimumSize = MaximumSize = Size;
      // The dialog result is discarded; btn_Click writes to target directly.
      _ = ShowDialog(d);
      Dispose();
    }

    /// <summary>
    /// Only BET (index 0) uses a second date, so BEF and AFT grey out the AND label and de85.
    /// </summary>
    void ch81_SelectedValueChanged(object sender, EventArgs e) {
      lb81.Enabled = de85.Enabled = ch81.SelectedIndex == 0;
    }

    /// <summary>
    /// Shared by all three buttons and told apart by sender. On Save, each branch returns early
    /// after an error message, leaving the dialog open for correction.
    /// </summary>
    void btn_Click(object src, EventArgs e) {
      if(src == bOk) {
        string val = null;
        if(cb81.Checked) {
          string d = de81.Date;
          // A null Date is treated as invalid input for that field.
          if(d == null) {
            _ = MessageBox.Show(this, GenSoftProps.X.WrongExactDate, GenSoftProps.X.Error);
            return;
          } else
            val = d;
        } else if(cb82.Checked) {
          string f = null;
          string t = null;
          // For example, with FROM ticked on 1 JAN 1900 and TO unticked, the result is "FROM 1 JAN
          // 1900".
          bool inc_f = cb82a.Checked;
          if(inc_f) {
            f = de82.Date;
            if(f == null) {
              _ = MessageBox.Show(rel, GenSoftProps.X.WrongFromInDatePeriod, GenSoftProps.X.Error);
              return;
            }
          }
          bool inc_t = cb82b.Checked;
          if(inc_t) {
            t = de83.Date;
            if(t == null) {
              _ = MessageBox.Show(rel, GenSoftProps.X.WrongToInDatePeriod, GenSoftProps.X.Error);
              return;
            }
          }
          if(!inc_f && !inc_t) {
            _ = MessageBox.Show(rel, GenSoftProps.X.DatePeriodMustHave, GenSoftProps.X.Error);
            return;
          }
          if(inc_f & inc_t) {
            val = "FROM " + f + " TO " + t;
          } else if(inc_f) {
            val = "FROM " + f;
          } else {
            val = "TO " + t;
          }
        } else if(cb83.Checked) {
          string d1 = de84.Date;
          if(d1 == null) {
            _ = MessageBox.Show(rel, GenSoftProps.X.Wrong1stInDateRange, GenSoftProps.X.Error);
            return;
          }
          // With no item selected the index is -1 and the dialog stays open with an error.
          switch(ch81.SelectedIndex) {
            case 0: {
                string d2 = de85.Date;
                if(d2 == null) {
                  _ = MessageBox.Show(rel, GenSoftProps.X.Wrong2ndInDateRange, GenSoftProps.X.Error);
                  return;
                }
                // For example, 1900 and 1910 give "BET 1900 AND 1910"; BEF and AFT ignore de85
                // entirely.
                val = "BET " + d1 + " AND " + d2;
                break;
              }
            case 1:
              val = "BEF " + d1;
              break;
            case 2:
              val = "AFT " + d1;
              break;
            default:
              _ = MessageBox.Show(this, GenSoftProps.X.ChooseDateRangeKind, GenSoftProps.X.Error);
              return;
          }
        } else if(cb84.Checked) {
          string d = de86.Date;
          if(d == null) {
            _ = MessageBox.Show(rel, GenSoftProps.X.WrongAproxDate, GenSoftProps.X.Error);
            return;
          }
          // Without a qualifier the date would be stored, and read back, as an exact one.
          if(ch82.SelectedItem == null) {
            _ = MessageBox.Show(this, GenSoftProps.X.ChooseAproxDateKind, GenSoftProps.X.Error);
            return;
          }
          // For example, CAL with 1850 gives "CAL 1850".
          val = ch82.SelectedItem?.ToString() + " " + d;
        } else if(cb85.Checked) {
          string d = de87.Date;
          if(d == null) {
            _ = MessageBox.Show(rel, GenSoftProps.X.WrongInterpDate, GenSoftProps.X.Error);
            return;
          }
          // The note is wrapped in parentheses only where a bracket is missing, so "from census"
          // and "(from census" both become "(from census)", giving "INT 1850 (from census)".
          string p = tf81.Text.Trim();
          int len = p.Length;
          if(len > 0) {
            if(p[0] != '(')
              p = '(' + p;
            if(p[p.Length - 1] != ')')
              p += ')';
          } else {
            _ = MessageBox.Show(rel, GenSoftProps.X.InterpDateMustHave, GenSoftProps.X.Error);
            return;
          }
          val = "INT " + d + ' ' + p;
        } else if(cb86.Checked) {
          string p = tf82.Text.Trim();
          int len = p.Length;
          // Same bracket wrapping as the interpreted date, but with the phrase standing alone as
          // the whole value.
          if(len > 0) {
            if(p[0] != '(')
              p = '(' + p;
            if(p[p.Length - 1] != ')')
              p += ')';
            val = p;
          } else {
            _ = MessageBox.Show(rel, GenSoftProps.X.DatePhraseMustHave, GenSoftProps.X.Error);
            return;
          }
        }
        // Every choice either sets val or returns above.
        if(val != null)
          target.Text = val;
        Close();
      } else if(src == bHelp) {
        // Shows owner.rt.help as the message text and owner.rt.def as the caption.
        _ = MessageBox.Show(this, owner.rt.help, owner.rt.def);
      } else if(src == bCanc)
        Close();
    }

    /// <summary>
    /// Write-only mapping from a stored string to the controls. Prefixes are tested on an
    /// upper-cased copy, because pat ignores case, but substrings are cut from the original so the
    /// date keeps its case. Order matters: the leading-bracket and INT tests come before the
    /// keyword tests, and the exact date is the fallback.
    /// </summary>
    internal string Value {
      set {
        int len = value.Length;
        if(len == 0)
          return;
        if(pat.IsMatch(value)) {
          if(value[0] == '(') {
            cb86.Checked = true;
            // Drops the first and last characters, so "(in winter)" becomes "in winter".
            tf82.Text = value.Substring(1, value.Length - 1 - 1);
            return;
          }
          string upper = value.ToUpper();
          if(upper.StartsWith("INT ")) {
            // The date lies between "INT" and the first '(' and the phrase between that '(' and
            // the last character. For "INT 1850 (census)", p is 9, the date is " 1850 " trimmed to
            // "1850", and the phrase is the 6 characters from 10, "census".
            int p = value.IndexOf('(');
            string d = value.Substring(3, p - 3).Trim();
            de87.Date = d;
            // phrase 
            d = value.Substring(p + 1, len - 1 - (p + 1));
            tf81.Text = d;
            cb85.Checked = true;
            return;
          }
          if(upper.StartsWith("ABT ") || upper.StartsWith("CAL ") || upper.StartsWith("EST ")) {
            // Substring(3) drops the three-letter keyword, and the remaining space is trimmed.
            de86.Date = value.Substring(3).Trim();
            ch82.SelectedItem = upper.Substring(0, 3);
            cb84.Checked = true;
            return;
          }
          if(upper.StartsWith("BEF ") || upper.StartsWith("AFT ")) {
            // BEF and AFT are both three letters, so the same Substring(3) works for either; the
            // second-date controls are disabled to match.
            de84.Date = value.Substring(3).Trim();
            ch81.SelectedIndex = upper.StartsWith("BEF ") ? 1 : 2;
            de85.Enabled = false;
            lb81.Enabled = false;
            cb83.Checked = true;
            return;
          }
          if(upper.StartsWith("BET ")) {
            // For "BET 1900 AND 1910", p is 9, the first date is " 1900 " trimmed to "1900", and
            // Substring(12) gives " 1910" trimmed to "1910".
            int p = upper.IndexOf("AND ", StringComparison.Ordinal);
            string d = value.Substring(3, p - 3).Trim();
            de84.Date = d;
            d = value.Substring(p + 3).Trim();
            de85.Date = d;
            ch81.SelectedIndex = 0;
            de85.Enabled = true;
            lb81.Enabled = true;
            cb83.Checked = true;
            return;
          }
          if(upper.StartsWith("FROM ")) {
            // A positive p means both ends are present. For "FROM 1900 TO 1910", p is 10,
            // Substring(4, 6) is " 1900 ", and Substring(12) is " 1910".
            int p = upper.IndexOf("TO ", StringComparison.Ordinal);
            if(p > 0) {
              de82.Date = value.Substring(4, p - 4).Trim();

              de83.Date = value.Substring(p + 2).Trim();
            } else {
              de82.Date = value.Substring(4).Trim();
            }

            // The TO box is ticked only when a TO part was found; FROM is always ticked in this
            // branch.
            cb82b.Checked = p > 0;
            cb82a.Checked = true;
            cb82.Checked = true;
            return;
          }
          if(upper.StartsWith("TO ")) {
            // "TO" is two characters, so Substring(2) leaves the date with a leading space that
            // Trim removes.
            de83.Date = value.Substring(2).Trim();
            cb82b.Checked = true;
            cb82a.Checked = false;
            cb82.Checked = true;
            return;
          }

          // Any other matching text, such as a plain year, is passed whole to the exact-date
          // editor.
          de81.Date = value;
          cb81.Checked = true;
        } else {
          // Text that pat rejects is kept unchanged as a phrase, without adding brackets.
          cb86.Checked = true;
          tf82.Text = value;
        }

      }
    }

    /// <summary>
    /// Month codes as regex alternations, embedded in the day-month-year patterns below.
    /// </summary>
    const string gregMonths = "(JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC)";
    const string hebrMonths = "(TSH|CSH|KSL|TVT|SHV|ADR|ADS|NSN|IYR|SVN|TMZ|AAV|ELL)";
    const string frenMonths = "(VEND|BRUM|FRIM|NIVO|PLUV|VENT|GERM|FLOR|PRAI|MESS|THER|FRUC|COMP)";

    /// <summary>
    /// An optional calendar escape, an optional day with month or a month alone, then a year that
    /// may take the slash form "1750/51".
    /// </summary>
    const string gregDate =
     "(@#DGREGORIAN@|@#DJULIAN@|@#DUNKNOWN@)? *((\\d?\\d +" + gregMonths + " +)|" +
     gregMonths + " +)?(\\d+|\\d+/\\d\\d)";
    const string hebrDate =
     "(@#DHEBREW@ +((\\d?\\d +" + hebrMonths + " +)|" + hebrMonths + " +)?(\\d+))";
    const string frenDate =
     "(@#DFRENCH R@ +((\\d?\\d +" + frenMonths + " +)|" + frenMonths + " +)?(\\d+))";

    /// <summary>
    /// anyDate requires at least one space before B.C., while intDate allows none.
    /// </summary>
    const string anyDate =
     "((" + gregDate + "( +B\\.C\\.)?)|" + hebrDate + "|" + frenDate + ")";
    const string intDate =
     "((" + gregDate + " *(B\\.C\\.)?)|" + hebrDate + "|" + frenDate + ")";

    /// <summary>
    /// Static and shared by every dialog. The alternatives are an optionally qualified single date,
    /// FROM–TO, BET–AND, INT with a bracketed note, or a bracketed phrase alone, all matched
    /// ignoring case.
    /// </summary>
    internal static Regex pat = new Regex(
     "^(((FROM +|TO +|BEF +|AFT +|ABT +|CAL +|EST +)?" + anyDate + ")" +

     "|(FROM +" + anyDate + " +TO +" + anyDate + ")" +

     "|(BET +" + anyDate + " +AND +" + anyDate + "))" +

     "|(INT +" + intDate + " *\\(.+\\))" +
     "|\\(.+\\)$", RegexOptions.IgnoreCase);
  }
}
