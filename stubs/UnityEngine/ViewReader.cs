// Stand-in for the Unity engine (not the real engine): reads views (prefabs) and serialized fields from JSON
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static partial class Serializer
	{
		internal sealed class Context
		{
			internal GameObject root;      // where {"ref": PATH} paths start
			internal string source;        // for messages
			internal bool strict;          // unknown fields are reported (views), not ignored (JsonUtility)
			internal readonly List<Action> late = new List<Action>();
		}

		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		// A full type name, looked up in every loaded assembly (and the ones they reference).
		internal static Type FindType(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			lock (types)
			{
				if (types.TryGetValue(name, out Type t)) return t;
				t = Search(name);
				if (t == null)
				{
					foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
						foreach (AssemblyName r in a.GetReferencedAssemblies())
							try { Assembly.Load(r); } catch (Exception) { }
					t = Search(name);
				}
				if (t != null) types[name] = t;
				return t;
			}
		}
		static Type Search(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name, false);
				if (t != null) return t;
			}
			return null;
		}

		// Builds a view as an asset: inactive and outside the scene until it is instantiated.
		internal static GameObject ReadView(string json, string source)
		{
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
			{
				Context ctx = new Context { source = source, strict = true };
				GameObject root = Build(doc.RootElement, null, ctx);
				ctx.root = root;
				foreach (Action a in ctx.late) a();
				return root;
			}
		}

		static GameObject Build(JsonElement e, Transform parent, Context ctx)
		{
			string name = Str(e, "name");
			GameObject g;
			if (e.TryGetProperty("view", out JsonElement view))
			{
				GameObject prefab = Resources.Load(view.GetString(), typeof(GameObject)) as GameObject;
				if (prefab == null) { Debug.LogError(ctx.source + ": no view " + view.GetString()); g = new GameObject(name ?? "Missing", true); }
				else g = (GameObject)Engine.Instantiate(prefab, null, false, true);
				g.name = name ?? (prefab != null ? prefab.name : "Missing");
				if (e.TryGetProperty("fields", out JsonElement overrides))
					foreach (JsonProperty p in overrides.EnumerateObject())
					{
						JsonProperty prop = p;
						int dot = prop.Name.LastIndexOf('.');
						Type ct = dot > 0 ? FindType(prop.Name.Substring(0, dot)) : null;
						Component c = ct != null ? g.GetComponent(ct) : null;
						if (c == null) { Debug.LogError(ctx.source + ": no component for override " + prop.Name); continue; }
						FieldInfo f = Field(c.GetType(), prop.Name.Substring(dot + 1));
						if (f == null) { Debug.LogError(ctx.source + ": unknown field " + prop.Name); continue; }
						ctx.late.Add(() => f.SetValue(c, Read(prop.Value, f.FieldType, f.GetValue(c), ctx)));
					}
			}
			else
			{
				g = new GameObject(name ?? "GameObject", true);
				List<Component> listed = new List<Component>();
				if (e.TryGetProperty("components", out JsonElement comps))
					foreach (JsonElement ce in comps.EnumerateArray())
					{
						string typeName = Str(ce, "type");
						Type type = FindType(typeName);
						if (type == null || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError(ctx.source + ": no component type " + typeName); continue; }
						Component c = Array.Find(g.components.ToArray(), x => x.GetType() == type && !listed.Contains(x)) ?? g.AddComponent(type);
						if (c == null) continue;
						listed.Add(c);
						if (ce.TryGetProperty("enabled", out JsonElement en) && c is Behaviour b) b.m_Enabled = en.GetBoolean();
						if (ce.TryGetProperty("fields", out JsonElement fields)) ctx.late.Add(() => ReadFields(c, fields, ctx));
					}
				if (e.TryGetProperty("children", out JsonElement children))
					foreach (JsonElement ch in children.EnumerateArray()) Build(ch, g.transform, ctx);
			}
			if (e.TryGetProperty("active", out JsonElement active)) g.activeSelfValue = active.GetBoolean();
			if (parent != null) { g.transform.parentT = parent; parent.children.Add(g.transform); }
			return g;
		}

		static string Str(JsonElement e, string key) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

		internal static void ReadFields(object target, JsonElement obj, Context ctx)
		{
			if (obj.ValueKind != JsonValueKind.Object) return;
			foreach (JsonProperty p in obj.EnumerateObject())
			{
				FieldInfo f = Field(target.GetType(), p.Name);
				if (f == null) { if (ctx.strict) Debug.LogError(ctx.source + ": no serialized field " + p.Name + " on " + target.GetType().FullName); continue; }
				f.SetValue(target, Read(p.Value, f.FieldType, f.GetValue(target), ctx));
			}
		}

		internal static object Read(JsonElement e, Type t, object current, Context ctx)
		{
			if (typeof(Object).IsAssignableFrom(t)) return ReadRef(e, t, ctx);
			if (e.ValueKind == JsonValueKind.Null) return IsPlainClass(t) ? current ?? New(t) : t.IsValueType ? current : null;
			if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0) || (e.ValueKind == JsonValueKind.String && bool.Parse(e.GetString()));
			if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
			if (t == typeof(char)) return e.ValueKind == JsonValueKind.String ? e.GetString()[0] : (char)e.GetInt32();
			if (t.IsPrimitive)
			{
				string raw = e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
				return Convert.ChangeType(t == typeof(float) || t == typeof(double) ? double.Parse(raw, CultureInfo.InvariantCulture) : (object)decimal.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture), t, CultureInfo.InvariantCulture);
			}
			if (t.IsArray || IsList(t))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				List<object> items = new List<object>();
				if (e.ValueKind == JsonValueKind.Array) foreach (JsonElement x in e.EnumerateArray()) items.Add(Read(x, et, null, ctx));
				if (t.IsArray) { Array a = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
				IList list = (IList)New(t);
				foreach (object x in items) list.Add(x);
				return list;
			}
			if (typeof(UnityEventBase).IsAssignableFrom(t))
			{
				UnityEventBase ev = (UnityEventBase)(current ?? New(t));
				ev.persistentCalls = new List<PersistentCall>();
				if (e.ValueKind == JsonValueKind.Array) foreach (JsonElement c in e.EnumerateArray()) ReadCall(ev, c, ctx);
				return ev;
			}
			if (IsPlainClass(t))
			{
				object obj = current ?? New(t);
				ReadFields(obj, e, ctx);
				return obj;
			}
			return current;
		}

		// {"ref": PATH[, "type": T]} inside the view, {"asset": RESOURCE_PATH}, or null.
		static Object ReadRef(JsonElement e, Type t, Context ctx)
		{
			if (e.ValueKind != JsonValueKind.Object) return null;
			string asset = Str(e, "asset");
			if (asset != null) return Resources.Load(asset, t);
			string path = Str(e, "ref");
			return path == null ? null : Resolve(path, Str(e, "type"), t, ctx);
		}

		static Object Resolve(string path, string typeName, Type t, Context ctx)
		{
			Transform found = ctx.root != null ? ctx.root.transform.Find(path) : null;
			if (found == null) { Debug.LogError(ctx.source + ": no object at " + path); return null; }
			Type want = FindType(typeName) ?? t;
			if (want == typeof(GameObject) || want == typeof(Object)) return found.gameObject;
			Component c = found.gameObject.GetComponent(want);
			if (c == null) Debug.LogError(ctx.source + ": no " + want.Name + " on " + path);
			return c;
		}

		static void ReadCall(UnityEventBase ev, JsonElement c, Context ctx)
		{
			PersistentCall call = new PersistentCall { method = Str(c, "method") };
			call.target = Resolve(Str(c, "target") ?? "", Str(c, "type"), typeof(GameObject), ctx);
			if (c.TryGetProperty("arg", out JsonElement arg))
			{
				call.hasArg = true;
				switch (arg.ValueKind)
				{
					case JsonValueKind.Number: call.arg = arg.TryGetInt32(out int i) && !arg.GetRawText().Contains(".") ? (object)i : arg.GetSingle(); break;
					case JsonValueKind.String: call.arg = arg.GetString(); break;
					case JsonValueKind.True: case JsonValueKind.False: call.arg = arg.GetBoolean(); break;
					case JsonValueKind.Object: call.arg = ReadRef(arg, typeof(Object), ctx); break;
				}
			}
			ev.persistentCalls.Add(call);
		}
	}
}
