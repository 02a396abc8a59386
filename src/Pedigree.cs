/*
 * Builds and lays out a chart window around one person, with ancestors, descendants, spouses and
 * siblings as boxes placed in rows of generations. The constructor makes the button panel and the
 * canvas, then calls set. set looks the person up again in rel's data, records history, and builds
 * two trees of Struct nodes with fillAnc and fillDes. It lays out each tree with makeStruct and
 * getStructSize, merges the two blocks on the shared root, places spouses and siblings next to the
 * root, and passes the total size to pc. The orientation in the static mode field is shared by
 * every window of this class, so a new window opens in the last orientation chosen.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Drawing;
using System.Drawing.Imaging;
using TelnoRia.Properties;
using PointF = System.Drawing.PointF;
using Pen = System.Drawing.Pen;
using Brush = System.Drawing.Brush;
using Brushes = System.Drawing.Brushes;
using Color = System.Drawing.Color;
using FontFamily = System.Drawing.FontFamily;
using FontStyle = System.Drawing.FontStyle;
using Rectangle = System.Drawing.Rectangle;

namespace TelnoRia {
/// <summary>
/// Each set call rebuilds the box lists, and reset sets them to null. Box positions are in chart
/// units with a margin of HGap and VGap around each block.
/// </summary>
class Pedigree : Form {
    internal Relatives rel;
    /// <summary>
    /// Gap between neighbouring boxes along a row (HGap) or between rows (VGap). Both also serve as
    /// the outer margin of every laid-out block.
    /// </summary>
    internal static readonly int VGap = 20, HGap = 20;
    internal static int mode = HOR;

    /// <summary>
    /// In VER each generation is a horizontal row, with ancestors above the root and descendants
    /// below. In HOR each generation is a column, with ancestors to the right of the root and
    /// descendants flipped to its left.
    /// </summary>
    internal const int VER = 0, HOR = 1;
    /// <summary>
    /// Number of generations shown on each side, from 0 to 10 as picked in the combos. A value of 0
    /// skips building that tree.
    /// </summary>
    internal int ancGen = 3, desGen = 1;
    internal ComboBox chAncGen, chDesGen;
    internal RadioButton cbV, cbH;
    internal ContextMenuStrip mPop;
    internal ToolStripMenuItem miPed, miChil, miEdit;
    internal Button b1to1, bFit, bBack, bForw, bSave;
    internal PedCanvas pc;
    internal Person person;
    /// <summary>
    /// anc and des are separate root nodes for the same central person, one heading the ancestor
    /// tree and one the descendant tree. spouse is the spouse box whose common children are marked.
    /// </summary>
    internal Struct anc, des, spouse;
    /// <summary>
    /// list collects every box to draw: the ancestor rows, then the descendant rows, the spouses,
    /// the siblings, and last a single root. ancList and desList hold only the rows of each tree.
    /// </summary>
    internal List<Struct> list, ancList, desList, sibl, spous;
    /// <summary>
    /// history holds person ids in visiting order, and histInd is the index of the entry now shown.
    /// </summary>
    internal List<string> history;
    internal int histInd;
    internal Dictionary<string, Person> pers;
    internal Dictionary<string, Family> fams;
    /// <summary>
    /// Widest box among the spouses and siblings. In HOR it also takes in the ancestor root's
    /// width, so the root column is laid out at least this wide.
    /// </summary>
    internal float MW;
    /// <summary>
    /// Height of the button panel. The canvas starts just below it.
    /// </summary>
    internal int pNH;
    private int IND;
    private System.ComponentModel.IContainer components;

    internal struct Line {
        internal float x1, y1, x2, y2;
    }

    /// <summary>
    /// Handlers are attached only after the controls get their starting values. Because of this,
    /// setting Checked and SelectedIndex here does not run stateChanged before the first set.
    /// history is created before the final set(per, true), since set appends to it.
    /// </summary>
    internal Pedigree(Relatives r, Person per) {
        rel = r;
        Owner = rel;
        Icon = X.RelIcon;
        ShowInTaskbar = false;
        SuspendLayout();
        components = new System.ComponentModel.Container();
        mPop = new ContextMenuStrip(components);
        #region Put menu items in popup menu
        mPop.Items.Add(miPed = new ToolStripMenuItem(X.Pedigree));
        mPop.Items.Add(miChil = new ToolStripMenuItem(X.CommChilds));
        mPop.Items.Add(miEdit = new ToolStripMenuItem(X.Edit));

        #endregion
        #region Make button panel
        CenterLayoutPanel p = new CenterLayoutPanel(13);
        RadioButtonGroup g = new RadioButtonGroup();
        #region Vertical and Horizontal radios
        cbV = new RadioButton();
        cbV.Text = X.VERT;
        cbV.AutoSize = true;
        cbV.Checked = mode == VER;
        g.add(cbV);
        p.Controls.Add(cbV);
        cbH = new RadioButton();
        cbH.Text = X.HOR;
        cbH.AutoSize = true;
        cbH.Checked = mode == HOR;
        g.add(cbH);
        p.Controls.Add(cbH);
        #endregion
        Label L = new Label();
        #region Descendant generations
        L.Text = X.Descendants;
        L.AutoSize = true;
        L.TextAlign = ContentAlignment.MiddleRight;
        p.Controls.Add(L);
        chDesGen = new ComboBox();
        chDesGen.DropDownStyle = ComboBoxStyle.DropDownList;
        // Eleven entries, "0" to "10", so SelectedIndex equals the generation count and is read
        // directly in stateChanged.
        for(int i = 0; i < 11; i++) chDesGen.Items.Add(i.ToString());
        U.CalcSize(chDesGen);
        p.Controls.Add(chDesGen);
        chDesGen.SelectedIndex = desGen;
        #endregion
        #region Ancestor generations
        L = new Label();
        L.Text = X.Ancestors;
        L.AutoSize = true;
        L.TextAlign = ContentAlignment.MiddleRight;
        p.Controls.Add(L);
        chAncGen = new ComboBox();
        chAncGen.DropDownStyle = ComboBoxStyle.DropDownList;
        for (int i = 0; i < 11; i++) chAncGen.Items.Add(i.ToString());
        U.CalcSize(chAncGen);
        p.Controls.Add(chAncGen);
        chAncGen.SelectedIndex = ancGen;
        #endregion
        #region Zoom buttons
        b1to1 = new Button();
        b1to1.Text = "1:1";
        p.Controls.Add(b1to1);
        bFit = new Button();
        bFit.Text = X.Fit;
        p.Controls.Add(bFit);
        bBack = new Button();
        bBack.Text = "<";
        p.Controls.Add(bBack);
        bForw = new Button();
        bForw.Text = ">";
        p.Controls.Add(bForw);
        bSave = new Button();
        bSave.Text = X.Save;
        p.Controls.Add(bSave);
        #endregion
        // The panel's preferred width fixes the starting client width. The canvas then takes the
        // client area under the panel.
        Size PS = p.PreferredSize;
        pNH = PS.Height;
        p.SetBounds(10, 0, PS.Width + 20, pNH);
        ClientSize = new Size(PS.Width + 10, 400);
        Controls.Add(p);
        p.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        #endregion
        #region Add PedCanvas
        Rectangle CR = ClientRectangle;
        pc = new PedCanvas(this);
        pc.SetBounds(0, PS.Height, CR.Width, CR.Height - PS.Height);
        pc.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left |
            AnchorStyles.Right;
        Controls.Add(pc);
        #endregion
        // The starting width is the minimum width, so the window cannot shrink below the button
        // panel's preferred size.
        MinimumSize = new Size(Size.Width, 200);
        SizeGripStyle = SizeGripStyle.Show;
        AutoValidate = AutoValidate.EnablePreventFocusChange;
        ResumeLayout();
        #region EventHandlers of button p
        miPed.Click += menu_Click;
        miChil.Click += menu_Click;
        miEdit.Click += menu_Click;

        // Only cbV is watched. CheckedChanged fires both when it becomes checked and when it
        // becomes unchecked, so switching to cbH in the group is caught too.
        cbV.CheckedChanged += stateChanged;
        chDesGen.SelectedIndexChanged += stateChanged;
        // Wheel events over both combos and over the form go to pc.MouseWheeled as well.
        chDesGen.MouseWheel += pc.MouseWheeled;
        chAncGen.SelectedIndexChanged += stateChanged;
        chAncGen.MouseWheel += pc.MouseWheeled;
        b1to1.Click += button_Click;
        bFit.Click += button_Click;
        bBack.Click += button_Click;
        bForw.Click += button_Click;
        bSave.Click += button_Click;
        #endregion
        MouseWheel += pc.MouseWheeled;
        history = new List<string>();
        StartPosition = FormStartPosition.CenterScreen;
        set(per, true);
    } //end_Pedigree constr

    /// <summary>
    /// Handles all five buttons by comparing the sender. Each branch returns early or is the last
    /// branch.
    /// </summary>
    private void button_Click(object src, EventArgs e) {
        if (src == b1to1) {
            // For 1:1, pc.k is set to 1 and the root box is centred in pc. For example, root x =
            // 100, w = 80 and pc.Width = 400 give sX = 140 - 200 = -60.
            Struct str = anc != null ? anc : des;
            pc.k = 1;
            pc.sX = str.x + str.w / 2 - pc.Width / 2;
            pc.sY = str.y + U.HEI / 2 - pc.Height / 2;
            pc.Invalidate();
            return;
        }
        // The smaller of the two ratios is used so that both tWid and tHei fit. The offsets centre
        // the chart. Example: tWid 1000, tHei 400 on a 500×400 pc gives fx 0.5 and fy 1, so k =
        // 0.5, sX = 0 and sY = (200 - 400) / 2 = -100.
        if (src == bFit) {
            float fx = (float)pc.Width / pc.tWid,
                fy = (float)pc.Height / pc.tHei;
            pc.k = fx > fy ? fy : fx;
            pc.sX = (pc.tWid * pc.k - pc.Width)/2;
            pc.sY = (pc.tHei * pc.k - pc.Height)/2;
            pc.Invalidate();
            return;
        }
        if (src == bSave) {
            new PedigreeSave(rel, this);
            return;
        }
        if (src == bBack || src == bForw) {
            // The Back and Forw buttons are turned off at the ends, so histInd stays inside the
            // history list: by set, or below when a person since deleted from the data clears the
            // chart.
            histInd += src == bBack ? -1 : 1;
            // spouse is cleared so that the spouse marked for the previous person is not looked up
            // and reselected by set, which keeps spouse when changeHistory is false.
            spouse = null;
            // An id no longer in rel.pers leaves hp null, and set(null) resets the chart.
            rel.pers.TryGetValue(history[histInd], out Person hp);
            set(hp, false);
            // set returns early without updating these buttons when the person is gone, so their
            // state is updated here as well.
            bBack.Enabled = histInd > 0;
            bForw.Enabled = histInd < history.Count - 1;
        }
    }

    /// <summary>
    /// Reads the new generation count or orientation into the fields, then rebuilds the chart for
    /// the same person without touching history.
    /// </summary>
    private void stateChanged(object src, EventArgs e) {
        if (src == chAncGen) ancGen = chAncGen.SelectedIndex;
        else if (src == chDesGen) desGen = chDesGen.SelectedIndex;
        else if (src == cbV) mode = cbV.Checked ? VER : HOR;
        set(person, false);
    }

    /// <summary>
    /// Acts on the Struct in pc.hitP. Ped recentres the chart on that person and records history.
    /// Edit rebuilds the chart after rel.recEdit.show returns, because set looks the current person
    /// up again by id.
    /// </summary>
    private void menu_Click(object mnu, EventArgs e) {
        if(mnu == miPed) set(pc.hitP.per, true);
        else if (mnu == miChil) {
            // Before marking the common children of a new spouse, the previously marked spouse and
            // every descendant box are unmarked. Descendant boxes are cleared only when some
            // spouse box was marked.
            foreach (Struct str in spous)
                if (str.sel) {
                    str.sel = false;
                    foreach (Struct st in desList) st.sel = false;
                    break;
                }
            selectCommon(spouse = pc.hitP);
            pc.Invalidate();
        } else if (mnu == miEdit) {
            rel.recEdit.show(pc.hitP.per, 0, 0);
            set(person, false);
        }
    } //end_menu_Click

    /// <summary>
    /// Rebuilds the chart for the current person without adding to history.
    /// </summary>
    internal void refresh() {
        set(person, false);
    }

    /// <summary>
    /// Builds the whole chart in order: look up the person, update history, collect spouses and
    /// siblings, build and lay out each tree, flip each tree to its side of the root, merge the two
    /// blocks, place spouses and siblings, then give pc the total size and centre the root. A null
    /// p only clears the chart.
    /// </summary>
    internal void set(Person p, bool changeHistory) {
        if (p == null) {
            reset();
            return;
        }
        Cursor = Cursors.WaitCursor;
        // Reset for this layout pass. intersected increments it once per pair of boxes compared.
        IND = 0;
        pers = rel.pers;
        fams = rel.fams;
        // The Person passed in may be an old object. It is looked up again by id in the current
        // data after an edit, and the chart is laid out from the one found; a person no longer in
        // the data clears the chart.
        pers.TryGetValue(p.id, out person);
        if (person == null) {
            reset();
            Cursor = Cursors.Default;
            return;
        }
        // From here on the current object found by id is used, not the one passed in.
        p = person;
        Text = rel.perToString(person, 5, null);
        int LEN = history.Count;
        // Going to a new person while in the middle of the history appends after the end instead
        // of cutting the forward entries, and the index moves to that new last entry. The same
        // person twice at the end is not recorded again.
        if (changeHistory) {
            spouse = null;
            // Example: history [A, B, C] with histInd 0, then going to D, gives [A, B, C, D] with
            // histInd 3, and the Forward button is disabled.
            if (LEN == 0) history.Add(p.id);
            else if (histInd == LEN - 1) {
                if (!history[LEN - 1].Equals(p.id)) {
                    history.Add(p.id);
                    ++histInd;
                }
            } else {
                history.Add(p.id);
                histInd = LEN;
            }
        }
        bBack.Enabled = histInd > 0;
        bForw.Enabled = histInd < history.Count - 1;
        // A side with 0 generations stays null. Later steps use null to tell which blocks exist.
        anc = des = null;

        list = new List<Struct>();
        ancList = new List<Struct>();
        desList = new List<Struct>();
        List<Struct>[] ancStructs = null, desStructs = null;
        Size ancSize = Size.Empty, desSize = Size.Empty;
        // fillSibSpo rebuilds spous and sibl for this person and returns the widest of those
        // boxes.
        MW = fillSibSpo(p);
        if (!changeHistory && spouse != null)
            //after recEdit called, we refresh() and spouse gets out
            //of date. So we must update it
            foreach (Struct str in spous) {
                if (str.per.id.Equals(spouse.per.id)) {
                    spouse = str;
                    break;
                }
            }

        if (ancGen > 0) {
            anc = new Struct(p, -1);
            fillAnc(anc);
            // In HOR the root and the spouse and sibling boxes share a column, so the root is laid
            // out at width MW to keep the next column clear of the widest box. Example: root 120
            // and widest spouse 180 means layout uses 180. The real width is restored after both
            // trees are laid out.
            if (mode == HOR) {   //width: MW
                if (anc.w < MW) anc.w = MW;
                else MW = anc.w;
            }
            ancStructs = makeStruct(anc);
            ancSize = getStructSize(anc, ancStructs);
            // getStructSize placed the ancestor rows below the root. Negating y and subtracting
            // U.HEI mirrors each box's top edge so ancestors sit above the root, and the block is
            // then shifted so its top is at VGap. Example with root y 20 and parent y 20 + U.HEI +
            // 20: after flipping and shifting, the parent is at 20 and the root at U.HEI + 40.
            if (mode == VER) {
                float min = 0;
                foreach (List<Struct> row in ancStructs) {
                    foreach (Struct st in row) {
                        st.y = -st.y - U.HEI;
                        if (st.y < min) min = st.y;
                    }
                }
                anc.y = -anc.y - U.HEI;
                if (anc.y < min) min = anc.y;
                foreach (List<Struct> row in ancStructs) {
                    foreach (Struct st in row) {
                        st.y = st.y - min + VGap;
                    }
                }
                anc.y = anc.y - min + VGap;
            }
        } //ancGen>0
        if (desGen > 0) {
            des = new Struct(p, -1);
            fillDes(des);
            // des.w is only raised to MW here, never lowered, and MW itself is not changed by the
            // descendant side.
            if (mode == HOR && des.w < MW) {   //width: MW
                des.w = MW;
            }
            desStructs = makeStruct(des);
            desSize = getStructSize(des, desStructs);
            // The mirror -x - w maps each right edge to a left edge, so descendant columns land to
            // the left of the root. The block is then shifted so its left edge is at HGap.
            if (mode == HOR) {
                float min = 0;
                foreach (List<Struct> row in desStructs) {
                    foreach (Struct st in row) {
                        st.x = -st.x - st.w;
                        if (st.x < min) min = st.x;
                    }
                }
                des.x = -des.x - des.w;
                if (des.x < min) min = des.x;
                foreach (List<Struct> row in desStructs) {
                    foreach (Struct st in row) {
                        st.x = st.x - min + HGap;
                    }
                }
                des.x = des.x - min + HGap;
            }
        } //desGen>0
        // With no generations on either side, only the root box is shown, with margins. The empty
        // arrays let the gathering and merging loops below run without items.
        if (ancGen == 0 && desGen == 0) {
            anc = new Struct(p, -1);
            anc.x = HGap;
            anc.y = VGap;
            anc.w = mode == HOR && p.x1 - p.x0 < MW ? MW : p.x1 - p.x0;
            anc.arr = new Struct[0];
            ancStructs = new List<Struct>[0];
            ancSize = new Size((int)anc.w + HGap * 2, U.HEI + VGap * 2);
        }
        // Restores the real box widths that were widened to MW for layout.
        if (mode == HOR) {
            if (anc != null) anc.w = anc.per.x1 - anc.per.x0;
            if (des != null) des.w = des.per.x1 - des.per.x0;
        }
        if (anc != null)
            foreach (List<Struct> row in ancStructs)
                foreach (Struct str in row) {
                    list.Add(str);
                    ancList.Add(str);
                }
        if (des != null)
            foreach (List<Struct> row in desStructs)
                foreach (Struct str in row) {
                    list.Add(str);
                    desList.Add(str);
                }
        //--- adjust and merge the positions of ancestor and descendant structures
        list.AddRange(spous);
        list.AddRange(sibl);
        list.Add(anc != null ? anc : des);
        Size S = Size.Empty;
        // getStructSize always returns a non-empty size, so an empty size here means that side was
        // not built and no merging is needed.
        if (!ancSize.IsEmpty && desSize.IsEmpty) {
            S = ancSize;
        } else if (ancSize.IsEmpty && !desSize.IsEmpty) {
            S = desSize;
        } else
            switch (mode) {
                case VER: {
                        S = ancSize;
                        // Both blocks contain the root, so the descendant block is moved until its
                        // root sits on the ancestor root. Along x, whichever block lies further
                        // left is moved right, so no box gets a negative x. Example: ancestor root
                        // x 300 and descendant root x 100 move the descendant block right by 200,
                        // and the width becomes max(ancestor width, descendant width + 200).
                        float dy = anc.y - des.y, dx = anc.x - des.x;
                        foreach (List<Struct> row in desStructs)
                            foreach (Struct str in row) str.y += dy;
                        des.y += dy;
                        S.Height = Math.Max(ancSize.Height, desSize.Height + (int)dy);
                        if (dx > 0) {
                            foreach (List<Struct> row in desStructs)
                                foreach (Struct str in row) str.x += dx;
                            des.x += dx;
                            S.Width = Math.Max(ancSize.Width, desSize.Width + (int)dx);
                        } else if (dx < 0) {
                            foreach (List<Struct> row in ancStructs)
                                foreach (Struct str in row) str.x -= dx;
                            anc.x -= dx;
                            S.Width = Math.Max(desSize.Width, ancSize.Width - (int)dx);
                        } //else ==0: nothing to do
                    } break;
                case HOR: {
                        S = desSize;
                        // Mirror of the VER case. The ancestor block is moved so that its root
                        // lands on the descendant root, which sits at the right edge of the
                        // flipped descendant block. The block lying higher is then moved down by
                        // the y difference.
                        float dx = des.x - anc.x, dy = des.y - anc.y;
                        foreach (List<Struct> row in ancStructs)
                            foreach (Struct str in row) str.x += dx;
                        anc.x += dx;
                        S.Width = Math.Max(desSize.Width, ancSize.Width + (int)dx);
                        if (dy > 0) {
                            foreach (List<Struct> row in ancStructs)
                                foreach (Struct str in row) str.y += dy;
                            anc.y += dy;
                            S.Height = Math.Max(desSize.Height, ancSize.Height + (int)dy);
                        } else if (dy < 0) {
                            foreach (List<Struct> row in desStructs)
                                foreach (Struct str in row) str.y -= dy;
                            des.y -= dy;
                            S.Height = Math.Max(ancSize.Height, desSize.Height - (int)dy);
                        }  //nothing to do if 0
                    } break;
            }
        //now spous, sibl and the sums:
        Struct ST = anc != null ? anc : des;    //the root
        switch (mode) {
            case VER: {
                    //--- spouses at the left
                    float x = ST.x - HGap / 2;
                    LEN = spous.Count;
                    for (int i = 0; i < LEN; i++) {
                        Struct spou = spous[i];
                        spou.y = ST.y;
                        x = spou.x = x - spou.w - HGap;
                    }
                    if (x < HGap) {
                        x -= HGap;
                        if (anc != null) {
                            foreach (List<Struct> row in ancStructs)
                                foreach (Struct str in row) str.x -= x;
                            anc.x -= x;
                        }
                        if (des != null) {
                            foreach (List<Struct> row in desStructs)
                                foreach (Struct str in row) str.x -= x;
                            des.x -= x;
                        }
                        foreach (Struct str in spous) str.x -= x;
                        S.Width -= (int)x;
                    }
                    //--- siblings at the right
                    LEN = sibl.Count;
                    if (LEN > 0) {
                        // Siblings go to the right of the root, starting 1.5 HGap past its right
                        // edge. x ends one HGap past the last sibling, and that value becomes the
                        // width if it is larger.
                        x = ST.x + ST.w + HGap * 1.5f;
                        Struct sibling = null;
                        for (int i = 0; i < LEN; i++) {
                            sibling = sibl[i];
                            sibling.y = ST.y;
                            sibling.x = x;
                            x += sibling.w + HGap;
                        }
                        if (x > S.Width) S.Width = (int)x;
                    }
                } break;
            case HOR: {
                    //--- spouses above
                    float y = ST.y - VGap / 2;
                    LEN = spous.Count;
                    for (int i = 0; i < LEN; i++) {
                        Struct spou = spous[i];
                        spou.x = ST.x;
                        y = spou.y = y - U.HEI - VGap;
                    }
                    if (y < VGap) {
                        y -= VGap;
                        if (anc != null) {
                            foreach (List<Struct> row in ancStructs)
                                foreach (Struct str in row) str.y -= y;
                            anc.y -= y;
                        }
                        if (des != null) {
                            foreach (List<Struct> row in desStructs)
                                foreach (Struct str in row) str.y -= y;
                            des.y -= y;
                        }
                        foreach (Struct str in spous) str.y -= y;
                        S.Height -= (int)y;
                    }
                    //--- siblings below
                    LEN = sibl.Count;
                    if (LEN > 0) {
                        // Siblings stack downwards in the root's column. y ends at the last
                        // sibling's top plus U.HEI + VGap, which gives the bottom margin.
                        y = ST.y + VGap / 2;
                        for (int i = 0; i < LEN; i++) {
                            Struct sibling = sibl[i];
                            sibling.x = ST.x;
                            y = sibling.y = y + U.HEI + HGap;
                        }
                        y += U.HEI + VGap;
                        if (y > S.Height) S.Height = (int)y;
                    }
                } break;
        }
        pc.tWid = (int)S.Width;
        pc.tHei = (int)S.Height;
        // After a refresh, spouse has been matched to the new spous entry above, so its common
        // children are marked again.
        if (spouse != null) selectCommon(spouse);
        U.showUp(this);
        // Centres the root using the current pc.k, which is kept between rebuilds. The 1:1 button
        // centres with k set to 1.
        pc.sX = (ST.x + ST.w / 2) * pc.k - pc.Width / 2;
        pc.sY = (ST.y + U.HEI / 2) * pc.k - pc.Height / 2;
        pc.Invalidate();
        Cursor = Cursors.Default;
    }//end set

    /// <summary>
    /// Clears all chart state, so nothing of the previous person remains, and sets pc.k back to 1.
    /// </summary>
    internal void reset() {
        person = null;
        spouse = null;
        pers = null;
        fams = null;
        anc = des = null;
        ancList = desList = list = sibl = spous = null;
        pc.k = 1;
        Text = X.Pedigree;
        pc.Invalidate();
    }

    /// <summary>
    /// Every FAMS and FAMC id must be a key in fams, and every HUSB, WIFE and CHIL id a key in
    /// pers, because the Dictionary indexer throws on a missing key. The returned value is the
    /// largest x1 - x0 among the boxes made here, or 0 if there are none.
    /// </summary>
    internal float fillSibSpo(Person p) {
        float MW = 0;
        spous = new List<Struct>();
        Record[] r = p.getAll("FAMS");
        if (r != null) {
            foreach (Record rr in r) {
                Family f = fams[rr.rfr];
                Record rh=f.get("HUSB"), rw=f.get("WIFE");
                // The partner is HUSB when HUSB is someone other than p, otherwise WIFE when WIFE
                // is someone other than p. A family with no other partner adds no spouse box.
                Record rs = rh != null && !p.id.Equals(rh.rfr) ? rh :
                            rw != null && !p.id.Equals(rw.rfr) ? rw : null;
                if (rs != null) {
                    Person ps = pers[rs.rfr];
                    int len = ps.x1 - ps.x0;
                    if (len > MW) MW = len;
                    spous.Add(new Struct(ps, 0));
                }
            }
        }
        // Reversed so that, as placed outward from the root, the last FAMS family's partner is
        // nearest the root.
        spous.Reverse();
        sibl = new List<Struct>();
        r = p.getAll("FAMC");
        if (r != null) {
            foreach (Record rr in r) {
                // Siblings are all children of every FAMC family except p. A child present in two
                // of those families is added once for each family.
                Record[] rc = fams[rr.rfr].getAll("CHIL");
                if (rc != null) {
                    foreach (Record rrc in rc) {
                        if (p.id.Equals(rrc.rfr)) continue;
                        Person ps = pers[rrc.rfr];
                        int len = ps.x1 - ps.x0;
                        if (len > MW) MW = len;
                        sibl.Add(new Struct(ps, 0));
                    } //end_for
                }
            } //end_for
        }
        return MW;
    }//end fillSibSpo

    /// <summary>
    /// Recursively fills str.arr with the parents, husband before wife, for each FAMC family.
    /// Levels count from the root at -1, so a node's level is its row index. A node whose parents
    /// would be at level ancGen gets no children, and hasAnc is set if parents exist. Example: with
    /// ancGen 1, the root's parents at level 0 are kept, and their own parents are cut.
    /// </summary>
    internal void fillAnc(Struct str) {
        Person p = str.per;
        List<Struct> anc = new List<Struct>();
        Record[] r = p.getAll("FAMC");
        if (r != null) {
            for (int i = 0; i < r.Length; i++) {
                Family f = fams[r[i].rfr];
                Record r1 = f.get("HUSB");
                if (r1 != null) {
                    Struct st = new Struct(pers[r1.rfr], str.lev + 1);
                    anc.Add(st);
                }
                r1 = f.get("WIFE");
                if (r1 != null) {
                    Struct st = new Struct(pers[r1.rfr], str.lev + 1);
                    anc.Add(st);
                }
            }
        }
        if (anc.Count > 0 && ancGen == str.lev + 1) {
            str.arr = new Struct[0];
            str.hasAnc = true;
        } else {
            str.arr = anc.ToArray();
            foreach (Struct s in str.arr) fillAnc(s);
        }
    }

    /// <summary>
    /// Returns the boxes grouped by level, positioned along each row with the generation axis still
    /// unset. Rows are first packed evenly. Rows nearer the root than the row with the most boxes
    /// are centred over their children, and rows beyond it are centred under their parents.
    /// Overlaps are pushed apart until none remain, then the root is recentred and childless boxes
    /// are spread out.
    /// </summary>
    internal List<Struct>[] makeStruct(Struct str) {
        List<Struct>[] rows = new List<Struct>[getMaxLev(str) + 1];
        putInRows(str, rows);

        float srcx, srcy = 10, mLen = 10;
        // Finds the row with the most boxes. On a tie the first such row wins, and with no rows x
        // stays 0.
        int X = 0, x = 0;
        for (int i = 0; i < rows.Length; i++) {
            int Len2 = rows[i].Count;
            if (Len2 > X) {
                X = Len2;
                x = i;
            }
        }
        foreach (List<Struct> row in rows) {
            #region mode based stuff
            // VER places boxes left to right from 10 with HGap between them. HOR places tops
            // downward from 10 at steps of U.HEI + VGap, which the code uses as every box's
            // height.
            switch (mode) {
                //--- row laid out left to right
                case VER:
                    srcx = mLen;
                    foreach (Struct str0 in row) {
                        str0.x = srcx;
                        srcx = srcx + str0.w + HGap;
                    }
                    break;
                //--- row laid out top to bottom
                case HOR: {
                        int row_count = row.Count;
                        for (int i = 0; i < row_count; i++) {
                            row[i].y = srcy + (U.HEI + VGap) * i;
                        }
                    } break;
            } //end switch
            #endregion mode based stuff
        } //end foreach

        // Goes from the widest row toward the root, so each parent is placed only after the
        // children it is centred on are fixed.
        for (int i = x - 1; i >= 0; i--) {
            foreach (Struct str0 in rows[i]) {
                centerPtoA(str0);
            }
        }
        centerPtoA(str);

        // Goes from the widest row away from the root, moving each node's children to sit centred
        // under it.
        for (int i = x; i < rows.Length; i++) {
            foreach (Struct str0 in rows[i]) {
                centerAtoP(str0);
            }
        }
        int j;
        while ((j = intersected(rows)) != -1) shift(rows, j);
        centerPtoA(str);    //root may have changed position
        distAlones(str);
        return rows;
    } //end makeStruct

    /// <summary>
    /// Deepest level in the tree. A root with no children returns -1, so makeStruct gets zero rows.
    /// </summary>
    internal int getMaxLev(Struct str) {
        if (str.arr.Length == 0) return str.lev;
        int mx = str.lev;
        for (int i = 0; i < str.arr.Length; i++) {
            int m = getMaxLev(str.arr[i]);
            if (m > mx) mx = m;
        }
        return mx;
    }

    /// <summary>
    /// Appends the children in depth-first order, so each row keeps the left-to-right order of the
    /// tree. A row is created only when something is added to it, so every row in the array is
    /// non-empty.
    /// </summary>
    internal void putInRows(Struct str, List<Struct>[] rows) {
        if (str.arr.Length > 0) {
            if (rows[str.lev + 1] == null)
                rows[str.lev + 1] = new List<Struct>();
            for (int i = 0; i < str.arr.Length; i++) {
                rows[str.lev + 1].Add(str.arr[i]);
                putInRows(str.arr[i], rows);
            }
        }
    }

    /// <summary>
    /// Places str relative to its children. With several children, each childless child is first
    /// pulled against its right-hand neighbour, working from right to left. str is then centred
    /// between the centres of the first and last child. Example: centres at 100 and 300 and w 80
    /// give x = (400 - 80) / 2 = 160, so its centre is at 200.
    /// </summary>
    internal void centerPtoA(Struct str) {
        int Len = str.arr.Length;
        if (Len > 1) {
            switch (mode) {
                case VER:
                    for (int i = Len - 1; i > 0; i--)
                        if (str.arr[i - 1].arr.Length == 0) {
                            str.arr[i - 1].x = str.arr[i].x -
                                str.arr[i - 1].w - HGap;
                        }
                    float left = str.arr[0].x + str.arr[0].w / 2,
                        right = str.arr[Len - 1].x + str.arr[Len - 1].w / 2;
                    str.x = (left + right - str.w) / 2;
                    break;
                case HOR:
                    for (int i = Len - 1; i > 0; i--)
                        if (str.arr[i - 1].arr.Length == 0) {
                            str.arr[i - 1].y = str.arr[i].y - U.HEI - VGap;
                        }
                    float top = str.arr[0].y,
                        bottom = str.arr[Len - 1].y + U.HEI;
                    str.y = (top + bottom - U.HEI) / 2;
                    break;
            } //end switch
        } else if (Len == 1)
            switch (mode) {
                case VER:
                    // A single child: in VER their centres are aligned, and in HOR their tops.
                    str.x = str.arr[0].x + (str.arr[0].w - str.w) / 2;
                    break;
                case HOR:
                    str.y = str.arr[0].y;
                    break;
            } //end switch
    }

    /// <summary>
    /// The reverse of centerPtoA. All children move by the same amount, so the midpoint of their
    /// span lines up with str's centre, and their spacing within the row is unchanged.
    /// </summary>
    internal void centerAtoP(Struct str) {
        int Len = str.arr.Length;
        if (Len > 1) {
            switch (mode) {
                case VER: {
                        float left = str.arr[0].x + str.arr[0].w/2,
                            right = str.arr[Len-1].x + str.arr[Len-1].w/2,
                            dx = str.x + str.w/2 - (left + right)/2;
                        for (int i = 0; i < Len; i++)
                            str.arr[i].x += dx;
                    } break;
                case HOR: {
                        float top = str.arr[0].y,
                            bottom = str.arr[Len-1].y + U.HEI,
                            dy = str.y + U.HEI/2 - (top + bottom)/2;
                        for (int i = 0; i < Len; i++)
                            str.arr[i].y += dy;
                    } break;
            } //end switch
        } else if (Len == 1) {
            switch (mode) {
                case VER:
                    str.arr[0].x = str.x + (str.w - str.arr[0].w) / 2;
                    break;
                case HOR:
                    str.arr[0].y = str.y;
                    break;
            } //end switch
        }
    }

    /// <summary>
    /// Scans from the deepest row upward and returns the first row where a box starts closer than
    /// one gap after its left or upper neighbour, or -1 if none. The 0.5 allowance ignores tiny
    /// float differences.
    /// </summary>
    internal int intersected(List<Struct>[] rows) {
        for (int i = rows.Length - 1; i >= 0; i--) {
            List<Struct> row = rows[i];
            for (int j = 1; j < row.Count; j++)
                switch (mode) {
                    case VER: {
                            IND++;
                            Struct str0 = row[j-1];
                            if (str0.x + str0.w+HGap-row[j].x > .5f)
                                return i;
                        } break;
                    case HOR: {
                            IND++;
                            if (row[j-1].y + U.HEI+VGap-row[j].y > .5f)
                                return i;
                        } break;
                } //end switch
        }
        return -1;
    }

    /// <summary>
    /// Pushes each box in the row forward by its overlap plus 0.2. The 0.2 stays under
    /// intersected's 0.5 allowance, so a pushed box is no longer reported. Each push uses the
    /// already moved neighbour, so pushes carry along the row. Example: a box at 0 with w 100 and
    /// HGap 20 moves the next box from 110 to 120.2. Parent rows are then recentred and child rows
    /// follow.
    /// </summary>
    internal void shift(List<Struct>[] rows, int ind) {
        List<Struct> row = rows[ind];
        for (int i = 1; i < row.Count; i++) {
            switch (mode) {
                case VER: {
                    Struct str = row[i-1];
                    float fx = str.x + str.w + HGap-row[i].x;
                    if (fx <= 0) continue;
                    row[i].x += fx + .2f;
                    } break;
                case HOR: {
                    float fy = row[i - 1].y + U.HEI + VGap - row[i].y;
                    if (fy <= 0) continue;
                    row[i].y += fy + .2f;
                    } break;
            } //end switch
        }
        for (int i = ind - 1; i >= 0; i--) {
            foreach (Struct str in rows[i]) {
                centerPtoA(str);
            }
        }
        for (int i = ind; i < rows.Length; i++) {
            foreach (Struct str in rows[i]) {
                centerAtoP(str);
            }
        }
    } //end shift

    /// <summary>
    /// Within each node's children, a run of childless boxes lying between two boxes that have
    /// children is spread evenly. Runs before the first or after the last such box are left alone.
    /// VER example: edges at 100 and 400 with two boxes of w 50 between them give gaps of 200 / 3,
    /// about 66.7, so those boxes land at about 166.7 and 283.3.
    /// </summary>
    private void distAlones(Struct str) {
        int Len = str.arr.Length;
        if (Len > 2) {
            for (int i = 0; i < Len; i++) {
                if (str.arr[i].arr.Length == 0) continue;
                int j = i + 1;
                while (j < Len && str.arr[j].arr.Length == 0) j++;
                if (j == Len) break;
                if (j - i > 1) {
                    switch (mode) {
                        case VER: {
                                float dist = str.arr[j].x - str.arr[i].x - str.arr[i].w;
                                for (int k = i + 1; k < j; k++) dist -= str.arr[k].w;
                                dist /= j - i;
                                for (int k = i + 1; k < j; k++)
                                    str.arr[k].x = str.arr[k-1].x + str.arr[k-1].w + dist;
                                // Setting i to j - 1 makes the loop continue at box j, which may
                                // start the next run.
                                i = j - 1;
                            } break;
                        case HOR: {
                                float dy = (str.arr[j].y - str.arr[i].y) / (j - i);
                                for (int k = i + 1; k < j; k++)
                                    str.arr[k].y = str.arr[i].y + dy*(k-i);
                                i = j - 1;
                            } break;
                    } //end switch
                } //end_if
            } //end_for
        }
        if (Len > 0) foreach (Struct s in str.arr) distAlones(s);
    }

    /// <summary>
    /// Sets the generation axis of each box, rows stacked below the root in VER and in columns
    /// right of it in HOR. It then moves the whole tree so its smallest x and y sit at HGap and
    /// VGap, and returns the extent plus margins. minX and maxX in VER rely on each row's first and
    /// last box being its outermost ones.
    /// </summary>
    internal Size getStructSize(Struct str, List<Struct>[] rows) {
        float minX = str.x, minY = str.y, maxX = str.x + str.w, maxY = str.y + U.HEI;
        switch (mode) {
            case VER:
                for (int i = 0; i < rows.Length; i++) {
                    foreach (Struct s in rows[i]) s.y = maxY + VGap;
                    maxY += U.HEI + VGap;
                    Struct s0 = rows[i][0];
                    if (s0.x < minX) minX = s0.x;
                    s0 = rows[i][rows[i].Count - 1];
                    if (s0.x + s0.w > maxX) maxX = s0.x + s0.w;
                }
                break;
            // Each column is as wide as the widest box in it. minY and maxY track box tops, and
            // the returned height adds U.HEI for the bottom box.
            case HOR:
                for (int i = 0; i < rows.Length; i++) {
                    float w = 0;
                    foreach (Struct s2 in rows[i]) {
                        s2.x = maxX + HGap;
                        if (s2.y < minY) minY = s2.y;
                        if (s2.y > maxY) maxY = s2.y;
                        if (s2.w > w) w = s2.w;
                    }
                    maxX += w + HGap;
                }
                break;
        } //end switch_
        for (int i = 0; i < rows.Length; i++) {
            foreach (Struct s3 in rows[i]) {
                s3.x = s3.x - minX + HGap;
                s3.y = s3.y - minY + VGap;
            }
        }
        str.x = str.x - minX + HGap;
        str.y = str.y - minY + VGap;
        return new Size((int)(maxX - minX) + HGap * 2, (int)(maxY - minY) + U.HEI + VGap * 2);
    }

    /// <summary>
    /// Same as fillAnc but for children of every FAMS family, in family order and then CHIL order.
    /// The depth cut depends on desGen and sets hasDes instead.
    /// </summary>
    internal void fillDes(Struct str) {
        Person p = str.per;
        List<Struct> desc = new List<Struct>();
        Record[] r = p.getAll("FAMS");
        if (r != null) {
            for (int i = 0; i < r.Length; i++) {
                Record[] rc = fams[r[i].rfr].getAll("CHIL");
                if (rc != null) {
                    foreach (Record r1 in rc) {
                        Struct st = new Struct(pers[r1.rfr], str.lev + 1);
                        desc.Add(st);
                    }
                }
            }
        }
        if (desc.Count > 0 && desGen == str.lev + 1) {
            str.arr = new Struct[0];
            str.hasDes = true;
        } else {
            str.arr = desc.ToArray();
            foreach (Struct s in str.arr) fillDes(s);
        }
    }

    /// <summary>
    /// Marks the spouse box, then finds each family in which the spouse and the central person are
    /// husband and wife, either way round. For every child of such a family, it marks that child's
    /// box in desList along with its whole subtree. With desGen 0, desList is empty and only the
    /// spouse is marked.
    /// </summary>
    internal void selectCommon(Struct str) {
        str.sel = true;
        Record[] rs = str.per.getAll("FAMS");
        if (rs != null) {
            foreach (Record rr in rs) {
                Family f = fams[rr.rfr];
                Record h = f.get("HUSB"), w = f.get("WIFE");
                if (h != null && w != null &&
                    ((h.rfr.Equals(str.per.id) && w.rfr.Equals(person.id)) ||
                     (w.rfr.Equals(str.per.id) && h.rfr.Equals(person.id)))) {
                    Record[] rc = f.getAll("CHIL");
                    if (rc != null) {
                        foreach (Record rrc in rc) {
                            foreach (Struct st in desList)
                                if (st.per.id.Equals(rrc.rfr)) select(st);
                        } //end for
                    }
                }
            } //end for
        } //end if
    } //end fun.

    /// <summary>
    /// Marks str and every node below it.
    /// </summary>
    internal void select(Struct str) {
        str.sel = true;
        foreach (Struct s in str.arr) select(s);
    }

    /// <summary>
    /// components holds the popup menu, so it is disposed along with the form.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }
}//end class Ped

}//end namespace
