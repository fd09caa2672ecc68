// Stand-in for part of the Unity engine: the Android Java bridge (AndroidJavaClass/AndroidJavaObject), written from Share.cs.
// Records the intents started (stand-in's own: AndroidJavaObject.StartedIntents with action, type, extras) and logs them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public static readonly List<AndroidJavaObject> StartedIntents = new List<AndroidJavaObject>(); // stand-in's own

		// stand-in's own: what the Java object holds
		public readonly string className;
		public string action, type, value;
		public readonly Dictionary<string, object> extras = new Dictionary<string, object>();

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
			if (args.Length > 0) value = args[0]?.ToString();
		}

		public void Call(string methodName, params object[] args) { Call<AndroidJavaObject>(methodName, args); }
		public T Call<T>(string methodName, params object[] args)
		{
			switch (methodName)
			{
				case "setAction": action = (string)args[0]; break;
				case "setType": type = (string)args[0]; break;
				case "putExtra": extras[(string)args[0]] = args[1]; break;
				case "startActivity":
					StartedIntents.Add((AndroidJavaObject)args[0]);
					Debug.Log("startActivity: " + args[0]);
					break;
			}
			return this is T self ? self : default;
		}

		// Intent constants: ACTION_SEND -> android.intent.action.SEND, EXTRA_STREAM -> android.intent.extra.STREAM
		public T GetStatic<T>(string fieldName)
		{
			if (typeof(T) != typeof(string)) return (T)(object)new AndroidJavaObject(fieldName);
			string s = fieldName.StartsWith("ACTION_") ? "android.intent.action." + fieldName.Substring(7)
				: fieldName.StartsWith("EXTRA_") ? "android.intent.extra." + fieldName.Substring(6) : fieldName;
			return (T)(object)s;
		}

		// e.g. Uri.parse(string): an object of this class holding the argument
		public T CallStatic<T>(string methodName, params object[] args) { return (T)(object)new AndroidJavaObject(className, args); }

		public override string ToString()
		{
			return value ?? className + " { act=" + action + " typ=" + type + " extras={" + string.Join(", ", extras.Select(e => e.Key + "=" + e.Value)) + "} }";
		}

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
