using System;
using System.IO;
using System.Net;
using System.Threading;

// A web server on this machine (127.0.0.1) for the places the game downloads from: the book server's files
// (GET /books/<id>/manifest.txt and /books/<id>/<manifest>.flat, from a folder) and the connectivity probe's
// page (GET /). The engine stand-in's hostMap sends the probe's host here.
public sealed class BookServer : IDisposable
{
	/// <summary>
	/// One listener per attempted port; a listener that failed to start is closed and replaced, not
	/// reused.
	/// </summary>
	readonly HttpListener listener;
	readonly string booksFolder;
	public readonly int port;

	public BookServer(string booksFolder)
	{
		this.booksFolder = Path.GetFullPath(booksFolder);
		// Tries ports 18470 to 18570 in turn. The filter stops matching at 18570, so a failure on
		// that last port escapes the constructor.
		for (port = 18470; ; port++)
		{
			listener = new HttpListener();
			try
			{
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				listener.Start();
				break;
			}
			catch (HttpListenerException) when (port < 18570) { listener.Close(); }
		}
		// A background thread, so a request still being served never keeps the process alive.
		new Thread(Serve) { IsBackground = true }.Start();
	}

	public string address { get { return "127.0.0.1:" + port; } }
	public string bookURL { get { return "http://" + address + "/books/"; } }

	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); } catch (Exception) { return; }
			string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
			// Any path outside /books/ (the connectivity probe's GET /) is answered 200 with "ok".
			byte[] body = System.Text.Encoding.UTF8.GetBytes("ok");
			try
			{
				if (path.StartsWith("/books/"))
				{
					// The full path resolves any ".." in the request.
					string file = Path.GetFullPath(Path.Combine(booksFolder, path.Substring("/books/".Length)));
					// A file that resolves outside the books folder, or does not exist, gets a 404
					// with no body.
					body = file.StartsWith(booksFolder) && File.Exists(file) ? File.ReadAllBytes(file) : null;
				}
				context.Response.StatusCode = body == null ? 404 : 200;
				if (body != null) context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
			catch (Exception) { context.Response.Abort(); }   // the client gone or the file locked: this request ends, the server goes on
		}
	}

	public void Dispose() { listener.Close(); }
}
