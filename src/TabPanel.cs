/*
 * Treats each child control as a page and paints its own tab strip along the bottom edge, using
 * each page's Tag string as the label. Bottom padding of 23 keeps docked pages clear of the strip.
 * Tab widths are cached in lens and rebuilt on the first paint after a control is added. Clicks in
 * the strip are mapped to a tab by summing those widths, and SelectTab shows only the chosen page.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TelnoRia {

internal class TabPanel : Panel {

	Control SelectedPage;
	public Color bc;
	PointF[] tabs, rect;
	byte[] bs, bsA;
	int[] lens;
	bool updated;

	public TabPanel() {
		Padding = new Padding(3, 3, 3, 23);
		BackColor = Color.Transparent;
		bc = SystemColors.Control;
		tabs = new PointF[4];
		bs = new byte[4];
		for(int i=0; i<4; i++) {
			tabs[i] = new PointF();
			bs[i] = (byte) PathPointType.Line;
		}
		bs[0] |= (byte) PathPointType.Start;
		rect = new PointF[6];
		bsA = new byte[6];
		for(int i=0; i<6; i++) {
			rect[i] = new PointF();
			bsA[i] = (byte) PathPointType.Line;
		}
		bsA[0] |= (byte) PathPointType.Start;
		ResizeRedraw = true;
		DoubleBuffered = true;
	}

	/// <summary>
	/// Clicks above the bottom 20 px are ignored. With lens {60, 80}, the running edges are 63 and
	/// 143, so a click at x = 100 selects tab 1; clicks past the last edge select nothing.
	/// </summary>
	protected override void OnMouseClick(MouseEventArgs e) {
		if (e.Y<Height-20) return;
		int x = e.X, s = 3;
		for (int i = 0; i < lens.Length; i++) {
			s += lens[i];
			if (x <= s) {
				SelectTab(i);
				return;
				}
			}
	}

	/// <summary>
	/// The first page added becomes selected; clearing updated forces the widths to be measured
	/// again.
	/// </summary>
	protected override void OnControlAdded(ControlEventArgs e) {
		updated = false;
		if (Controls.Count == 1) {
			SelectedPage = Controls[0];
		}
		if (Visible) Invalidate();
	}

	public void SelectTab(int ind) {
		int n = Controls.Count;
		if (n < 1 || ind < 0 || ind >= n) return;
		for (int i = 0; i < n; i++) {
			var p = Controls[i];
			bool pi = i == ind;
			p.Visible = pi;
			if (pi) SelectedPage = p;
		}
		Invalidate();
	}

	protected override void OnPaint(PaintEventArgs e) {
		int nPages = Controls.Count;
		if (!updated) {
			lens = new int[nPages];
			for (int i = 0; i < nPages; i++) {
				Control p = Controls[i];
				string htag = p.Tag == null ? "  NO NAME  " : (string)p.Tag;
				// Each tab width is the label width plus 20, leaving 10 px of padding on each side
				// for the text drawn at offset 10.
				lens[i] = TextRenderer.MeasureText(htag, Font).Width + 20;
			}
			updated = true;
		}//if(!updated) {
		Graphics gr = e.Graphics;
		int x = 3, y = Height - 21, right = 3;
		var points = new PointF[4];
		for (int i = 0; i < nPages; i++) {
			Control p = Controls[i];
			// Each tab is a trapezoid: 3 px wider than its slot at the top and 3 px narrower at
			// the bottom.
			tabs[0].X = x - 3;
			tabs[0].Y = y;
			tabs[1].X = x + 3;
			tabs[1].Y = y + 20;
			x += lens[i];
			tabs[2].X = x - 3;
			tabs[2].Y = y + 20;
			tabs[3].X = x + 3;
			tabs[3].Y = y;
			if (p == SelectedPage) {
				Array.Copy(tabs, points, 4);
				right = x - lens[i];
			} else {
				GraphicsPath gp = new GraphicsPath(tabs, bs);
				gr.FillPath(Brushes.LightGray, gp);
				gr.DrawPath(Pens.DarkGray, gp);
				gp.Dispose();
				string htag = (string)p.Tag;
				gr.DrawString(htag, Font, Brushes.Black, 
														x - lens[i] + 10, y + 4);
			}//if(p == SelectedPage) else
		}//for (int i = 0; i < nPages; i++) {
		// The outline path runs from the selected tab's top-left corner out to the left edge, up
		// to the top and across to the right edge, then back down to the tab's top-right corner.
		// rect[2] keeps its default (0,0), and rect[3].Y keeps 0. The selected tab is filled with
		// bc and merged with this frame.
		rect[0] = points[0];
		rect[1].X = 0;
		rect[1].Y = y;
		rect[3].X = Width - 1;
		rect[4].X = Width - 1;
		rect[4].Y = y;
		rect[5] = points[3];
		var gcp = new GraphicsPath(rect, bsA);
		var gTab = new GraphicsPath(points, bs);
		var br = new SolidBrush(bc);
		gr.FillPath(br, gcp);
		gr.FillPath(br, gTab);
		gr.DrawPath(Pens.DarkGray, gcp);
		gr.DrawPath(Pens.DarkGray, gTab);
		br.Dispose();
		gcp.Dispose();
		gTab.Dispose();
		// With no pages there is no selected page and no tab label.
		if (SelectedPage != null)
			gr.DrawString((string)SelectedPage.Tag, Font, Brushes.Black, right + 10, y + 4);
	}//protected override void OnPaint(PaintEventArgs e)
}//internal class TabPanel : Panel {
}
