/*
 * Shows a set of linked pictures as thumbnails in a large-icon list, with a small spinner in its
 * corner that sets the thumbnail size. show takes link rows and keeps only those whose extension
 * is registered. It resolves each one to an image from an absolute path, a download, or a search
 * of the tree's file folder, its alternative folders and the system folders, and draws a
 * placeholder when nothing loads. Downloads run on their own threads and write to a temp file.
 * They hand back to the UI thread through CALL_SAFE, where setThumb swaps out the loading
 * placeholder and records the URL in the shared netImages map. Changing the spinner rebuilds
 * everything at the new size, and double-clicking an item opens its resolved file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using TelnoRia.Properties;


namespace TelnoRia
{
    class PhotoFrame : ListView
    {
        
        internal Relatives rel;
        /// <summary>
        /// Holds one D×D thumbnail per shown link, keyed by the link's path or URL (link[2]), which
        /// is also each item's ImageKey.
        /// </summary>
        internal ImageList imgCash;

        NumericUpDown chScale;
        /// <summary>
        /// Thumbnail side in pixels; every thumbnail and both placeholders are drawn at this size,
        /// so they must be redrawn whenever it changes.
        /// </summary>
        int   D = 100;

        /// <summary>
        /// Maps a downloaded URL to its temp file so later calls to show reuse the file instead of
        /// downloading again; it is static, yet each new PhotoFrame replaces it with an empty map.
        /// </summary>
        internal static Dictionary<string, string> netImages;
        
        /// <summary>
        /// Set to true at the end of every show call, including one with null links; nothing here
        /// clears it.
        /// </summary>
        internal  bool  updated;

        Image  imgNotFound, imgLoading;

        internal PhotoFrame(InfoFrame ifr)
        {
            rel = ifr.rel;
            
            // The spinner sits as a 50-pixel-wide child in the list's top-left corner and offers
            // sizes 50 to 250 in steps of 50, starting at D.
            chScale = new NumericUpDown();
            chScale.Minimum = 50;
            chScale.Value = D;
            chScale.Maximum = 250;
            chScale.Increment = 50;
            chScale.SetBounds(0, 0, 50, chScale.PreferredHeight);
            Controls.Add(chScale);

            View = View.LargeIcon;
            
            MultiSelect = false;
            imgCash = new ImageList();
            imgCash.ColorDepth = ColorDepth.Depth16Bit;
            LargeImageList = imgCash;
            LargeImageList.ImageSize = new Size(D, D);

            Dock = DockStyle.Fill;

            // Placeholders are built after ImageSize is set and from D, so they match the
            // thumbnail size.
            imgNotFound = makeImage(X.ImageNotFound);
            imgLoading = makeImage(X.LoadingImg);
            
            chScale.ValueChanged += chScale_ValueChanged;
            netImages = new Dictionary<string, string>();
            ShowItemToolTips = true;
        }

        /// <summary>
        /// Tag holds a resolved file path only when show or setThumb found an image with a
        /// registered extension, so Process.Start opens it with the program associated with that
        /// extension.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            ListViewItem  item = GetItemAt(e.X, e.Y);
            // GetItemAt returns null when the click lands on empty space.
            if( item != null && item.Tag != null)
                Process.Start( (string) item.Tag);
        }

        void chScale_ValueChanged(object sender, EventArgs e)
        {
            // The spinner is disabled while the whole list and cache are rebuilt, then enabled
            // again.
            chScale.Enabled = false;
            
            D = (int) chScale.Value;
            imgCash.ImageSize = new Size(D, D);

            // Both placeholders were drawn at the old D and must be redrawn; show then reloads
            // every link from the stored _links, and network links already in netImages are reread
            // from their temp files rather than downloaded again.
            imgNotFound = makeImage(X.ImageNotFound);
            imgLoading = makeImage(X.LoadingImg);            
                                 
            show(_links);         

            chScale.Enabled = true;
        }

        /// <summary>
        /// Last links passed to show, kept so a size change can rebuild the same list.
        /// </summary>
        string[][]  _links;

        /// <summary>
        /// Each link row is read as [0] extension, [1] item text, [2] path or URL that also serves
        /// as the image key, [3] tooltip. Items and images are cleared first so keys from a
        /// previous call never linger.
        /// </summary>
        internal void   show(string[][] links)
        {          
            Items.Clear();
            imgCash.Images.Clear();
            _links = links;       
           
            if (links != null)
            {
                foreach (string[] link in links)
                {
                    // Rows whose lower-cased extension is not in REG_EXT get no item at all.
                    if (!U.REG_EXT.Contains(link[0].ToLower()))
                        continue;                   

                    int  pt = U.PATH_TYPE(link[2]);                   
                    bool  succes = false;
                    string filepath = null;
                 
                    switch (pt)
                    {                        
                        case 0:   // чистый файл - абсолютный путь
                        case 2:   // именованный файл с абсолютным путем - будет изменено название папки или диска
                            try
                            {
                                // The second argument asks for the image's embedded colour
                                // management; any load failure is swallowed and falls through to
                                // the not-found placeholder.
                                Image img = Image.FromFile(link[2], true);
                                img = resize(img);
                                imgCash.Images.Add(link[2], img);
                                filepath = link[2];
                                succes = true;                              
                            }
                            catch { }
                            break;

                        case 1:  // сетевая ссылка

                            if (netImages.ContainsKey(link[2]))
                            {
                                filepath = netImages[link[2]];     
                                
                                // A cached temp file that has since gone missing or become
                                // unreadable shows as not found.
                                try
                                {
                                    Image img = Image.FromFile(filepath, true);
                                    img = resize(img);
                                    imgCash.Images.Add(link[2], img);      
                                    succes = true;
                                }
                                catch { }
                            }
                            else
                            {
                                // The loading placeholder stays under this key until the download
                                // thread calls setThumb or setThumbNotFound, which replace it
                                // under the same key.
                                imgCash.Images.Add(link[2], imgLoading);
                                new Thread(() => load(link[2], link[0])).Start();
                            }
                            break;

                        case 3: // именованный файл при отсутствии пути или необходимо найти другой путь с тем же названием                    

                            // The file name is first tried directly under the tree's file folder;
                            // a successful load breaks out of the switch here, skipping the other
                            // searches, and filepath keeps the path that worked.
                            filepath = rel.fileDir + @"\" + link[2];

                            if ( File.Exists(filepath))
                            {
                                try
                                {
                                    Image img = Image.FromFile(filepath, true);
                                    img = resize(img);
                                    imgCash.Images.Add(link[2], img);
                                    succes = true;
                                    break;
                                }
                                catch { }
                            }

                            // Alternative folders are tried in order under the file folder; the
                            // first that loads wins, and a folder whose file exists but fails to
                            // load moves on to the next.
                            string[] mdir = rel.head.getVals("_MDIR"); // поиск среди альтернативных папок         
                            if (mdir != null)
                            {
                                foreach (string dir in mdir)
                                {
                                    filepath = rel.fileDir + @"\" + dir + @"\" + link[2];
                                    if (File.Exists(filepath))
                                    {
                                        try
                                        {
                                            Image img = Image.FromFile(filepath, true);
                                            img = resize(img);
                                            imgCash.Images.Add(link[2], img);
                                            succes = true;
                                            break;
                                        }
                                        catch { continue; }
                                    }
                                }
                            }

                            if (!succes)   // поиск в системных папках
                            {
                                // Only reached when neither the file folder nor the alternative
                                // folders gave an image.
                                filepath = U.FIND_IN_SYSTEM_FOLDERS(link[2]);
                                if (filepath != null)
                                {
                                    try
                                    {
                                        Image img = Image.FromFile(filepath, true);
                                        img = resize(img);
                                        imgCash.Images.Add(link[2], img);
                                        succes = true;                                        
                                    }
                                    catch { }
                                }
                            }
                            break;
                    }

                    // Every kept link ends up with exactly one image under its key, so each item
                    // has a picture even when loading failed.
                    if (!succes)
                        imgCash.Images.Add(link[2], imgNotFound);
                    ListViewItem itm = new ListViewItem(link[1], link[2]);
                    itm.ToolTipText = link[3];
                    // For a network link still downloading succes stays false here, so the Tag
                    // is set later by setThumb after the download finishes.
                    itm.Tag = succes && hasImageExtension(filepath) ? filepath : null;

                    Items.Add(itm);
                }
            }

            updated = true;
        }

        /// <summary>
        /// Accepts the extension with or without its dot: for "a.PNG" it is lower-cased to ".png"
        /// and checked as both "png" and ".png". A bare "." or no extension returns false.
        /// </summary>
        bool hasImageExtension(string path)
        {
            string ext = Path.GetExtension(path);
            if (string.IsNullOrEmpty(ext) || ext.Length < 2)
                return false;
            ext = ext.ToLower();
            return U.REG_EXT.Contains(ext.Substring(1)) || U.REG_EXT.Contains(ext);
        }

        /// <summary>
        /// Runs on the UI thread after a failed download and puts the not-found placeholder under
        /// the URL's key in place of the loading one.
        /// </summary>
        void setThumbNotFound(string file)
        {
            imgCash.Images.RemoveByKey(file);
            int index = imgCash.Images.IndexOfKey(file);
            if (index >= 0)
                imgCash.Images.RemoveAt(index);
            imgCash.Images.Add(file, imgNotFound);
        }

        /// <summary>
        /// Runs on the UI thread via CALL_SAFE. Once the file loads as an image it records the URL
        /// to file mapping, replaces the loading placeholder, and makes the item openable.
        /// </summary>
        void setThumb(string url, string file)
        {
            // The file is loaded before anything changes, so if it is not an image the map, cache
            // and item stay as they were.
            Image img = Image.FromFile(file, true);
             if( !netImages.ContainsKey(url))
                netImages.Add(url, file);
            
            imgCash.Images.RemoveByKey(url);
            int index = imgCash.Images.IndexOfKey(url);
            if (index >= 0)
                imgCash.Images.RemoveAt(index);
            imgCash.Images.Add(url, resize(img));

            // Only the first item whose ImageKey matches the URL gets the Tag.
            foreach (ListViewItem itm in Items)            
                if (itm.ImageKey.Equals(url))
                {
                    itm.Tag = file;
                    break;
                }         
        }

        /// <summary>
        /// Runs on its own thread, so it reaches the controls only through CALL_SAFE; url is both
        /// the address and the image key, and ext names the saved copy.
        /// </summary>
        void load(object url, string ext)
        {
            Stream objStream = null;
            BinaryWriter objBinary = null;
            string tempFile = null;
            try
            {                
                WebRequest objRequest = WebRequest.Create((string) url);
                // Times out after 15000 ms, i.e. 15 seconds; a timeout lands in the catch like any
                // other failure.
                objRequest.Timeout = 15000;
                WebResponse objResponse = objRequest.GetResponse();

                objStream = objResponse.GetResponseStream();
                // GetTempFileName creates an empty file, which is why it is opened with
                // FileMode.Open; the body is copied in 2048-byte chunks until Read returns 0.
                tempFile = Path.GetTempFileName();
                objBinary = new BinaryWriter(new FileStream(tempFile , FileMode.Open, FileAccess.Write));
                byte[] buffer = new byte[2048];
                int byteSize = objStream.Read(buffer, 0 , 2048);                
                while (byteSize > 0)
                {                    
                    objBinary.Write(buffer, 0, byteSize);
                    byteSize =  objStream.Read(buffer, 0, 2048);
                }

                // The writer is closed so the file is no longer held open when it is renamed, and
                // set to null so finally does not close it again.
                objBinary.Dispose();
                objBinary = null;
                // The copy takes the link's picture extension (tmp1A2B.tmp.png), so a double-click
                // opens it with the program for pictures.
                File.Move(tempFile, tempFile + "." + ext);
                // tempFile follows the rename so setThumb receives the new name.
                tempFile += "." + ext;

                U.CALL_SAFE(this, () => setThumb( (string) url, tempFile ));
            }
            catch
            {
                U.CALL_SAFE(this, () => setThumbNotFound((string)url));
                // On failure the temp file is deleted; if the rename had not happened yet,
                // tempFile still names the original temp file.
                if (tempFile != null)
                {
                  if (objBinary != null)
                        objBinary.Dispose();
                    File.Delete(tempFile);
                }
            }
            finally
            {
                if (objBinary != null)
                    objBinary.Dispose();
                if (objStream != null)
                    objStream.Dispose();                
            }          
        }
          
          
        /// <summary>
        /// Draws a D×D placeholder through GDI with U.pFONT: a rectangle over the whole bitmap and
        /// the text centred horizontally at D/2, placed 7 pixels above the middle, e.g. at (50, 43)
        /// for D = 100.
        /// </summary>
        Image makeImage(string text)
        {
            Bitmap bmp = new Bitmap(D, D);
            Graphics g = Graphics.FromImage(bmp);
            IntPtr hd = g.GetHdc();
            U.SelectObject(hd, U.pFONT);
            U.SelectObject(hd, U.GetStockObject(19));
            U.SetTextAlign(hd, (uint) U.TextAlignMask.TA_CENTER);
            U.Rectangle(hd, 0, 0, D, D);
            U.TextOut(hd, D/2, (D/2)-7, text, text.Length);
            g.ReleaseHdc();
            g.Dispose();
            return bmp;
        }

        /// <summary>
        /// Scales the image so its longer side equals D and centres it along the shorter side on a
        /// D×D bitmap: 400×200 at D = 100 gives k = 0.25 and a 100×50 drawing at left 0, top 25;
        /// 200×400 gives 50×100 at left 25, top 0.
        /// </summary>
        Image resize(Image image)
        {

            Bitmap bmp = new Bitmap(D, D);            
            Graphics graph = Graphics.FromImage(bmp);

            float k = image.Width > image.Height ? (float) D / image.Width : (float) D / image.Height;
            float width = image.Width * k;
            float height = image.Height * k;
            float left = width< height ? (D - width) / 2 : 0;
            float top = width < height ? 0 : (D - height) / 2;            
            
            graph.DrawImage(image, left, top , width , height );
            graph.Dispose();
            return  bmp;
        }
    }
}
