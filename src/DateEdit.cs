/*
 * A panel of an optional calendar box, day and month drop-downs, a year text box and an optional
 * B.C. check box that together edit one date string. The Date setter splits an incoming string
 * into a calendar escape, a B.C. suffix and day, month and year parts, and loads the controls from
 * them. The getter joins the controls back and returns the text only if it matches pat, otherwise
 * null. Choosing a calendar goes through the private Cal setter, which swaps the month list to the
 * matching row of months and keeps calInd in step.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;

namespace TelnoRia
{
    //--------------------------------------------------------------------------------

    internal class DateEdit : Panel
    {
        /// <summary>
        /// Month codes per row: 0 is Gregorian (also used for Julian and Unknown), 1 Hebrew, 2
        /// French. Each row starts with an empty item meaning no month, so Gregorian has 13 items
        /// and the other two have 14.
        /// </summary>
        internal static readonly String[][] months = {
            new[] {"", "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC"},
            new[] {"", "TSH", "CSH", "KSL", "TVT", "SHV", "ADR", "ADS", "NSN", "IYR", "SVN", "TMZ", "AAV", "ELL"},
            new[] {"", "VEND", "BRUM", "FRIM", "NIVO", "PLUV", "VENT", "GERM", "FLOR", "PRAI", "MESS", "THER", "FRUC", "COMP"}};

        /// <summary>
        /// calNames and cals are parallel, so one calendar box index selects both the shown name
        /// and the escape written into the date.
        /// </summary>
        internal static readonly string[] calNames = { "Gregorian", "Julian", "Hebrew", "French Rev.", "Unknown" };
        internal static readonly string[] cals = { "@#DGREGORIAN@", "@#DJULIAN@", "@#DHEBREW@", "@#DFRENCH R@", "@#DUNKNOWN@" };

        internal ComboBox chCal, chDay, chMonth;
        internal TextBox tfYear;
        internal CheckBox cbBC;
        internal Regex pat;

        /// <summary>
        /// Row of months now loaded. It is -1 until the first Cal assignment, so that assignment
        /// always rebuilds the list, and it stays -1 when there is no calendar box.
        /// </summary>
        internal int calInd = -1;

        /// <summary>
        /// cal adds the calendar box and bc adds the B.C. box. Without them chCal or cbBC stay
        /// null, and every later use checks for that.
        /// </summary>
        internal DateEdit(bool cal, bool bc)
        {
            SuspendLayout();
            // Initialize.
            if (cal)
            {
                chCal = new ComboBox();
                chCal.DropDownStyle = ComboBoxStyle.DropDownList;
                for (int i = 0; i < calNames.Length; i++)
                    chCal.Items.Add(calNames[i]);
                U.CalcSize(chCal);
                chCal.SelectedIndexChanged += chCal_SelectedIndexChanged;
            }

            chDay = new ComboBox();
            chDay.DropDownStyle = ComboBoxStyle.DropDownList;
            chDay.Items.Add("");
            for (int i = 1; i <= 31; i++) chDay.Items.Add(i.ToString());
            U.CalcSize(chDay);

            chMonth = new ComboBox();
            chMonth.DropDownStyle = ComboBoxStyle.DropDownList;
            // The Gregorian row, which stays without a calendar box; with one it is rebuilt when
            // chCal gets its first selection below.
            foreach (String m in months[0]) chMonth.Items.Add(m);
            U.CalcSize(chMonth);

            // Selecting the first calendar fires chCal_SelectedIndexChanged, which sets calInd to
            // 0 and reloads the same Gregorian row.
            if (cal) chCal.SelectedIndex = 0;

            tfYear = new TextBox();
            tfYear.Size = new Size(60, tfYear.PreferredHeight);
            if (bc)
            {
                cbBC = new CheckBox();
                cbBC.Text = "B.C.";
                cbBC.AutoSize = true;
                cbBC.Size = cbBC.PreferredSize;
            }

            //Layout.
            int sx = 10; // Left indentation.
            if (cal)
            {
                chCal.Location = new Point(sx, 0);
                sx += chCal.Width + 5;
            }

            chDay.Location = new Point(sx, 0);
            sx += chDay.Width + 5;

            chMonth.Location = new Point(sx, 0);
            sx += chMonth.Width + 5;

            tfYear.Location = new Point(sx, 0);
            sx += 60 + 5;
            if (bc)
            {
                cbBC.Location = new Point(sx, 2);
                sx += cbBC.Width;
            }

            sx += 10; // Right indentation.

            // Controls sit left to right with 5-pixel gaps, and the year box has a fixed 60
            // pixels. The panel is as wide as the running total and as tall as the day box.
            Size = new Size(sx, chDay.Height);

            if (cal) Controls.Add(chCal);
            Controls.Add(chDay);
            Controls.Add(chMonth);
            Controls.Add(tfYear);
            if (bc) Controls.Add(cbBC);
            ResumeLayout();

            // After trimming, this accepts either of two shapes. The first is an optional
            // Gregorian, Julian or Unknown escape, an optional day and month or month alone, a
            // year or year/two digits, and an optional B.C. The second is a Hebrew or French
            // escape with that calendar's months and a plain year. A day must be followed by a
            // month, and case is ignored.
            pat = new Regex(
                //Gregorian (dd mmm yyyy B.C.)/(mmm yyyy B.C.)/(yyyy B.C.)/(yyyy/yy)
                @"^((((@#DGREGORIAN@|@#DJULIAN@|@#DUNKNOWN@)? *((\d?\d +(JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC) +)|(JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC) +)?(\d+|\d+/\d\d)( +B\.C\.)?)"
                +
                //Hebrew (dd mmm yyyy)/(mmm yyyy)/(yyyy)
                @"|(@#DHEBREW@ +((\d?\d +(TSH|CSH|KSL|TVT|SHV|ADR|ADS|NSN|IYR|SVN|TMZ|AAV|ELL) +)|(TSH|CSH|KSL|TVT|SHV|ADR|ADS|NSN|IYR|SVN|TMZ|AAV|ELL) +)?(\d+))"
                +
                //French (dd mmm yyyy)/(mmm yyyy)/(yyyy)
                @"|(@#DFRENCH R@ +((\d?\d +(VEND|BRUM|FRIM|NIVO|PLUV|VENT|GERM|FLOR|PRAI|MESS|THER|FRUC|COMP) +)|(VEND|BRUM|FRIM|NIVO|PLUV|VENT|GERM|FLOR|PRAI|MESS|THER|FRUC|COMP) +)?(\d+))))$",

                RegexOptions.IgnoreCase);
        }

        private void chCal_SelectedIndexChanged(object sender, EventArgs e)
        {
            Cal = chCal.SelectedIndex;
        }

        private int Cal
        {
            set
            {
                // Maps the calendar index to a months row: Gregorian, Julian and Unknown share row
                // 0, Hebrew uses 1, French uses 2.
                switch (value)
                {
                    case 0:
                    case 1:
                    case 4:
                        value = 0;
                        break;
                    case 2:
                        value = 1;
                        break;
                    case 3:
                        value = 2;
                        break;
                }
                if (calInd != value)
                {
                    // The month position is kept across calendars, so the third month stays
                    // selected as the third month of the new calendar; the thirteenth month of
                    // Hebrew or French has no place in row 0 and is dropped.
                    int chMonthInd = chMonth.SelectedIndex;
                    chMonth.Items.Clear();
                    for (int i = 0; i < months[value].Length; i++)
                        chMonth.Items.Add(months[value][i]);
                    U.CalcSize(chMonth);
                    if (chMonthInd >= 0 && chMonthInd < chMonth.Items.Count)
                        chMonth.SelectedIndex = chMonthInd;
                    // B.C. is offered only with row 0, and the getter ignores a checked box while
                    // it is disabled.
                    if (cbBC != null)
                        cbBC.Enabled = value == 0;
                    calInd = value;
                }
            }
        }

        internal String Date
        {
            get
            {
                // Joins the calendar escape, day, month, year and B.C. with spaces, and Gregorian
                // is written without an escape. The final Trim drops the leading space left when
                // there is no escape. For example, day 5, MAR and 1900 give 5 MAR 1900. A result
                // that fails pat, such as an empty one or a day with no month, comes back as null.
                string day = (string)chDay.SelectedItem;
                bool dayOn = day != null && day.Length > 0;

                string mon = (string)chMonth.SelectedItem;
                bool monOn = mon != null && mon.Length > 0;

                string year = tfYear.Text.Trim();
                bool yearOn = year.Length > 0;

                var b = new StringBuilder();

                if (chCal != null && chCal.SelectedIndex > 0)
                    b.Append(cals[chCal.SelectedIndex]);

                if (dayOn)
                    b.Append(' ').Append(day);
                if (monOn)
                    b.Append(' ').Append(mon);
                if (yearOn)
                    b.Append(' ').Append(year);

                if (cbBC != null && cbBC.Enabled && cbBC.Checked)
                    b.Append(' ').Append("B.C.");

                string res = b.ToString().Trim();

                if (pat.IsMatch(res))
                    return res;

                return null;
            }
            // Every control is reset first, so a null value leaves an empty date, and any part
            // missing from the value stays empty.
            set
            {
                // Clear.
                if (chCal != null)
                    chCal.SelectedIndex = 0;

                chDay.SelectedIndex = 0;

                chMonth.SelectedIndex = 0;

                tfYear.Text = "";

                if (cbBC != null)
                    cbBC.Checked = false;

                if (value == null)
                    return;

                bool useCal = false;
                bool useBC = false;

                // Select calendar of value.
                int i = value.IndexOf("@#D", StringComparison.Ordinal); // If a calendar is selected.
                if (i >= 0)
                {
                    // The escape runs from the start to the next '@' after @#D. For @#DJULIAN@ 5
                    // MAR 1700, j is 9, the compared text is @#DJULIAN@ and the remainder is 5 MAR
                    // 1700.
                    int j = value.IndexOf('@', i + 1);
                    var cal = value.Substring(0, j + 1);
                    for (int k = 0; k < cals.Length; k++)
                    {
                        if (cal.Equals(cals[k], StringComparison.InvariantCultureIgnoreCase))
                        {
                            useCal = true;
                            if (chCal != null)
                            {
                                // Cal loads this calendar's months before the month code is looked
                                // up below.
                                chCal.SelectedItem = calNames[k];
                                Cal = k;
                            }
                            // Without a calendar box the escape is still stripped, so the rest
                            // parses the same way.
                            value = value.Substring(j + 1).Trim();
                            break;
                        }
                    }
                }

                // Select B.C. of value.
                i = value.LastIndexOf(' ');
                // i > 0 means a token precedes the last space. A trailing B.C. is removed from the
                // value whether or not the box exists.
                if (i > 0)
                {
                    var tail = value.Substring(i + 1);
                    if (tail.Equals("B.C.", StringComparison.InvariantCultureIgnoreCase))
                    {
                        useBC = true;
                        if (cbBC != null)
                            cbBC.Checked = true;
                        value = value.Substring(0, i).Trim();
                    }
                }

                // A value with no known escape gets the Gregorian month row.
                if (!useCal && chCal != null)
                    Cal = 0; //Gregorian

                if (!useBC && cbBC != null)
                    cbBC.Checked = false;

                // Parsing.
                string[] parts = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Three parts are day, month and year, two are month and year, and one is a year
                // alone. Any other count leaves the cleared fields.
                switch (parts.Length)
                {
                    case 3:
                        string day = parts[0];
                        // Day items are unpadded, so 05 must become 5 to find its item.
                        if (day[0] == '0')
                            day = Convert.ToInt32(day).ToString(); // Remove leading zero.
                        chDay.SelectedItem = day;
                        // Month items are upper case, so the code is upper-cased to match them.
                        chMonth.SelectedItem = parts[1].ToUpper();
                        tfYear.Text = parts[2];
                        break;
                    case 2:
                        chMonth.SelectedItem = parts[0].ToUpper();
                        tfYear.Text = parts[1];
                        break;
                    case 1:
                        tfYear.Text = parts[0];
                        break;
                }
            }
        }
    }

    //--------------------------------------------------------------------------------
}
