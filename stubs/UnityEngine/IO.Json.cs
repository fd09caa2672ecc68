// Stand-in for part of the Unity engine: JsonUtility, written from the game's callers.
// Fields only (public, or private with [SerializeField]; never properties; [NonSerialized] and readonly skipped),
// nested [Serializable] classes, arrays, List<T>, enums as numbers, structs (Color, Vector...) as their fields.
// Missing JSON fields keep their values; unknown ones are ignored; a JSON null for a class gives null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj, bool prettyPrint = false)
		{
			if (obj == null) return "";
			return Write(obj, obj.GetType()).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
		}

		public static T FromJson<T>(string json) { return FromJson(json, typeof(T)) is T t ? t : default; }
		public static object FromJson(string json, Type type)
		{
			return string.IsNullOrEmpty(json) ? null : Read(JsonNode.Parse(json), type, null);
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
		static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : t.GenericTypeArguments[0]; }
		/// <summary>
		/// Fields typed as a UnityEngine.Object are left out entirely here, whereas Unity's
		/// JsonUtility writes such a reference as an instance ID.
		/// </summary>
		static bool Serialized(Type t)
		{
			return (t.IsSerializable || t.IsValueType) && !typeof(Delegate).IsAssignableFrom(t)
				&& !typeof(IDictionary).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t);
		}

		static IEnumerable<FieldInfo> Fields(Type t)
		{
			if (t == null || t == typeof(object) || t == typeof(ValueType)) return Enumerable.Empty<FieldInfo>();
			var own = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				.Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serialized(f.FieldType));
			return Fields(t.BaseType).Concat(own);
		}

		static JsonNode Write(object v, Type t)
		{
			if (t == typeof(string)) return JsonValue.Create((string)v ?? "");
			if (t.IsEnum) return JsonValue.Create(Convert.ToInt64(v));
			if (t.IsPrimitive) return JsonSerializer.SerializeToNode(v, t);
			if (t.IsArray || IsList(t))
			{
				var a = new JsonArray();
				if (v != null) foreach (var item in (IList)v) a.Add(Write(item, ElementType(t)));
				return a;
			}
			// A null class value is written as JSON null here; Unity's serializer has no null for
			// such classes and writes an object of default field values instead.
			if (v == null) return null;
			var o = new JsonObject();
			foreach (var f in Fields(t)) o[f.Name] = Write(f.GetValue(v), f.FieldType);
			return o;
		}

		static object Read(JsonNode node, Type t, object existing)
		{
			if (node == null) return t.IsValueType ? existing ?? Activator.CreateInstance(t) : null;
			if (node is JsonValue val)
			{
				var e = val.GetValue<JsonElement>();
				if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
				object raw = e.ValueKind switch
				{
					JsonValueKind.String => e.GetString(),
					JsonValueKind.True => true,
					JsonValueKind.False => false,
					_ => e.TryGetInt64(out long l) ? l : e.GetDouble()
				};
				if (t.IsEnum) return raw is string s ? Enum.Parse(t, s) : Enum.ToObject(t, Convert.ToInt64(raw));
				return t.IsPrimitive ? Convert.ChangeType(raw, t, CultureInfo.InvariantCulture) : existing;
			}
			if (node is JsonArray arr)
			{
				if (!t.IsArray && !IsList(t)) return existing;
				Type et = ElementType(t);
				var items = arr.Select(n => Read(n, et, null)).ToList();
				IList list = t.IsArray ? Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < items.Count; i++) { if (t.IsArray) list[i] = items[i]; else list.Add(items[i]); }
				return list;
			}
			if (t.IsPrimitive || t == typeof(string) || t.IsArray || IsList(t)) return existing;
			object obj = existing ?? (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t));
			var jo = (JsonObject)node;
			foreach (var f in Fields(t))
				if (jo.TryGetPropertyValue(f.Name, out JsonNode n)) f.SetValue(obj, Read(n, f.FieldType, f.GetValue(obj)));
			return obj;
		}
	}
}
