/*
 * Wraps HttpWebRequest and HttpWebResponse for callers that pass plain strings and numbers.
 * WebRequest builds a request from a URL with a 10-second timeout, exposes its header fields and
 * can hand out a body stream. Its GetResponse returns the raw HttpWebResponse, which the caller
 * stores in a WebResponse's Value to read the body as a stream or as text. Any body stream
 * obtained from GetStream is closed before the response is requested.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace HTTP {
	public class WebRequest : IDisposable {
		private HttpWebRequest req = null;
		private Encoding encoding;

		public WebRequest(string URL) {
			encoding = Encoding.UTF8;
			req = (HttpWebRequest)HttpWebRequest.Create(URL);
			// Timeout is in milliseconds, so 10000 is 10 seconds; TimeOut can change it.
			req.Timeout = 10000;
		}
		public WebRequest(string URL, int CodePage) {
			encoding = Encoding.GetEncoding(CodePage);
			req = (HttpWebRequest)HttpWebRequest.Create(URL);
			req.Timeout = 10000;
		}
		public WebRequest(string URL, string UserName, string Password) {
			encoding = Encoding.UTF8;
			req = (HttpWebRequest)HttpWebRequest.Create(URL);
			// PreAuthenticate makes the credentials go with later requests once the first one has
			// authenticated.
			req.PreAuthenticate = true;
			req.Credentials = new NetworkCredential(UserName, Password);
			req.Timeout = 10000;
		}
		public double DLLVersion {
			get { return 1.4; }
		}

		private Stream streamRequested;
		public int TimeOut {
			get {
				return req.Timeout;
			}
			set {
				req.Timeout = value;
			}
		}
		/// <summary>
		/// Closing the request stream first completes the body the caller wrote, and only then is
		/// the response requested. ContentLength, Method and headers must be set before GetStream.
		/// </summary>
		public HttpWebResponse GetResponse() {
			if (streamRequested != null) {
				streamRequested.Close();
				streamRequested = null;
			}
			return (HttpWebResponse)req.GetResponse();
		}
		public Stream GetStream() {
			// Buffering keeps the written body in memory before it is sent.
			req.AllowWriteStreamBuffering = true;
			streamRequested = req.GetRequestStream();
			return streamRequested;
		}
		public void SetProxy(string Host, int PortNumber, bool BypassOnLocal) {
			WebProxy p = new WebProxy(Host, PortNumber);
			p.BypassProxyOnLocal = BypassOnLocal;
			// GlobalProxySelection.Select sets the process-wide default proxy, so it reaches other
			// requests as well, not only this one.
			GlobalProxySelection.Select = p;
		}
		public void SetProxy2(string Host, int PortNumber, bool BypassOnLocal, string Username, string Password) {
			WebProxy p = new WebProxy(Host, PortNumber);
			p.Credentials = new NetworkCredential(Username, Password);
			p.BypassProxyOnLocal = BypassOnLocal;
			GlobalProxySelection.Select = p;
		}
		public long ContentLength {
			get {
				return req.ContentLength;
			}
			set {
				req.ContentLength = value;
			}
		}
		public string ContentType {
			get {
				return req.ContentType;
			}
			set {
				req.ContentType = value;
			}
		}
		public string Method {
			get {
				return req.Method;
			}
			set {
				req.Method = value;
			}
		}
		public string UserAgent {
			get {
				return req.UserAgent;
			}
			set {
				req.UserAgent = value;
			}
		}
		/// <summary>
		/// Returns all headers as one string of "Name: value" lines.
		/// </summary>
		public string Headers {
			get {
				return req.Headers.ToString();
			}
		}
		public string Accept {
			get {
				return req.Accept;
			}
			set {
				req.Accept = value;
			}
		}
		public bool KeepAlive {
			get {
				return req.KeepAlive;
			}
			set {
				req.KeepAlive = value;
			}
		}
		public void AddHeader(string Name, string Value) {
			req.Headers.Add(Name, Value);
		}
		/// <summary>
		/// Closes any pending body stream and drops the request. A second call does nothing because
		/// req is then null.
		/// </summary>
		public void Dispose() {
			if (req != null) {
				Stream s = streamRequested;
				if (s != null) s.Close();
				streamRequested = null;
				req = null;
			}
		}
	}
	/// <summary>
	/// Value must be assigned an HttpWebResponse, usually from WebRequest.GetResponse, before the
	/// other members are used.
	/// </summary>
	public class WebResponse : IDisposable {
		HttpWebResponse res = null;
		private Encoding encoding;
		public WebResponse() {
			encoding = Encoding.UTF8;
		}
		public WebResponse(int CodePage) {
			encoding = Encoding.GetEncoding(CodePage);
		}

		public HttpWebResponse Value {
			get { return res; }
			set { res = value; }
		}
		public Stream GetStream() {
			return res.GetResponseStream();
		}
		/// <summary>
		/// Reads the whole body as text, decoded with UTF-8 or the code page given to the
		/// constructor.
		/// </summary>
		public string GetString() {
			Stream sr = res.GetResponseStream();
			StreamReader s = new StreamReader(sr, encoding);
			return s.ReadToEnd();
		}
		public long ContentLength {
			get {
				return res.ContentLength;
			}
		}
		public string ContentType {
			get {
				return res.ContentType;
			}
		}
		public string Headers {
			get {
				return res.Headers.ToString();
			}
		}

		public void Close() {
			if (res != null)
				res.Close();
		}
		/// <summary>
		/// Close and Dispose do the same thing and skip a response that was never set.
		/// </summary>
		public void Dispose() {
			if (res != null)
				res.Close();
		}
	}
}
