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
	/// Fetches on a background task with HttpClient (file:// read from disk). Loopback hosts are fetched as given;
	/// another host name is looked up in EngineHost.hostMap ("www.google.com" -> "127.0.0.1:8123") and the request
	/// goes to that address instead (same path and query, http); an unmapped host fails at once with error
	/// "Cannot resolve destination host" and sends nothing. An HTTP status of 400 or more sets error ("404 Not Found")
	/// and keeps the body. So that runs repeat, a request becomes done at the start of the next frame: the frame
	/// waits for it (at most 60 s of real time, then error "Request timeout"). Until then isDone is false, progress
	/// and bytesDownloaded 0. A coroutine that yields a WWW waits until isDone.
	/// </summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = true });
		static readonly List<WWW> inFlight = new List<WWW>();

		readonly string m_url;
		readonly Task m_task;
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		bool m_isDone;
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
				using (HttpResponseMessage resp = await client.SendAsync(req, cancel.Token))
				{
					Dictionary<string, string> hs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["STATUS"] = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase };
					foreach (var h in resp.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (var h in resp.Content.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					m_headers = hs;
					m_bytes = await resp.Content.ReadAsByteArrayAsync(cancel.Token);
					if ((int)resp.StatusCode >= 400) m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				m_bytes = new byte[0];
				m_error = e is HttpRequestException && e.InnerException != null ? e.InnerException.Message : e.Message;
			}
		}

		/// <summary>Called by the frame loop: requests started before this frame become done.</summary>
		internal static void Settle()
		{
			foreach (WWW w in inFlight.ToArray())
			{
				if (!w.m_task.Wait(TimeSpan.FromSeconds(60))) { w.cancel.Cancel(); w.m_bytes = new byte[0]; w.m_error = "Request timeout"; }
				w.m_isDone = true;
				inFlight.Remove(w);
			}
		}

		public string url { get { return m_url; } }
		public bool isDone { get { return m_isDone; } }
		public override bool keepWaiting { get { return !m_isDone; } }
		public float progress { get { return m_isDone ? 1f : 0f; } }
		public int bytesDownloaded { get { return m_isDone ? m_bytes.Length : 0; } }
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
