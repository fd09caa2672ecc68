// Stand-in for part of the Unity engine: asset bundles and text assets, written from the game's callers.
// The stand-in's bundle file is a zip archive whose entries are the assets by name: "json" is a TextAsset;
// "back", "front" and any .wav/.mp3/.ogg entry are AudioClips. The bundle's name is the zip's comment, else the file name.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal TextAsset(byte[] data) { bytes = data; }

		public byte[] bytes { get; }
		public string text { get { return new StreamReader(new MemoryStream(bytes), Encoding.UTF8).ReadToEnd(); } }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
		/// <summary>
		/// Loading already finished inside LoadFromFileAsync, so this request is complete as soon
		/// as it exists; in Unity a bundle request completes over later frames.
		/// </summary>
		public override bool isDone { get { return true; } }
		public override float progress { get { return 1; } }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
		public override bool isDone { get { return true; } }
		public override float progress { get { return 1; } }
	}

	public class AssetBundle : Object
	{
		static readonly List<AssetBundle> loaded = new List<AssetBundle>();
		readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

		public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() { return loaded.ToArray(); }

		// null for a missing or unreadable file
		public static AssetBundle LoadFromFile(string path)
		{
			try
			{
				using var zip = ZipFile.OpenRead(path);
				var bundle = new AssetBundle { name = string.IsNullOrEmpty(zip.Comment) ? Path.GetFileName(path) : zip.Comment };
				foreach (var e in zip.Entries)
				{
					using var s = e.Open();
					var ms = new MemoryStream();
					s.CopyTo(ms);
					bundle.entries[e.FullName] = ms.ToArray();
				}
				loaded.Add(bundle);
				return bundle;
			}
			catch (Exception e)
			{
				Debug.LogError("Unable to open archive file: " + path + " (" + e.Message + ")");
				return null;
			}
		}
		public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) }; }

		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
		/// <summary>
		/// Only Object, TextAsset and AudioClip are handled here, and any other requested type
		/// gives null; Unity returns an asset of that type when the bundle holds one.
		/// </summary>
		public Object LoadAsset(string name, Type type)
		{
			string key = entries.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase))
				?? entries.Keys.FirstOrDefault(k => string.Equals(Path.GetFileNameWithoutExtension(k), name, StringComparison.OrdinalIgnoreCase));
			if (key == null) return null;
			string ext = Path.GetExtension(key).ToLowerInvariant();
			bool audio = type == typeof(Object) ? ext == ".wav" || ext == ".mp3" || ext == ".ogg" || name == "back" || name == "front" : type == typeof(AudioClip);
			Object asset = audio ? AudioClip.FromBytes(Path.GetFileNameWithoutExtension(key), entries[key])
				: type == typeof(Object) || type == typeof(TextAsset) ? new TextAsset(entries[key]) { name = Path.GetFileNameWithoutExtension(key) } : null;
			return asset;
		}
		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return new AssetBundleRequest { asset = LoadAsset<T>(name) }; }

		/// <summary>
		/// The flag is ignored, and the bundle is only dropped from the loaded list; in Unity, true
		/// also destroys the objects loaded from it.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { loaded.Remove(this); }
		/// <summary>
		/// The flag is ignored and only the list is emptied, unlike Unity, which with true also
		/// destroys every object loaded from those bundles.
		/// </summary>
		public static void UnloadAllAssetBundles(bool unloadAllObjects) { loaded.Clear(); }
	}
}
