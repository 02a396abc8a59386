/*
 * Modal dialogs used by the record editor. DirEdit asks for a folder path, and its browse button
 * turns a folder under the initial directory into a relative path; the result is left in dir once
 * its constructor, which shows the form itself, returns. Edit is the base of the single-record
 * editors: showRec picks new or edit mode, calls the child's clear or set to fill the controls,
 * and shows the form; Save then calls the child's edit and refreshes the RecEditor's tree,
 * selection and data view. Edit1 edits free text and keeps a FORM record beside it in step for one
 * template kind. Edit10 builds a comma-separated list of event codes, and Edit11 edits an age or
 * one of three keywords, checked against a pattern.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using TelnoRia.Properties;

namespace TelnoRia
{
    //--------------------------------------------------------------------------------

    internal class DirEdit : Form
    {
        TextBox tf; // Path.
        Button bDir; // "..".
        Button bOk, bCanc; // "ОК", "Відміна".
        String iniDir; // Initial directory for found path.

        /// <summary>
        /// Stays null when the dialog is cancelled or closed by its close box, and the caller reads
        /// it after the constructor returns.
        /// </summary>
        internal String dir; // Chosen (calculated) path.

        /// <summary>
        /// par owns the dialog, ini is the folder to browse from and the base for relative paths,
        /// and data is the starting text. The constructor ends in ShowDialog, so it returns only
        /// after the form is closed.
        /// </summary>
        public DirEdit(Form par, String ini, string title, string data = null)
        {
            iniDir = ini;

            Text = title;
            const int MIN_WIDTH = 350;

            Icon = X.RelIcon;
            ShowInTaskbar = false;

            SuspendLayout();

            // Initialize.
            bDir = new Button();
            bDir.Text = X.Dir_;
            bDir.AutoSize = true;
            bDir.Width = bDir.PreferredSize.Width;
            bDir.Click += bDir_Click;
            // The button sits 10 pixels in from the right edge of the MIN_WIDTH client area. The
            // text box width of MIN_WIDTH minus button width minus 25 covers its 10-pixel left
            // margin, the button's 10-pixel right margin and a 5-pixel gap.
            bDir.Location = new Point(MIN_WIDTH - bDir.Width - 10, 10);

            tf = new TextBox();
            if (data != null)
                tf.Text = data;
            tf.Width = MIN_WIDTH - bDir.Width - 25;

            var pB = new CenterLayoutPanel(2);
            pB.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            bOk = new Button();
            bOk.Text = X.Save;
            pB.Controls.Add(bOk);
            bCanc = new Button();
            bCanc.Text = X.Cancel;
            pB.Controls.Add(bCanc);

            Controls.Add(pB);

            // Layout.
            int sy = bDir.Height + 10;

            tf.Location = new Point(10, 12);
            Controls.Add(tf);

            Controls.Add(bDir);

            pB.Dock = DockStyle.Bottom;

            // Height is the top row (button height plus 10) plus the button strip docked at the
            // bottom.
            ClientSize = new Size(MIN_WIDTH, sy + pB.PreferredSize.Height);
            // Anchored once the form has its size, so they keep the places given above.
            bDir.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            tf.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            // The starting size is the minimum, and the maximum keeps the height fixed, so the
            // form only stretches sideways up to 1200 pixels.
            MinimumSize = Size;
            MaximumSize = new Size(1200, Size.Height); // Max width.

            ResumeLayout();

            bOk.Click += btn_Click;
            bCanc.Click += btn_Click;

            StartPosition = FormStartPosition.CenterParent;

            ShowDialog(par); // Modal.
        }

        /// <summary>
        /// Puts the caret after any text passed in as data, so typing continues it.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            tf.Focus();
            tf.Select(tf.TextLength, 0);
            base.OnShown(e);
        }

        /// <summary>
        /// Browses from iniDir. A folder below iniDir goes into the text box relative to it, and
        /// anything else goes in as a full path. For example, with iniDir C:\Data, choosing
        /// C:\Data\Photos\Old gives Photos\Old, while C:\Data itself or D:\Other stay absolute.
        /// </summary>
        private void bDir_Click(object btn, EventArgs e)
        {
            var browserDialog = new FolderBrowserDialog();
            if (iniDir != null) browserDialog.SelectedPath = iniDir;
            // On anything but OK the text box keeps what was typed.
            if (U.ShowFolderBrowser(browserDialog, this) != DialogResult.OK) return;
            String foundDir = browserDialog.SelectedPath;
            String relativeDir = null;
            if (iniDir != null)
            {
                // Ends the prefix in exactly one separator, so C:\Data and C:\Data\ give the same
                // prefix, and C:\DataX is not taken as lying inside C:\Data.
                String prefix = iniDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // The equality test keeps the choice absolute when it is iniDir itself.
                if (foundDir.StartsWith(prefix) && !foundDir.Equals(iniDir))
                    relativeDir = foundDir.Substring(prefix.Length);
            }
            tf.Text = relativeDir == null ? foundDir : relativeDir;
        }

        /// <summary>
        /// Save and Cancel share this handler, and only Save can leave a value in dir.
        /// </summary>
        private void btn_Click(object sender, EventArgs e)
        {
            if (sender == bOk)
            {
                dir = tf.Text.Trim();

                // Blank text keeps the dialog open, with dir null again until a folder is saved.
                if (dir.Equals(""))
                {
                    dir = null;
                    return;
                }
            }
            else if (sender == bCanc)
            {
                dir = null;
            }
            // Closing a modal form ends ShowDialog without disposing it.
            Close();
        }
    }

    //--------------------------------------------------------------------------------

    internal abstract class Edit : Form
    {
        internal Relatives rel;
        /// <summary>
        /// Editor that owns the modal form and whose tree and record view are refreshed after a
        /// successful save.
        /// </summary>
        internal RecEditor red;
        /// <summary>
        /// For a new record, rec is null until edit adds it under par.
        /// </summary>
        internal Record
            par, // Parent record.
            rec; // Record for edit.
        /// <summary>
        /// Taken from the argument for a new record and from rec.tmpl when editing; its help and
        /// def feed the help box.
        /// </summary>
        internal RecTemplate rt;
        internal bool
            newRec, // Flag of creating a new record.
            editRec; // Flag of editing the existing record.
        internal Button bOk, bCanc, bHelp; // "ОК", "Відміна", "Допомога".
        internal TableLayoutPanel pS;
        internal String
            topic, // Topic for help.
            help, // Help text.
            def; // Definition of tag.
        /// <summary>
        /// Gets focus with the caret at its end when the form is shown; null leaves the default
        /// focus.
        /// </summary>
        internal TextBox focused; // Element with focus.

        /// <summary>
        /// clear prepares the controls for a new record, set loads rec into them, and edit writes
        /// them back to rec or adds a new child of par. Returning false stops the flow: from clear
        /// or set the form is not shown, and from edit the form stays open.
        /// </summary>
        internal abstract bool clear();

        internal abstract bool set();

        internal abstract bool edit();

        public Edit(Relatives rl, RecEditor re)
        {
            rel = rl;
            red = re;
            Icon = X.RelIcon;
            ShowInTaskbar = false;

            // Add buttons.
            pS = new TableLayoutPanel();
            // Save lands in the first 50% column anchored right, Cancel in the middle auto-sized
            // column and Help in the last, so the three buttons cluster around the centre.
            pS.RowCount = 1;
            pS.ColumnCount = 3;
            pS.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            pS.ColumnStyles.Add(new ColumnStyle());
            pS.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            pS.AutoSize = true;

            bOk = new Button();
            bOk.Text = X.Save;
            bOk.AutoSize = true;
            bOk.Anchor = AnchorStyles.Right;
            pS.Controls.Add(bOk);
            bOk.Click += btn_Click;

            bCanc = new Button();
            bCanc.Text = X.Cancel;
            bCanc.AutoSize = true;
            pS.Controls.Add(bCanc);
            bCanc.Click += btn_Click;

            bHelp = new Button();
            bHelp.Text = X.Help;
            bHelp.AutoSize = true;
            pS.Controls.Add(bHelp);
            bHelp.Click += btn_Click;

            pS.Dock = DockStyle.Bottom;
            Controls.Add(pS);

            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// The form closes only when edit succeeds, so a rejected entry stays open for correction.
        /// </summary>
        private void btn_Click(object sender, EventArgs e)
        {
            if (sender == bOk)
            {
                // Edit record.
                if (edit())
                {
                    // For a new record red.showRecord is called on red.rec0 before rec is selected
                    // in the tree, then rec is shown and the editor is marked changed.
                    if (newRec)
                        red.showRecord(false, red.rec0);
                    red.tree.select(rec);
                    red.sel = rec;
                    red.showRecData(rec);
                    red.changed = true;
                    Close();
                }
            }
            else if (sender == bHelp) // Help.
            {
                // Passes null so OnHelpRequested has no event to mark handled.
                OnHelpRequested(null);
            }
            else if (sender == bCanc) // Cancel.
            {
                Close();
            }
        }

        /// <summary>
        /// With no topic, the template help text is shown in a message box captioned with the tag
        /// definition; otherwise U.CALL_HELP gets the topic and the event.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs ev)
        {
            if (topic == null)
            {
                MessageBox.Show(this, help, def);
                if (ev != null)
                    ev.Handled = true;
            }
            else
            {
                U.CALL_HELP(this, topic, ev);
            }
        }

        /// <summary>
        /// A template without a record means a new record, and a record without a template means
        /// editing it with its own tmpl. If clear or set returns false, the form is not shown.
        /// </summary>
        internal virtual void showRec(Record pr, Record r, RecTemplate tmp)
        {
            newRec = r == null && tmp != null;
            editRec = r != null && tmp == null;

            par = pr;
            rec = r;

            if (newRec)
            {
                rt = tmp;
                Text = string.Format(X.NewTmplDef, rt.def);
                if (!clear()) return;
            }
            else if (editRec)
            {
                rt = r.tmpl;
                Text = string.Format(X.Change0, rt.def);
                if (!set()) return;
            }

            // These are read after the branch because rt is assigned inside it.
            help = rt.help;
            def = rt.def;

            // Full control over editable record is made in child.
            ShowDialog(red); // Modal.
        }

        /// <summary>
        /// Runs once the form is visible: the caret goes to the end of the text and is scrolled
        /// into view.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            if (focused != null)
            {
                focused.Focus();
                focused.Select(focused.TextLength, 0);
                focused.ScrollToCaret();
            }
            base.OnShown(e);
        }
    }

    internal class Edit1 : Edit
    {
        internal TextBox tf;

        public Edit1(Relatives rl, RecEditor re) : base(rl, re)
        {
            SuspendLayout();

            tf = new TextBox();
            tf.Bounds = new Rectangle(10, 10, 380, tf.PreferredHeight);
            tf.Anchor = AnchorStyles.Left | AnchorStyles.Right;

            // The text box is 380 pixels wide at a 10-pixel margin, and the client area adds 20
            // for both margins with the button strip below.
            ClientSize = new Size(20 + tf.Width, tf.Height + 20 + pS.Height);

            Controls.Add(tf);
            ResumeLayout();

            // Fixed height and stretchable width up to 1200 pixels.
            MinimumSize = Size;
            MaximumSize = new Size(1200, Size.Height); // Max width.

            focused = tf;
        }

        internal override bool clear()
        {
            tf.Text = "";
            return true;
        }

        internal override bool set()
        {
            tf.Text = rec.val;
            return true;
        }

        /// <summary>
        /// Blank text returns false and keeps the form open. Otherwise an existing record takes the
        /// trimmed text, or a child of par with the template's tag is added and becomes rec.
        /// </summary>
        internal override bool edit()
        {
            String v = tf.Text.Trim();
            if (v.Length == 0) return false;

            if (editRec)
            {
                rec.val = v;
            }
            else
            {
                rec = par.add(rt.tag, null, v);
            }

            // Tuning value for compliance with value of FORM.
            if (rt.edit == 3)
            {
                // For this template kind U.GET_FORMAT derives a value from the text. An empty
                // result removes the FORM record under rec's parent, and any other result creates
                // FORM or overwrites its value.
                String format = U.GET_FORMAT(v);
                Record par = rec.parent;
                if (format.Length == 0)
                {
                    par.remove("FORM");
                }
                else
                {
                    Record recForm = par.get("FORM");
                    if (recForm == null)
                        par.add("FORM", null, format);
                    else
                        recForm.val = format;
                }

                // Marking the record new makes btn_Click take the red.showRecord path, as for a
                // new record, since a FORM record may have changed too.
                newRec = true;
            }

            return true;
        }
    }

    internal class Edit10 : Edit
    {
        internal TextBox tf;
        internal ComboBox ch;
        internal Button bAdd, bRem;

        public Edit10(Relatives rl, RecEditor re) : base(rl, re)
        {
            SuspendLayout();

            // Edit list of events.
            ch = new ComboBox();
            ch.DropDownStyle = ComboBoxStyle.DropDownList;
            // Each item reads code = definition, and bAdd_Click keeps only the part before '='.
            for (int i = 0; i < U.EVENTS.Length; i++)
                ch.Items.Add(U.EVENTS[i] + " = " + U.EVENT_DEFS[i]);
            U.CalcSize(ch);

            bAdd = new Button();
            bAdd.Text = X.Add;
            bAdd.Click += bAdd_Click;

            bRem = new Button();
            bRem.Text = X.Rem;
            bRem.Click += bRem_Click;

            // Both buttons get the wider of their two preferred widths.
            bAdd.Width = bRem.Width = Math.Max(bAdd.PreferredSize.Width, bRem.PreferredSize.Width);

            tf = new TextBox();
            // Read-only, so the list changes only through Add and Remove; the white background
            // replaces the grey read-only look.
            tf.ReadOnly = true;
            tf.BackColor = Color.White;
            tf.Width = 200;
            tf.Height = tf.PreferredHeight;

            // Set coord.
            ClientSize = new Size(bAdd.Width * 2 + tf.Width + 30, ch.Height + bAdd.Height + pS.Height + 20);
            // The client width is both buttons, the list box and 30 pixels of margins and gaps.
            // The event box is centred on the first row, and the buttons flank the list on the
            // second.
            ch.Location = new Point((ClientSize.Width - ch.Width) / 2, 10);
            int sx = 10, sy = ch.Height + 15;
            bAdd.Location = new Point(sx, sy);
            sx += bAdd.Width + 5;
            tf.Location = new Point(sx, sy + 1);
            sx += tf.Width + 5;
            bRem.Location = new Point(sx, sy);

            Controls.Add(ch); Controls.Add(bAdd); Controls.Add(tf); Controls.Add(bRem);
            ResumeLayout();

            // Size is fixed.
            MaximumSize = MinimumSize = Size;
        }

        /// <summary>
        /// Drops the last comma-separated entry, so AAA, BBB becomes AAA, and a single entry clears
        /// the box.
        /// </summary>
        private void bRem_Click(object sender, EventArgs e)
        {
            String v = tf.Text;
            if (!v.Equals(""))
            {
                int i = v.LastIndexOf(',');
                tf.Text = i > 0 ? v.Substring(0, i) : "";
            }
        }

        /// <summary>
        /// Appends the selected code after a comma unless it is already present. The four tests
        /// look for it as the whole text, the last entry, the first entry or a middle one, matching
        /// whole codes so that AAA is not taken as present in AAAB.
        /// </summary>
        private void bAdd_Click(object sender, EventArgs e)
        {
            if (ch.SelectedIndex >= 0)
            {
                String s = (String)ch.SelectedItem;
                s = s.Substring(0, s.IndexOf('=')).Trim();
                String v = tf.Text;
                if (v.Equals(s) || v.EndsWith(" " + s) || v.StartsWith(s + ",") || v.Contains(" " + s + ","))
                    return;
                tf.Text = tf.Text + (tf.Text == "" ? "" : ", ") + s;
            }
        }

        internal override bool clear()
        {
            tf.Text = "";
            ch.SelectedIndex = -1;
            return true;
        }

        internal override bool set()
        {
            tf.Text = rec.val;
            ch.SelectedIndex = -1;
            return true;
        }

        /// <summary>
        /// Same rule as Edit1: blank text returns false and keeps the form open.
        /// </summary>
        internal override bool edit()
        {
            String v = tf.Text.Trim();
            if (v.Length == 0) return false;

            if (editRec)
            {
                rec.val = v;
            }
            else
            {
                rec = par.add(rt.tag, null, v);
            }

            return true;
        }
    }

    internal class Edit11 : Edit
    {
        internal TextBox tfY, tfM, tfD;
        /// <summary>
        /// cb1 with ch1 and the three number boxes builds an age, and cb2 with ch2 picks a keyword
        /// instead.
        /// </summary>
        internal RadioButton cb1, cb2;
        internal ComboBox ch1, ch2;

        internal Regex pat;

        public Edit11(Relatives rl, RecEditor re) : base(rl, re)
        {
            SuspendLayout();

            var rbs = new RadioButtonGroup();
            cb1 = new RadioButton();
            cb1.Checked = true;
            rbs.add(cb1);
            cb1.Text = string.Format(X.Format, 1);
            cb2 = new RadioButton();
            rbs.add(cb2);
            cb2.Text = string.Format(X.Format, 2);
            // Alignment of group.
            cb1.Width = cb2.Width = Math.Max(cb1.PreferredSize.Width, cb2.PreferredSize.Width);

            ch1 = new ComboBox();
            ch1.DropDownStyle = ComboBoxStyle.DropDownList;
            // The empty item adds no prefix; > or < is written in front of the age.
            ch1.Items.Add("");
            ch1.Items.Add(">");
            ch1.Items.Add("<");
            U.CalcSize(ch1);

            tfY = new TextBox();
            tfY.Width = 30;
            Label y = new Label();
            y.Text = X.years;
            y.Size = y.PreferredSize;

            tfM = new TextBox();
            tfM.Width = 30;
            Label m = new Label();
            m.Text = X.months;
            m.Size = m.PreferredSize;

            tfD = new TextBox();
            tfD.Width = 30;
            Label d = new Label();
            d.Text = X.days;
            d.Size = d.PreferredSize;

            ch2 = new ComboBox();
            ch2.DropDownStyle = ComboBoxStyle.DropDownList;
            ch2.Items.Add("CHILD");
            ch2.Items.Add("INFANT");
            ch2.Items.Add("STILLBORN");
            U.CalcSize(ch2);

            //Layout.
            int sx = 10, sy = 10; // Indentations.
            cb1.Location = new Point(sx, sy);
            sx += cb1.Width + 5;
            ch1.Location = new Point(sx, sy);
            sx += ch1.Width + 8;
            sy += 1;
            tfY.Location = new Point(sx, sy);
            sx += tfY.Width + 1;
            y.Location = new Point(sx, sy + 2);
            sx += y.Width + 5;
            tfM.Location = new Point(sx, sy);
            sx += tfM.Width + 1;
            m.Location = new Point(sx, sy + 2);
            sx += m.Width + 5;
            tfD.Location = new Point(sx, sy);
            sx += tfD.Width + 1;
            d.Location = new Point(sx, sy + 2);
            sx += d.Width + 10;
            // Width comes from the first row, and the second row with cb2 and ch2 sits one combo
            // height plus 5 pixels lower.
            ClientSize = new Size(sx, ch1.Height * 2 + pS.Height + 20);
            sx = 10;
            sy += ch1.Height + 5;
            cb2.Location = new Point(sx, sy);
            sx += cb2.Width + 5;
            ch2.Location = new Point(sx, sy);

            Controls.Add(cb1);
            Controls.Add(cb2);
            Controls.Add(ch1);
            Controls.Add(tfY); Controls.Add(y);
            Controls.Add(tfM); Controls.Add(m);
            Controls.Add(tfD); Controls.Add(d);
            Controls.Add(ch2);
            ResumeLayout();

            focused = tfY;

            MaximumSize = MinimumSize = Size;


            // Accepts an optional > or < with any spaces after it, then any non-empty choice of y,
            // m and d parts, one to three digits each, in that order and separated by spaces, such
            // as >5y 3m or 10d. A keyword on its own is also accepted, and case is ignored.
            pat = new Regex(
                @"(^(> *|< *)?\d{1,3}y +\d{1,3}m +\d{1,3}d$)|(^(> *|< *)?\d{1,3}y$)|(^(> *|< *)?\d{1,3}m$)|(^(> *|< *)?\d{1,3}d$)|(^(> *|< *)?\d{1,3}y +\d{1,3}m$)|(^(> *|< *)?\d{1,3}y +\d{1,3}d$)|(^(> *|< *)?\d{1,3}m +\d{1,3}d$)|^CHILD$|^INFANT$|^STILLBORN$",
                RegexOptions.IgnoreCase);
        }

        internal override bool clear()
        {
            cb1.Checked = true;

            ch1.SelectedIndex = 0;

            ch2.SelectedIndex = 0;

            tfY.Text = "";
            tfM.Text = "";
            tfD.Text = "";

            return true;
        }

        /// <summary>
        /// Starts from clear, so controls the value does not name keep their defaults. A value that
        /// fails pat is not loaded and only a warning is shown, but the form still opens because
        /// true is returned.
        /// </summary>
        internal override bool set()
        {
            clear();

            if (pat.IsMatch(rec.val)) //Checking val for wrong value.
            {
                // Upper-casing lets the keyword switch and the D, M and Y searches match any case
                // that pat accepts.
                string age = rec.val.ToUpper();

                switch (age) // Events.
                {
                    case "CHILD":
                    case "INFANT":
                    case "STILLBORN":
                        cb2.Checked = true;
                        ch2.SelectedItem = age;
                        break;
                    default: // Age.
                        char c = age[0];
                        if (c == '>')
                        {
                            ch1.SelectedItem = ">";
                            age = age.Substring(1);
                        }
                        else if (c == '<')
                        {
                            ch1.SelectedItem = "<";
                            age = age.Substring(1);
                        }
                        else ch1.SelectedItem = "";

                        // Each number runs from after the nearest space before its letter. For <1Y
                        // 6M, the text after the prefix is 1Y 6M: M is at 4 with a space at 2,
                        // giving 6, and Y is at 1 with no space before it, giving 1. For > 5Y, the
                        // space left after the prefix is found, so the number is still 5.
                        int i = age.IndexOf('D');
                        if (i > 0)
                        {
                            int j = age.LastIndexOf(' ', i);
                            tfD.Text = age.Substring(j + 1, i - (j + 1));
                        }
                        i = age.IndexOf('M');
                        if (i > 0)
                        {
                            int j = age.LastIndexOf(' ', i);
                            tfM.Text = age.Substring(j + 1, i - (j + 1));
                        }
                        i = age.IndexOf('Y');
                        if (i > 0)
                        {
                            int j = age.LastIndexOf(' ', i);
                            tfY.Text = age.Substring(j + 1, i - (j + 1));
                        }
                        cb1.Checked = true;
                        break;
                }
            }
            else
            {
                MessageBox.Show(this, X.WrongAgeX, X.Warning);
            }

            return true;
        }

        internal override bool edit()
        {
            String v = null;
            if (cb1.Checked)
            {
                string tfys = tfY.Text.Trim();
                bool tfYon = tfys.Length > 0;
                string tfms = tfM.Text.Trim();
                bool tfMon = tfms.Length > 0;
                string tfds = tfD.Text.Trim();
                bool tfDon = tfds.Length > 0;

                // At least one box must be filled, otherwise an error is shown and the form stays
                // open.
                if (!(tfYon || tfMon || tfDon))
                {
                    MessageBox.Show(this, X.EmptyAge, X.Error);
                    return false;
                }

                // Joins the prefix with the non-empty parts. For example, > with 5 years and 3
                // months gives >5y 3m plus a trailing space, which Trim removes.
                v = ch1.SelectedItem + (tfYon ? tfys + "y " : "") + (tfMon ? tfms + "m " : "") +
                          (tfDon ? tfds + "d" : "");
                v = v.Trim();
            }
            else
            {
                // ch2 was set by clear or set, so it holds a keyword here.
                v = (String)ch2.SelectedItem;
            }

            // The joined text is checked as well, so letters or more than three digits in a box
            // are refused; for example, 1000 years gives 1000y, which fails the three-digit limit.
            if (!pat.IsMatch(v))
            {
                MessageBox.Show(this, X.WrongAge, X.Error);
                return false;
            }

            if (editRec)
            {
                rec.val = v;
            }
            else
            {
                rec = par.add(rt.tag, null, v);
            }

            return true;
        }
    }

    //--------------------------------------------------------------------------------
}
