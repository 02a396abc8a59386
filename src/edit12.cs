/*
 * Edits one role value, either as one of six fixed codes picked from a drop-down list or as free
 * text stored in parentheses. set splits a stored value into one of the two modes, and the user
 * switches between them with a pair of radio buttons. edit checks the chosen mode and writes the
 * value back, either into the current record or into a new child of par tagged with rt.tag. The
 * regex built in the constructor decides which stored values count as fixed codes.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Drawing;
using TelnoRia.Properties;

namespace TelnoRia
{
    /// <summary>
    /// Role in a relation: a standard one or a free text in parentheses.
    /// </summary>
    class Edit12 : Edit
    {

#region Components
        internal TextBox tf;
        internal RadioButton cb1, cb2;
        internal ComboBox ch;
#endregion

        /// <summary>
        /// Matches only a whole value equal to one of the six codes, ignoring case. A free-text
        /// value such as "(CHIL)" does not match because of the parentheses and the anchors.
        /// </summary>
        internal Regex pat;

        public Edit12 ( Relatives rl, RecEditor re ) : base ( rl, re )
        {
            SuspendLayout ();
            RadioButtonGroup gr = new RadioButtonGroup ();
            cb1 = new RadioButton ();
            cb1.Checked = true;
            gr.add ( cb1 );
            cb1.Text = String.Format ( X.Format, 1 );
            cb2 = new RadioButton ();
            gr.add ( cb2 );
            cb2.Text = String.Format ( X.Format, 2 );
            // Both radio buttons get the wider of the two preferred widths, so the combo box and
            // the text field in the next row start at the same x.
            cb2.Width = cb1.Width = Math.Max ( cb1.PreferredSize.Width, cb2.PreferredSize.Width );
            ch = new ComboBox ();
            ch.DropDownStyle = ComboBoxStyle.DropDownList;
            // Index 0 is an empty entry meaning no code was chosen, and edit rejects it.
            ch.Items.Add ( "" );
            ch.Items.Add ( "CHIL" );
            ch.Items.Add ( "HUSB" );
            ch.Items.Add ( "WIFE" );
            ch.Items.Add ( "FATH" );
            ch.Items.Add ( "MOTH" );
            ch.Items.Add ( "SPOU" );
            U.CalcSize ( ch );
            tf = new TextBox ();
            tf.Width = 250;
            TFinPars pars = new TFinPars ( tf );
            int x = 10, y = 10;
            cb1.Location = new Point ( x, y );
            x += cb1.Width + 5;
            ch.Location = new Point ( x, y );
            x = 10;
            y += ch.Height + 5;
            cb2.Location = new Point ( x, y );
            x += cb2.Width + 5;
            pars.Location = new Point ( x, y );
            x += pars.Width + 10;
            // The height fits two rows of combo-box height plus pS.Height plus 20 pixels of
            // margins.
            ClientSize = new Size ( x, ch.Height * 2 + pS.Height + 20 );
            Controls.Add ( cb1 );
            Controls.Add ( cb2 );
            Controls.Add ( ch );
            Controls.Add ( pars );
            ResumeLayout ();
            focused = tf;
            // Minimum and maximum equal the current size, so the dialog cannot be resized.
            MaximumSize = MinimumSize = Size;
            pat = new Regex ( "^CHIL$|^HUSB$|^WIFE$|^MOTH$|^FATH$|^SPOU$", RegexOptions.IgnoreCase );
        }


        internal override bool clear ()
        {
            cb1.Checked = true;
            ch.SelectedIndex = 0;
            tf.Text = "";
            return true;
        }


        internal override bool set ()
        {
            String str = rec.val ?? "";
            if ( pat.IsMatch ( str ) )
            {
                // Items are stored in upper case, so a lower-case match such as "wife" still
                // selects "WIFE".
                ch.SelectedItem = str.ToUpper ();
                tf.Text = "";
                cb1.Checked = true;
            }
            else
            {
                // An empty value, or "(" alone, leaves the text empty.
                if ( str.Length > 0 && str [ 0 ] == '(' ) str = str.Substring ( 1 );
                int len = str.Length - 1;
                // Strips at most one closing parenthesis, so "(godfather)" becomes "godfather".
                if ( len >= 0 && str [ len ] == ')' ) str = str.Substring ( 0, len );
                tf.Text = str;
                ch.SelectedIndex = 0;
                cb2.Checked = true;
            }
            return true;
        }


        internal override bool edit ()
        {
            String text = null;
            if ( cb1.Checked )
            {
                if ( ch.SelectedIndex == 0 )
                {
                    MessageBox.Show ( this, X.ChooseRole, X.Error );
                    return false;
                }
                text = ( String ) ch.SelectedItem;
            }
            else
            {
                text = tf.Text.Trim ();
                if ( text.Length == 0 )
                {
                    MessageBox.Show ( this, X.EmptyRole, X.Error );
                    return false;
                }
                // Free text is always wrapped. Typing "CHIL" here is stored as "(CHIL)", and set
                // later reopens it in free-text mode.
                text = "(" + text + ")";
            }
            // editRec decides between overwriting the existing record's value and adding a new
            // record under par, which then becomes rec.
            if ( editRec ) rec.val = text;
            else rec = par.add ( rt.tag, null, text );
            return true;
        }
    }
}
