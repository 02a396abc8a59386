/*
 * Shows a small fixed-border tool window with an unscaled view of the tree or pedigree, centered
 * on a point that magnify sets. OnPaint shifts the world transform so that (cX, cY) lands at the
 * window center. It paints the main tree, or the pedigree when tree is false and a pedigree window
 * is visible. It then resets the transform and draws a crosshair at the center. The mouse handlers
 * let the user move or resize the window: hovering picks an edge zone and cursor, and dragging
 * applies that zone to Bounds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TelnoRia {

  public class Lupa:Form {
    internal Relatives rel;
    internal bool tree=true;
    internal IntPtr fnt=U.pFONT;
    /// <summary>
    /// cX and cY are the magnified point in tree coordinates; mX and mY are the drag origin in
    /// window coordinates.
    /// </summary>
    internal int cX, cY, mX, mY;
    internal ICollection<Person> pers;
    internal ICollection<Family> fams;
    internal bool drag;
    /// <summary>
    /// Edge bit flags set while hovering: 1 left, 2 top, 4 right, 8 bottom, combined for corners,
    /// and 0 for the interior, which moves the window.
    /// </summary>
    internal int  zone;
    private U.Xform xform;

    public Lupa(Relatives r) {
      rel=r;
      Owner=rel;

      SuspendLayout();
      ClientSize=new Size(280, 180);
      ControlBox=false;
      FormBorderStyle=FormBorderStyle.FixedSingle;
      MaximizeBox=false;
      ShowIcon=false;
      ShowInTaskbar=false;
      SizeGripStyle=SizeGripStyle.Hide; 
      ResumeLayout(false);

      BackColor=U.BG_CLR;
      xform=new U.Xform();
      reset(); 
      Visible=true;
      Rectangle rb=rel.Bounds; 
      // Places the window 8 pixels in from the owner's left edge and 190 pixels above its bottom,
      // just over the 180-pixel client height.
      Location=new Point(rb.X+8, rb.Y+rb.Height-190);
    }

    internal void reset() {
      pers=rel.pers.Values;
      fams=rel.fams.Values;
    }

    internal void magnify(int x, int y) {
      cX=x; cY=y;
      Invalidate();
    }

    protected override unsafe void OnPaint(PaintEventArgs e) {
      int w=Bounds.Width/2;  
      int h=Bounds.Height/2;
      // This offset maps the magnified point to the center; for example, cX=500 with a Bounds
      // width of 280 gives dX=360, so tree x 500 is drawn at 140.
      int dX=cX-w;
      int dY=cY-h;
      Graphics g=e.Graphics;
      IntPtr hdc=g.GetHdc();
      U.SetGraphicsMode(hdc, 2);
      
      xform.eDx=-dX;
      xform.eDy=-dY;
      xform.eM11=xform.eM22=1;
      U.SetWorldTransform(hdc, ref xform);

      if (tree) 
        rel.paintTree(hdc, 1.0f, pers, fams, false,  
          fnt, true, dX, dY, Bounds.Width, Bounds.Height);
      else if (rel.pedigree!=null && rel.pedigree.Visible) {
        U.SelectObject(hdc, fnt); 
        U.SelectObject(hdc, U.GetStockObject(18));
        U.SelectObject(hdc, U.GetStockObject(19));
        U.SetROP2(hdc, 13);
        U.SetBkMode(hdc, 1);
        U.SetTextAlign(hdc, 6u);
        rel.pedigree.pc.paintTree(hdc, 1.0f, fnt);
      }
    
      // Resetting the transform lets the crosshair be drawn in window coordinates: two lines about
      // 11 pixels long crossing at the center.
      U.ModifyWorldTransform(hdc, ref xform, 1);
      U.MoveToEx(hdc, w, h-5, (IntPtr)0);
      U.LineTo(hdc, w, h+6);
      U.MoveToEx(hdc, w-5, h, (IntPtr)0);
      U.LineTo(hdc, w+6, h);
      // The HDC must be released before the Graphics is used again; it belongs to the caller.
      g.ReleaseHdc();
    }

    protected override void OnMouseDown(MouseEventArgs e) {
      mX=e.X; mY=e.Y;
      drag=true;
    }

    protected override void OnMouseUp(MouseEventArgs e) {
      drag=false;
    } 
  
    protected override void OnMouseMove(MouseEventArgs e) {
      int x0, y0, x1, y1;
      Rectangle r;

      if (drag) {
        x1=e.X; y1=e.Y;
        // The offsets are measured from the drag origin. Left and top edges move the window under
        // the cursor, so mX and mY stay the same. Right and bottom edges grow toward the cursor,
        // so mX and mY are reset to it.
        x0=x1-mX;
        y0=y1-mY;
        r=Bounds;
        switch (zone) {
        case 1:
          r.Width-=x0; r.X+=x0; 
          break;
        case 2: 
          r.Height-=y0; r.Y+=y0; 
          break;
        case 3: 
          r.Width-=x0; r.X+=x0; 
          r.Height-=y0; r.Y+=y0; 
          break;
        case 4: 
          r.Width+=x0; mX=x1; 
          break;
        case 6: 
          r.Height-=y0; r.Y+=y0; r.Width+=x0; mX=x1; 
          break;
        case 8: 
          r.Height+=y0; mY=y1; 
          break;
        case 9: 
          r.Width-=x0; r.X+=x0; r.Height+=y0; mY=y1; 
          break;
        case 12: 
          r.Width+=x0; mX=x1; r.Height+=y0; mY=y1; 
          break;
        case 0: 
          r.X+=x0; r.Y+=y0; 
          break;
        }
        // Keeps the window at least 100 by 75 pixels.
        if (r.Width<100) r.Width=100;
        if (r.Height<75) r.Height=75;
        Bounds=r;
        Invalidate();
      } else {
        x1=e.X;
        y1=e.Y;
        // A point within 5 pixels of the left or top edge, or past the last 12 pixels of the right
        // or bottom, sets the matching bit; for example, x=2, y=170 in a window 180 high gives
        // 1|8=9, a diagonal cursor.
        zone=(x1<5?1:x1>(Bounds.Width-12)?4:0)|
             (y1<5?2:y1>(Bounds.Height-12)?8:0);
        switch (zone) {
        case 1: case 4: 
          Cursor=Cursors.SizeWE; 
          break;
        case 2: case 8: 
          Cursor=Cursors.SizeNS;
          break;
        case 6: case 9: 
          Cursor=Cursors.SizeNESW;
          break;
        case 3: case 12: 
          Cursor=Cursors.SizeNWSE;
          break;
        default: 
          Cursor=Cursors.Default;
          break;
        }
      }
    }
  }
}
