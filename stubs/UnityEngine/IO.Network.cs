// Stand-in for part of the Unity engine: web requests (UnityEngine.Networking, WWWForm, WWW), written from the game's callers.
// Real I/O through one shared HttpClient; the frame driver sees a sent request finished before its next frame (Engine.TrackIO).
// Stand-in's own setting: a request for a host under `pads.example` goes to env PADS_SERVER (read per request), path and query kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
		public override bool isDone { get { return webRequest.isDone; } }
	}

	public class UnityWebRequest : IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		volatile bool done;

		public string url;
		public string method;
		public UploadHandler uploadHandler;
		public DownloadHandler downloadHandler;
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return done; } }

		public UnityWebRequest(string url, string method = "GET") { this.url = url; this.method = method; }
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
			: this(url, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null); }
		public static UnityWebRequest Post(string uri, WWWForm formData) { return Post(uri, formData.data, formData.headers["Content-Type"]); }
		static UnityWebRequest Post(string uri, byte[] body, string contentType)
		{
			return new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(body) { contentType = contentType });
		}
		public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? "")); }
		public static UnityWebRequest Put(string uri, byte[] bodyData)
		{
			return new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
		}

		public void SetRequestHeader(string name, string value) { headers[name] = value; }

		/// <summary>
		/// Nothing here stops the same request from being sent a second time, whereas Unity throws
		/// when a request that was already sent is sent again.
		/// </summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			Engine.TrackIO(Task.Run(Send));
			return new UnityWebRequestAsyncOperation { webRequest = this };
		}

		async Task Send()
		{
			try
			{
				using var msg = new HttpRequestMessage(new HttpMethod(method), Route(url));
				if (uploadHandler != null)
				{
					msg.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
					if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
				}
				foreach (var h in headers)
				{
					if (msg.Headers.TryAddWithoutValidation(h.Key, h.Value) || msg.Content == null) continue;
					msg.Content.Headers.Remove(h.Key);
					msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
				using var res = await client.SendAsync(msg);
				responseCode = (long)res.StatusCode;
				downloadHandler?.Receive(await res.Content.ReadAsByteArrayAsync());
				if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + res.ReasonPhrase;
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			done = true;
		}

		internal static string Route(string url)
		{
			var uri = new Uri(url);
			string server = Environment.GetEnvironmentVariable("PADS_SERVER");
			bool ours = uri.Host == "pads.example" || uri.Host.EndsWith(".pads.example");
			return ours && !string.IsNullOrEmpty(server) ? server.TrimEnd('/') + uri.PathAndQuery : url;
		}

		/// <summary>
		/// An empty body: nothing is released here, whereas Unity's Dispose frees the request's
		/// native side and its handlers.
		/// </summary>
		public void Dispose() { }
	}

	public class UploadHandler
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }
	}

	public class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}

	public class DownloadHandler
	{
		public byte[] data { get; private set; }
		public string text { get { return data == null ? null : Encoding.UTF8.GetString(data); } }
		internal virtual void Receive(byte[] bytes) { data = bytes; }
	}

	public class DownloadHandlerBuffer : DownloadHandler { }

	public class DownloadHandlerTexture : DownloadHandler
	{
		Texture2D decoded;
		public Texture2D texture { get { return decoded ?? (decoded = Texture2D.Decode(data)); } }
		public static Texture2D GetContent(UnityWebRequest www) { return ((DownloadHandlerTexture)www.downloadHandler).texture; }
	}

	public static class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(), null); }
	}
}

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }

		// the fields url-encoded
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); } }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
	}

	// A web or file download that a coroutine can wait for. Plain paths and file:// URLs are read from disk.
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly UnityWebRequest request;
		readonly byte[] fileBytes;

		public string url { get; }

		public WWW(string url)
		{
			this.url = url;
			bool file = url.StartsWith("file://") || !url.Contains("://");
			if (!file) { request = UnityWebRequest.Get(url); request.SendWebRequest(); return; }
			try { fileBytes = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url); }
			catch (Exception) { }
		}

		public bool isDone { get { return request == null || request.isDone; } }
		public override bool keepWaiting { get { return !isDone; } }
		public byte[] bytes { get { return request == null ? fileBytes : request.downloadHandler.data; } }
		/// <summary>
		/// Bytes that are not an image give null here; Unity gives a small placeholder texture
		/// instead.
		/// </summary>
		public Texture2D texture { get { return Texture2D.Decode(bytes); } }

		public AudioClip GetAudioClip() { return AudioClip.FromBytes(Path.GetFileNameWithoutExtension(url), bytes); }
		/// <summary>
		/// Both flags are ignored here; in Unity they decide whether the clip is 3D and whether it
		/// streams.
		/// </summary>
		public AudioClip GetAudioClip(bool threeD, bool stream) { return GetAudioClip(); }

		public void Dispose() { }
	}
}
