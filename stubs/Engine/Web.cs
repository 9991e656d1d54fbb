// Stand-in for UnityWebRequest and WWW: real HTTP through HttpClient, with outside hosts mapped to
// this machine by Player.HostMap so that no run leaves it.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal Task task;
		public bool isDone { get { return task.IsCompleted; } }
	}

	internal static class Http
	{
		internal static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		/// <summary>The address with its host swapped for the local base that answers for it, if any.</summary>
		internal static Uri Map(string url)
		{
			var uri = new Uri(url);
			if (Player.HostMap.TryGetValue(uri.Host, out string local))
				uri = new Uri(local.TrimEnd('/') + uri.PathAndQuery);
			return uri;
		}

		/// <summary>Starts a GET; the callback gets the status (0 when no answer), the body and the error text.</summary>
		internal static Task Get(string url, int timeoutSeconds, Action<long, byte[], string> done)
		{
			Task task = Task.Run(async () =>
			{
				try
				{
					using (var cts = new CancellationTokenSource(timeoutSeconds > 0 ? TimeSpan.FromSeconds(timeoutSeconds) : Timeout.InfiniteTimeSpan))
					using (HttpResponseMessage resp = await client.GetAsync(Map(url), cts.Token))
					{
						byte[] body = await resp.Content.ReadAsByteArrayAsync();
						int code = (int)resp.StatusCode;
						done(code, body, code >= 400 ? code + " " + resp.ReasonPhrase : null);
					}
				}
				catch (OperationCanceledException) { done(0, new byte[0], "Request timeout"); }
				catch (Exception e) { done(0, new byte[0], "Cannot connect to destination host: " + e.Message); }
			});
			Player.pendingWeb.Add(task);
			return task;
		}
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal byte[] data = new byte[0];
		public string text { get { return Encoding.UTF8.GetString(data); } }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		public string url { get; set; }
		public string method { get; set; } = "GET";
		public int timeout { get; set; }
		public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError { get { return responseCode >= 400; } }
		public bool isDone { get; private set; }

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest { url = uri }; }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var op = new UnityWebRequestAsyncOperation { webRequest = this };
			op.task = Http.Get(url, timeout, (code, body, err) =>
			{
				responseCode = code;
				downloadHandler.data = body;
				error = err;
				isNetworkError = code == 0;
				isDone = true;
			});
			return op;
		}

		public void Dispose() { }
	}
}

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private readonly Task task;
		private byte[] data = new byte[0];
		private string err;

		public WWW(string url)
		{
			this.url = url;
			task = Http.Get(url, 0, (code, body, e) => { data = body; err = e; });
		}

		public string url { get; private set; }
		public bool isDone { get { return task.IsCompleted; } }
		public override bool keepWaiting { get { return !isDone; } }
		public string error { get { task.Wait(); return err; } }
		public byte[] bytes { get { task.Wait(); return data; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture
		{
			get
			{
				var tex = new Texture2D(8, 8);
				tex.Load(bytes);
				return tex;
			}
		}
		public void LoadImageIntoTexture(Texture2D tex) { tex.Load(bytes); }
		public void Dispose() { }
	}
}
