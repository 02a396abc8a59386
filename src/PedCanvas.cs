/*
 * Draws a pedigree chart through GDI calls in U and handles zoom, pan and clicks on it. Tree
 * coordinates map to the screen as screen = tree*k - s, where k is the zoom and sX, sY the scroll
 * offset. OnPaint sets this mapping as the world transform, and hitPer applies the inverse,
 * (screen + s)/k. The node list, focus person, spouses, siblings and drawing mode are read from
 * the shared Pedigree object. paintTree draws the bands first and the person boxes over them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TelnoRia
{
internal class PedCanvas : Control
{
    Pedigree ped;
    internal int tWid, tHei;
    internal float sX, sY;
    bool drag;
    float dX, dY;
    internal static int CLR = 0xD2ECEC, PER_CLR = 0xD2D2EC;
    internal Struct hitP;
    internal U.Xform  xform;
    internal IntPtr fnt;
    IntPtr font90 = U.CreateFont(12, 0, 900, 900, 400,
                        0, 0, 0, 1,
                        0, 0, 0, 34, "SansSerif");

    internal float k = 1f;     //scale
    /// <summary>
    /// Half the pedigree gaps, used to pad the highlight band around the focus person.
    /// </summary>
    internal int   VGap2 = Pedigree.VGap/2;
    internal int   HGap2 = Pedigree.HGap/2;

    internal PedCanvas(Pedigree pd)
    {
        ped = pd;
        BackColor = U.BG_CLR;
        xform = new U.Xform();
        fnt = U.pFONT;
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        if (ped.rel.lupaOn) ped.rel.lupa.tree = false;
    }

    internal void MouseWheeled(object sender, MouseEventArgs e)
    {
        // Delta 120 gives f = 0.95 and -120 gives f = 1.05, so each wheel notch changes the zoom
        // by about 5 percent.
        float f = 1 - (6f/e.Delta);
        int x = e.X,
            y = e.Y - ped.pNH;   //pop-up menu height
        k *= f;
        // Rescaling the offset keeps the tree point under the cursor fixed: (x + sX')/(k*f) equals
        // (x + sX)/k.
        sX = ((sX+x) * f) - x;
        sY = ((sY+y) * f) - y;
        Invalidate();
        ((HandledMouseEventArgs)e).Handled = true;
    }

    protected override void OnMouseDoubleClick(MouseEventArgs me)
    {
        hitPer(me);
        if (hitP != null)
            ped.rel.infoFrame.show(ped.rel, hitP.per);
    }

    private void hitPer(MouseEventArgs me)
    {
        // Converts the click into tree coordinates, the inverse of the paint transform.
        float x = (me.X + sX) / k;
        float y = (me.Y + sY) / k;
        hitP = null;
        foreach (Struct ps in ped.list)
        {
            // Strict comparisons mean a click exactly on a box edge hits nothing. The first
            // matching box in ped.list wins, and hitP stays null otherwise.
            if (x > ps.x && y > ps.y &&
                x < ps.x + ps.w &&
                y < ps.y + U.HEI)
            {
                hitP = ps;
                break;
            }
        }
    }

    protected override void OnMouseDown(MouseEventArgs me)
    {
        if (ped.person == null)	return;
        // Dragging starts on any button, so a right-drag also pans.
        dX = me.X; dY = me.Y;
        drag = true;
        hitPer(me);
        if (hitP != null && me.Button == MouseButtons.Right)
        {
        	// Children can be shown only for a listed spouse other than ped.spouse, and a new
        	// pedigree only for someone other than the current person.
        	ped.miChil.Enabled = ped.spous.Contains(hitP) && hitP != ped.spouse;
        	ped.miPed.Enabled = hitP.per != ped.person;
		    ped.mPop.Show(this, me.X, me.Y);
        }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        drag = false;
    }

    protected override void OnMouseMove(MouseEventArgs me)
    {
        if (ped.person == null)	return;
        float x = me.X;
        float y = me.Y;
        if (drag)
        {
            // Moving the mouse 10 pixels right lowers sX by 10, so the chart follows the cursor.
            sX += dX - x; dX = x;
            sY += dY - y; dY = y;
            Invalidate();
        }
        if (ped.rel.lupaOn)
        {
            // The magnifier receives tree coordinates, not screen ones.
            ped.rel.lupa.magnify((int)((me.X+sX)/k), (int)((me.Y+sY)/k));
        }
    }

    protected override unsafe void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        IntPtr hdc = g.GetHdc();
        U.SetGraphicsMode(hdc, 2);                  //GM_ADVANCED
        xform.eM11 = xform.eM22 = k;
        xform.eDx = -sX;
        xform.eDy = -sY;
        U.SetWorldTransform(hdc, ref xform);
        U.SelectObject(hdc, fnt);
        U.SelectObject(hdc, U.GetStockObject(18));  //DC_BRUSH
        U.SelectObject(hdc, U.GetStockObject(19));  //DC_PEN
        U.SetROP2(hdc, 13);                         //R2_COPYPEN
        U.SetBkMode(hdc, 1);                        //TRANSPARENT
        U.SetTextAlign(hdc, 6);                     //TA_CENTER
        // At half scale or below no font is passed, so paintTree and the draw calls leave out the
        // texts.
        paintTree(hdc, k, k > 0.5 ? fnt : IntPtr.Zero);
        // The HDC must be released before g is used again; g itself belongs to the caller.
        g.ReleaseHdc();
    }

    internal void paintTree(IntPtr hdc, float k, IntPtr font)
    { //font==0 : font size too small to paint texts
        // The ancestor structure is the focus when present, otherwise the descendant structure.
        Struct ps =
            ped.anc != null ? ped.anc :
            ped.des != null ? ped.des :	null;
        if (ps == null) return;    //no person type defined

        switch (Pedigree.mode)
        {
           case 0:    //horizontal
                // U.Rectangle receives right and bottom coordinates here, not widths. It draws a
                // full-width band from 7 above to 7 below the focus row, then a highlight column
                // HGap2 wider than the focus box on each side.
                int x = 0,  y = (int)ps.y - 7,
                   wd = tWid, 
                   hd = (int)ps.y + U.HEI + 7;
                //! background:
                U.SetDCBrushColor(hdc, CLR);
                U.SetDCPenColor(hdc, CLR);
                U.Rectangle(hdc, x, y, wd, hd);
                x = (int)ps.x - HGap2;
                wd = (int)(ps.x + ps.w) + HGap2;
                U.SetDCBrushColor(hdc, PER_CLR);
                U.SetDCPenColor(hdc, PER_CLR);
                U.Rectangle(hdc, x, y, wd, hd);
                if (ped.spous.Count > 0)
                {
                    // The rotated font labels the spouse column on the left and the sibling column
                    // on the right; fnt is reselected after each label.
                    U.SelectObject(hdc, font90);
                    U.TextOut(hdc, (int)ps.x - HGap2 - 15, (int)ps.y + (U.HEI/2),
                        Properties.X.SPOUSES, Properties.X.SPOUSES.Length);
                    U.SelectObject(hdc, fnt);
                }
                if (ped.sibl.Count > 0)
                {
                    U.SelectObject(hdc, font90);
                    U.TextOut(hdc, (int)ps.x + (int)ps.w + HGap2 + 3, (int)ps.y + (U.HEI / 2),
                        Properties.X.SIBLINGS, Properties.X.SIBLINGS.Length);
                    U.SelectObject(hdc, fnt);
                }
                break;
          case 1:    //vertical
                // Vertical mode swaps the roles: a full-height band MW wide, a highlight row VGap2
                // taller above and below the focus box, and the labels placed above and below it.
                x = (int)ps.x - 7;
                y = 0;
                wd = (int)(ps.x + ped.MW) + 7;
                hd = tHei;
                //! background:
                U.SetDCBrushColor(hdc, CLR);
                U.SetDCPenColor(hdc, CLR);
                U.Rectangle(hdc, x, y, wd, hd);
                y = (int)ps.y - VGap2;
                hd = (int)ps.y + VGap2 + U.HEI;
                U.SetDCBrushColor(hdc, PER_CLR);
                U.SetDCPenColor(hdc, PER_CLR);
                U.Rectangle(hdc, x, y, wd, hd);
                if (ped.spous.Count > 0)
                    U.TextOut(hdc, (int)(ps.x+(ped.MW/2)) - 7, (int)ps.y - VGap2 - 15,
                        Properties.X.SPOUSES, Properties.X.SPOUSES.Length);
                if (ped.sibl.Count > 0)
                    U.TextOut(hdc, (int)(ps.x+(ped.MW/2)) - 7, (int)ps.y + U.HEI + VGap2 + 3,
                        Properties.X.SIBLINGS, Properties.X.SIBLINGS.Length);
                break;
        }
        // Drawn after the bands so the boxes appear on top.
        if (ped.des != null) ped.des.drawDes(hdc, font);
        if (ped.anc != null) ped.anc.drawAnc(hdc, font);
        foreach (Struct p in ped.spous)
            p.drawPer(hdc, font);
        foreach (Struct p in ped.sibl)
            p.drawPer(hdc, font);
    }

    // The rotated font is this canvas's own GDI object.
    protected override void Dispose(bool disposing)
    {
        // fnt comes from U.pFONT and is not deleted here.
        U.DeleteObject(font90);
        base.Dispose(disposing);
    }
}
}
