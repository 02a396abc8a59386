/*
 * Downloads a URL into a temporary file while a modal progress dialog is shown, and caches the
 * result per URL for all loaders. load starts run on a worker thread and then blocks in ShowDialog
 * until the worker or the user closes the dialog; the two threads share the instance fields url,
 * file and progress. A cancelled or failed download returns null and is not cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using TelnoRia.Properties;
using Resources = TelnoRia.Properties.X;

namespace TelnoRia
{
    class FileLoader
    {
        /// <summary>
        /// Shared by all instances and created by the first one; a URL found here is returned
        /// without downloading it again.
        /// </summary>
        internal static Dictionary<Uri, FileInfo> cash;
        internal Relatives rel;
        internal FileInfo file;
        internal Progress progress;
        internal Uri url;

        internal FileLoader (Relatives r)
        {
            rel = r;
            if (cash == null)
                cash = new Dictionary<Uri, FileInfo>();
        }

        void run ()
        {
            Stream inp = null;
            BinaryWriter o = null;
            // Calls onto the progress dialog from this thread need its handle, which ShowDialog
            // on the UI thread may not have created yet.
            while (!progress.IsHandleCreated)
                Thread.Sleep(10);
            try {
                WebRequest req = WebRequest.Create(url);
                req.Timeout = 15000;
                WebResponse resp = req.GetResponse();
                // ContentLength is -1 when the server sends no length, and in that case the
                // unknown-length text is shown.
                int len = (int)resp.ContentLength;
                U.CALL_SAFE(progress, delegate {
                    progress.reset(string.Format(Resources.LoadNetFile, (len>0) ?
                            string.Format(Resources.Nbytes, len) : Resources.UnknLen), len);
                });
                inp = resp.GetResponseStream();
                // GetTempFileName creates an empty file, which is why the file is opened with
                // FileMode.Open.
                string f = Path.GetTempFileName();
                file = new FileInfo(f); // deleted below if the download fails
                o = new BinaryWriter(new FileStream(f, FileMode.Open, FileAccess.Write));
                byte[] buf = new byte[2048];
                int n = inp.Read(buf, 0, 2048);
                while (n > 0) {
                    o.Write(buf, 0, n);
                    // When tick returns true the copy stops early, leaving a partial file.
                    if (U.CALL_SAFE(progress, delegate { return progress.tick(n); }))
                        break;
                    n = inp.Read(buf, 0, 2048);
                }
                o.Dispose(); o = null;
                file = new FileInfo(f);
                file.Attributes = FileAttributes.Temporary;
            } catch (Exception ex) {
                if (o != null) o.Dispose();
                U.CALL_SAFE(progress, delegate { progress.Close(); });
                // The error message is shown on the main window's thread.
                U.CALL_SAFE((Control)rel, delegate { rel.showMess(string.Format(Resources.ErrLoadNetFile, ex.Message),
                    Resources.Error, MessageBoxButtons.OK); });
                if (file != null) {
                    file.Delete();
                    file = null;
                }
            } finally {
                if (o != null) o.Dispose();
                if (inp != null) inp.Dispose();
                // The dialog is closed here only when needEnd reports it, on both the success and
                // the failure path.
                if (U.CALL_SAFE(progress, delegate { return progress.needEnd(); }))
                    U.CALL_SAFE(progress, delegate { progress.Close(); });
            }
        }

        internal FileInfo load (Uri ur)
        {
            if (cash.ContainsKey(ur))
                return cash[ur];
            url = ur;
            file = null;
            progress = new Progress(rel);
            rel.tc.Cursor = Cursors.WaitCursor;
            new Thread(run).Start();
            // Blocks here on the UI thread until the dialog closes.
            progress.ShowDialog();
            rel.tc.Cursor = Cursors.Default;
            // A cancelled download returns null and is not cached; its partial file is deleted.
            if (progress.stop) {
                if (file != null) file.Delete();
                return null;
            }
            // A failed download leaves file null, so null is returned and nothing is cached.
            if (file != null)
                cash.Add(ur, file);
            return file;
        }
    }
}
