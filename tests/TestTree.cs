using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;

namespace TelnoRia.Tests {
	// The main window for tests. Relatives' constructor cannot run under the test host: it looks
	// for lang/ beside Application.StartupPath, which is the host's folder, and exits when it is
	// not there. Main() builds the same window from the same parts, in the constructor's order,
	// with the templates of the test output's lang/en.
	static class TestTree {
		internal static string Dir = AppDomain.CurrentDomain.BaseDirectory;

		internal static Relatives Main() {
			U.EXEDIR = Dir + "\\";
			U.LANG = "en";
			RecTemplate.clear();
			Relatives rel = (Relatives) FormatterServices.GetUninitializedObject(typeof(Relatives));
			typeof(Form).GetConstructor(Type.EmptyTypes).Invoke(rel, null);
			rel.version = "3.2.7";
			set(rel, "ch", new Person[256]);
			Relatives.reff = new Dictionary<string, int> { { "SUBN", 1 }, { "FAM", 2 }, { "INDI", 6 },
				{ "NOTE", 8+4+2 }, { "SUBM", 8+4+2+1 }, { "REPO", 8 }, { "SOUR", 8+4+2 } };
			call(rel, "InitializeComponent");
			rel.fams = new Dictionary<string, Family>();
			rel.pers = new Dictionary<string, Person>();
			rel.records = new Dictionary<string, Record>();
			rel.undoredo = new UndoRedo(rel, U.UNDO_LEV);
			Relatives.fillStdTemplsBin(Path.Combine(Dir, "lang", "en"));
			rel.tc = new TreeCanvas(rel);
			rel.tc.SetBounds(0, 24, 800, 600);
			rel.Controls.Add(rel.tc);
			rel.recEdit = new RecEditor(rel);
			rel.persList = new PersonList(rel);
			rel.famList = new FamilyList(rel);
			rel.infoFrame = new InfoFrame(rel);
			return rel;
		}

		internal static object get(object o, string field) {
			return o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		internal static void set(object o, string field, object v) {
			o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, v);
		}

		internal static object call(object o, string method, params object[] args) {
			return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
		}

		// A web server on a free local port that answers every request with page(path) until it
		// is stopped; its one prefix is "http://127.0.0.1:port/".
		internal static HttpListener Serve(Func<string, byte[]> page) {
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint) free.LocalEndpoint).Port;
			free.Stop();
			HttpListener http = new HttpListener();
			http.Prefixes.Add("http://127.0.0.1:" + port + "/");
			http.Start();
			new Thread(() => {
				try {
					while (true) {
						HttpListenerContext c = http.GetContext();
						byte[] b = page(c.Request.Url.AbsolutePath);
						c.Response.ContentLength64 = b.Length;
						c.Response.OutputStream.Write(b, 0, b.Length);
						c.Response.Close();
					}
				} catch (Exception) {} // stopped
			}) { IsBackground = true }.Start();
			return http;
		}
	}
}
