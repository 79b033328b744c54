// Stand-in for the Unity engine (not the real engine): JsonUtility over the serialized fields
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Path references like these belong to this stub only, since Unity's JsonUtility stores object
	/// fields by instanceID. An object that is not a Component passes a null root, so it has no
	/// object to look paths up from.
	/// </summary>
	public static class JsonUtility
	{
		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			MemoryStream ms = new MemoryStream();
			using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				WriteObject(w, obj, 0);
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		static void WriteObject(Utf8JsonWriter w, object obj, int depth)
		{
			w.WriteStartObject();
			foreach (FieldInfo f in Serializer.Fields(obj.GetType()))
			{
				w.WritePropertyName(f.Name);
				WriteValue(w, f.GetValue(obj), f.FieldType, depth);
			}
			w.WriteEndObject();
		}

		static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
		{
			if (typeof(Object).IsAssignableFrom(t)) { w.WriteStartObject(); w.WriteNumber("instanceID", v is Object o && o != null ? o.GetInstanceID() : 0); w.WriteEndObject(); }
			else if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
			else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
			else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
			else if (t == typeof(float)) w.WriteNumberValue((float)v);
			else if (t == typeof(double)) w.WriteNumberValue((double)v);
			else if (t == typeof(ulong)) w.WriteNumberValue((ulong)v);
			else if (t == typeof(char)) w.WriteNumberValue((char)v);
			else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
			else if (t.IsArray || Serializer.IsList(t))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				w.WriteStartArray();
				if (v != null) foreach (object x in (IEnumerable)v) WriteValue(w, x, et, depth);
				w.WriteEndArray();
			}
			else if (depth < 7) WriteObject(w, v ?? Serializer.New(t), depth + 1);
			else w.WriteNullValue();
		}

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			object obj = Serializer.New(type);
			Read(json, obj, null);
			Serializer.FillNulls(obj, 0);
			return obj;
		}

		// Refs ({"ref": PATH}) of a component's fields are looked up from its root object.
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
			Read(json, objectToOverwrite, (objectToOverwrite as Component)?.transform.root.gameObject);
		}

		static void Read(string json, object target, GameObject root)
		{
			JsonDocument doc;
			try { doc = JsonDocument.Parse(json); }
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
			using (doc)
			{
				Serializer.Context ctx = new Serializer.Context { root = root, source = "JsonUtility" };
				Serializer.ReadFields(target, doc.RootElement, ctx);
			}
		}
	}
}
