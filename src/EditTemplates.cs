/*
 * Dialog editors for the value of a single record, each a subclass of Edit that builds its own
 * controls in the constructor and then fills, clears and saves them through the clear, set and
 * edit overrides. set copies rec.val into the controls and clear empties them for a new record.
 * edit checks the input and returns false to refuse it, showing a message for most refusals. When
 * editRec is true it writes into the existing rec; otherwise it adds a child to par under rt.tag
 * and keeps the returned record in rec. The state these methods share (rec, rt, par, editRec, red,
 * rel, pS, focused) comes from the base class.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace TelnoRia
{
    /// <summary>
    /// Edits a value that must match the pattern held in rt.val[0] and also read as an integer of
    /// at least 1.
    /// </summary>
    internal class Edit4 : Edit
    {
        internal TextBox tf ;
        /// <summary>
        /// Cached so that setPat compiles a new Regex only when the pattern text in rt.val[0]
        /// differs from the one already built.
        /// </summary>
        internal Regex pat ;

        public Edit4(Relatives rl, RecEditor re) : base(rl, re)
        {
            SuspendLayout() ;

            tf = new TextBox() ;
            tf.SetBounds(10, 10, 380, tf.PreferredHeight) ;
            tf.Anchor = AnchorStyles.Left | AnchorStyles.Right ;

            // The height leaves room for the text box, pS and a 15-pixel margin; the width can
            // later grow because the text box is anchored on both sides.
            ClientSize = new Size(400, tf.Height + pS.Height + 15) ; 
        
            Controls.Add(tf) ;

            ResumeLayout() ;

            focused = tf ;

            // Taking MinimumSize from the built Size and keeping the same height as the maximum
            // lets the window widen up to 1200 pixels but never change height.
            MinimumSize = Size ;
            MaximumSize = new Size(1200, Size.Height) ;
        }

        internal override bool clear()
        {
            tf.Text = "" ;
            // setPat runs here as well as in set, so pat is ready for edit when a new record is
            // being added.
            setPat() ;
            return true ;
        }

        internal override bool set()
        {
            tf.Text = rec.val ;
            setPat() ;
            return true ;
        }

        private void setPat()
        {
            if (pat == null || !pat.ToString().Equals(rt.val[0]))
            {
                pat = new Regex(rt.val[0], RegexOptions.IgnoreCase) ;
            }
        }
        
        internal override bool edit()
        {
            // Input that is empty after trimming is refused with no message, so nothing is
            // written.
            string v = tf.Text.Trim() ;
            if (v.Trim().Equals("")) { return false ; }
        
            // k stays 0 when the conversion throws, as for "12a" or a number too large for Int32,
            // and the k < 1 test then refuses it; "0" and "-5" convert but are refused by the same
            // test.
            int k = 0 ;
            try
            {
                k = Convert.ToInt32(v) ; // intentionally this way !!!
            }
            catch {}
            if (!pat.IsMatch(v) || k < 1)
            {
                MessageBox.Show(this, TelnoRia.Properties.X.NoRegexMatch, TelnoRia.Properties.X.Error) ;
                return false ;
            }

            // An existing record is updated in place; otherwise the new child record returned by
            // par.add becomes rec.
            if (editRec)
            {
                rec.val = v ;
            }
            else
            {
                rec = par.add(rt.tag, null, v) ;
            }
                
            return true ;
        }
    }

    /// <summary>
    /// Lets the user choose one of the strings in rt.val from a fixed drop-down list; the editor is
    /// sized around the widest entry.
    /// </summary>
    internal class Edit5 : Edit
    {
        internal ComboBox ch ;
        /// <summary>
        /// Set by set to the value being edited, or to null when a new record is added.
        /// </summary>
        internal string old ;

        int WID ;

        public Edit5(Relatives rl, RecEditor re) : base(rl, re)
        {
            // Width of pS, used in set as the smallest client width.
            WID = pS.PreferredSize.Width ;

            SuspendLayout() ;

            ch = new ComboBox() ;
            ch.DropDownStyle = ComboBoxStyle.DropDownList ;
            Controls.Add(ch) ;

            ResumeLayout() ;
        }

        internal override bool clear()
        {
            // The list is rebuilt the same way for both cases, and set only reads rec when editRec
            // is true.
            return set() ;
        }

        internal override bool set()
        {
            ch.Items.Clear() ;
            int index = 0 ;

            old = editRec ? rec.val : null ;

            int len = rt.val.Length ;
            for (int i = 0 ; i < len ; i++)
            {
                string ss = rt.val[i] ;
                ch.Items.Add(ss) ;
                // The match is by prefix, so a stored "M" selects an entry such as "M = ..."; the
                // loop does not stop, so the last match wins, and index stays 0 when nothing
                // matches.
                if (editRec && rec.val != null && ss.StartsWith(rec.val))
                {
                    index = i ;
                }
            }
            U.CalcSize(ch) ;    // -> PreferedSize

            // The client width is the larger of WID and the combo width plus 20, and the combo is
            // centred; with WID 150 and a combo 200 wide the width is 220 and the combo sits at x
            // 10.
            ClientSize = new Size((WID >= ch.Width ? WID : ch.Width) + 20, ch.Height + pS.Height + 15) ;
            ch.Location = new Point((ClientSize.Width - ch.Width)/2, 10) ;

            // The size is fixed here, on every set, because it depends on the entries just loaded.
            MaximumSize = MinimumSize = Size ;

            if (editRec)
            {
                ch.SelectedIndex = index ;
            }
            else
            {
                // For a new record the first entry is preselected only when it is the empty
                // string; otherwise nothing is selected and edit refuses until the user picks an
                // entry.
                if (((string)ch.Items[0]).Equals(""))
                {
                    ch.SelectedIndex = 0 ;
                }
            }

            return true ;
        }
        
        internal override bool edit()
        {
            object o = ch.SelectedItem ;
            if (o == null) { return false ; }
            
            // Only the text before an '=' is stored, so an entry "F = ..." saves "F"; an entry
            // with no '=' is stored whole, trimmed.
            string s = ((string)o).Trim() ;
            int z = s.IndexOf('=') ;
            if (z >= 0)
            {
                s = s.Substring(0, z).Trim() ;
            }
            
            // Edit code 1 means the value is a sex; the current one is read from the SEX child of
            // par and counts as "U" when there is none.
            if (rt.edit == 1) // sex
            {
                Record r1 = par.get("SEX") ;
                string sex0 = r1 == null ? "U" : r1.val ;
                string sex1 = s ;

                // Choosing the value already in place changes nothing and is refused.
                if (sex0 == sex1) { return false ; }

                if (!red.canChngSex(this, par, sex1))
                {
                    MessageBox.Show(rel, TelnoRia.Properties.X.CantChngSex, TelnoRia.Properties.X.Error) ;
                    return false ;
                }

                // The sex is passed on through red.scPSex before the family is adjusted.
                red.scPSex.setSex(sex1) ;

                // Only the first FAMS record of par is followed; its rfr is the key of the family.
                Record r = par.get("FAMS") ;    // to change spouse sex if any
                if (r != null)
                {
                    Family fam ;
                    // The family is copied once into red.clones and later changes go to that copy,
                    // so a second sex change in the same session reuses it instead of copying from
                    // rel.fams again.
                    if (red.clones.ContainsKey(r.rfr))
                    {
                        fam = (Family)red.clones[r.rfr] ;
                    }
                    else
                    {
                        fam = (Family)rel.fams[r.rfr].Copy() ;
                        red.clones.Add(r.rfr, fam) ;
                    }

                    // HUSB is tried first, and WIFE is looked at only when there is no HUSB
                    // record; the tag is swapped and the record's template is looked up again for
                    // the new tag.
                    Record r5 = fam.get("HUSB") ;
                    if (r5 != null)
                    {
                        r5.tag = "WIFE" ;
                        RecTemplate.getTemplate(r5) ; // to rebuild as Wife
                    }
                    else
                    {
                        r5 = fam.get("WIFE") ;
                        if (r5 != null)
                        {
                            r5.tag = "HUSB" ;
                            RecTemplate.getTemplate(r5) ; // to rebuild as Husb
                        }
                    }
                }
            }

            if (editRec)
            {
                rec.val = s ;
            }
            else
            {
                rec = par.add(rt.tag, null, s) ;
            }
                
            return true ;
        }
    }

    /// <summary>
    /// Edits a date through day and month drop-downs and a year box; rt.edit chooses between a
    /// strict full-date pattern and a looser one.
    /// </summary>
    internal class Edit6 : Edit
    {
        internal ComboBox chD, chM ;
        internal TextBox tfY ;
        internal Regex patExact, patSimple ;
        /// <summary>
        /// Set in clear from rt.edit == 0; set calls clear first, so each fill refreshes it.
        /// </summary>
        internal bool exact ;

        public Edit6(Relatives rl, RecEditor re) : base(rl, re)
        {
            SuspendLayout() ;

            int WID, w, x ;

            WID = pS.PreferredSize.Width + 20 ;

            chD = new ComboBox() ;
            chD.DropDownStyle = ComboBoxStyle.DropDownList ;
            chD.Items.Add("") ;
            // Days are offered as "" and 1 to 31 for every month; the empty entry lets the day be
            // left out.
            for (int i = 1 ; i < 32 ; i++) { chD.Items.Add(i.ToString()) ; }
            U.CalcSize(chD) ;
            chM = new ComboBox() ;
            chM.DropDownStyle = ComboBoxStyle.DropDownList ;
            chM.Items.Add("") ;
            for (int i = 0 ; i < U.GED_MONTH.Length ; i++) { chM.Items.Add(U.GED_MONTH[i]) ; }
            U.CalcSize(chM) ;
            tfY = new TextBox() ;
            tfY.Width = 60 ;

            // The 80 covers the 60-pixel year box and two 10-pixel gaps, so x centres the row;
            // with WID 200, a day combo 40 wide and a month combo 60 wide, w is 180 and x is 10.
            w = chD.Width + chM.Width + 80 ;
            x = (WID - w)/2 ;

            chD.Location = new Point(x, 10) ;
            x += chD.Width + 10 ;
            chM.Location = new Point(x, 10) ;
            x += chM.Width + 10 ;
            tfY.Location = new Point(x, 10) ;

            ClientSize = new Size(WID, chD.Height + pS.Height + 15) ;
            
            Controls.Add(chD) ;
            Controls.Add(chM) ;
            Controls.Add(tfY) ;

            ResumeLayout() ;

            focused = tfY ;

            MaximumSize = MinimumSize = Size ;

            // The strict pattern needs day, month and year; the loose one also accepts a year
            // alone or a month and year, and a year may be written with a slash and two digits, as
            // in 1750/51.
            patExact = new Regex(@"^\d{1,2} +(JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC) +\d{1,}$", RegexOptions.IgnoreCase) ;
            patSimple = new Regex(@"^((\d?\d +(JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC) +)|(JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC) +)?(\d+|\d+/\d\d)$", RegexOptions.IgnoreCase) ;
        }
        
        internal override bool clear()
        {
            chD.SelectedIndex = 0 ;
            chM.SelectedIndex = 0 ;
            tfY.Text = "" ;
            exact = rt.edit == 0 ;

            return true ;
        }

        internal override bool set()
        {
            clear() ;

            string s = rec.val ;

            if (exact)
            {
                if (patExact.IsMatch(s))
                {
                    // With "5 JAN 1900" the first space is at 1 and the last at 5, giving day "5",
                    // month "JAN" and year "1900".
                    int j0 = s.IndexOf(' ') ;
                    int j1 = s.LastIndexOf(' ') ;
                    
                    string s1 = s.Substring(0, j0).Trim() ;
                    chD.SelectedItem = s1 ;

                    string s2 = s.Substring(j0, j1 - j0).Trim() ;
                    // Month items are upper case, as in the shorter forms below.
                    chM.SelectedItem = s2.ToUpper() ;

                    string s3 = s.Substring(j1).Trim() ;
                    tfY.Text = s3 ;
                }
                else { MessageBox.Show(this, TelnoRia.Properties.X.DateNotMatchFullX, TelnoRia.Properties.X.Warning) ; }
            }
            else
            {
                if (patSimple.IsMatch(s))
                {
                    // The number of parts decides which fields are filled, and RemoveEmptyEntries
                    // absorbs the repeated spaces the pattern allows; "JAN 1900" gives two parts,
                    // so the day stays empty.
                    string[] sp = s.Split(new char[] {' ', ',', '\n', '\r'}, StringSplitOptions.RemoveEmptyEntries) ;
                    switch (sp.Length)
                    {
                        case 3:
                            chD.SelectedItem = sp[0] ;
                            chM.SelectedItem = sp[1].ToUpper() ;
                            tfY.Text = sp[2] ;
                            break ;
                        
                        case 2:
                            chM.SelectedItem = sp[0].ToUpper() ;
                            tfY.Text = sp[1] ;
                            break ;
                        
                        case 1:
                            tfY.Text = sp[0] ;
                            break ;
                    }
                }
                else { MessageBox.Show(this, TelnoRia.Properties.X.DateNotMatchAnyX, TelnoRia.Properties.X.Warning) ; }
            }

            return true ;
        }

        internal override bool edit()
        {
            string d = (string)chD.SelectedItem ;
            string m = (string)chM.SelectedItem ;
            string y = tfY.Text.Trim() ;

            // Trim removes the spaces left by an empty day or month; an empty month with a day set
            // gives "5  1900", which neither pattern accepts, so a day without a month is refused.
            string s = (d + " " + m + " " + y).Trim() ;

            if (exact)
            {
                if (!patExact.IsMatch(s))
                {
                    MessageBox.Show(this, TelnoRia.Properties.X.DateNotMatchFull, TelnoRia.Properties.X.Warning) ;
                    return false ;
                }
            }
            else
            {
                if (!patSimple.IsMatch(s))
                {
                    MessageBox.Show(this, TelnoRia.Properties.X.DateNotMatchAny, TelnoRia.Properties.X.Warning) ;
                    return false ;
                }
            }

            if (editRec)
            {
                rec.val = s ;
            }
            else
            {
                rec = par.add(rt.tag, null, s) ;
            }
                
            return true ;
        }
    }

    /// <summary>
    /// Edits a name as a given-name box and a surname box and stores them as "given /surname/".
    /// </summary>
    internal class Edit7 : Edit // N
    {
        internal TextBox tfN ;
        internal TextBox tfS ;

        public Edit7(Relatives rl, RecEditor re) : base(rl, re)
        {
            int WID = 400 ;
            SuspendLayout() ;

            Label date0 = new Label() ;
            date0.Text = TelnoRia.Properties.X.GivenName ;
            date0.Size = date0.PreferredSize ;
            date0.Location = new Point(10, 10) ;

            tfN = new TextBox() ;
            tfN.Width = 240 ;
            tfN.Location = new Point(10, date0.Height + 15) ;

            Label date1 = new Label() ;
            date1.Text = TelnoRia.Properties.X.Surname ;
            date1.Size = date1.PreferredSize ;
            date1.Location = new Point(260, 10) ;

            tfS = new TextBox() ;
            tfS.Width = 130 ;
            tfS.Location = new Point(260, date0.Height + 15) ;

            ClientSize = new Size(WID, date0.Height + tfN.Height + 20 + pS.Height) ;

            Controls.Add(date0) ;
            Controls.Add(date1) ;
            Controls.Add(tfN) ;
            Controls.Add(tfS) ;

            ResumeLayout() ;

            focused = tfN ;

            MinimumSize = MaximumSize = Size ;
        }

        internal override bool clear()
        {
            tfN.Text = "" ;
            tfS.Text = "" ;
            return true ;
        }

        internal override bool set()
        {
            // Entries of the split result may be null; they are shown as empty text.
            string[] ss = U.SPLIT_NAME(rec.val) ;
            tfN.Text = ss[0] != null ? ss[0] : "" ;
            tfS.Text = ss[1] != null ? ss[1] : "" ;

            return true ;
        }

        internal override bool edit()
        {
            // The cast requires par to be a Person and throws InvalidCastException otherwise.
            Person per = (Person)par ;

            string f = tfN.Text.Trim() ;
            string s = tfS.Text.Trim() ;
            if (f.Length == 0 && s.Length == 0) { return false ; }

            // With "Ann" and "Lee" this builds "Ann /Lee/"; with an empty given name it builds
            // "/Lee/" and with an empty surname "Ann //".
            string name = f + (f.Length > 0 ? " " : "") + "/" + s + "/" ;
            
            if (editRec)
            {
                rec.val = name ;
            }
            else
            {
                // A new record always uses the tag "NAME" rather than rt.tag.
                rec = par.add("NAME", null, name) ;
            }
            
            // After the change the person is updated and the editor window's title is rebuilt from
            // it.
            per.update(1) ;
            red.Text = rel.perToString(per, 5, red.clones) ; // diff
            
            return true ;
        }

    }

    /// <summary>
    /// Edits a date range; each check box decides whether its bound is stored, and each bound is
    /// entered in its own DateEdit.
    /// </summary>
    internal class Edit8 : Edit // FROM TO
    {
        internal CheckBox cbFrom, cbTo ;
        internal DateEdit deFrom, deTo ;
        internal Regex pat ;

        public Edit8(Relatives rl, RecEditor re) : base(rl, re)
        {
            SuspendLayout() ;

            cbFrom = new CheckBox() ;
            cbFrom.Text = "FROM" ;
            cbTo = new CheckBox() ;
            cbTo.Text = "TO" ;

            int WID ;
            // Both check boxes get the width of the wider one, so the two DateEdits line up at the
            // same x.
            cbTo.Width = WID = Math.Max(cbFrom.PreferredSize.Width, cbTo.PreferredSize.Width) ;
            cbFrom.Width = WID ;
            cbFrom.Location = new Point(10, 12) ;

            deFrom = new DateEdit(true, true) ;
            deFrom.Location = new Point(cbFrom.Width + 10, 12) ;

            cbTo.Location = new Point(10, deFrom.Height + 15) ;
            deTo = new DateEdit(true, true) ;
            deTo.Location = new Point(cbFrom.Width + 10, deFrom.Height + 15) ;

            ClientSize = new Size(10 + cbFrom.Width + deFrom.Width, deFrom.Height * 2 + 20 + pS.Height) ;
            
            Controls.Add(cbFrom) ;
            Controls.Add(deFrom) ;
            Controls.Add(cbTo) ;
            Controls.Add(deTo) ;

            ResumeLayout() ;

            MaximumSize = MinimumSize = Size ;

            // Accepts a single date with or without FROM or TO, or "FROM date TO date"; a date may
            // carry a calendar escape and, in the Gregorian, Julian or unknown forms, a trailing
            // B.C.
            pat = new Regex(@"^(((FROM +|TO +)?(((@#DGREGORIAN@|@#DJULIAN@|@#DUNKNOWN@)?((\d?\d +(JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC) +)|(JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC) +)?(\d+|\d+/\d\d)( +B\.C\.)?)|(@#DHEBREW@ +((\d?\d +(TSH|CSH|KSL|TVT|SHV|ADR|ADS|NSN|IYR|SVN|TMZ|AAV|ELL) +)|(TSH|CSH|KSL|TVT|SHV|ADR|ADS|NSN|IYR|SVN|TMZ|AAV|ELL) +)?(\d+))|(@#DFRENCH R@ +((\d?\d +(VEND|BRUM|FRIM|NIVO|PLUV|VENT|GERM|FLOR|PRAI|MESS|THER|FRUC|COMP) +)|(VEND|BRUM|FRIM|NIVO|PLUV|VENT|GERM|FLOR|PRAI|MESS|THER|FRUC|COMP) +)?(\d+))))|(FROM +(((@#DGREGORIAN@|@#DJULIAN@|@#DUNKNOWN@)?((\d?\d +(JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC) +)|(JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC) +)?(\d+|\d+/\d\d)( +B\.C\.)?)|(@#DHEBREW@ +((\d?\d +(TSH|CSH|KSL|TVT|SHV|ADR|ADS|NSN|IYR|SVN|TMZ|AAV|ELL) +)|(TSH|CSH|KSL|TVT|SHV|ADR|ADS|NSN|IYR|SVN|TMZ|AAV|ELL) +)?(\d+))|(@#DFRENCH R@ +((\d?\d +(VEND|BRUM|FRIM|NIVO|PLUV|VENT|GERM|FLOR|PRAI|MESS|THER|FRUC|COMP) +)|(VEND|BRUM|FRIM|NIVO|PLUV|VENT|GERM|FLOR|PRAI|MESS|THER|FRUC|COMP) +)?(\d+))) +TO +(((@#DGREGORIAN@|@#DJULIAN@|@#DUNKNOWN@)?((\d?\d +(JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC) +)|(JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC) +)?(\d+|\d+/\d\d)( +B\.C\.)?)|(@#DHEBREW@ +((\d?\d +(TSH|CSH|KSL|TVT|SHV|ADR|ADS|NSN|IYR|SVN|TMZ|AAV|ELL) +)|(TSH|CSH|KSL|TVT|SHV|ADR|ADS|NSN|IYR|SVN|TMZ|AAV|ELL) +)?(\d+))|(@#DFRENCH R@ +((\d?\d +(VEND|BRUM|FRIM|NIVO|PLUV|VENT|GERM|FLOR|PRAI|MESS|THER|FRUC|COMP) +)|(VEND|BRUM|FRIM|NIVO|PLUV|VENT|GERM|FLOR|PRAI|MESS|THER|FRUC|COMP) +)?(\d+)))))$", RegexOptions.IgnoreCase) ;
        }
        
        internal override bool clear()
        {
            cbFrom.Checked = false ;
            cbTo.Checked = false ;
            deFrom.Date = null ;
            deTo.Date = null ;
            return true ;
        }

        internal override bool set()
        {
            clear() ;

            string s = rec.val ;

            if (pat.IsMatch(s))
            {
                s = s.ToUpper() ;

                // The search runs on the upper-cased copy, so lower-case input finds the keywords
                // too.
                int j0 = s.IndexOf("FROM ", StringComparison.Ordinal) ;
                int j1 = s.IndexOf("TO ", StringComparison.Ordinal) ;

                if (j0 >= 0)
                {
                    // The 4 skips "FROM" at the start; with "FROM 1900 TO 1910", j1 is 10, so the
                    // substring is " 1900 ", trimmed to "1900", and the TO part starts at 12,
                    // giving "1910".
                    string sub = s.Substring(4, j1 > 0 ? j1 - 4 : s.Length - 4).Trim() ;
                    deFrom.Date = sub ;
                    cbFrom.Checked = true ;
                }
                // A bare date matches the pattern but contains neither keyword, so both boxes stay
                // unchecked.
                if (j1 >= 0)
                {
                    deTo.Date = s.Substring(j1 + 2).Trim() ;
                    cbTo.Checked = true ;
                }
            }
            else { MessageBox.Show(this, TelnoRia.Properties.X.DateFromToNotMatchX, TelnoRia.Properties.X.Warning) ; }
            
            return true ;
        }

        internal override bool edit()
        {
            string sDF = null, sDT = null ;

            bool ckDF = cbFrom.Checked ;
            if (ckDF)
            {
                sDF = deFrom.Date ;
                // A null Date means the DateEdit has no usable date, so the checked bound is
                // refused.
                if (sDF == null)
                {
                    MessageBox.Show(this, TelnoRia.Properties.X.WrongFromDate, TelnoRia.Properties.X.Error) ;
                    return false ;
                }
            }

            bool ckDT = cbTo.Checked ;
            if (ckDT)
            {
                sDT = deTo.Date ;
                if (sDT == null)
                {
                    MessageBox.Show(this, TelnoRia.Properties.X.WrongToDate, TelnoRia.Properties.X.Error) ;
                    return false ;
                }
            }

            // At least one bound must be checked; this is tested after the bound checks, so an
            // invalid date is reported first.
            if (!ckDF && !ckDT)
            {
                MessageBox.Show(this, TelnoRia.Properties.X.DateMustHaveFromTo, TelnoRia.Properties.X.Error) ;
                return false ;
            }

            // The stored form keeps the order FROM then TO and leaves out the keyword of an
            // unchecked bound.
            string s = (ckDF && ckDT) ? "FROM " + sDF + " TO " + sDT : ckDF ? "FROM " + sDF : "TO " + sDT ;

            if (editRec)
            {
                rec.val = s ;
            }
            else
            {
                rec = par.add(rt.tag, null, s) ;
            }
                
            return true ;
        }
    }

    /// <summary>
    /// Edits a date as free text, with a button that opens DateAdvanced to help fill the same text
    /// box.
    /// </summary>
    internal class Edit9 : Edit // BIRT MARR DIV _DMRQ _DMRB ...3 _BIRT_FTM ... D
    {
        internal TextBox tf ;
        internal Button bDate ;
        
        public Edit9(Relatives rl, RecEditor re) : base(rl, re)
        {
            SuspendLayout() ;

            tf = new TextBox() ;
            tf.SetBounds(10, 11, 300, tf.PreferredHeight) ;

            bDate = new Button() ;
            bDate.Text = TelnoRia.Properties.X.Date_ ;
            bDate.SetBounds(315, 10, bDate.PreferredSize.Width, bDate.PreferredSize.Height) ;
            bDate.Click += new EventHandler(bAdv_Click) ;

            // The text box is 300 wide and the button sits to its right, so the width is the
            // button width plus 325.
            ClientSize = new Size(bDate.Size.Width + 325, bDate.Height + 15 + pS.Height) ;

            Controls.Add(tf) ;
            Controls.Add(bDate) ;

            tf.Anchor = AnchorStyles.Left | AnchorStyles.Right ;
            bDate.Anchor = AnchorStyles.Right ;

            ResumeLayout() ;

            focused = tf ;

            // The height is fixed while the width can grow to 800; the text box stretches and the
            // button keeps to the right edge.
            MinimumSize = Size ;
            MaximumSize = new Size(800, Size.Height) ;
        }

        private void bAdv_Click(object sender, EventArgs e)
        {
            // DateAdvanced receives tf, which is how its result reaches this editor.
            new DateAdvanced(rel, this, tf) ;
        }

        internal override bool clear()
        {
            tf.Text = "" ;
            return true ;
        }

        internal override bool set()
        {
            tf.Text = rec.val ;
            return true ;
        }
        
        internal override bool edit()
        {
            string v = tf.Text.Trim() ;
            // Empty input is refused with no message.
            if (v.Length == 0) { return false ; }
        
            if (!DateAdvanced.pat.IsMatch(v))
            {
                // Text that DateAdvanced.pat does not accept is kept in parentheses instead of
                // being refused, so "about spring" is stored as "(about spring)".
                v = "(" + v + ")" ;
            }

            if (editRec)
            {
                rec.val = v ;
            }
            else
            {
                rec = par.add(rt.tag, null, v) ;
            }
                
            int ed = rec.tmpl.edit ;
            
            // For edit codes 1 and 2 the person in red.rec0 is recalculated with a Graphics from
            // rel.tc, which is disposed afterwards, and the window title is rebuilt.
            if (ed == 1 || ed == 2)
            {
                Person per = (Person)red.rec0 ;
                System.Drawing.Graphics g = rel.tc.CreateGraphics() ;
                per.calc(g) ; g.Dispose() ;

                red.Text = rel.perToString(per, 5, red.clones) ; // diff
            }

            return true ;
        }
    }
}
