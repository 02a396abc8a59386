/*
 * Wraps a given TextBox in a panel between "(" and ")" labels. Adding it to Controls makes the
 * panel its parent, and the panel's size is the three widths and the taller height.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace TelnoRia {

//Tbox with left and right parentheses
internal class TFinPars : Panel {
	 
	internal TFinPars(TextBox tf) {
		var lb_op = new Label();
		lb_op.Text = "(";
		lb_op.TextAlign = ContentAlignment.MiddleRight;
		lb_op.Size = lb_op.PreferredSize;
		var lb_cl = new Label();
		lb_cl.Text = ")";
		lb_cl.TextAlign = ContentAlignment.MiddleLeft;
		lb_cl.Size = lb_cl.PreferredSize;
		Size = new Size(lb_op.Width + tf.Width + lb_cl.Width, Math.Max(lb_op.Height,tf.Height));
		// The labels are shifted 2 px down, which lines their text up with the box's text.
		lb_op.Location = new Point(0,2);
		tf.Location = new Point(lb_op.Width, 0);
		lb_cl.Location = new Point(lb_op.Width + tf.Width, 2);
		Controls.Add(lb_op);
		Controls.Add(tf);
		Controls.Add(lb_cl);
	}	//internal TFinPars(TextBox tf) {
}	//internal class TFinPars : Panel {
}
