// Stand-in for Unity's JsonUtility: public and [SerializeField] fields, nested classes only when
// [Serializable], lists and arrays; unknown keys are ignored.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static T FromJson<T>(string json)
		{
			if (string.IsNullOrEmpty(json)) return default(T);
			// Unity's FromJson throws for MonoBehaviour and ScriptableObject types, but this stub
			// creates any type it can instantiate.
			object target = Activator.CreateInstance(typeof(T), true);
			Overwrite(json, target);
			return (T)target;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (!string.IsNullOrEmpty(json)) Overwrite(json, objectToOverwrite);
		}

		public static string ToJson(object obj)
		{
			var sb = new StringBuilder();
			Write(sb, obj);
			return sb.ToString();
		}

		private static void Overwrite(string json, object target)
		{
			JsonDocument doc;
			try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }); }
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
			using (doc)
			{
				if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
				Fill(doc.RootElement, target);
			}
		}

		private static IEnumerable<FieldInfo> Fields(Type t)
		{
			return Scene.AllFields(t).Where(f => !f.IsInitOnly && !f.IsLiteral && !f.IsStatic
				&& (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false)
				&& !Scene.IsStandIn(f.DeclaringType));
		}

		private static bool Serializable(Type t)
		{
			// Fields that hold an engine Object are skipped here, whereas Unity's JsonUtility
			// writes them as instance IDs.
			return t.IsPrimitive || t == typeof(string) || t.IsEnum || t == typeof(decimal)
				|| (t.IsArray && t.GetArrayRank() == 1 && Serializable(t.GetElementType()))
				|| (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]))
				|| (!typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false));
		}

		private static void Fill(JsonElement obj, object target)
		{
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				if (!Serializable(f.FieldType) || !obj.TryGetProperty(f.Name, out JsonElement v)) continue;
				f.SetValue(target, Read(v, f.FieldType, f.GetValue(target)));
			}
		}

		private static object Read(JsonElement v, Type t, object current)
		{
			if (t == typeof(string))
				return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? null : v.GetRawText();
			if (t == typeof(bool))
				return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.String && bool.TryParse(v.GetString(), out bool b) && b);
			if (t.IsPrimitive || t == typeof(decimal) || t.IsEnum)
			{
				string raw = v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
				if (!double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) d = 0;
				Type target = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
				object n = target == typeof(float) || target == typeof(double) || target == typeof(decimal)
					? Convert.ChangeType(d, target, CultureInfo.InvariantCulture)
					: Convert.ChangeType(Math.Truncate(d), target, CultureInfo.InvariantCulture);
				return t.IsEnum ? Enum.ToObject(t, n) : n;
			}
			if (t.IsArray || t.IsGenericType)
			{
				Type elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				var items = new List<object>();
				if (v.ValueKind == JsonValueKind.Array)
					foreach (JsonElement e in v.EnumerateArray()) items.Add(Read(e, elem, null));
				if (t.IsArray)
				{
					Array a = Array.CreateInstance(elem, items.Count);
					for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
					return a;
				}
				var list = (IList)Activator.CreateInstance(t);
				foreach (object o in items) list.Add(o);
				return list;
			}
			object inst = current ?? Activator.CreateInstance(t, true);
			if (v.ValueKind == JsonValueKind.Object) Fill(v, inst);
			return inst;
		}

		private static void Write(StringBuilder sb, object value)
		{
			switch (value)
			{
				case null: sb.Append("null"); return;
				case string s: sb.Append(JsonSerializer.Serialize(s)); return;
				case bool b: sb.Append(b ? "true" : "false"); return;
				case Enum e: sb.Append(Convert.ToInt64(e)); return;
				case IFormattable n when value.GetType().IsPrimitive || value is decimal: sb.Append(n.ToString(null, CultureInfo.InvariantCulture)); return;
				case IEnumerable list:
					sb.Append('[');
					bool firstItem = true;
					foreach (object o in list) { if (!firstItem) sb.Append(','); firstItem = false; Write(sb, o); }
					sb.Append(']');
					return;
			}
			sb.Append('{');
			bool first = true;
			foreach (FieldInfo f in Fields(value.GetType()))
			{
				if (!Serializable(f.FieldType)) continue;
				if (!first) sb.Append(',');
				first = false;
				sb.Append('"').Append(f.Name).Append("\":");
				Write(sb, f.GetValue(value));
			}
			sb.Append('}');
		}
	}
}
