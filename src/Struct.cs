/*
 * Draws one box of a pedigree chart and, through drawDes or drawAnc, recurses into arr to draw
 * every descendant or ancestor box with connector lines between generations. Pedigree.mode picks
 * the layout: 0 runs top to bottom, 1 runs left to right. Before drawing, x and y must already be
 * set for every node, and arr must be non-null, because its Length is read even when it is empty.
 * The line field is scratch storage: each routine overwrites some of its coordinates and keeps the
 * rest from the previous segment, so the order of assignments matters.
 */
using System;

namespace TelnoRia {

/// <summary>
/// One positioned node of the chart; w comes from the person's x1 - x0 and is used as the box
/// width.
/// </summary>
internal class Struct {

    internal Person per;
    internal float x, y, w;
    internal Struct[] arr;
    internal int lev;
    internal bool hasAnc, hasDes, sel;
    internal Pedigree.Line line;

    internal Struct(Person p, int lv) {
        per = p;
        lev = lv;
        w = per.x1 - per.x0;
    }

    static void drawLine(IntPtr hdc, Pedigree.Line line) {
        U.MoveToEx(hdc, (int)line.x1, (int)line.y1, IntPtr.Zero);
        U.LineTo(hdc, (int)line.x2, (int)line.y2);
    }

    /// <summary>
    /// Fills and outlines the box from y to y + U.HEI, drawing the three text rows only when a font
    /// handle is given. Selected nodes get pen colour 255 instead of per.fg. hasAnc takes
    /// precedence over hasDes, so at most one arrow marker is drawn, 5 px outside the box: above or
    /// to the right for ancestors, below or to the left for descendants.
    /// </summary>
    internal unsafe void drawPer(IntPtr hdc, IntPtr font) {
        U.SetDCBrushColor(hdc, per.bg);
        U.SetDCPenColor(hdc, sel ? 255 : per.fg);
        U.Rectangle(hdc, (int)x, (int)y, (int)(x + w), (int)y + U.HEI);
        if (font!=IntPtr.Zero) {
            int X = (int)(x + w / 2);
            U.TextOut(hdc, X, (int)y + U.FH02, per.name, per.name.Length);
            U.TextOut(hdc, X, (int)y + U.FH12, per.fam, per.fam.Length);
            U.TextOut(hdc, X, (int)y + U.FH22, per.dates, per.dates.Length);
        }
        if (hasAnc) {
            if (Pedigree.mode == 0) drawArrUD(hdc, (int)x, (int)y - 5, (int)w, 'U');
            else drawArrLR(hdc, (int)x + (int)w + 5, (int)y, 'R');
        } else if(hasDes) {
            if (Pedigree.mode == 0) drawArrUD(hdc, (int)x, (int)y + U.HEI + 5, (int)w, 'D');
            else drawArrLR(hdc, (int)x - 5, (int)y, 'L');
        }
    }

    /// <summary>
    /// Children sit below the parent in mode 0 and to its left in mode 1. With several children a
    /// bus joins them: in mode 0 it runs horizontally 10 px below the parent. For child centres at
    /// 50 and 150, the drops fall at those x values, and the bus spans 50 to 150.
    /// </summary>
    internal void drawDes(IntPtr hdc, IntPtr font) {
        drawPer(hdc, font);
        U.SetDCPenColor(hdc, 0);
        int n = arr.Length;
        if(n > 1) {
            switch (Pedigree.mode) {
            case 0: //from top to bottom
                line.y1 = y + U.HEI + 10;
                for (int i = 0; i < n; i++) {
                    line.x2 = line.x1 = arr[i].x + arr[i].w / 2;
                    line.y2 = arr[i].y;
                    drawLine(hdc, line);
                }
                // y1 is still the bus height, so this stem runs from the bus up to the parent's
                // bottom edge.
                line.x2 = line.x1 = x + w / 2;
                line.y2 = y + U.HEI;
                drawLine(hdc, line);
                line.y2 = line.y1 = y + U.HEI + 10;
                line.x1 = arr[0].x + arr[0].w / 2;
                line.x2 = arr[n - 1].x + arr[n - 1].w / 2;
                drawLine(hdc, line);
                break;
            case 1: //from left to right
                // The vertical bus sits 10 px right of the first child's right edge; each child
                // gets its own horizontal line from the bus to its right edge at mid-height.
                line.x1 = arr[0].x + arr[0].w + 10;
                for (int i = 0; i < n; i++) {
                    line.x2 = arr[i].x + arr[i].w;
                    line.y1 = line.y2 = arr[i].y + U.HEI / 2;
                    drawLine(hdc, line);
                }
                line.x2 = x;
                line.y1 = line.y2 = y + U.HEI / 2;
                drawLine(hdc, line);
                // x1 still holds the bus x, so the bus is drawn from the first child's mid-height
                // to the last child's.
                line.x2 = line.x1;
                line.y1 = arr[0].y + U.HEI / 2;
                line.y2 = arr[n - 1].y + U.HEI / 2;
                drawLine(hdc, line);
                break;
            } //switch (Pedigree.mode) {
        //sons
        } else if(n == 1) { //single child
            switch (Pedigree.mode) {
            case 0: //from top to bottom
                line.x1 = line.x2 = x + w / 2;
                line.y1 = y + U.HEI;
                line.y2 = arr[0].y;
                drawLine(hdc, line);
                break;
            case 1: //from left to right
                line.y1 = line.y2 = y + U.HEI / 2;
                line.x1 = x;
                line.x2 = arr[0].x + arr[0].w;
                drawLine(hdc, line);
                break;
            }
        }//if(n > 1) else if(n == 1)
        // Recursion happens after this node's lines, so each generation draws over the connectors
        // of the one before.
        for (int i = 0; i < n; i++) arr[i].drawDes(hdc, font);
    }//internal void drawDes(IntPtr hdc, IntPtr font) {

    /// <summary>
    /// Mirror of drawDes for parents, which sit above in mode 0 and to the right in mode 1. Every
    /// parent's connector ends at arr[0]'s bottom or left edge, so all parents are expected to
    /// share arr[0]'s y in mode 0 and its x in mode 1.
    /// </summary>
    internal void drawAnc(IntPtr hdc, IntPtr font) {
        drawPer(hdc, font);
        U.SetDCPenColor(hdc, 0);
        int n = arr.Length;
        if (n > 1) {
            switch (Pedigree.mode) {
            case 0: //from top to bottom
                line.y1 = y - 10;
                line.y2 = arr[0].y + U.HEI;
                for (int i = 0; i < n; i++) {
                    line.x1 = line.x2 = arr[i].x + arr[i].w / 2;
                    drawLine(hdc, line);
                }
                // Reuses y1, which is 10 px above this box, as the height of the horizontal bus.
                line.y2 = line.y1;
                line.x1 = arr[0].x + arr[0].w / 2;
                line.x2 = arr[n - 1].x + arr[n - 1].w / 2;
                drawLine(hdc, line);
                line.x1 = line.x2 = x + w / 2;
                line.y2 = y;
                drawLine(hdc, line);
                break;
            case 1: //from left to right
                line.x1 = arr[0].x - 10;
                line.x2 = arr[0].x;
                for (int i = 0; i < n; i++) {
                    line.y1 = line.y2 = arr[i].y + U.HEI / 2;
                    drawLine(hdc, line);
                }
                // The bus x is 10 px left of the parents; the last segment joins the bus to this
                // box's right edge at mid-height.
                line.x2 = line.x1;
                line.y1 = arr[0].y + U.HEI / 2;
                line.y2 = arr[n - 1].y + U.HEI / 2;
                drawLine(hdc, line);
                line.y1 = line.y2 = y + U.HEI / 2;
                line.x2 = x + w;
                drawLine(hdc, line);
                break;
            }
            //parents
        } else if (n == 1) { //single parent
            switch (Pedigree.mode) {
            case 0: //from top to bottom
                line.x1 = line.x2 = x + w / 2;
                line.y1 = y;
                line.y2 = arr[0].y + U.HEI; 
                drawLine(hdc, line);
                break;
            case 1: //from left to right
                line.y1 = line.y2 = y + U.HEI / 2;
                line.x1 = x + w; 
                line.x2 = arr[0].x;
                drawLine(hdc, line);
                break;
            }
        }
        for (int i = 0; i < n; i++) arr[i].drawAnc(hdc, font);
    }//internal void drawAnc(IntPtr hdc, IntPtr font) {

    /// <summary>
    /// Triangle marker: a vertical base from y to y + U.HEI, then two sides meeting at a tip 10 px
    /// right ('R') or left of x at mid-height.
    /// </summary>
    internal void drawArrLR(IntPtr hdc, int x, int y, char lr) {
        line.x1 = line.x2 = x;
        line.y1 = y;
        line.y2 = y + U.HEI;
        drawLine(hdc, line);
        line.x1 = x + (lr == 'R' ? 10 : -10);
        line.y1 = y + U.HEI / 2;
        drawLine(hdc, line);
        line.x2 = x;
        line.y2 = y;
        drawLine(hdc, line);
    }//internal void drawArrLR(IntPtr hdc, int x, int y, char lr) {

    /// <summary>
    /// Triangle marker: a horizontal base from x to x + w, then two sides meeting at a tip 10 px
    /// below ('D') or above y at x + w / 2.
    /// </summary>
    internal void drawArrUD(IntPtr hdc, int x, int y, int w, char ud) {
        line.y1 = line.y2 = y;
        line.x1 = x;
        line.x2 = x + w;
        drawLine(hdc, line);
        line.y1 = y + (ud == 'D' ? 10 : -10);
        line.x1 = x + w / 2;
        drawLine(hdc, line);
        line.y2 = y;
        line.x2 = x;
        drawLine(hdc, line);
    }//internal void drawArrUD(IntPtr hdc, int x, int y, int w, char ud) {
}//internal class Struct{

}
