using System;
using System.Windows.Forms;

namespace TelnoRia {
	// this class is necessary to hide tabs, when displaying a panel with persons
	internal class CustomTabControl : TabControl {
		private const int TCM_ADJUSTRECT = 0x1328;

		protected override void WndProc(ref Message m) {
			// Answering 1 without base handling leaves no room for the tab strip; tabs still show
			// in the designer.
			if (m.Msg == TCM_ADJUSTRECT)
				if (!DesignMode) {
					m.Result = (IntPtr) 1;
					return;
				}
			base.WndProc(ref m);
		} // WndProc
	} // class CustomTabControl
} // namespace TelnoRia
