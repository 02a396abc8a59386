using System;
using System.Drawing;
using System.Windows.Forms;
using TelnoRia.Properties;

namespace TelnoRia
{
	// dialog to delete or add a child reference to a family
	internal class ChildEdit : Form
	{
		internal ComboBox chCs;
		internal Button bOk;
		internal Button bCanc;
		internal bool ok; // true if btnOk was pushed

		internal ChildEdit()
		{
			Icon = X.RelIcon;
			ShowInTaskbar = false;
			SuspendLayout();
			Text = X.ChsChild;

			int fw = 300; // with be reduced or will be decisive
			bOk = new Button();
			bOk.Text = X.OK;
			bOk.AutoSize = true;
			bOk.Anchor = AnchorStyles.Right;
			bOk.Click += new EventHandler(btn_Click);

			bCanc = new Button();
			bCanc.Text = X.Cancel;
			bCanc.AutoSize = true;
			bCanc.Anchor = AnchorStyles.Right;
			// Both buttons get the wider preferred width so they line up.
			bCanc.Width = bOk.Width = Math.Max (bOk.PreferredSize.Width,
				bCanc.PreferredSize.Width);
			bCanc.Click += new EventHandler(btn_Click);

			// the combo box for child person to link
			chCs = new ComboBox {DropDownStyle = ComboBoxStyle.DropDownList,
				Anchor = AnchorStyles.Left | AnchorStyles.Right, Width = fw-10};

			// placing controls
			chCs.Location = new Point (5, 5);
			// OK and Cancel sit side by side at the right edge, one row below the combo box.
			bOk.Location = new Point(fw - bOk.Width * 2 - 10, bOk.Height + 10);
			bCanc.Location = new Point(fw - bOk.Width - 5, bOk.Height + 10);

			ClientSize = new Size(fw, bCanc.Height*2 + 15);

			Controls.Add(chCs);
			Controls.Add(bOk);
			Controls.Add(bCanc);

			// The first size is the minimum; only the width can grow, up to 1200.
			MinimumSize = Size;
			MaximumSize = new Size(1200, Size.Height);
			StartPosition = FormStartPosition.CenterParent;
		    ResumeLayout();
		} // ctor


		private void btn_Click(object btn, EventArgs e)
		{
			// Closing a modal form keeps it alive, so the caller can still read ok and
			// chCs.
			ok = (btn == bOk);
			Close();
		} // btn_Click
	} // class ChildEdit
} // namespace TelnoRia
