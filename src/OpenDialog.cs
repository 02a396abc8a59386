/*
 * Shows a modal dialog that opens a file from a typed path or URL, or through a file browser. The
 * constructor builds the controls and shows the dialog modally, so creating it blocks until it
 * closes. All three buttons share buttonClick, which tells them apart by sender. On success the
 * dialog closes before asking the owner to open the file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;

namespace TelnoRia {
  public class OpenDialog:Form {
    Relatives    rel;
    private TextBox    tfFile;
    private Button     bBrowse;
    private Button     bOk, bCanc;

    public OpenDialog(Relatives r) {
      rel=r;
      InitializeComponent();
      ShowDialog(rel);
    }

    private void InitializeComponent() {
      Icon=Properties.X.RelIcon;
      ShowInTaskbar=false;
      SuspendLayout();
      Text=Properties.X.OpenFile;

      Label lFile=new Label();
      lFile.Text=Properties.X.OpenDlg;
      lFile.AutoSize=true;
      lFile.Anchor=AnchorStyles.Top | AnchorStyles.Left;
      lFile.Location=new Point(10, 10);

      tfFile=new TextBox();
      tfFile.Width=325;
      tfFile.Anchor=AnchorStyles.Left | AnchorStyles.Right;

      bBrowse=new Button();
      bBrowse.Text=Properties.X.Browse_;
      bBrowse.Click +=new EventHandler(buttonClick); 
      int h0=Math.Max(tfFile.Height, bBrowse.Height);

      int y0=lFile.Height+15;
      tfFile.Location=new Point(10, y0);
      y0+=h0+5;

      bCanc=new Button();
      bCanc.Text=Properties.X.Cancel;
      bCanc.Click+=new EventHandler(buttonClick);

      bOk=new Button();
      bOk.Text="    OK    ";      
      bOk.Click+=new EventHandler(buttonClick);

      CenterLayoutPanel p=new CenterLayoutPanel(3);
      p.Height=h0+10;
      p.Width=325;
      p.Anchor=AnchorStyles.Left | AnchorStyles.Right;
      p.Location=new Point(0, y0);

      ClientSize=new Size(350, y0+h0+10);
      p.Controls.Add(bBrowse); 
      p.Controls.Add(bOk); 
      p.Controls.Add(bCanc); 

      Controls.Add(p);
      Controls.Add(tfFile);
      Controls.Add(lFile);
      AutoScaleMode=AutoScaleMode.Font;
      MaximizeBox=false;
      MinimizeBox=false;
      MinimumSize=Size;
      MaximumSize=new Size(1200, Size.Height);
      ResumeLayout();
      StartPosition=FormStartPosition.CenterParent;
    }

    protected override void OnShown(EventArgs e) {
      tfFile.Focus();
    }   
    //--------------------------------------- Buttons
    private void buttonClick(object sender, EventArgs e) {
      if (sender==bBrowse) {        
        OpenFileDialog rf=new OpenFileDialog();
        rf.Title=Properties.X.OpenFile;
        rf.Filter="Relatives file|*.rel";
        // The browser starts in the owner's last directory only when that directory is a local
        // path and not a URL.
        if (rel.fileDir!=null && !U.IS_URL(rel.fileDir))
          rf.InitialDirectory=rel.fileDir;
        if (rf.ShowDialog()==DialogResult.OK) {
          Close();
          rel.openFile(rf.FileName, null, null);
        }
      } else if (sender==bOk) {
        string path=tfFile.Text.Trim();
        if (path.Length==0) return;
        FileInfo fileCopy=null;
        // A URL is parsed, then taken from the loader cache if present or downloaded. The local
        // copy's full path is passed along with the typed URL to openFile. A failed load returns
        // without closing the dialog.
        if (U.IS_URL(path)) {
          Uri url=null;
          try {
            url=new Uri(path);
          } catch {
						MessageBox.Show(rel, Properties.X.UriWrong, Properties.X.Error);
            return;
          }
          if (FileLoader.cash!=null && FileLoader.cash.ContainsKey(url))
            fileCopy=FileLoader.cash[url];
          else 
            fileCopy=(new FileLoader(rel)).load(url);
          if (fileCopy==null) return;
        } else if (!File.Exists (path)) {
          MessageBox.Show(rel, string.Format(Properties.X.FileNotFound, path), Properties.X.Error);
          return;
        }
        Close();
        rel.openFile(path, fileCopy==null?null:fileCopy.FullName, null);
      } else if (sender==bCanc)
        Close();
    }
  }
}
