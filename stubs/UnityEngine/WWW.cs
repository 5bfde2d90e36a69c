// Stand-in for the Unity engine (UnityEngine.WWW): real fetches, but only to this machine (loopback, file://, EngineHost.hostMap). Not the real engine; see README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Fetches on a background task with HttpClient (file:// read from disk), as Unity's WWW downloads while the frames
	/// go on. Loopback hosts are fetched as given; another host name is looked up in EngineHost.hostMap ("www.google.com"
	/// -> "127.0.0.1:8123") and the request goes to that address instead (same path and query, http); an unmapped host
	/// fails at once with error "Cannot resolve destination host" and sends nothing. An HTTP status of 400 or more sets
	/// error ("404 Not Found") and keeps the body. The stand-in sets no time limit: the caller's own timeout decides.
	/// At each frame boundary a request whose whole answer is in becomes done (isDone, error, bytes, text,
	/// responseHeaders); until then bytesDownloaded and progress follow the bytes received so far (progress from
	/// Content-Length, 0 without it). So that game time does not outrun the network, a frame with requests open waits
	/// for them at most one frame time of real time (EngineHost.frameTime, as a frame of Unity's lasts), then goes on.
	/// A coroutine that yields a WWW waits until isDone.
	/// </summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };
		static readonly List<WWW> inFlight = new List<WWW>();

		readonly string m_url;
		readonly Task m_task;
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		bool m_isDone;
		long m_received, m_length; // written by the fetch (bytes so far, Content-Length or 0)
		int m_bytesSoFar; float m_progress; // what the frame boundary last saw
		byte[] m_bytes = new byte[0];
		string m_error;
		Dictionary<string, string> m_headers = new Dictionary<string, string>();

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_url = url;
			if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri)) { m_error = "<url> malformed"; m_isDone = true; return; }
			Uri target = uri.IsFile ? uri : EngineHost.Route(uri);
			if (target == null) { m_error = "Cannot resolve destination host"; m_isDone = true; return; }
			m_task = Task.Run(() => Fetch(target, postData, headers));
			inFlight.Add(this);
		}

		async Task Fetch(Uri target, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (target.IsFile) { m_bytes = await File.ReadAllBytesAsync(target.LocalPath, cancel.Token); return; }
				HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
				if (postData != null) req.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (KeyValuePair<string, string> h in headers)
						if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null) req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using (HttpResponseMessage resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
				{
					Dictionary<string, string> hs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["STATUS"] = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase };
					foreach (var h in resp.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (var h in resp.Content.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					m_headers = hs;
					Interlocked.Exchange(ref m_length, resp.Content.Headers.ContentLength ?? 0);
					MemoryStream body = new MemoryStream();
					using (Stream stream = await resp.Content.ReadAsStreamAsync(cancel.Token))
					{
						byte[] buffer = new byte[16384];
						for (int n; (n = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0; Interlocked.Add(ref m_received, n)) body.Write(buffer, 0, n);
					}
					m_bytes = body.ToArray();
					if ((int)resp.StatusCode >= 400) m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				m_bytes = new byte[0];
				m_error = e is HttpRequestException && e.InnerException != null ? e.InnerException.Message : e.Message;
			}
		}

		/// <summary>Called by the frame loop: requests whose answer is in become done; the others show the bytes so far.</summary>
		internal static void Settle()
		{
			if (inFlight.Exists(w => !w.m_task.IsCompleted)) Task.WaitAll(inFlight.ConvertAll(w => w.m_task).ToArray(), TimeSpan.FromSeconds(EngineHost.frameTime));
			foreach (WWW w in inFlight.ToArray())
			{
				if (w.m_task.IsCompleted) { w.m_isDone = true; inFlight.Remove(w); continue; }
				long received = Interlocked.Read(ref w.m_received), length = Interlocked.Read(ref w.m_length);
				w.m_bytesSoFar = (int)received;
				w.m_progress = length > 0 ? Math.Min(1f, received / (float)length) : 0f;
			}
		}

		/// <summary>Called by EngineHost.Reset: requests not yet done are cancelled and forgotten.</summary>
		internal static void CancelAll()
		{
			foreach (WWW w in inFlight) w.cancel.Cancel();
			inFlight.Clear();
		}

		public string url { get { return m_url; } }
		public bool isDone { get { return m_isDone; } }
		public override bool keepWaiting { get { return !m_isDone; } }
		public float progress { get { return m_isDone ? 1f : m_progress; } }
		public int bytesDownloaded { get { return m_isDone ? m_bytes.Length : m_bytesSoFar; } }
		public string error { get { return m_isDone ? m_error : null; } }
		public byte[] bytes { get { return m_isDone ? m_bytes : new byte[0]; } }
		public string text
		{
			get
			{
				if (!m_isDone) return "";
				bool bom = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF;
				return bom ? Encoding.UTF8.GetString(m_bytes, 3, m_bytes.Length - 3) : Encoding.UTF8.GetString(m_bytes);
			}
		}
		public Dictionary<string, string> responseHeaders { get { return m_isDone ? m_headers : new Dictionary<string, string>(); } }
		public Texture2D texture { get { Texture2D t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
		/// <summary>
		/// Spaces become %20 here, and UnEscapeURL leaves '+' as it is. Unity's WWW encodes a space
		/// as '+' and decodes '+' back to a space.
		/// </summary>
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }
		public void Dispose() { cancel.Cancel(); }
	}

	public class WWWForm
	{
		readonly List<string> parts = new List<string>();
		public void AddField(string fieldName, string value) { parts.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", parts)); } }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" }; } }
	}
}
