/*
 * Draws a print preview: a grid of horPages by verPages printable pages, scaled to fit the control
 * with a 5-pixel margin and divided by light grey page-break lines. The tree is painted over it
 * through a world transform that fits the tree bounds from the parent dialog into the grid.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace TelnoRia
{

    class PrintCanvas : Control
    {
        internal Relatives rel;
        internal PrintDialog parent;
        PageSettings ps;
        U.Xform  xform;

        /// <summary>
        /// Page counts across and down; the preview grid has this many pages in each direction.
        /// </summary>
        internal int horPages = 1;
        internal int verPages = 1;        
  
        internal PrintCanvas(Relatives r, PrintDialog  par)
        {
            rel = r;            
            parent = par;   
            ps = parent.pageSettings;
            xform = default(U.Xform);
            BackColor = Color.Gray;          
        }
     

        protected override unsafe void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            IntPtr hd = g.GetHdc();

            U.SetGraphicsMode(hd, 2);

            // линия разрыва страниц

            float width, height;
            RectangleF pa = PrintDialog.printableArea(parent.pageSettings);
            // In landscape the printable area's width and height are swapped, so the grid uses the
            // rotated page.
            if (parent.pageSettings.Landscape)
            {
                width = pa.Height;
                height = pa.Width;
            }
            else
            {
                width = pa.Width;
                height = pa.Height;
            }
            
            float fullWidth = width * horPages;
            float fullHeight = height * verPages;

            float freeWidth = Width - 10;
            float freeHeight = Height - 10;

            // K is the larger of the two shrink ratios, so the grid fits both ways: pages
            // 700×1000, 2 across, 1 down, in a 510×410 control give Kx = 2.8, Ky = 2.5, K = 2.8,
            // and a 500×357 grid at x = 5, y ≈ 26.
            float Kx = fullWidth / freeWidth;
            float Ky = fullHeight / freeHeight;

            float K = Kx > Ky ? Kx : Ky;
            fullWidth = fullWidth / K;
            fullHeight = fullHeight / K;

            float x = (freeWidth - fullWidth) / 2 + 5;
            float y = (freeHeight - fullHeight) / 2 + 5;

            U.Rectangle(hd, (int) x, (int) y, (int) (x + fullWidth), (int) (y + fullHeight));
            U.SelectObject(hd, U.GetStockObject(19));
            U.SetDCPenColor(hd, 0xafafaf );

            width = width / K;
            height = height / K;

            for (int i = 1; i < horPages; ++i)
            {
                U.MoveToEx(hd, (int) (x + width * i),  (int)y, IntPtr.Zero);
                U.LineTo(hd, (int) (x +  width * i),   (int) (y + fullHeight));
            }

            for (int i = 1; i < verPages; ++i)
            {
                U.MoveToEx(hd, (int)x,   (int)( y + height * i), IntPtr.Zero);
                U.LineTo(hd,(int) (x + fullWidth),  (int) (y + height * i));
            }

            float treeWidth = parent.xMax - parent.xMin;
            float scaleX = fullWidth / treeWidth;

            float treeHeight = parent.yMax - parent.yMin;
            float scaleY = fullHeight / treeHeight;

            float scale = scaleX < scaleY ? scaleX : scaleY;
            // The fit scale is reduced by 1.05 to leave a margin; the offsets then map xMin, yMin
            // to the grid's corner plus half the spare room, which centres the tree.
            scale = scale / 1.05f;
                      
            // Only eM11 and eM22 are set; the shear terms stay zero from default, so the transform
            // is a uniform scale plus offset.
            xform.eM11 = scale;
            xform.eM22 = scale;
            xform.eDx = x - parent.xMin * scale + (fullWidth - treeWidth*scale) / 2;
            xform.eDy = y - parent.yMin * scale + (fullHeight - treeHeight*scale) /2;
            U.SetWorldTransform(hd, ref xform);
            U.SetDCPenColor(hd, 0 );

            rel.paintTree(hd, scale, parent.pers ,parent.fams, false, IntPtr.Zero , parent.cbColor.Checked , 0, 0, Width, 0);
            
            g.ReleaseHdc();
        }
    }
}
