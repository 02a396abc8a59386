using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TelnoRia.Properties;

namespace TelnoRia {
	/// <summary>
	/// Window with the info of one record: its HTML (recAsHtml) on the text page and the images of
	/// all its links on the photo page.
	/// </summary>
	class InfoFrame : Form {
		internal Relatives rel;
		internal CheckBox cbOnTop;
		internal bool updated;
		internal WebBrowser wb;
		internal PhotoFrame pf;
		internal Record rec;
		string[][] links;

		internal InfoFrame(Relatives rel) {
			// rel first: the PhotoFrame constructor reads it.
			this.rel = rel;
			Owner = rel;
			Icon = X.RelIcon;
			ShowInTaskbar = false;
			Text = X.Info;
			SuspendLayout();
			TabPanel tp = new TabPanel();
			tp.Dock = DockStyle.Fill;
			wb = new WebBrowser();
			wb.Dock = DockStyle.Fill;
			wb.Tag = X.Text;
			tp.Controls.Add(wb);
			pf = new PhotoFrame(this);
			pf.Tag = X.Photo;
			tp.Controls.Add(pf);
			tp.SelectTab(0);
			cbOnTop = new CheckBox();
			cbOnTop.Text = X.AlwsOnTop;
			cbOnTop.Checked = true;
			cbOnTop.Dock = DockStyle.Bottom;
			Controls.Add(tp);
			Controls.Add(cbOnTop);
			ClientSize = new Size(420, 480);
			ResumeLayout();
			cbOnTop.CheckedChanged += (s, e) => {
				Owner = cbOnTop.Checked ? this.rel : null;
				if (Owner == null) RecreateHandle(); // Mono hides a shown window whose Owner is cleared
			};
			// The images load only when the photo page is shown.
			pf.VisibleChanged += (s, e) => { if (pf.Visible && !pf.updated) pf.show(links); };
			// A link "#id" goes to that record.
			wb.Navigating += (s, e) => {
				Record r = this.rel.find(e.Url.Fragment.TrimStart('#'));
				if (r == null) return;
				e.Cancel = true;
				show(this.rel, r);
			};
		}

		// Shows the record, rebuilding the page unless it already shows it unchanged.
		internal void show(Relatives rel, Record r) {
			this.rel = rel;
			if (r != rec || !updated) {
				rec = r;
				update();
			}
			U.showUp(this);
		}

		// Rebuilds the pages from the tree; the record is looked up again by id, as undo replaces it.
		internal void update() {
			rec = rec is Header ? rel.head : rel.find(rec.id);
			if (rec == null) { // removed from the tree
				Visible = false;
				return;
			}
			StringBuilder sb = new StringBuilder(1024);
			sb.Append("<html><head><style>body, p, table {font-family: Helvetica, Arial, sans-serif; font-size: 11pt}\r\ntable {margin-top: -2pt}</style></head>\r\n<body bgcolor=\"#FFFFCC\">\r\n");
			rel.recAsHtml(sb, rec, false, false, null, rel.head.getVals("_MDIR"));
			sb.Append("</body></html>");
			wb.DocumentText = sb.ToString();
			List<string[]> list = new List<string[]>();
			rec.getLinks(rel.records, list);
			links = list.Count == 0 ? null : list.ToArray();
			pf.updated = false;
			if (pf.Visible) pf.show(links);
			updated = true;
		}

		// Closing only hides the window for reuse.
		protected override void OnFormClosing(FormClosingEventArgs e) {
			Visible = false;
			e.Cancel = e.CloseReason == CloseReason.UserClosing;
		}
	}
}
