/*
 * A WinForms control that draws the family tree through GDI calls in U and lets the user pan,
 * zoom, select and move person boxes. OnMouseDown picks one mode from the modifier keys and a hit
 * test: pan the canvas, move boxes, select by rubber band, or zoom by rectangle. OnMouseMove
 * applies that mode, and OnMouseUp commits it as undo records, selection toggles, a zoom or a
 * saved view. A tree point maps to the screen as tree*k - sX (and likewise for y). The view (sX,
 * sY, k) is kept in a fixed stack for back and forward, and a wheel zoom is saved only after a
 * one-second timer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Media;
using System.Windows.Forms;
using System.Timers;
using nint = System.IntPtr;

namespace TelnoRia;

using System.Data;

//--------------------------------------------------------------------------
// Известные предки и потомки
//--------------------------------------------------------------------------

internal class TreeCanvas : Control
{
   internal Relatives rel;
   /// <summary>
   /// Zoom factor. A screen pixel is tree units times k minus sX, so a tree coordinate is (screen +
   /// sX) / k.
   /// </summary>
   internal float k = 1;
   internal float sX, sY;          // левый верхний угол видимой области
   /// <summary>
   /// Mode flags: OnMouseDown sets at most one of them and OnMouseUp clears them all.
   /// </summary>
   bool drag, move, select, zoom;
   /// <summary>
   /// firstX/firstY and prevX/prevY are screen points: where the button went down and the last
   /// mouse position. shiftX/shiftY give the grab point's offset from hitP's top-left corner in
   /// tree units.
   /// </summary>
   int firstX, firstY, prevX, prevY, shiftX, shiftY;
   /// <summary>
   /// When true, a mouse move shifts every selected box, not only hitP.
   /// </summary>
   internal bool inSel;
   internal List<Person> sel;      // выбранные блоки
   /// <summary>
   /// Positions of the moved boxes taken before the move; OnMouseUp pushes them to undo.
   /// </summary>
   internal List<PersonPos> clones;
   /// <summary>
   /// Bounding box of all boxes in tree units, filled by calcSize.
   /// </summary>
   internal int xMin, yMin, xMax, yMax;
   /// <summary>
   /// Box under the last press. It is kept after a right click so the popup commands can act on it.
   /// </summary>
   internal Person hitP;
   internal U.Xform xform;
   internal nint fnt;
   //
   const int viewLev = 65;         // количество уровней сохранения вида
   ViewState[] viewStack;          // стек сохранения вида
   /// <summary>
   /// reset sets viewPos to -1 (empty), so the first saveView writes slot 0.
   /// </summary>
   int viewPos;    // 0..viewLev-1 текущий уровень вида 
   int viewMax;    // viewPos..viewLev-1 последний уровень в стеке
   System.Timers.Timer timer;
   //
   internal TreeCanvas(Relatives r)
   {
      rel = r;
      fnt = U.pFONT;  // мелкий шрифт
      sel = new List<Person>();
      clones = new List<PersonPos>();
      viewStack = new ViewState[viewLev];
      //
      xform = new U.Xform();
      // OnMouseWheel restarts this timer, so the view is saved once, a second after the wheel
      // stops turning.
      timer = new System.Timers.Timer(1000);   // period, msec
      timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
   }
   //
   void timer_Elapsed(object sender, ElapsedEventArgs e)
   {
      U.CALL_SAFE(this, () => saveView());
      // Disabling the timer after one tick makes it one-shot.
      timer.Enabled = false;
   }
   //
   internal void saveView()
   {
      // When the stack is full, the oldest entry is dropped: slots 1..64 shift down to 0..63 and
      // the new state goes into slot 64.
      if (viewPos == viewLev - 1)
      {
         Array.Copy(viewStack, 1, viewStack, 0, viewLev - 1);
         viewStack[viewPos] = new ViewState(sX, sY, k);
      }
      else
      {
         viewPos++;
         // Saving a new view discards any forward history.
         viewMax = viewPos;
         viewStack[viewPos] = new ViewState(sX, sY, k);
      }
      rel.miViewBack.Enabled = viewPos > 0;
      rel.miViewForw.Enabled = false;
   }
   //
   internal void ViewBack()
   {
      if (viewPos > 0)
      {
         ViewState t = viewStack[viewPos - 1];
         // The current state is written back before leaving, so ViewForw returns to it, including
         // any pan that was not saved.
         viewStack[viewPos] = new ViewState(sX, sY, k);
         viewPos--;
         rel.miViewBack.Enabled = viewPos > 0;
         rel.miViewForw.Enabled = viewPos < viewMax;
         sX = t.sX; sY = t.sY; k = t.k;
         Invalidate();
      }
   }
   //
   internal void ViewForw()
   {
      if (viewPos < viewMax)
      {
         ViewState t = viewStack[viewPos + 1];
         viewStack[viewPos] = new ViewState(sX, sY, k);
         viewPos++;
         rel.miViewBack.Enabled = viewPos > 0;
         rel.miViewForw.Enabled = viewPos < viewMax;
         sX = t.sX; sY = t.sY; k = t.k;
         Invalidate();
      }
   }
   //
   protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
   {
      int i = e.KeyValue;
      //                     ←                             →                         ↑            ↓            DEL
      e.IsInputKey = ((i >= 0x25) && (i <= 0x28)) || (i == 0x2E);
      base.OnPreviewKeyDown(e);
   }
   //
   protected override void OnMouseWheel(MouseEventArgs e)
   {  // -1 reduce, +1 zoom
      // wheel clicks * wheel delta (120)
      zoomPoint(1 + ((ModifierKeys == Keys.Shift ? 6.0f * 9 :
                      ModifierKeys == Keys.Control ? 3.0f * 6 : 1.0f * 6) /
                                                       e.Delta),
               e.X, e.Y);
      // The zoom factor above is 1 + m/Delta. For one notch (Delta 120) it is 1.05 with no
      // modifier, 1.15 with Control and 1.45 with Shift; for Delta -120 it is 0.95, 0.85 or 0.55.
      timer.Enabled = false;
      timer.Enabled = true; // перезапуск таймера
   }
   //
   protected override void OnMouseDoubleClick(MouseEventArgs e)
   {
      // Double-click opens the info frame for the hit box; on empty space it clears the selection.
      if (hitP != null)
         rel.infoFrame.show(rel, hitP);
      else if (sel.Count > 0)
         clearSel();
   }
   //
   protected override void OnKeyDown(KeyEventArgs ke)
   {
      // Keys act only when something is selected.
      if (sel.Count == 0) return;
      DownKey(ke.KeyValue);
   }
   //
   internal void DownKey(int code)
   {
      if (code == 0x20) // space
      {
         // Space clears the selection and lets rel update its selection-dependent state.
         clearSel();
         rel.checkSel();
         Invalidate();
         return;
      }
      // ← 25  ↑ 26  → 27  ↓ 28  Delete 2E
      if ((code >= 0x25 && code <= 0x28) || code == 0x2e)
      {
         // Step in tree units, so on screen it is about 1, 10 or 100 pixels at any zoom; it is at
         // least 1, so at k above 1 the Control step still moves the box.
         int d = Math.Max(1, (int)((ModifierKeys == Keys.Control ? 1 :
                        ModifierKeys == Keys.Shift ? 100 : 10) / k));
         // Each arrow key records every box's old position and then calls complete, so one undo
         // step restores the whole group. Horizontal moves also shift xC.
         switch (code)
         {
            case 0x26:
               foreach (Person p in sel)
               {
                  rel.undoredo.add(0, p.copyPos());
                  p.y0 -= d; p.y1 -= d;
               }
               rel.undoredo.complete();
               break;
            case 0x28:
               foreach (Person p in sel)
               {
                  rel.undoredo.add(0, p.copyPos());
                  p.y0 += d; p.y1 += d;
               }
               rel.undoredo.complete();
               break;
            case 0x25:
               foreach (Person p in sel)
               {
                  rel.undoredo.add(0, p.copyPos());
                  p.x0 -= d; p.xC -= d; p.x1 -= d;
               }
               rel.undoredo.complete();
               break;
            case 0x27:
               foreach (Person p in sel)
               {
                  rel.undoredo.add(0, p.copyPos());
                  p.x0 += d; p.x1 += d; p.xC += d;
               }
               rel.undoredo.complete();
               break;
            case 0x2e:
               rel.deleteSel(true);
               break;
         }
         Invalidate();
         // Marks the tree as changed after any move or delete.
         rel.treeChgd = true;
      }
   }
   //
   protected unsafe override void OnPaint(PaintEventArgs e)
   {
      Graphics g = e.Graphics;
      //
      nint dc = g.GetHdc();
      U.SetGraphicsMode(dc, U.GM_ADVANCED);
      // The world transform maps tree units to the screen (x*k - sX), so paintTree draws in tree
      // coordinates.
      xform.eM11 = xform.eM22 = k;
      xform.eDx = -sX; xform.eDy = -sY;
      U.SetWorldTransform(dc, ref xform);
      //
      rel.paintTree(dc, k, 
                    rel.pers.Values, rel.fams.Values,
                    true, k > 0.5 ? fnt : (nint)0,
                    true, sX, sY, Width, Height);
      //
      g.ReleaseHdc();
   }
   //
   internal void reset()
   {
      sel.Clear();
      // Empties the view history; both navigation menu items are then disabled.
      Array.Clear(viewStack, 0, viewLev);
      viewPos = viewMax = -1;
      rel.miViewBack.Enabled = rel.miViewForw.Enabled = false;
      //
      k = 1; calcSize(); sX = sY = 0;
      drag = move = zoom = select = false;
      if (rel.lupa != null)
         rel.lupa.reset();
      Invalidate();
   }
   //
   internal void reselect()
   { // при чтении нового файла общие блоки сохраняем!
      // After a new file loads, each selected person is replaced by the object with the same id in
      // the new map, compacting in place. For example, with sel [A,B,C] and B missing, j ends at 2
      // and one entry is removed.
      int selP = sel.Count;
      if (selP > 0)
      {
         int j = 0;
         for (int i = 0; i < selP; i++)
         {
            string id = sel[i].id;
            if (rel.pers.ContainsKey(id))
               sel[j++] = rel.pers[id];
         }
         if (j < selP)
            sel.RemoveRange(j, selP - j);
      }
   }
   //
   internal void zoomPoint(float c, int x, int y)
   {
      // Keeps the tree point under (x,y) fixed on screen. With k=1, sX=0, x=100 and c=2, sX
      // becomes 100, and tree point 100 stays at 100*2-100=100.
      k *= c;
      sX = (sX + x) * c - x;
      sY = (sY + y) * c - y;
      Invalidate();
   }
   //
   internal void zoomRect(float x1, float y1, float x2, float y2)
   {
      // The arguments are in tree units; they become a scaled origin (x1, y1) and a size (x2, y2)
      // at the current k.
      x1 *= k; y1 *= k;
      x2 = x2 * k - x1; y2 = y2 * k - y1;
      Rectangle r = ClientRectangle;
      // h is the extra scale that fits the rectangle into the client area. A 400×100 box in an
      // 800×600 window gives h=min(2,6)=2, and the box is then centred.
      float h = Math.Min(r.Width / x2, r.Height / y2);
      k *= h;
      sX = x1 * h - (r.Width - x2 * h) / 2;
      sY = y1 * h - (r.Height - y2 * h) / 2;
      //
      saveView();
      Invalidate();
   }
   //
   internal void calcSize()
   {
      // With no persons the previous bounds are left unchanged.
      if (rel.pers == null || rel.pers.Count == 0) return;
      //
      xMin = yMin = int.MaxValue;
      xMax = yMax = int.MinValue;
      foreach (Person p in rel.pers.Values)
      {
         if (p.x0 < xMin) xMin = p.x0;
         if (p.y0 < yMin) yMin = p.y0;
         if (p.x1 > xMax) xMax = p.x1;
         if (p.y1 > yMax) yMax = p.y1;
      }
   }
   //
   protected override void OnMouseDown(MouseEventArgs me)
   {  // button press
      // The hit test uses strict inequalities, so a click exactly on an edge misses; the first
      // matching box wins.
      int x = (int)((me.X + sX) / k), y = (int)((me.Y + sY) / k);
      // х и y в координатах дерева
      hitP = null;
      foreach (Person p in rel.pers.Values)
      {
         if (x > p.x0 && y > p.y0 && x < p.x1 && y < p.y1)
         {
            hitP = p;
            break;
         }
      }
      if (me.Button == MouseButtons.Right)
      {
         // Popup items depend on whether a box was hit. Paste also needs "Relatives" data on the
         // clipboard with at least one person.
         bool bx = (hitP != null);
         rel.mPopNew.Enabled = !bx;
         rel.mPopEdit.Enabled = bx;
         rel.mPopFams.Enabled = bx;
         rel.mPopInfo.Enabled = bx;
         rel.mPopCut.Enabled = bx;
         rel.mPopCopy.Enabled = bx;
         rel.mPopPaste.Enabled = !bx &&
                   Clipboard.ContainsData("Relatives") && 
                   (Clipboard.GetData("Relatives") as ThreeOne).persons.Count > 0;
         rel.mPopPed.Enabled = bx;
         rel.mPopToChilds.Enabled = rel.mPopToParents.Enabled = bx;
         // The popup position is stored in tree units for commands such as creating a new box.
         rel.xPop = x; rel.yPop = y;
         rel.mPop.Show(this, me.X, me.Y);
         return;  // hitP нельзя делать null
      }
      // left button
      firstX = prevX = me.X; firstY = prevY = me.Y;
      // Shift on a box toggles its selection; Shift on empty space starts a rubber-band selection.
      if (ModifierKeys == Keys.Shift)
      {  // area select
         if (hitP != null) // toggle selection
         {
            if (sel.Contains(hitP))
            {
               sel.Remove(hitP);
               markSelected(false, hitP);
               inSel = false;
            }
            else
            {
               sel.Add(hitP);
               markSelected(true, hitP);
               inSel = true;
            }
            rel.checkSel();
         }
         else
         {
            select = true;
            Cursor = U.SelCur;
         }
      }
      else if (ModifierKeys == Keys.Alt)
      { // zoom
         // Alt starts a zoom rectangle that OnMouseUp applies.
         zoom = true;
         Cursor = U.MagPlus;
      }
      else if (hitP != null)
      {  // drag person with mouse
         move = true;
         // shiftX/shiftY keep the box at the same offset under the cursor while it is dragged.
         shiftX = x - hitP.x0; shiftY = y - hitP.y0;
         Cursor = Cursors.Hand;
         //
         // сдвигаем все блоки (в том числе и сохранённый, выбранный раньше)
         if (sel.Contains(hitP))
            inSel = true;
         else
            clearSel();
         // Snapshots the positions of the boxes about to move, for undo.
         clones.Clear();
         if (inSel)
         {
            foreach (Person p in sel)
               clones.Add(p.copyPos());
         }
         else
         {
            clones.Add(hitP.copyPos());
         }
         rel.checkSel();
      }
      else
      {  // drag canvas with mouse
         drag = true;
         Cursor = U.Lapka;
      }
   }
   //
   internal void clearSel()
   {  // отменяем выбор всех блоков
      // The outlines are repainted unselected before the list is emptied, because markSelected
      // reads sel.
      markSelected(false, null);
      sel.Clear();
      inSel = false;
      rel.mAlign.Enabled = false;
      rel.mDistr.Enabled = false;
      //
      rel.miCut.Enabled = false;
      rel.miCopy.Enabled = false;
      rel.miDel.Enabled = false;
      rel.miSwap.Enabled = false;
      rel.miNewFamFS.Enabled = false;
   }
   //
   internal void markSelected(bool mark, Person p)
   {
      // Draws outlines straight on screen without a full repaint. Only the scale is set; the
      // translation left in xform by the last OnPaint or OnMouseMove is reused.
      Graphics g = CreateGraphics();
      nint dc = g.GetHdc();
      U.SetGraphicsMode(dc, U.GM_ADVANCED);
      xform.eM11 = xform.eM22 = k;
      U.SetWorldTransform(dc, ref xform);
      U.SelectObject(dc, U.GetStockObject(U.HOLLOW_BRUSH));
      U.SelectObject(dc, U.GetStockObject(U.DC_PEN));
      if (mark)
      {
         // COLORREF 255 is pure red, the selected outline.
         U.SetDCPenColor(dc, 255);
         if (p == null)
         {
            foreach (Person p1 in sel)
               U.Rectangle(dc, p1.x0, p1.y0, p1.x1, p1.y1);
         }
         else
         {
            U.Rectangle(dc, p.x0, p.y0, p.x1, p.y1);
         }
      }
      else
      {
         U.SetDCPenColor(dc, U.BLACK);
         // Unmarking redraws each box in its own fg colour and changes the pen only when the
         // colour differs from the previous one.
         int f = 0;
         if (p == null)
         {
            foreach (Person p1 in sel)
            {
               if (p1.fg != f)
                  U.SetDCPenColor(dc, f = p1.fg);
               U.Rectangle(dc, p1.x0, p1.y0, p1.x1, p1.y1);
            }
         }
         else
         {
            if (p.fg != f)
               U.SetDCPenColor(dc, f = p.fg);
            U.Rectangle(dc, p.x0, p.y0, p.x1, p.y1);
         }
      }
      g.ReleaseHdc(); g.Dispose();
   }
   //
   protected unsafe override void OnMouseUp(MouseEventArgs me)
   {  // button release
      // move person with mouse
      if (move && (me.Y != firstY || me.X != firstX))
      {
         foreach (PersonPos p in clones)
            rel.undoredo.add(0, p);
         rel.undoredo.complete();
         calcSize();
         rel.treeChgd = true;
         Invalidate();
      }
      // area select (or zoom)
      else if (zoom || select)
      {  // remove old rectangle
         Graphics g = CreateGraphics();
         nint dc = g.GetHdc();
         U.SetGraphicsMode(dc, U.GM_ADVANCED);
         // With NOTXOR, drawing the same rectangle again erases the last rubber band drawn by
         // OnMouseMove.
         U.SetROP2(dc, 10);  // R2_NOTXORPEN
         U.Rectangle(dc, (int)firstX, (int)firstY, (int)me.X, (int)me.Y);
         g.ReleaseHdc(); g.Dispose();
         //
         float x1 = firstX < me.X ? (firstX + sX) / k : (me.X + sX) / k;
         float x2 = firstX > me.X ? (firstX + sX) / k : (me.X + sX) / k;
         float y1 = firstY < me.Y ? (firstY + sY) / k : (me.Y + sY) / k;
         float y2 = firstY > me.Y ? (firstY + sY) / k : (me.Y + sY) / k;
         if (select)
         {  // выбираем
            foreach (Person p in rel.pers.Values)
            {
               // Only boxes strictly inside the band are toggled.
               if (p.x0 > x1 && p.y0 > y1 && p.x1 < x2 && p.y1 < y2)
               {
                  if (sel.Contains(p))
                  {  // сбрасываем выбор 
                     sel.Remove(p);
                     markSelected(false, p);
                  }
                  else
                  {  // добавляем в выбранные
                     sel.Add(p);
                     markSelected(true, p);
                  }
               }
            }
            rel.checkSel();
         }
         else
         {  // далее zoom
            // The zoom is skipped unless the rectangle is over 100 tree units in width or height.
            if (x2 - x1 > 100 || y2 - y1 > 100)
               zoomRect(x1, y1, x2, y2);
         }
      }
      else if (drag && viewPos >= 0)
      {
         ViewState vs = viewStack[viewPos];
         // A pan saves the view only if the offset actually changed.
         if (vs.sX != sX || vs.sY != sY)
            saveView();
      }
      Cursor = Cursors.Default;
      drag = move = select = zoom = false;
   }
   //
   protected unsafe override void OnMouseMove(MouseEventArgs me)
   {  // mouse move
      if (drag)
      {
         // Panning moves the view opposite to the mouse, by the screen distance moved.
         sX += prevX - me.X;
         sY += prevY - me.Y;
         prevX = me.X;
         prevY = me.Y;
         Invalidate();
      }
      else if (move)
      {  // move person with mouse
         int x = (int)((me.X + sX) / k),
             y = (int)((me.Y + sY) / k);
         Person p = hitP;
         //
         Graphics g = CreateGraphics();
         nint dc = g.GetHdc();
         U.SetGraphicsMode(dc, U.GM_ADVANCED);
         xform.eM11 = xform.eM22 = k;
         U.SetWorldTransform(dc, ref xform);
         U.SelectObject(dc, U.GetStockObject(U.DC_PEN));
         U.SetROP2(dc, 10);  // R2_NOTXORPEN
         // Erases the XOR outline at the old position, moves the box so the grab offset is kept,
         // then draws the outline again. The other selected boxes get the same dx/dy.
         U.Rectangle(dc, p.x0, p.y0, p.x1, p.y1);
         int dx = x - shiftX - p.x0;
         int dy = y - shiftY - p.y0;
         p.x0 += dx; p.x1 += dx; p.xC += dx;
         p.y0 += dy; p.y1 += dy;
         U.Rectangle(dc, p.x0, p.y0, p.x1, p.y1);
         prevX = me.X; prevY = me.Y;
         if (inSel)
            foreach (Person p1 in sel)
            {
               if (p1 != p)
               {
                  U.Rectangle(dc, p1.x0, p1.y0, p1.x1, p1.y1);
                  p1.x0 += dx; p1.x1 += dx; p1.xC += dx;
                  p1.y0 += dy; p1.y1 += dy;
                  U.Rectangle(dc, p1.x0, p1.y0, p1.x1, p1.y1);
               }
            }
         g.ReleaseHdc(); g.Dispose();
      }
      else if (zoom || select)
      {  // erase old rectangle then draw new one
         Graphics g = CreateGraphics();
         nint dc = g.GetHdc();
         U.SetGraphicsMode(dc, U.GM_ADVANCED);
         U.SetROP2(dc, 10);  // R2_NOTXORPEN
         // Erases the previous band and draws the band to the current point.
         U.Rectangle(dc, (int)firstX, (int)firstY, (int)prevX, (int)prevY);
         U.Rectangle(dc, (int)firstX, (int)firstY, (int)me.X, (int)me.Y);
         g.ReleaseHdc(); g.Dispose();
         //
         prevX = me.X;
         prevY = me.Y;
      }
      //
      if (rel.lupaOn && !drag)
      {
         rel.lupa.tree = true;
         // The magnifier follows the cursor in tree units, but not while panning.
         rel.lupa.magnify((int)((me.X + sX) / k), (int)((me.Y + sY) / k));
      }
   }
   //
   void mouseEntered(object sender, EventArgs e)
   {
      if (rel.lupaOn)
         rel.lupa.tree = true;
   }
   //
   new public bool Enabled
   {
      set
      {
         // A disabled canvas is shown on a light-grey background.
         BackColor = value ? U.BG_CLR : Color.LightGray;
         base.Enabled = value;
      }
      get
      {
         return base.Enabled;
      }
   }
}
