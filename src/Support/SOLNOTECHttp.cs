using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
	/// <summary>
	/// Plain requests against one base URL. A path joins the base with one slash and keeps its
	/// query; each call returns the body, or null when no response came.
	/// </summary>
	public class SOLNOTECHttp : IDisposable
	{
		public Action<string> onConsole;
		public Action<string, Exception> onException;

		// The last response; null when none came
		public HttpResponseMessage Response { get; private set; }
		readonly HttpClient mClient;
		string mBase = string.Empty;
		string mAccept = string.Empty;
		TimeSpan mTimeout = TimeSpan.FromSeconds(30);
		/// <summary>
		/// Devices on the local network are reached without a proxy, and their self-signed
		/// certificates are accepted when asked for.
		/// </summary>
		public SOLNOTECHttp(bool useProxy, bool acceptAnyCertificate)
		{
			var Handler = new HttpClientHandler { UseProxy = useProxy };
			if (acceptAnyCertificate)
				Handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
			mClient = new HttpClient(Handler);
		}
		public void Link(string baseUrl, int timeoutSeconds, string accept)
		{
			mBase = baseUrl ?? string.Empty;
			mTimeout = TimeSpan.FromSeconds(timeoutSeconds);
			mAccept = accept ?? string.Empty;
		}
		// Tries up to attempts times until a successful response
		public string getString(string path, int attempts)
		{
			string Body = null;
			for (var Attempt = 0; Attempt < Math.Max(1, attempts); Attempt++)
			{
				Body = xSend(HttpMethod.Get, path, null, null);
				if (Response != null && Response.IsSuccessStatusCode)
					break;
			}
			return Body;
		}
		public string postString(string path, string data, IDictionary<string, string> headers, string contentType)
		{
			return xSend(HttpMethod.Post, path, new StringContent(data ?? string.Empty, Encoding.UTF8, contentType), headers);
		}
		string xSend(HttpMethod method, string path, HttpContent content, IDictionary<string, string> headers)
		{
			var Url = mBase.TrimEnd('/') + "/" + (path ?? string.Empty).TrimStart('/');
			onConsole?.Invoke($"SOLNOTECHttp: {method} {Url}");
			Response = null;
			try
			{
				using (var Request = new HttpRequestMessage(method, Url) { Content = content })
				using (var Cancel = new CancellationTokenSource(mTimeout))
				{
					if (mAccept != string.Empty)
						Request.Headers.TryAddWithoutValidation("Accept", mAccept);
					foreach (var Header in headers ?? new Dictionary<string, string>())
						Request.Headers.TryAddWithoutValidation(Header.Key, Header.Value);
					var Reply = mClient.Send(Request, Cancel.Token);
					var Body = Reply.Content.ReadAsStringAsync(Cancel.Token).GetAwaiter().GetResult();
					Response = Reply;
					return Body;
				}
			}
			catch (Exception e)
			{
				onException?.Invoke($"SOLNOTECHttp: {method} {Url}", e);
				return null;
			}
		}
		public void Dispose()
		{
			mClient.Dispose();
		}
	}
}
