// Stand-in for the Easy Save 2 web script (server side): a small HTTP server on 127.0.0.1 that keeps ES2 data per file name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace ES2StandIn
{
	/// <summary>
	/// Answers POST (or GET) requests to any path with the query parameters mode, webfilename and
	/// webtag, the way ES2Web sends them:
	///   mode=upload   the request body is ES2 data (ES2Writer.stream.ReadAllBytes()); its tagged
	///                 values are kept under webfilename, replacing values with the same tags.
	///   mode=download answers the ES2 data kept under webfilename, only webtag's value when a tag
	///                 is given; 404 when there is none.
	///   mode=delete   removes webtag's value from webfilename, or the whole file when webtag is
	///                 empty; 404 when there is nothing to delete.
	/// Anything else is 400. Data lives in memory for the server's lifetime.
	/// </summary>
	public class ES2WebServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly Dictionary<string, List<ES2Entry>> files = new Dictionary<string, List<ES2Entry>>();

		public readonly int port;

		/// <summary>
		/// The web script address to give an ES2 web action, e.g. "http://127.0.0.1:8765/ES2.php".
		/// </summary>
		public string Url { get { return "http://127.0.0.1:" + port + "/ES2.php"; } }

		public ES2WebServer(int port)
		{
			this.port = port;
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		/// <summary>
		/// Starts listening and answering in the background; returns at once.
		/// </summary>
		public ES2WebServer Start()
		{
			listener.Start();
			Task.Run(Serve);
			return this;
		}

		public void Stop()
		{
			if (listener.IsListening)
				listener.Stop();
		}

		public void Dispose()
		{
			Stop();
			listener.Close();
		}

		async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return; // stopped
				}
				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					Reply(context.Response, 500, Encoding.UTF8.GetBytes(e.Message));
				}
			}
		}

		void Answer(HttpListenerContext context)
		{
			var query = context.Request.QueryString;
			string mode = query["mode"];
			string file = query["webfilename"];
			string tag = query["webtag"] ?? string.Empty;
			if (string.IsNullOrEmpty(file))
			{
				Reply(context.Response, 400, Text("webfilename missing"));
				return;
			}
			lock (files)
			{
				List<ES2Entry> entries;
				bool found = files.TryGetValue(file, out entries);
				switch (mode)
				{
					case "upload":
						byte[] body;
						using (var ms = new MemoryStream())
						{
							context.Request.InputStream.CopyTo(ms);
							body = ms.ToArray();
						}
						files[file] = ES2File.Merge(found ? entries : new List<ES2Entry>(), ES2File.Parse(body));
						Reply(context.Response, 200, Text("ok"));
						return;
					case "download":
						var sent = !found ? null : tag.Length == 0 ? entries : entries.FindAll(e => e.tag == tag);
						if (sent == null || sent.Count == 0)
							Reply(context.Response, 404, Text("nothing saved under " + file + (tag.Length == 0 ? "" : "?tag=" + tag)));
						else
							Reply(context.Response, 200, ES2File.Build(sent));
						return;
					case "delete":
						if (found && tag.Length == 0)
						{
							files.Remove(file);
							Reply(context.Response, 200, Text("ok"));
						}
						else if (found && entries.RemoveAll(e => e.tag == tag) > 0)
							Reply(context.Response, 200, Text("ok"));
						else
							Reply(context.Response, 404, Text("nothing saved under " + file + (tag.Length == 0 ? "" : "?tag=" + tag)));
						return;
					default:
						Reply(context.Response, 400, Text("unknown mode " + mode));
						return;
				}
			}
		}

		static byte[] Text(string s)
		{
			return Encoding.UTF8.GetBytes(s);
		}

		static void Reply(HttpListenerResponse response, int status, byte[] body)
		{
			response.StatusCode = status;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}
	}
}
