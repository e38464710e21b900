// Stand-in for UnityEngine.Networking (UnityWebRequest and its download handlers): real HTTP through
// System.Net.HttpWebRequest on a background thread, and file:// URLs read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public const string kHttpVerbGET = "GET";
		public const string kHttpVerbHEAD = "HEAD";

		const int BufferSize = 64 * 1024;

		// Everything the worker thread writes and the main thread reads is guarded by this lock,
		// except the byte count, which is updated with Interlocked.
		readonly object sync = new object();
		bool sent;
		bool done;
		bool aborted;
		long code;
		string errorText;
		long contentLength = -1;
		long received;
		Dictionary<string, string> headers;
		HttpWebRequest httpRequest;
		HttpWebResponse httpResponse;
		DownloadHandler handlerInUse;

		static UnityWebRequest()
		{
			// The framework's default of two connections per host would queue a launcher's parallel
			// requests behind a long download; Unity's own transport has no such low limit.
			if (ServicePointManager.DefaultConnectionLimit < 32)
				ServicePointManager.DefaultConnectionLimit = 32;
		}

		public UnityWebRequest(string url)
		{
			this.url = url;
			method = kHttpVerbGET;
		}

		public string url { get; set; }

		public string method { get; set; }

		public DownloadHandler downloadHandler { get; set; }

		public bool isDone
		{
			get { lock (sync) return done; }
		}

		public ulong downloadedBytes
		{
			get { return (ulong)Interlocked.Read(ref received); }
		}

		public float downloadProgress
		{
			get
			{
				long length;
				lock (sync)
				{
					if (done)
						return 1f;
					if (!sent)
						return 0f;
					length = contentLength;
				}
				if (length <= 0)
					return 0f;
				float progress = (float)((double)Interlocked.Read(ref received) / length);
				return progress < 0f ? 0f : (progress > 1f ? 1f : progress);
			}
		}

		public long responseCode
		{
			get { lock (sync) return code; }
		}

		public string error
		{
			get { lock (sync) return errorText; }
		}

		public string GetResponseHeader(string name)
		{
			if (name == null)
				return null;
			lock (sync)
			{
				if (headers == null)
					return null;
				string value;
				return headers.TryGetValue(name, out value) ? value : null;
			}
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			lock (sync)
			{
				if (sent || aborted)
					throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
				sent = true;
				handlerInUse = downloadHandler;
			}
			var operation = new UnityWebRequestAsyncOperation(this);
			var worker = new Thread(Run);
			worker.IsBackground = true;
			worker.Name = "UnityWebRequest " + method;
			worker.Start();
			return operation;
		}

		public void Abort()
		{
			HttpWebRequest requestToStop;
			HttpWebResponse responseToClose;
			DownloadHandler handler;
			lock (sync)
			{
				if (done)
					return;
				aborted = true;
				errorText = "Request aborted";
				requestToStop = httpRequest;
				responseToClose = httpResponse;
				handler = handlerInUse;
				done = true;
			}
			if (handler != null)
				handler.Finish(false);
			if (requestToStop != null)
			{
				try { requestToStop.Abort(); }
				catch (Exception) { }
			}
			if (responseToClose != null)
			{
				try { responseToClose.Close(); }
				catch (Exception) { }
			}
		}

		public void Dispose()
		{
			Abort();
			// Always disposes the handler, while Unity does so only while
			// disposeDownloadHandlerOnDispose is true, which is its default.
			DownloadHandler handler = downloadHandler;
			if (handler != null)
				handler.Dispose();
		}

		bool IsAborted
		{
			get { lock (sync) return aborted; }
		}

		void Run()
		{
			try
			{
				Uri uri;
				if (string.IsNullOrEmpty(url) || !url.Contains(":") || !Uri.TryCreate(url, UriKind.Absolute, out uri))
				{
					Fail(0, "Malformed URL");
					return;
				}
				string scheme = uri.Scheme.ToLowerInvariant();
				if (scheme == "file")
					RunFile(uri);
				else if (scheme == "http" || scheme == "https")
					RunHttp(uri);
				else
					Fail(0, "Unsupported Protocol");
			}
			catch (Exception e)
			{
				Fail(-1, e.Message);
			}
		}

		void RunFile(Uri uri)
		{
			// file:/// followed by an absolute path (as the scripts build it) names that path too.
			string path = "/" + Uri.UnescapeDataString(url.Substring(url.IndexOf(':') + 1)).TrimStart('/');
			FileStream stream;
			try
			{
				if (Directory.Exists(path))
					throw new IOException("'" + path + "' is a directory");
				stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
			}
			catch (Exception)
			{
				Fail(404, "HTTP/1.1 404 Not Found");
				return;
			}
			using (stream)
			{
				long length = stream.Length;
				var fileHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				fileHeaders["Content-Length"] = length.ToString();
				lock (sync)
				{
					if (aborted)
						return;
					code = 200;
					contentLength = length;
					headers = fileHeaders;
				}
				DownloadHandler handler = handlerInUse;
				if (method != kHttpVerbHEAD)
				{
					try
					{
						if (handler != null)
							handler.Begin(length);
						if (!Pump(stream, handler))
							return;
					}
					catch (Exception)
					{
						if (!IsAborted)
							Fail(404, "HTTP/1.1 404 Not Found");
						return;
					}
				}
				Complete();
			}
		}

		void RunHttp(Uri uri)
		{
			HttpWebRequest request;
			try
			{
				request = (HttpWebRequest)WebRequest.Create(uri);
				request.Method = string.IsNullOrEmpty(method) ? kHttpVerbGET : method;
				// HttpWebRequest follows up to 50 redirects by default, where Unity's
				// redirectLimit stops after 32 with a redirect-limit error.
				request.AllowAutoRedirect = true;
				// Requests here never time out and cannot be given a limit, matching only Unity's
				// default timeout of zero (no limit).
				request.Timeout = Timeout.Infinite;
				request.ReadWriteTimeout = Timeout.Infinite;
				request.UserAgent = "UnityPlayer (UnityWebRequest/1.0)";
			}
			catch (Exception e)
			{
				Fail(0, e is NotSupportedException || e is UriFormatException ? "Unsupported Protocol" : e.Message);
				return;
			}
			lock (sync)
			{
				if (aborted)
					return;
				httpRequest = request;
			}

			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e)
			{
				response = e.Response as HttpWebResponse;
				if (response == null)
				{
					if (!IsAborted)
						Fail(0, Describe(e));
					return;
				}
			}
			catch (Exception e)
			{
				if (!IsAborted)
					Fail(0, e.Message);
				return;
			}

			using (response)
			{
				var responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (string key in response.Headers.AllKeys)
					responseHeaders[key] = response.Headers[key];
				int status = (int)response.StatusCode;
				lock (sync)
				{
					if (aborted)
						return;
					httpResponse = response;
					code = status;
					headers = responseHeaders;
					contentLength = response.ContentLength;
					if (status >= 400)
						errorText = "HTTP/1.1 " + status + " " + ReasonPhrase(status, response.StatusDescription);
				}

				if (request.Method != kHttpVerbHEAD)
				{
					DownloadHandler handler = handlerInUse;
					try
					{
						if (handler != null)
							handler.Begin(response.ContentLength);
						using (Stream body = response.GetResponseStream())
						{
							if (!Pump(body, handler))
								return;
						}
					}
					catch (Exception e)
					{
						if (!IsAborted)
							Fail(status, "Failed to receive data: " + e.Message);
						return;
					}
				}
				Complete();
			}
		}

		// Copies the body into the handler; false when the request was aborted meanwhile.
		bool Pump(Stream body, DownloadHandler handler)
		{
			var buffer = new byte[BufferSize];
			while (true)
			{
				if (IsAborted)
					return false;
				int count = body.Read(buffer, 0, buffer.Length);
				if (count <= 0)
					return !IsAborted;
				if (handler != null)
					handler.Receive(buffer, count);
				Interlocked.Add(ref received, count);
			}
		}

		// Unity words an HTTP error with the standard reason phrase, whatever the server sent.
		static string ReasonPhrase(int status, string fromServer)
		{
			switch (status)
			{
				case 400: return "Bad Request";
				case 401: return "Unauthorized";
				case 402: return "Payment Required";
				case 403: return "Forbidden";
				case 404: return "Not Found";
				case 405: return "Method Not Allowed";
				case 406: return "Not Acceptable";
				case 408: return "Request Timeout";
				case 409: return "Conflict";
				case 410: return "Gone";
				case 411: return "Length Required";
				case 413: return "Payload Too Large";
				case 414: return "URI Too Long";
				case 415: return "Unsupported Media Type";
				case 416: return "Range Not Satisfiable";
				case 429: return "Too Many Requests";
				case 500: return "Internal Server Error";
				case 501: return "Not Implemented";
				case 502: return "Bad Gateway";
				case 503: return "Service Unavailable";
				case 504: return "Gateway Timeout";
				case 505: return "HTTP Version Not Supported";
				default: return fromServer;
			}
		}

		static string Describe(WebException e)
		{
			switch (e.Status)
			{
				case WebExceptionStatus.NameResolutionFailure:
					return "Cannot resolve destination host";
				case WebExceptionStatus.ConnectFailure:
					return "Cannot connect to destination host";
				case WebExceptionStatus.Timeout:
					return "Request timeout";
				case WebExceptionStatus.TrustFailure:
				case WebExceptionStatus.SecureChannelFailure:
					return "Unable to complete SSL connection";
				default:
					return e.Message;
			}
		}

		void Complete()
		{
			DownloadHandler handler;
			bool succeeded;
			lock (sync)
			{
				if (aborted || done)
					return;
				handler = handlerInUse;
				succeeded = errorText == null;
			}
			if (handler != null)
				handler.Finish(succeeded);
			lock (sync)
			{
				if (aborted || done)
					return;
				httpRequest = null;
				httpResponse = null;
				done = true;
			}
		}

		// code -1 keeps the response code already received (0 when none came).
		void Fail(long failCode, string message)
		{
			lock (sync)
			{
				if (aborted || done)
					return;
				if (failCode >= 0)
					code = failCode;
				errorText = message;
			}
			Complete();
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequestAsyncOperation(UnityWebRequest request)
		{
			webRequest = request;
		}

		public UnityWebRequest webRequest { get; private set; }

		public override bool isDone
		{
			get { return webRequest.isDone; }
		}

		public override float progress
		{
			get { return webRequest.downloadProgress; }
		}
	}

	public abstract class DownloadHandler : IDisposable
	{
		protected readonly object sync = new object();

		public virtual string text
		{
			get
			{
				byte[] bytes = data;
				// Always decoded as UTF-8 here, while Unity takes the encoding from the charset in
				// the response's Content-Type when one is given.
				return bytes == null || bytes.Length == 0 ? "" : Encoding.UTF8.GetString(bytes);
			}
		}

		public virtual byte[] data
		{
			get { return null; }
		}

		// Called on the request's worker thread when the body starts (length -1 when unknown).
		internal virtual void Begin(long contentLength)
		{
		}

		// Called on the worker thread with each piece of the body.
		internal abstract void Receive(byte[] buffer, int count);

		// Called once the transfer ends: completed (succeeded tells whether without error), failed
		// or aborted.
		internal virtual void Finish(bool succeeded)
		{
		}

		public virtual void Dispose()
		{
			Finish(false);
		}
	}

	public class DownloadHandlerBuffer : DownloadHandler
	{
		readonly MemoryStream bytes = new MemoryStream();

		public override byte[] data
		{
			get { lock (sync) return bytes.ToArray(); }
		}

		internal override void Begin(long contentLength)
		{
			lock (sync)
			{
				if (contentLength > 0 && contentLength <= int.MaxValue)
					bytes.Capacity = (int)contentLength;
			}
		}

		internal override void Receive(byte[] buffer, int count)
		{
			lock (sync)
				bytes.Write(buffer, 0, count);
		}
	}

	public class DownloadHandlerFile : DownloadHandler
	{
		readonly string path;
		FileStream file;
		bool closed;

		public DownloadHandlerFile(string path)
		{
			if (string.IsNullOrEmpty(path))
				throw new ArgumentException("Path cannot be null or empty", "path");
			this.path = Path.GetFullPath(path);
		}

		public override string text
		{
			get { throw new NotSupportedException("Raw text access is not supported for DownloadHandlerFile"); }
		}

		internal override void Begin(long contentLength)
		{
			lock (sync)
				Open();
		}

		internal override void Receive(byte[] buffer, int count)
		{
			lock (sync)
			{
				Open();
				if (file != null)
					file.Write(buffer, 0, count);
			}
		}

		internal override void Finish(bool succeeded)
		{
			lock (sync)
			{
				if (file != null)
				{
					file.Dispose();
					file = null;
				}
				closed = true;
			}
		}

		void Open()
		{
			if (file != null || closed)
				return;
			string folder = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(folder))
				Directory.CreateDirectory(folder);
			file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Delete);
		}
	}

	public class DownloadHandlerTexture : DownloadHandlerBuffer
	{
		bool succeeded;
		bool textureBuilt;
		Texture2D builtTexture;

		public Texture2D texture
		{
			get
			{
				byte[] image;
				lock (sync)
				{
					if (!succeeded)
						return null;
					if (textureBuilt)
						return builtTexture;
					image = data;
				}
				Texture2D result = Build(image);
				lock (sync)
				{
					textureBuilt = true;
					builtTexture = result;
				}
				return result;
			}
		}

		static Texture2D Build(byte[] image)
		{
			var t = new Texture2D(2, 2);
			if (!t.LoadImage(image))
				return null;
			return t;
		}

		internal override void Finish(bool succeeded)
		{
			lock (sync)
				this.succeeded = succeeded;
		}
	}
}
