// Stand-in for UnityEngine.WWW, WWWForm and UnityEngine.Networking.UnityWebRequest (+ download handlers): requests run on HttpClient
// in the background; every http(s) URL goes to the origin in env APP_SERVER (default http://127.0.0.1:5080) with the same path and
// query, and file:// URLs read the local file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
	// One request in flight: filled from a worker thread, read by the frame loop once isDone.
	internal class WebTransfer
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true, UseCookies = false });

		public volatile bool isDone;
		public long responseCode;
		public string error;
		public bool networkError;
		public byte[] data = new byte[0];
		public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public long received, expected = -1;
		readonly CancellationTokenSource cancel = new CancellationTokenSource();

		// Dispose of a request aborts it, as in Unity.
		public void Abort() { if (!isDone) cancel.Cancel(); }

		public float progress
		{
			get
			{
				if (isDone) return 1f;
				return expected > 0 ? Math.Min(1f, (float)Interlocked.Read(ref received) / expected) : 0f;
			}
		}

		public static string ServerOrigin()
		{
			string s = Environment.GetEnvironmentVariable("APP_SERVER");
			return (string.IsNullOrEmpty(s) ? "http://127.0.0.1:5080" : s).TrimEnd('/');
		}

		public void Start(string url, string method, byte[] body, IDictionary<string, string> requestHeaders)
		{
			var headersCopy = requestHeaders == null ? null : new Dictionary<string, string>(requestHeaders);
			Task.Run(() => RunAsync(url, method, body, headersCopy));
		}

		async Task RunAsync(string url, string method, byte[] body, IDictionary<string, string> requestHeaders)
		{
			try
			{
				if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) ReadFile(url);
				else await SendAsync(url, method, body, requestHeaders).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				networkError = true;
				error = cancel.IsCancellationRequested ? "Request aborted" : e is HttpRequestException || e is TaskCanceledException ? "Cannot connect to destination host" : e.Message;
			}
			isDone = true;
		}

		void ReadFile(string url)
		{
			string path = url.Substring("file://".Length);
			if (!File.Exists(path)) path = Uri.UnescapeDataString(path);
			if (!File.Exists(path))
			{
				networkError = true;
				error = "Cannot connect to destination host";
				return;
			}
			data = File.ReadAllBytes(path);
			received = expected = data.Length;
			responseCode = 200;
		}

		async Task SendAsync(string url, string method, byte[] body, IDictionary<string, string> requestHeaders)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				networkError = true;
				error = "Malformed URL";
				return;
			}
			var request = new HttpRequestMessage(new HttpMethod(method), ServerOrigin() + uri.PathAndQuery);
			if (body != null) request.Content = new ByteArrayContent(body);
			if (requestHeaders != null)
			{
				foreach (var h in requestHeaders)
				{
					if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
					{
						if (request.Content == null) request.Content = new ByteArrayContent(new byte[0]);
						request.Content.Headers.Remove(h.Key);
						request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
					else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			}
			if (body != null && !request.Content.Headers.Contains("Content-Type"))
				request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");

			using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token).ConfigureAwait(false))
			{
				responseCode = (int)response.StatusCode;
				foreach (var h in response.Headers) headers[h.Key] = string.Join(", ", h.Value);
				foreach (var h in response.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
				expected = response.Content.Headers.ContentLength ?? -1;
				var ms = new MemoryStream();
				using (var stream = await response.Content.ReadAsStreamAsync(cancel.Token).ConfigureAwait(false))
				{
					var buffer = new byte[81920];
					int n;
					while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token).ConfigureAwait(false)) > 0)
					{
						ms.Write(buffer, 0, n);
						Interlocked.Add(ref received, n);
					}
				}
				data = ms.ToArray();
				if (responseCode >= 400) error = responseCode + " " + (response.ReasonPhrase ?? response.StatusCode.ToString());
			}
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
		public override bool isDone { get { return webRequest.isDone; } }
	}

	public class DownloadHandler : IDisposable
	{
		internal WebTransfer transfer;
		public byte[] data { get { return transfer != null && transfer.isDone ? transfer.data : null; } }
		public string text { get { byte[] d = data; return d == null ? null : Encoding.UTF8.GetString(d); } }
		public void Dispose() { }
	}

	public class DownloadHandlerBuffer : DownloadHandler { }

	public class UnityWebRequest : IDisposable
	{
		WebTransfer transfer;
		readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();

		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; }

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() }; }
		public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, "DELETE"); }

		public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }

		// Unity 5's name for SendWebRequest: starts the request; the coroutine yields on the operation until it is done.
		public UnityWebRequestAsyncOperation Send()
		{
			if (transfer == null)
			{
				transfer = new WebTransfer();
				if (downloadHandler != null) downloadHandler.transfer = transfer;
				transfer.Start(url, method, null, requestHeaders);
			}
			return new UnityWebRequestAsyncOperation { webRequest = this };
		}

		public bool isDone { get { return transfer != null && transfer.isDone; } }
		// As in Unity, only a failure to talk to the server (not an HTTP error status) is a system error.
		public bool isError { get { return isDone && transfer.networkError; } }
		public string error { get { return isDone ? transfer.error : null; } }
		public long responseCode { get { return isDone ? transfer.responseCode : -1; } }
		public float downloadProgress { get { return transfer == null ? -1f : transfer.progress; } }
		public ulong downloadedBytes { get { return transfer == null ? 0 : (ulong)Interlocked.Read(ref transfer.received); } }

		public void Dispose() { if (transfer != null) transfer.Abort(); }
	}
}

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<(string name, byte[] bytes, string file, string mime)> files = new List<(string, byte[], string, string)>();
		readonly string boundary = "----stand-in-" + Guid.NewGuid().ToString("N");

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			files.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
		}

		public Dictionary<string, string> headers
		{
			get
			{
				return new Dictionary<string, string> { { "Content-Type", files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=\"" + boundary + "\"" } };
			}
		}

		public byte[] data
		{
			get
			{
				if (files.Count == 0)
				{
					var parts = new List<string>();
					foreach (var f in fields) parts.Add(WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value));
					return Encoding.UTF8.GetBytes(string.Join("&", parts));
				}
				var ms = new MemoryStream();
				Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
				foreach (var f in fields)
					write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n" + f.Value + "\r\n");
				foreach (var f in files)
				{
					write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"; filename=\"" + f.file + "\"\r\nContent-Type: " + f.mime + "\r\n\r\n");
					ms.Write(f.bytes, 0, f.bytes.Length);
					write("\r\n");
				}
				write("--" + boundary + "--\r\n");
				return ms.ToArray();
			}
		}
	}

	// A GET, or a POST when post data are given; yield it in a coroutine until done.
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly WebTransfer transfer = new WebTransfer();
		Texture2D decoded;

		public string url { get; private set; }

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			transfer.Start(url, postData == null ? "GET" : "POST", postData, headers);
		}

		public override bool keepWaiting { get { return !transfer.isDone; } }
		public float progress { get { return transfer.progress; } }
		public string error { get { return transfer.isDone ? transfer.error : null; } }
		public string text { get { return transfer.isDone ? Encoding.UTF8.GetString(transfer.data) : ""; } }
		public Dictionary<string, string> responseHeaders { get { return transfer.isDone ? transfer.headers : new Dictionary<string, string>(); } }

		// The downloaded image, decoded once it is done (a reply that is no image gives an 8x8 blank).
		public Texture2D texture
		{
			get
			{
				if (!transfer.isDone) return new Texture2D(8, 8);
				// The decoded texture is cached, so each read returns the same object. Unity
				// allocates a new Texture2D every time texture is read.
				if (decoded == null)
				{
					decoded = new Texture2D(8, 8);
					decoded.LoadImage(transfer.data);
					decoded.name = url.Substring(url.LastIndexOf('/') + 1);	// the file, so that `screen` can name it
				}
				return decoded;
			}
		}

		public void LoadImageIntoTexture(Texture2D texture)
		{
			if (transfer.isDone && texture != null) texture.LoadImage(transfer.data);
		}

		public void Dispose() { transfer.Abort(); }

		public static string EscapeURL(string s) { return s == null ? null : HttpUtility.UrlEncode(s); }
		public static string UnEscapeURL(string s) { return s == null ? null : HttpUtility.UrlDecode(s); }
	}
}
