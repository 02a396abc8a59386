/*
 * Edits a person's birth and death through four text fields: a date and a place for each event.
 * showRec points the editor at par's BIRT template. clear and set then copy the existing BIRT and
 * DEAT date and place values into the fields, remembering each record found in the six Record
 * fields. edit compares the trimmed field values with those remembered records to decide, per
 * event, whether to create, update or remove the event and its DATE and PLAC sub-records. It then
 * refreshes red's text and picks which record becomes rec. The two date buttons open DateAdvanced
 * on the matching date field, and focusing a field switches help and def between the DATE and PLAC
 * entries.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using TelnoRia.Properties;

namespace TelnoRia
{
    /// <summary>
    /// Birth and death events of a person.
    /// </summary>
    class Edit13 : Edit
    {

        /// <summary>
        /// These are the records found by set and changed by edit, with null meaning the record is
        /// absent. rbd and rbp are the birth DATE and PLAC, rdd and rdp the death ones. clear
        /// resets all six, so set must run after it.
        /// </summary>
        internal Record birt = null;
        internal Record rbd = null;
        internal Record rbp = null;
        internal Record deat = null;
        internal Record rdd = null;
        internal Record rdp = null;

#region Components
        internal TextBox tfBD;
        internal TextBox tfBP;
        internal TextBox tfDD;
        internal TextBox tfDP;
        internal Button bBA;
        internal Button bDA;
#endregion


        public Edit13 ( Relatives rl, RecEditor re ) : base ( rl, re )
        {
            SuspendLayout ();
            Text = X.BirthAndDeath;
            TableLayoutPanel tl = new TableLayoutPanel ();
            // Three columns: labels, fields at a fixed 150 pixels, and the date buttons. Six rows
            // share the height equally: a header, a date row and a place row for birth, then the
            // same three for death.
            tl.ColumnCount = 3;
            tl.RowCount = 6;
            tl.Padding = new Padding ( 2, 2, 2, 2 );
            tl.ColumnStyles.Add ( new ColumnStyle () );
            tl.ColumnStyles.Add ( new ColumnStyle ( SizeType.Absolute, 150 ) );
            tl.ColumnStyles.Add ( new ColumnStyle () );
            tl.RowStyles.Add ( new RowStyle ( SizeType.Percent, 100F / tl.RowCount ) );
            tl.RowStyles.Add ( new RowStyle ( SizeType.Percent, 100F / tl.RowCount ) );
            tl.RowStyles.Add(new RowStyle(SizeType.Percent, 100F / tl.RowCount));
            tl.RowStyles.Add ( new RowStyle ( SizeType.Percent, 100F / tl.RowCount ) );
            tl.RowStyles.Add ( new RowStyle ( SizeType.Percent, 100F / tl.RowCount ) );
            tl.RowStyles.Add ( new RowStyle ( SizeType.Percent, 100F / tl.RowCount ) );
            tl.AutoSize = true;

            Label lbb = new Label ();
            lbb.AutoSize = true;
            lbb.Text = X.Birth2;
            lbb.Anchor = AnchorStyles.Right;
            tl.Controls.Add ( lbb, 0, 0 );
            Label lbd = new Label ();
            lbd.Text = X.Date2;
            lbd.AutoSize = true;
            lbd.Anchor = AnchorStyles.Right;
            tl.Controls.Add ( lbd, 0, 1 );
            tfBD = new TextBox ();
            tfBD.Dock = DockStyle.Fill;
            tfBD.GotFocus += new System.EventHandler(tf_GotFocus);
            tl.Controls.Add ( tfBD, 1, 1 );
            bBA = new Button ();
            bBA.AutoSize = true;
            bBA.Text = X.Date_;
            bBA.Click += new EventHandler ( date_Click );
            tl.Controls.Add ( bBA, 2, 1 );
            Label lbp = new Label ();
            lbp.Text = X.Place2;
            lbp.AutoSize = true;
            lbp.Anchor = AnchorStyles.Right;
            tl.Controls.Add ( lbp, 0, 2 );
            tfBP = new TextBox ();
            tfBP.Dock = DockStyle.Fill;
            // Place fields have no button, so they span both the field column and the button
            // column.
            tl.SetColumnSpan ( tfBP, 2 );
            tfBP.GotFocus += new System.EventHandler(tf_GotFocus);
            tl.Controls.Add ( tfBP, 1, 2 );
            Label lde = new Label ();
            lde.AutoSize = true;
            lde.Text = X.Death2;
            lde.Anchor = AnchorStyles.Right;
            tl.Controls.Add ( lde, 0, 3 );
            Label ldd = new Label ();
            ldd.Text = X.Date2;
            ldd.AutoSize = true;
            ldd.Anchor = AnchorStyles.Right;
            tl.Controls.Add ( ldd, 0, 4 );
            tfDD = new TextBox ();
            tfDD.Dock = DockStyle.Fill;
            tfDD.GotFocus += new System.EventHandler(tf_GotFocus);
            tl.Controls.Add ( tfDD, 1, 4 );
            bDA = new Button ();
            bDA.AutoSize = true;
            bDA.Text = X.Date_;
            bDA.Click += new EventHandler ( date_Click );
            tl.Controls.Add ( bDA, 2, 4 );
            Label ldp = new Label ();
            ldp.Text = X.Place2;
            ldp.AutoSize = true;
            ldp.Anchor = AnchorStyles.Right;
            tl.Controls.Add ( ldp, 0, 5);
            tfDP = new TextBox ();
            tfDP.Dock = DockStyle.Fill;
            tl.SetColumnSpan ( tfDP, 2 );
            tfDP.GotFocus += new System.EventHandler(tf_GotFocus);
            tl.Controls.Add ( tfDP, 1, 5 );

            Controls.Add ( tl );
            // The window size comes from the table's preferred size plus 10 pixels of width and
            // pS.Height plus 20 pixels of height. Minimum and maximum are then fixed to that size.
            ClientSize = new Size ( tl.PreferredSize.Width + 10, tl.PreferredSize.Height + pS.Height + 20 );
            ResumeLayout ();
            focused = tfBD;
            MaximumSize = MinimumSize = Size;
        }

        void date_Click ( object src, EventArgs e )
        {
            // Each button hands DateAdvanced the date text box of its own event.
            if ( src == bBA )
            {
                new DateAdvanced ( rel, this, tfBD );
                return;
            }
            if ( src == bDA ) new DateAdvanced ( rel, this, tfDD );
        }

        void tf_GotFocus ( object src, EventArgs e )
        {
            // Help and default text come from rt, which showRec sets to the BIRT template, so the
            // death fields also use the birth DATE and PLAC entries.
            if ( src == tfBD || src == tfDD ) 
            {
                help = rt.get ( "DATE" ).help;
                def = rt.get ( "DATE" ).def;
                return;
            }

            help = rt.get ( "PLAC" ).help;
            def = rt.get ( "PLAC" ).def;
        }


        internal override void showRec(Record pr, Record r, RecTemplate tmp)
        {
            // Marks the dialog as not editing a single record. edit works on par directly and
            // never reads editRec.
            newRec = true;
            editRec = false;
            par = pr;
            rec = r;
            // The template passed in is not used. The BIRT template of par is taken instead, so
            // tf_GotFocus can look up DATE and PLAC in it.
            rt = par.tmpl.get("BIRT");
            help = rt.get("DATE").help;
            def = rt.get("DATE").def;
            clear ();
            set ();
            ShowDialog(red);
        }


        internal override bool clear ()
        {
            tfBD.Text = "";
            tfBP.Text = "";
            tfDD.Text = "";
            tfDP.Text = "";
            birt = rbd = rbp = deat = rdd = rdp = null;
            return true;
        }

        internal override bool set ()
        {
            // Fields whose record is missing keep the empty text set by clear.
            birt = par.get ( "BIRT" );
            if ( birt != null )
            {
                rbd = birt.get ( "DATE" );
                if ( rbd != null ) tfBD.Text = rbd.val;
                rbp = birt.get ( "PLAC" );
                if ( rbp != null ) tfBP.Text = rbp.val;
            }
            deat = par.get ( "DEAT" );
            if ( deat != null )
            {
                rdd = deat.get ( "DATE" );
                if ( rdd != null ) tfDD.Text = rdd.val;
                rdp = deat.get ( "PLAC" );
                if ( rdp != null ) tfDP.Text = rdp.val;
            }
            return true;
        }


        internal override bool edit ()
        {
            // par must be a Person, or the cast throws.
            Person pers = (Person) par;
            String pbdate = tfBD.Text.Trim ();
            String pbplac = tfBP.Text.Trim ();
            String pddate = tfDD.Text.Trim ();
            String pdplac = tfDP.Text.Trim ();
            bool notEmptyBD = pbdate.Length > 0;
            // A date that DateAdvanced.pat does not accept is stored as free text in parentheses,
            // so "about spring" becomes "(about spring)". An accepted date is kept as typed.
            if ( notEmptyBD && !DateAdvanced.pat.IsMatch ( pbdate ) ) pbdate = "(" + pbdate + ")";
            bool notEmptyBP = pbplac.Length > 0;
            bool notEmptyDD = pddate.Length > 0;
            if ( notEmptyDD && !DateAdvanced.pat.IsMatch ( pddate ) ) pddate = "(" + pddate + ")";
            bool notEmptyDP = pdplac.Length > 0;

            // Birth has three cases. With no BIRT and something filled, a BIRT is created with
            // only the filled children. With a BIRT and something filled, each child is updated,
            // added or removed. With everything empty, both children are removed.
            if ( birt == null && ( notEmptyBD || notEmptyBP ) )
            {
                birt = pers.add ( "BIRT", null, null );
                if ( notEmptyBD ) rbd = birt.add ( "DATE", null, pbdate );
                if ( notEmptyBP ) rbp = birt.add ( "PLAC", null, pbplac );
            }
            else if ( notEmptyBD || notEmptyBP )
            {
                if ( notEmptyBD )
                {
                    if ( rbd == null ) rbd = birt.add ( "DATE", null, pbdate );
                    else rbd.val = pbdate;
                }
                else
                {
                    // An emptied field removes its sub-record. Nulling rbd keeps the choice of rec
                    // below from picking a removed record.
                    birt.remove ( rbd );
                    rbd = null;
                }
                if ( notEmptyBP )
                {
                    if ( rbp == null ) rbp = birt.add ( "PLAC", null, pbplac );
                    else rbp.val = pbplac;
                }
                else
                {
                    birt.remove ( rbp );
                    rbp = null;
                }
                if ( birt.recs == null )
                {
                    pers.remove ( birt );
                    birt = null;
                }
            }
            else if (birt != null )
            {
                birt.remove ( rbd );
                rbd = null;
                birt.remove ( rbp );
                rbp = null;
                // For example, a person with only a birth date whose date field is cleared ends up
                // here and loses the whole BIRT record. A BIRT that still has other sub-records
                // stays.
                if ( birt.recs == null )
                {
                    pers.remove ( birt );
                    birt = null;
                }
            }
            // Death follows the same three cases as birth.
            if ( deat == null && ( notEmptyDD || notEmptyDP ) )
            {
                deat = pers.add ( "DEAT", null, null );
                if ( notEmptyDD ) rdd = deat.add ( "DATE", null, pddate );
                if ( notEmptyDP ) rdp = deat.add ( "PLAC", null, pdplac );
            }
            else if ( notEmptyDD || notEmptyDP )
            {
                if ( notEmptyDD )
                {
                    if ( rdd == null ) rdd = deat.add ( "DATE", null, pddate );
                    else rdd.val = pddate;
                }
                else
                {
                    deat.remove ( rdd );
                    rdd = null;
                }
                if ( notEmptyDP )
                {
                    if ( rdp == null ) rdp = deat.add ( "PLAC", null, pdplac );
                    else rdp.val = pdplac;
                }
                else
                {
                    deat.remove ( rdp );
                    rdp = null;
                }
                // Unlike BIRT, a DEAT record is kept when it has a value of its own, even with no
                // sub-records left.
                if ( deat.recs == null && deat.val == null )
                {
                    pers.remove ( deat );
                    deat = null;
                }
            }
            else if ( deat != null )
            {
                deat.remove ( rdd );
                rdd = null;
                deat.remove ( rdp );
                rdp = null;
                if ( deat.recs == null && deat.val == null )
                {
                    pers.remove ( deat );
                    deat = null;
                }
            }
            // Runs only after both events are settled, so the person and red's text reflect the
            // final records.
            pers.update (4);
            red.Text = (String) rel.perToString(pers,5,red.clones);
            // rec becomes the most specific surviving record, in this order: birth date, death
            // date, birth place, death place, birth event, death event, and otherwise the person.
            // For example, with only a death place left, rec is rdp.
            if ( rbd != null ) rec = rbd;
            else if ( rdd != null ) rec = rdd;
            else if ( rbp != null ) rec = rbp;
            else if ( rdp != null ) rec = rdp;
            else if ( birt != null ) rec = birt;
            else if ( deat != null ) rec = deat;
            else rec = par;

            return true;
        }
    }
}
