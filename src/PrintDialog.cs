/*
 * Builds a modal print dialog for the tree: a column of settings controls on the left and a
 * preview canvas on the right. Control events write each choice into pageSettings and refresh the
 * size label and the canvas. The all-or-selection choice swaps the person and family collections
 * and the xMin..yMax bounds. Print measures one sheet and derives a single scale c and offsets
 * that fit those bounds onto the whole grid of sheets. pd_PrintPage then draws the tree once per
 * sheet, shifting the offsets by one sheet each time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace TelnoRia
{
    class PrintDialog : Form
    {
        Relatives rel;
        Button
            bPrint,
            bCanc,
            bHelp;
        internal ComboBox
            chPrinter,
            chSize,
            chRes,
            chOrient,
            chSrc,
            chUnits;
        internal NumericUpDown
            chHor,
            chVer;
        internal RadioButton
            cbColor,
            cbMono,
            cbAll,
            cbSel;
        internal Label lbSize;
        internal PrintCanvas can;
        PrinterSettings printerSettings;
        internal PageSettings pageSettings;
        /// <summary>
        /// papers, sources and resols run parallel to the items of chSize, chSrc and chRes. The
        /// handlers rely on item i matching list entry i, so each list must be rebuilt together
        /// with its combo box.
        /// </summary>
        List<PaperSize> papers;
        List<PaperSource> sources;
        List<PrinterResolution> resols;
        /// <summary>
        /// mx and my are a quarter inch: pixels from the measurement graphics, or 18 points in the
        /// fallback branch.
        /// </summary>
        int mx, my;
        /// <summary>
        /// The grid size in sheets, and the position of the sheet being printed. currHor runs
        /// across a row and currVer runs down the rows.
        /// </summary>
        int maxHor, maxVer, currHor, currVer;
        /// <summary>
        /// The width and height of one sheet, measured in button_Click; each sheet step shifts the
        /// offsets by these amounts.
        /// </summary>
        float pw, ph;
        /// <summary>
        /// Horizontal offset of the first sheet in a row, restored when printing moves on to the
        /// next row.
        /// </summary>
        float eDx0;
        PrinterResolution defPR;
        U.Xform xform;
        /// <summary>
        /// The single scale applied to both axes, so the tree keeps its proportions on paper.
        /// </summary>
        float c;
        /// <summary>
        /// pers and fams are what gets previewed and printed. They point either to the whole-tree
        /// collections in persAll/famsAll or to the selection collections in persSel/famsSel.
        /// </summary>
        internal ICollection<Person> pers;
        internal ICollection<Family> fams;
        internal ICollection<Person> persSel;
        internal ICollection<Family> famsSel;
        internal ICollection<Person> persAll;
        internal ICollection<Family> famsAll;
        /// <summary>
        /// Bounds of what is printed. The S-suffixed copies cache the selection's bounds, so
        /// switching back to the selection does not rebuild it.
        /// </summary>
        internal float xMin, xMax, yMin, yMax, xMinS, xMaxS, yMinS, yMaxS;

        internal PrintDialog(Relatives r, PrinterSettings.StringCollection printers)
        {
            rel = r;
            Icon = Properties.X.RelIcon;
            ShowInTaskbar = false;
            SuspendLayout();

            Text = Properties.X.PrintTree;
            // Each row starts at x = 10 with its label; y then grows by the row's height plus 10.
            int x = 10;
            int y = 10;
            int w = 320;
            int h = 450;

            printerSettings = new PrinterSettings();
            pageSettings = printerSettings.DefaultPageSettings;
            papers = new List<PaperSize>();

            // Printer
            Label lb = new Label();
            lb.Text = Properties.X.Printer2;
            lb.AutoSize = true;
            lb.Location = new Point(x, y + 3);
            x += lb.PreferredWidth + 10;
            chPrinter = new ComboBox();
            chPrinter.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (string s in printers)
            {
                chPrinter.Items.Add(s);
            }
            chPrinter.SelectedItem = printerSettings.PrinterName;
            chPrinter.Width = w - x;
            chPrinter.Location = new Point(x, y);
            x = 10;
            y += chPrinter.Height + 10;

            // Size
            Label lbPaper = new Label();
            lbPaper.Text = Properties.X.PaperSize2;
            lbPaper.AutoSize = true;
            lbPaper.Location = new Point(x, y + 3);
            x += lbPaper.PreferredWidth + 10;
            chSize = new ComboBox();
            chSize.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (PaperSize ps in printerSettings.PaperSizes)
            {
                chSize.Items.Add(ps.PaperName);
                papers.Add(ps);
            }
            chSize.SelectedItem = pageSettings.PaperSize.PaperName;
            chSize.Width = w - x;
            chSize.Location = new Point(x, y);
            x = 10;
            y += chSize.Height + 10;

            // Colour
            Label lbColor = new Label();
            lbColor.Text = Properties.X.PrintIn2;
            lbColor.AutoSize = true;
            lbColor.Location = new Point(x, y);
            x += lbColor.PreferredWidth + 10;
            Panel pn = new Panel();
            cbColor = new RadioButton();
            cbColor.Text = Properties.X.PrnInClr;
            cbColor.AutoSize = true;
            cbColor.Width = cbColor.PreferredSize.Width;
            cbColor.Checked = true;
            pn.Controls.Add(cbColor);
            cbColor.Location = new Point(0, 0);
            cbMono = new RadioButton();
            cbMono.Text = Properties.X.PrnInMono;
            cbMono.AutoSize = true;
            cbMono.Width = cbMono.PreferredSize.Width;
            pn.Controls.Add(cbMono);
            cbMono.Location = new Point(cbColor.Width + 10, 0);
            pn.Bounds = new Rectangle(x, y,
                cbColor.Width + 10 + cbMono.Width, cbMono.Height);
            x = 10;
            y += pn.Height + 10;
            if (!printerSettings.SupportsColor)
            {
                cbMono.Checked = true;
            }

            // Resolution
            Label lbRes = new Label();
            lbRes.Text = Properties.X.PrnRes2;
            lbRes.AutoSize = true;
            lbRes.Location = new Point(x, y + 3);
            x += lbRes.PreferredWidth + 10;
            chRes = new ComboBox();
            chRes.DropDownStyle = ComboBoxStyle.DropDownList;
            PrinterSettings.PrinterResolutionCollection prs = printerSettings.PrinterResolutions;
            resols = new List<PrinterResolution>();
            // i counts only the Custom entries, so j indexes chRes and resols, not prs. When no
            // entry matches the default resolution's X and Y, j stays -1 and nothing is selected.
            int i = 0, j = -1;
            defPR = printerSettings.DefaultPageSettings.PrinterResolution;
            foreach (PrinterResolution pr in prs)
            {
                if (pr.Kind == PrinterResolutionKind.Custom)
                {
                    chRes.Items.Add(pr.X.ToString() + " × " + pr.Y.ToString() + " dpi");
                    resols.Add(pr);
                    if (defPR.X == pr.X && defPR.Y == pr.Y)
                    {
                        j = i;
                    }
                    i++;
                }
            }
            if (j >= 0)
            {
                chRes.SelectedIndex = j;
            }
            U.CalcSize(chRes);
            chRes.Location = new Point(x, y);
            x = 10;
            y += chRes.Height + 10;

            // Orientation
            Label lbOrient = new Label();
            lbOrient.Text = Properties.X.PrnOri2;
            lbOrient.AutoSize = true;
            lbOrient.Location = new Point(x, y + 3);
            x += lbOrient.PreferredWidth + 10;
            chOrient = new ComboBox();
            chOrient.DropDownStyle = ComboBoxStyle.DropDownList;
            chOrient.Items.Add(Properties.X.Portrait);
            chOrient.Items.Add(Properties.X.Landscape);
            chOrient.SelectedIndex = pageSettings.Landscape ? 1 : 0;
            U.CalcSize(chOrient);
            chOrient.Location = new Point(x, y);
            x = 10;
            y += chOrient.Height + 10;

            // Paper source
            Label lbSrc = new Label();
            lbSrc.Text = Properties.X.PaperSrc2;
            lbSrc.AutoSize = true;
            lbSrc.Location = new Point(x, y + 3);
            x += lbSrc.PreferredWidth + 10;
            chSrc = new ComboBox();
            chSrc.DropDownStyle = ComboBoxStyle.DropDownList;
            PrinterSettings.PaperSourceCollection pscs = printerSettings.PaperSources;
            i = 0;
            j = -1;
            sources = new List<PaperSource>();
            foreach (PaperSource ps in pscs)
            {
                chSrc.Items.Add(ps.SourceName);
                sources.Add(ps);
                if (pageSettings.PaperSource.Equals(ps))
                {
                    j = i;
                }
                i++;
            }
            // chSrc stays unselected when no source equals the default one.
            if (j >= 0)
            {
                chSrc.SelectedIndex = j;
            }
            chSrc.Width = w - x;
            chSrc.Location = new Point(x, y);
            x = 10;
            y += chSrc.Height + 10;

            // Pages
            Label lbPages = new Label();
            lbPages.Text = Properties.X.Pages2;
            lbPages.AutoSize = true;
            lbPages.Location = new Point(x, y + 1);
            x += lbPages.PreferredWidth + 10;
            chHor = new NumericUpDown();
            // Sheets across and down, each from 1 to 100; their product is the number of pages
            // printed.
            chHor.Minimum = 1;
            chHor.Maximum = 100;
            chHor.AutoSize = true;
            chHor.Width = Math.Max(chHor.PreferredSize.Width, 50);
            chHor.Location = new Point(x, y);
            x += chHor.Width + 10;
            Label lbx = new Label();
            lbx.Text = "×";
            lbx.AutoSize = true;
            lbx.Location = new Point(x, y);
            x += lbx.PreferredWidth + 10;
            chVer = new NumericUpDown();
            chVer.Minimum = 1;
            chVer.Maximum = 100;
            chVer.AutoSize = true;
            chVer.Location = new Point(x, y);
            chVer.Width = Math.Max(chVer.PreferredSize.Width, 50);
            x = 10;
            y += chSrc.Height + 10;

            // Size
            lbSize = new Label();
            RectangleF rf = pageSettings.PrintableArea;
            // Starts as a single sheet measured in inches, matching chUnits' initial index 0.
            lbSize.Text = getlbSizeText(pageSettings, 1, 1, 0, pageSettings.Landscape);
            lbSize.AutoSize = true;
            lbSize.Location = new Point(x, y + 3);
            x += lbSize.PreferredWidth + 10;
            chUnits = new ComboBox();
            chUnits.DropDownStyle = ComboBoxStyle.DropDownList;
            chUnits.Items.Add(Properties.X.Inches);
            chUnits.Items.Add(Properties.X.Cm);
            chUnits.Items.Add(Properties.X.Mm);
            chUnits.SelectedIndex = 0;
            U.CalcSize(chUnits);
            chUnits.Location = new Point(w - chUnits.Width, y);
            x = 10;
            y += chUnits.Height + 10;

            // All or Selection
            Label lbPrint = new Label();
            lbPrint.Text = Properties.X.Print2;
            lbPrint.AutoSize = true;
            lbPrint.Location = new Point(x, y);
            x += lbPrint.PreferredWidth + 10;
            Panel p2 = new Panel();
            cbAll = new RadioButton();
            cbAll.Text = Properties.X.All;
            cbAll.AutoSize = true;
            cbAll.Width = cbAll.PreferredSize.Width;
            cbAll.Checked = true;
            p2.Controls.Add(cbAll);
            cbAll.Location = new Point(0, 0);
            x += cbAll.Width + 10;
            // l is the bottom of the last settings row, and it sets the minimum form height
            // together with the button height.
            int l = y + cbAll.Height;
            cbSel = new RadioButton();
            cbSel.Text = Properties.X.Selected;
            cbSel.AutoSize = true;
            cbSel.Width = cbSel.PreferredSize.Width;
            p2.Controls.Add(cbSel);
            cbSel.Location = new Point(cbAll.Width + 10, 0);
            p2.Bounds = new Rectangle(x, y,
                cbAll.Width + 10 + cbSel.Width, cbSel.Height);
            // The selection option is offered only when rel.tc.sel has entries, which the
            // Selection built in All_Sel_Changed draws on.
            if (rel.tc.sel.Count == 0)
            {
                cbSel.Enabled = false;
            }

            // Buttons
            bPrint = new Button();
            bPrint.Text = Properties.X.Print;
            bPrint.AutoSize = true;
            bCanc = new Button();
            bCanc.Text = Properties.X.Cancel;
            bCanc.AutoSize = true;
            bHelp = new Button();
            bHelp.Text = Properties.X.Help;
            bHelp.AutoSize = true;

            // Centres the three buttons; 20 covers the two 10-pixel gaps between them. For
            // example, with w 320 and three 75-pixel buttons: x = 5 + (320 - 225 - 20) / 2 = 42.
            x = 5 + (w - bPrint.Width - bCanc.Width - bHelp.Width - 20) / 2;
            y = h - bPrint.Height - 10;

            bPrint.Location = new Point(x, y);
            x += bPrint.Width + 10;
            bCanc.Location = new Point(x, y);
            x += bCanc.Width + 10;
            bHelp.Location = new Point(x, y);
            x += bHelp.Width + 10;
            bPrint.Anchor = bCanc.Anchor = bHelp.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;

            // Canvas
            w += 10;
            // can is created before ClientSize is set, because resizing runs OnResize, which calls
            // pages_Changed, and that uses can.
            can = new PrintCanvas(rel, this);
            ClientSize = new Size(w + h, h);
            MinimumSize = new Size(w * 2, l + bPrint.Height + 55);
            can.Bounds = new Rectangle(w, 0, h, h);
            can.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            // Selection
            persAll = pers = rel.pers.Values;
            famsAll = fams = rel.fams.Values;
            xMax = rel.tc.xMax;
            yMax = rel.tc.yMax;
            xMin = rel.tc.xMin;
            yMin = rel.tc.yMin;

            // Controls
            Controls.Add(lb);
            Controls.Add(chPrinter);
            Controls.Add(lbPaper);
            Controls.Add(chSize);
            Controls.Add(lbColor);
            Controls.Add(pn);
            Controls.Add(lbRes);
            Controls.Add(chRes);
            Controls.Add(lbOrient);
            Controls.Add(chOrient);
            Controls.Add(lbSrc);
            Controls.Add(chSrc);
            Controls.Add(lbPages);
            Controls.Add(chHor);
            Controls.Add(lbx);
            Controls.Add(chVer);
            Controls.Add(lbSize);
            Controls.Add(chUnits);
            Controls.Add(lbPrint);
            Controls.Add(p2);
            Controls.Add(bPrint);
            Controls.Add(bCanc);
            Controls.Add(bHelp);
            Controls.Add(can);

            // Events
            chUnits.SelectedIndexChanged += pages_Changed;
            chHor.ValueChanged += pages_Changed;
            chVer.ValueChanged += pages_Changed;
            chOrient.SelectedIndexChanged += pages_Changed;
            chSize.SelectedIndexChanged += pages_Changed;
            chPrinter.SelectedIndexChanged += pages_Changed;
            cbColor.CheckedChanged += Mono_Color_Changed;
            cbMono.CheckedChanged += Mono_Color_Changed;
            cbAll.CheckedChanged += All_Sel_Changed;
            cbSel.CheckedChanged += All_Sel_Changed;
            bPrint.Click += button_Click;
            bCanc.Click += button_Click;
            bHelp.Click += button_Click;
            chRes.SelectedIndexChanged += chRes_SelectedIndexChanged;
            chSrc.SelectedIndexChanged += chSrc_SelectedIndexChanged;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout();

            xform = new U.Xform();
            // The constructor shows the dialog modally itself and disposes it once it is closed,
            // so creating the form is all a caller needs to do.
            ShowDialog(rel);
            Dispose();
        }

        /// <summary>
        /// The handler is attached after the initial selection, so it first runs from pages_Changed
        /// when a new printer's resolution is selected. That is how the chosen resolution reaches
        /// the new pageSettings.
        /// </summary>
        void chRes_SelectedIndexChanged(object sender, EventArgs e)
        {
            pageSettings.PrinterResolution = resols[chRes.SelectedIndex];
        }

        void chSrc_SelectedIndexChanged(object sender, EventArgs e)
        {
            pageSettings.PaperSource = sources[chSrc.SelectedIndex];
        }

        /// <summary>
        /// Print hides the dialog and prints every sheet synchronously, and only then closes the
        /// form. Cancel just closes it.
        /// </summary>
        void button_Click(object but, EventArgs e)
        {
            // The dialog is hidden before printing starts, and rel shows the wait cursor until
            // pd.Print returns.
            if (but == bPrint)
            {
                rel.Cursor = Cursors.WaitCursor;
                this.Visible = false;
                try
                {
                // The measurement is in device pixels under the chosen page settings, so pw and ph
                // are the sheet's visible area at the printer's resolution.
                Graphics g = printerSettings.CreateMeasurementGraphics(pageSettings);
                g.PageUnit = GraphicsUnit.Pixel;
                RectangleF rf = g.VisibleClipBounds;
                pw = rf.Width;
                ph = rf.Height;
                mx = (int)(g.DpiX * 0.25f);                  // Horizontal margins
                my = (int)(g.DpiY * 0.25f);                  // Vertical margins
                g.Dispose();
                }
                catch (NotImplementedException)
                {   // Mono has no measurement graphics; its printer page is measured in points
                    RectangleF rf = printableArea(pageSettings);
                    // PrintableArea is in hundredths of an inch, so multiplying by 0.72 gives
                    // points; for example 850 becomes 612. In landscape, width and height are
                    // swapped so that pw runs across the turned sheet. 18 points is the same
                    // quarter inch as the other branch.
                    pw = (pageSettings.Landscape ? rf.Height : rf.Width) * 0.72f;
                    ph = (pageSettings.Landscape ? rf.Width : rf.Height) * 0.72f;
                    mx = my = 18;
                }
                maxHor = (int)chHor.Value;
                maxVer = (int)chVer.Value;
                // hAll is the total width across chHor sheets and wAll the total height down chVer
                // sheets.
                float hAll = pw * (int)chHor.Value;
                float wAll = ph * (int)chVer.Value;
                float w = xMax - xMin;                  // User space
                float dWH = hAll / w;
                float h = yMax - yMin;
                float dWV = wAll / h;
                // Takes the smaller ratio so the tree fits both ways. For example, 2 sheets of pw
                // 800 give 1600 over w 1000, a ratio of 1.6. One sheet of ph 1000 over h 500 gives
                // 2. So c = 1.6, then 1.6 / 1.05 ≈ 1.524.
                c = dWH > dWV ? dWV : dWH;
                c = c / 1.05f;                           // резерв на завышение значений pw и ph из-за совместимости с шириной обычного листа бумаги,
                                                         // т.к. в действительности реальны чуть меньшие значения, и последние на листах будут заведомо пустыми
                xform.eM11 = c;
                xform.eM22 = c;
                // pd_PrintPage advances these counters from sheet 0,0.
                currHor = 0;
                currVer = 0;

                // Centres the scaled bounds in the grid and moves xMin to the left edge. With the
                // numbers above and xMin 100: (1600 - 1523.8) / 2 - 152.4 ≈ -114.3.
                xform.eDx = eDx0 = (hAll - w * c) / 2 - xMin * c;
                xform.eDy = (wAll - h * c) / 2 - yMin * c;

                PrintDocument pd = new PrintDocument();
                pd.PrinterSettings = printerSettings;
                pd.DefaultPageSettings = pageSettings;
                pd.PrintPage += pd_PrintPage;
                pd.DocumentName = rel.fileName == null ? "Relatives Tree" : rel.fileName;
                // Print returns only after PrintPage has run for every sheet, which is why the
                // cursor is reset and the form closed right after it.
                pd.Print();
                rel.Cursor = Cursors.Default;
                Close();
                return;
            }
            if (but == bCanc)
            {
                Close();
                return;
            }
            if (but == bHelp)
            {
                // Goes through the same override that pressing F1 reaches.
                OnHelpRequested(null);
                return;
            }
        }

        protected override void OnHelpRequested(HelpEventArgs ev)
        {
            U.CALL_HELP(this, "menuFilePrint.htm", ev);
        }

        /// <summary>
        /// Each call draws one sheet. The corner segments of the page frame are each mx long across
        /// and my long down. The whole pers and fams collections are then passed to rel.paintTree
        /// through xform, whose offsets decide which part of the tree falls on this sheet. A 2 × 2
        /// grid prints four pages: top-left, top-right, bottom-left, bottom-right, with
        /// HasMorePages false on the fourth.
        /// </summary>
        unsafe void pd_PrintPage(object sender, PrintPageEventArgs ev)
        {
            Graphics g = ev.Graphics;
            g.PageUnit = GraphicsUnit.Point;    // Mono's printer HDC draws in the page unit
            g.ResetTransform();                 // and keeps the last sheet's transform
            // Between GetHdc and ReleaseHdc the Graphics object itself must not be used; all
            // drawing goes through the handle.
            IntPtr hdc = g.GetHdc();
            U.SetGraphicsMode(hdc, 2);      // GM_ADVANCED - for rotations, etc.
            // r and b are the last coordinates inside the sheet, one less than its width and
            // height.
            int r = (int)pw - 1;
            int b = (int)ph - 1;
            U.MoveToEx(hdc, 0, my, IntPtr.Zero);                   // Рамка страницы
            U.LineTo(hdc, 0, 0);
            U.LineTo(hdc, mx, 0);
            U.MoveToEx(hdc, r - mx, 0, IntPtr.Zero);
            U.LineTo(hdc, r, 0);
            U.LineTo(hdc, r, my);
            U.MoveToEx(hdc, r, b - my, IntPtr.Zero);
            U.LineTo(hdc, r, b);
            U.LineTo(hdc, r - mx, b);
            U.MoveToEx(hdc, mx, b, IntPtr.Zero);
            U.LineTo(hdc, 0, b);
            U.LineTo(hdc, 0, b - my);
            U.SetWorldTransform(hdc, ref xform);
            rel.paintTree(hdc, c, pers,
                fams, false, U.pFONT, cbColor.Checked, 0, 0, 0, 0);
            g.ReleaseHdc();
            currHor++;
            if (currHor == maxHor)
            {
                currVer++;
                if (currVer == maxVer)
                {
                    ev.HasMorePages = false;
                    return;
                }
                else
                {
                    currHor = 0;
                    xform.eDx = eDx0;
                    // The next row of sheets shows the part of the tree one sheet height further
                    // down, so eDy drops by ph.
                    xform.eDy -= ph;
                }
            }
            else
            {
                // The next sheet in the row shows the part one sheet width further right.
                xform.eDx -= pw;
            }
            ev.HasMorePages = true;
        }

        /// <summary>
        /// Both radio buttons fire this on every switch; reading cbColor.Checked makes both runs
        /// give the same result.
        /// </summary>
        void Mono_Color_Changed(object sender, EventArgs e)
        {
            pageSettings.Color = cbColor.Checked;
            can.Invalidate();
        }

        /// <summary>
        /// The first choice of the selection builds a Selection from rel.tc.sel and caches its
        /// collections and bounds; later switches reuse the cache. Both radios fire this, and each
        /// run reads cbSel.Checked, so the double call has no extra effect.
        /// </summary>
        void All_Sel_Changed(object sender, EventArgs e)
        {
            if (cbSel.Checked)
            {
                if (persSel == null)
                {
                    Selection s = new Selection(rel);
                    s.set(rel.tc.sel, false);
                    pers = persSel = s.persons.Values;
                    fams = famsSel = s.families.Values;
                    xMax = xMaxS = s.xMax;
                    yMax = yMaxS = s.yMax;
                    xMin = xMinS = s.xMin;
                    yMin = yMinS = s.yMin;
                }
                else
                {
                    pers = persSel;
                    fams = famsSel;
                    xMin = xMinS;
                    yMin = yMinS;
                    xMax = xMaxS;
                    yMax = yMaxS;
                }
            }
            else
            {
                pers = persAll;
                fams = famsAll;
                // The whole-tree bounds are read again from rel.tc rather than cached.
                xMax = rel.tc.xMax;
                yMax = rel.tc.yMax;
                xMin = rel.tc.xMin;
                yMin = rel.tc.yMin;
            }
            can.Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            // A null sender matches no branch in pages_Changed, so only the grid, the size label
            // and the canvas are refreshed.
            pages_Changed(null, e);
            base.OnResize(e);
        }

        void pages_Changed(object sender, EventArgs e)
        {
            // A new printer replaces printerSettings and pageSettings with that printer's
            // defaults, dropping earlier paper, orientation and resolution choices, and every list
            // is rebuilt. Each other sender updates a single page setting. Every path ends by
            // refreshing the grid, the size label and the canvas.
            if (sender == chPrinter)
            {
                // pageSettings is replaced before any combo box is reselected, because the
                // selection handlers write into pageSettings and must reach the new object.
                printerSettings = new PrinterSettings();
                printerSettings.PrinterName = (string)chPrinter.SelectedItem;
                pageSettings = printerSettings.DefaultPageSettings;
                chSize.Items.Clear();
                papers.Clear();
                foreach (PaperSize ps in printerSettings.PaperSizes)
                {
                    chSize.Items.Add(ps.PaperName);
                    papers.Add(ps);
                }
                chSize.SelectedItem = pageSettings.PaperSize.PaperName;
                if (printerSettings.SupportsColor)
                {
                    cbColor.Checked = cbColor.Enabled = true;
                }
                else
                {
                    cbMono.Checked = true;
                }

                PrinterSettings.PrinterResolutionCollection prs = printerSettings.PrinterResolutions;
                chRes.Items.Clear();
                resols.Clear();
                int i = 0, j = -1;
                defPR = printerSettings.DefaultPageSettings.PrinterResolution;
                foreach (PrinterResolution pr in prs)
                {
                    if (pr.Kind == PrinterResolutionKind.Custom)
                    {
                        chRes.Items.Add(pr.X.ToString() + " × " + pr.Y.ToString() + " dpi");
                        resols.Add(pr);
                        if (defPR.X == pr.X && defPR.Y == pr.Y)
                        {
                            j = i;
                        }
                        i++;
                    }
                }
                if (j >= 0)
                {
                    chRes.SelectedIndex = j;
                }
                U.CalcSize(chRes);

                // When the index changes, this assignment runs pages_Changed again with chOrient
                // as sender, which writes the same Landscape value back.
                chOrient.SelectedIndex = pageSettings.Landscape ? 1 : 0;

                PrinterSettings.PaperSourceCollection pscs = printerSettings.PaperSources;
                i = 0;
                // Unlike the constructor, j starts at 0 here, so the first source is selected when
                // none equals the default. The Count check avoids selecting in an empty list.
                j = 0;
                chSrc.Items.Clear();
                sources.Clear();
                foreach (PaperSource ps in pscs)
                {
                    chSrc.Items.Add(ps.SourceName);
                    sources.Add(ps);
                    if (pageSettings.PaperSource.Equals(ps))
                    {
                        j = i;
                    }
                    i++;
                }
                if (chSrc.Items.Count > 0)
                {
                    chSrc.SelectedIndex = j;
                }
            }
            else
            {
                if (sender == chOrient)
                {
                    pageSettings.Landscape = chOrient.SelectedIndex == 1;
                }
                else
                {
                    if (sender == chSize)
                    {
                        // Papers are matched by name, so when two share a name the first one wins.
                        for (int i = 0; i < papers.Count; i++)
                        {
                            if (papers[i].PaperName.Equals(chSize.SelectedItem))
                            {
                                pageSettings.PaperSize = papers[i];
                                break;
                            }
                        }
                    }
                }
            }
            can.horPages = (int)chHor.Value;
            can.verPages = (int)chVer.Value;
            bool land = pageSettings.Landscape;
            lbSize.Text = getlbSizeText(pageSettings, can.horPages, can.verPages, chUnits.SelectedIndex, land);
            can.Invalidate();
        }

        // Mono leaves PrintableArea empty; the whole sheet stands in for it there.
        internal static RectangleF printableArea(PageSettings ps)
        {
            // PrintableArea and PaperSize are both in hundredths of an inch, so callers get the
            // same unit from either.
            RectangleF rf = ps.PrintableArea;
            return rf.IsEmpty ? new RectangleF(0, 0, ps.PaperSize.Width, ps.PaperSize.Height) : rf;
        }

        /// <summary>
        /// Gives the total printable size of the nX × nY grid, converted from hundredths of an
        /// inch. Index 0 gives inches and 1 gives centimetres, both to one decimal; 2 gives whole
        /// millimetres, and any other index gives 0 × 0. For example, width 800 with nX 2 gives 16
        /// in, Round(406.4) / 10 = 40.6 cm, or 406 mm.
        /// </summary>
        string getlbSizeText(PageSettings ps, int nX, int nY, int units, bool land)
        {
            RectangleF rf = printableArea(ps);
            if (land) { int t = nX; nX = nY; nY = t; }  // sheets across lie along the sheet's height
            float wAll = 0;
            float hAll = 0;
            switch (units)
            {
                case 0:
                    wAll = (float)Math.Round(rf.Width * nX / 10.0f) / 10.0f;
                    hAll = (float)Math.Round(rf.Height * nY / 10.0f) / 10.0f;
                    break;
                case 1:
                    wAll = (float)Math.Round(rf.Width * nX * 0.254) / 10.0f;
                    hAll = (float)Math.Round(rf.Height * nY * 0.254) / 10.0f;
                    break;
                case 2:
                    wAll = (float)Math.Round(rf.Width * nX * 0.254);
                    hAll = (float)Math.Round(rf.Height * nY * 0.254);
                    break;
            }
            // In landscape the totals are shown in reverse order. For example, with nX 2 and nY 1:
            // after the swap, wAll covers width × 1 and hAll covers height × 2, and the label
            // reads hAll × wAll.
            return Properties.X.PrnArea2 + " " +
                  (land ? hAll : wAll).ToString() + " × " +
                  (land ? wAll : hAll).ToString();
        }
    }
}
