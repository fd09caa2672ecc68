// Stands in for Save Game Free (BayatGames.SaveGameFree): saves an object as a file under the app's data folder,
// JSON of its fields, encrypted with a password when asked. Only what the game's scripts call.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using BayatGames.SaveGameFree.Encoders;
using BayatGames.SaveGameFree.Serializers;
using UnityEngine;

namespace BayatGames.SaveGameFree
{
	public enum SaveGamePath { PersistentDataPath }

	public static class SaveGame
	{
		public static ISaveGameSerializer Serializer = new SaveGameJsonSerializer();
		public static ISaveGameEncoder Encoder = new SaveGameSimpleEncoder();
		public static Encoding DefaultEncoding = Encoding.UTF8;

		public static void Save<T>(string identifier, T obj, bool encode, string password, ISaveGameSerializer serializer,
			ISaveGameEncoder encoder, Encoding encoding, SaveGamePath savePath)
		{
			string path = FilePath(identifier), text = serializer.Serialize(obj);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, encode ? encoder.Encode(text, password) : text, encoding);
		}

		/// <summary>The saved object, or defaultValue when nothing was saved under that identifier.</summary>
		public static T Load<T>(string identifier, T defaultValue, bool encode, string password, ISaveGameSerializer serializer,
			ISaveGameEncoder encoder, Encoding encoding, SaveGamePath savePath)
		{
			string path = FilePath(identifier);
			if (!File.Exists(path)) return defaultValue;
			string text = File.ReadAllText(path, encoding);
			return serializer.Deserialize<T>(encode ? encoder.Decode(text, password) : text);
		}

		static string FilePath(string identifier)
		{
			return Path.Combine(Application.persistentDataPath, identifier);
		}
	}
}

namespace BayatGames.SaveGameFree.Serializers
{
	public interface ISaveGameSerializer
	{
		string Serialize<T>(T obj);
		T Deserialize<T>(string text);
	}

	/// <summary>JSON of the public fields (never properties; [NonSerialized] fields skipped), like Unity's serializer.</summary>
	public class SaveGameJsonSerializer : ISaveGameSerializer
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions
		{
			IncludeFields = true,
			NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
			TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } }
		};

		static void FieldsOnly(JsonTypeInfo info)
		{
			if (info.Kind != JsonTypeInfoKind.Object) return;
			for (int i = info.Properties.Count - 1; i >= 0; i--)
				if (!(info.Properties[i].AttributeProvider is FieldInfo f) || f.IsDefined(typeof(NonSerializedAttribute))) info.Properties.RemoveAt(i);
		}

		public string Serialize<T>(T obj) { return JsonSerializer.Serialize(obj, options); }
		public T Deserialize<T>(string text) { return JsonSerializer.Deserialize<T>(text, options); }
	}
}

namespace BayatGames.SaveGameFree.Encoders
{
	public interface ISaveGameEncoder
	{
		string Encode(string input, string password);
		string Decode(string input, string password);
	}

	/// <summary>AES with a key from the password; Base64 of the IV then the cipher text.</summary>
	public class SaveGameSimpleEncoder : ISaveGameEncoder
	{
		static Aes Create(string password)
		{
			var aes = Aes.Create();
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(password ?? ""));
			return aes;
		}

		public string Encode(string input, string password)
		{
			using (var aes = Create(password))
			{
				byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(input), aes.IV), all = new byte[16 + cipher.Length];
				aes.IV.CopyTo(all, 0);
				cipher.CopyTo(all, 16);
				return Convert.ToBase64String(all);
			}
		}

		public string Decode(string input, string password)
		{
			byte[] all = Convert.FromBase64String(input);
			using (var aes = Create(password))
				return Encoding.UTF8.GetString(aes.DecryptCbc(all.AsSpan(16), all.AsSpan(0, 16)));
		}
	}
}
