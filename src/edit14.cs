/*
 * Edits the list of OBJE link records under par. set copies each existing OBJE record into links
 * and lists its TITL. The Add, Edit, Remove, Up and Down buttons then change only links and the
 * list box, keeping row k of lstURLs paired with links[k]. Selecting a row shows that link's FILE,
 * FORM and NOTE records in read-only fields, and picking a note shows its own text or the record
 * it refers to. edit finally replaces all of par's OBJE records with links, so no list change
 * reaches par before it runs.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using TelnoRia.Properties;

namespace TelnoRia
{
    /// <summary>
    /// This is an editor ROOT.OBJE[FILE].
    /// </summary>
    class Edit14 : Edit
    {
#region Components
        internal ListBox lstURLs;
        internal Button bAdd, bEdit, bRem, bUp, bDn;
        internal TextBox tfURL;
        internal TextBox tfForm; // format of the file
        internal TextBox taNote;
        internal ComboBox chNotes;
#endregion

        /// <summary>
        /// old holds par's original OBJE records from set. links holds the working copies shown in
        /// lstURLs and is null when the list is empty. notes holds the NOTE records of the selected
        /// link, in the same order as the chNotes items.
        /// </summary>
        internal Record[] old;
        internal Record[] links;
        internal Record[] notes;


        public Edit14 ( Relatives rl, RecEditor re ) : base ( rl, re )
        {
            topic = "links.htm";
            SuspendLayout ();
            Text = X.LinksTitle;
            
            #region Buttons
            // Form width in pixels. The buttons sit at its right edge and the list fills the rest.
            int wd = 450;
            
            bAdd = new Button ();
            bAdd.Text = X.Add;
            
            bAdd.AutoSize = true;
            bAdd.Click += new EventHandler ( ListBtns_Click );
            int bw = bAdd.PreferredSize.Width;
            bEdit = new Button ();
            bEdit.Text = X.Edit;
            
            bEdit.AutoSize = true;
            bEdit.Click += new EventHandler ( ListBtns_Click );
            if ( bEdit.PreferredSize.Width > bw ) bw = bEdit.PreferredSize.Width;
            bRem = new Button ();
            bRem.Text = X.Rem;
            
            bRem.AutoSize = true;
            bRem.Click += new EventHandler ( ListBtns_Click );
            if ( bRem.PreferredSize.Width > bw ) bw = bRem.PreferredSize.Width;
            bUp = new Button ();
            bUp.Text = X.Up;
            
            bUp.AutoSize = true;
            bUp.Click += new EventHandler ( ListBtns_Click );
            if ( bUp.PreferredSize.Width > bw ) bw = bUp.PreferredSize.Width;
            bDn = new Button ();
            bDn.Text = X.Down;
            
            bDn.AutoSize = true;
            bDn.Click += new EventHandler ( ListBtns_Click );
            if ( bDn.PreferredSize.Width > bw ) bw = bDn.PreferredSize.Width;
            // All five buttons take the widest preferred width, so the column has an even width.
            bUp.Width = bDn.Width = bRem.Width = bEdit.Width = bAdd.Width = bw;
            // bx is one button height, so the buttons stack at 0, bx, 2bx, 3bx and 4bx.
            int bx = bAdd.Height;
            bAdd.Location = new Point ( wd - bw, 0 );
            bAdd.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            bEdit.Location = new Point ( wd - bw, bx );
            bEdit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            bRem.Location = new Point ( wd - bw, bx * 2 );
            bRem.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            bUp.Location = new Point ( wd - bw, bx * 3 );
            bUp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            bDn.Location = new Point ( wd - bw, bx * 4 );
            bDn.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            bx *= 5; // max Y of buttons
            lstURLs = new ListBox ();
            // The list spans the full height of the button column, with 3-pixel margins.
            lstURLs.Bounds = new Rectangle ( 3, 3, wd - bw - 6, bx - 6 );
            lstURLs.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lstURLs.SelectedIndexChanged += new EventHandler(selectedIndexChanged);
            #endregion

            #region Lower part
            Label lbfFull = new Label ();
            lbfFull.Text = X.URL2;
            lbfFull.TextAlign = ContentAlignment.MiddleLeft;
            lbfFull.AutoSize = true;
            // From here on, bw is reused as the widest label width. After 3 pixels are added, it
            // becomes the left edge of the text fields.
            bw = lbfFull.PreferredWidth;
            Label lbfNote = new Label ();
            lbfNote.Text = X.Notes2;
            lbfNote.AutoSize = true;
            lbfNote.TextAlign = ContentAlignment.MiddleLeft;
            if ( lbfNote.PreferredWidth > bw ) bw = lbfNote.PreferredWidth;
            Label lbfForm = new Label ();
            lbfForm.Text = X.Format2;
            lbfForm.AutoSize = true;
            lbfForm.TextAlign = ContentAlignment.MiddleLeft;
            if ( lbfForm.PreferredWidth > bw ) bw = lbfForm.PreferredWidth;

            bx += 3; // Y loc of Note label
            bw += 3;

            tfURL = new TextBox ();
            tfURL.ReadOnly = true;
            tfURL.BackColor = Color.White;
            tfURL.Width = wd - bw - 3;
            chNotes = new ComboBox ();
            chNotes.DropDownStyle = ComboBoxStyle.DropDownList;
            chNotes.Width = wd - bw - 3;
            // Each row's height is the taller of its label and a text box, plus 3 pixels.
            int bh = Math.Max ( lbfFull.PreferredHeight, tfURL.PreferredHeight ) + 3;
            lbfFull.Location = new Point ( 3, bx + 1 );
            lbfFull.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            tfURL.Location = new Point ( bw, bx );
            tfURL.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            bx += bh;
            lbfNote.Location = new Point ( 3, bx + 1 );
            lbfNote.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            chNotes.Location = new Point ( bw, bx );
            chNotes.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            chNotes.SelectedIndexChanged += new EventHandler ( selectedIndexChanged );
            bx += bh;
            taNote = new TextBox ();
            taNote.Multiline = true;
            taNote.ScrollBars = ScrollBars.Vertical;
            taNote.ReadOnly = true;
            taNote.BackColor = Color.White;
            taNote.Bounds = new Rectangle ( 3, bx, wd - 6, 120 );
            // taNote is anchored on all four sides, so extra window height goes to it. The Format
            // row below is anchored to the bottom and moves with the edge.
            taNote.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            bx += 123;

            lbfForm.Location = new Point ( 3, bx + 1 );
            lbfForm.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            tfForm = new TextBox ();
            tfForm.ReadOnly = true;
            tfForm.BackColor = Color.White;
            tfForm.Width = wd - bw - 3;
            tfForm.Location = new Point ( bw, bx );
            tfForm.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            #endregion

            // The height ends one row below the Format row and leaves room for pS.Height.
            ClientSize = new Size ( wd, bx + bh + pS.Height );
            Controls.Add ( bAdd );
            Controls.Add ( bEdit );
            Controls.Add ( bRem );
            Controls.Add ( bUp );
            Controls.Add ( bDn );
            Controls.Add ( lstURLs );
            Controls.Add ( lbfFull );
            Controls.Add ( tfURL );
            Controls.Add ( lbfNote );
            Controls.Add ( chNotes );
            Controls.Add ( taNote );
            Controls.Add ( lbfForm );
            Controls.Add ( tfForm );
            // Only the minimum is fixed, so this dialog can grow but not shrink below its first
            // size.
            MinimumSize = Size;
            ResumeLayout ();
        }

        void selectedIndexChanged ( object src, EventArgs e )
        {
            if (src == lstURLs )
            {
                // When no row is selected, all detail fields and the note list are cleared.
                if ( lstURLs.SelectedIndex < 0 )
                {
                    chNotes.Items.Clear ();
                    notes = null;
                    tfURL.Text = "";
                    tfForm.Text = "";
                    taNote.Text = "";
                    return;
                }
                selectLink ();
                return;
            }
            if (src == chNotes )
            {
                // The chNotes index matches the notes index because selectLink adds one item per
                // note, in order.
                Record n = notes [ chNotes.SelectedIndex ];
                // A note with rfr set points to another record, which is looked up in rel.records
                // by that key. Otherwise the note's own text is shown.
                taNote.Text = (String) ( ( n.rfr == null ) ? n.ToString () : rel.records [ n.rfr ].ToString () );
            }
        }


        void ListBtns_Click ( object btn, EventArgs e )
        {
            if (btn == bAdd )
            {
                // LinkEdit gets par and rt for a new link. A null rec after the dialog means
                // nothing was added.
                LinkEdit win = new LinkEdit ( rel );
                win.setRec ( par, null, rt );
                win.ShowDialog ( this );
                Record rec = win.rec;
                if ( rec == null ) return;
                int n;
                if ( links == null )
                {
                    links = new Record [] { rec };
                }
                else
                {
                    // Grows the array by one, copying the old entries and appending the new link
                    // at the end.
                    int l = links.Length;
                    Record [] recs = new Record [l + 1];
                    Array.Copy ( links, 0, recs, 0, l );
                    recs [ l ] = rec;
                    links = recs;
                }
                // The list is rebuilt from every link's TITL, with an empty string for a missing
                // title. The new last row is then selected and its details are shown.
                lstURLs.Items.Clear ();
                n = links.Length;
                for ( int k = 0; k < n; k++ ) 
                {
                    String title = links [ k ].getVal ( "TITL" );
                    lstURLs.Items.Add ( ( title != null ) ? title : "" );
                }
                lstURLs.SelectedIndex = n - 1;
                selectLink ();
                return;
            }
            if (btn == bEdit )
            {
                int x = lstURLs.SelectedIndex;
                if ( x < 0 ) return;
                LinkEdit win = new LinkEdit ( rel );
                // The existing link is passed with a null template. Afterwards, only row x's title
                // is reread from links[x].
                win.setRec ( par, links [ x ], null );
                win.ShowDialog ( this );
                if ( win.rec == null ) return;
                lstURLs.Items [ x ] = links [ x ].getVal ( "TITL" ) ?? "";
                selectLink ();
                return;
            }
            if (btn == bRem )
            {
                int x = lstURLs.SelectedIndex;
                if ( x < 0 ) return;
                if ( MessageBox.Show ( this, X.RemLink, X.Removing, MessageBoxButtons.YesNo )
                    == DialogResult.Yes)
                {
                    lstURLs.Items.RemoveAt ( x );
                    int n = links.Length;
                    // Removing the only link sets links back to null, the same empty state that
                    // clear produces.
                    if ( n == 1 )
                    {
                        links = null;
                        return;
                    }
                    Record [] r = new Record [ n - 1];
                    // Copies every link except index x. For example, n = 3 and x = 1 gives
                    // [links[0], links[2]].
                    for ( int k = 0, j = 0; k < n; k++ )
                        if ( k != x ) r [ j++ ] = links [ k ];
                    links = r;
                    return;
                }
                return;
            }
            if (btn == bUp )
            {
                int x = lstURLs.SelectedIndex;
                // x <= 0 covers both no selection and the first row, which cannot move up.
                if ( x <= 0 ) return;
                String t = (String) lstURLs.Items [ x ];
                lstURLs.Items.RemoveAt ( x );
                // The row and the link are swapped together, so list rows stay paired with links.
                // The moved row is then reselected.
                lstURLs.Items.Insert ( x - 1, t );
                Record r = links [ x ];
                links [ x ] = links [ x - 1 ];
                links [ x - 1 ] = r;
                lstURLs.SelectedIndex = x - 1;
                return;
            }
            if (btn == bDn )
            {
                int x = lstURLs.SelectedIndex;
                // Returns when nothing is selected or when the last row is selected, since it
                // cannot move down.
                if ( x < 0 || x == lstURLs.Items.Count - 1 ) return;
                String t = ( String) lstURLs.Items [ x ];
                lstURLs.Items.RemoveAt ( x );
                lstURLs.Items.Insert ( x + 1, t );
                Record r = links[x];
                links[x] = links[x + 1];
                links[x + 1] = r;
                lstURLs.SelectedIndex = x + 1;
                return;
            }
        }


        internal override void showRec(Record pr, Record r, RecTemplate tmp)
        {
            par = pr;
            rec = r;
            editRec = false;
            newRec = true;
            // rt is looked up only while it is null, so the template from the first call is
            // reused.
            if ( rt == null ) rt = par.tmpl.get("OBJE");
            clear ();
            set ();
            ShowDialog(red);
        }


        internal override bool clear ()
        {
            lstURLs.Items.Clear ();
            links = null;
            old = null;
            chNotes.Items.Clear ();
            notes = null;
            tfURL.Text = "";
            tfForm.Text = "";
            taNote.Text = "";
            return true;
        }


        internal override bool set ()
        {
            // Each OBJE record is copied, so list changes touch only the copies until edit writes
            // them back. old keeps the originals.
            old = par.getAll("OBJE");
            if ( old != null )
            {
                int n = old.Length;
                links = new Record [ n ];
                for (int k = 0; k < n; k++ )
                {
                    links [ k ] = old [ k ].Copy ();
                    String title = links [ k ].getVal ( "TITL" );
                    lstURLs.Items.Add ( ( title != null ) ? title : "" );
                }
            }
            return true;
        }


        internal override bool edit ()
        {
            // Replaces rather than merges: every OBJE record of par is removed, then the working
            // list is added back in list order.
            par.remove ( "OBJE" );
            par.addAll ( links );
            // rec becomes the first link, or par when the list is empty.
            rec = ( links != null ) ? links [ 0 ] : par;
            return true;
        }

        private void selectLink ()
        {
            // Callers run this only with a selected row, so x indexes links directly.
            int x = lstURLs.SelectedIndex;
            Record r = links [ x ];
            String t = r.getVal ( "FILE" );
            tfURL.Text = ( t == null ) ? "" : t;
            chNotes.Items.Clear ();
            notes = r.getAll ( "NOTE" );
            if ( notes != null )
            {
                foreach ( Record n in notes ) 
                {
                    // Inline notes are listed by toStringOf(30), and referring notes by their rfr
                    // key.
                    chNotes.Items.Add ( n.rfr == null ? n.toStringOf(30) : n.rfr );
                }
                // Selecting the first note fills taNote through selectedIndexChanged. Without
                // notes, taNote is cleared directly.
                chNotes.SelectedIndex = 0;
            }
            else taNote.Text = "";
            t = r.getVal ( "FORM" );
            tfForm.Text = ( t == null ) ? "" : t;
        }
    }
}
