// Stands in for Unity's engine: JsonUtility (public and [SerializeField] fields, nested [Serializable] classes, lists and arrays).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Fields are picked by Cloner.IsSerialized and Supported, from the base class down, and
	/// written with System.Text.Json. FromJson builds a new instance and fills each field that has
	/// a matching property. Where a value cannot be read as the field's type, the field keeps its
	/// current value.
	/// </summary>
	public static class JsonUtility
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static IEnumerable<FieldInfo> FieldsOf(Type t)
		{
			var chain = new List<Type>();
			for (; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType) chain.Insert(0, t);
			foreach (var ct in chain)
				foreach (var f in ct.GetFields(Fields))
					if (Cloner.IsSerialized(f) && Supported(f.FieldType)) yield return f;
		}

		static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		static bool Supported(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && !IsList(t.GetElementType()) && Supported(t.GetElementType());
			if (IsList(t)) { var e = t.GetGenericArguments()[0]; return !e.IsArray && !IsList(e) && Supported(e); }
			// Fields that refer to engine objects are skipped in this stub, where Unity's
			// JsonUtility writes them as instance IDs.
			if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
			return !t.IsGenericType && (t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "UnityEngine"));
		}

		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			using var ms = new System.IO.MemoryStream();
			using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				WriteObject(w, obj, obj.GetType(), 0);
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		static void WriteObject(Utf8JsonWriter w, object obj, Type t, int depth)
		{
			w.WriteStartObject();
			if (depth < 10)
				foreach (var f in FieldsOf(t))
				{
					w.WritePropertyName(f.Name);
					WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
				}
			w.WriteEndObject();
		}

		static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
		{
			if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
			else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
			else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
			else if (t == typeof(float)) w.WriteRawValue(((float)v).ToString("R", CultureInfo.InvariantCulture));
			else if (t == typeof(double)) w.WriteRawValue(((double)v).ToString("R", CultureInfo.InvariantCulture));
			else if (t == typeof(char)) w.WriteNumberValue((char)v);
			else if (t.IsPrimitive || t == typeof(decimal)) w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture));
			else if (t.IsArray || IsList(t))
			{
				var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				w.WriteStartArray();
				if (v != null) foreach (var item in (IEnumerable)v) WriteValue(w, item, et, depth);
				w.WriteEndArray();
			}
			else WriteObject(w, v ?? Create(t), t, depth);
		}

		static object Create(Type t) => t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true);

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			object obj = Create(type);
			return Fill(obj, Parse(json));
		}

		static JsonElement Parse(string json)
		{
			JsonElement root;
			try { using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }); root = doc.RootElement.Clone(); }
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
			if (root.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
			return root;
		}

		static object Fill(object obj, JsonElement e)
		{
			foreach (var f in FieldsOf(obj.GetType()))
				if (e.TryGetProperty(f.Name, out var v)) f.SetValue(obj, Read(v, f.FieldType, f.GetValue(obj)));
			return obj;
		}

		static object Read(JsonElement v, Type t, object current)
		{
			try
			{
				if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? current : v.GetRawText();
				if (t == typeof(bool)) return v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0;
				if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
				if (t.IsPrimitive || t == typeof(decimal))
				{
					if (v.ValueKind == JsonValueKind.Number) return Convert.ChangeType(t == typeof(float) || t == typeof(double) || t == typeof(decimal) ? (object)v.GetDouble() : Math.Truncate(v.GetDouble()), t, CultureInfo.InvariantCulture);
					if (v.ValueKind == JsonValueKind.String) return Convert.ChangeType(v.GetString(), t, CultureInfo.InvariantCulture);
					return current;
				}
				if (t.IsArray || IsList(t))
				{
					if (v.ValueKind != JsonValueKind.Array) return current;
					var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
					var items = new List<object>();
					foreach (var item in v.EnumerateArray()) items.Add(Read(item, et, et.IsValueType ? Activator.CreateInstance(et) : null));
					if (t.IsArray) { var a = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
					var l = (IList)Activator.CreateInstance(t);
					foreach (var item in items) l.Add(item);
					return l;
				}
				if (v.ValueKind != JsonValueKind.Object) return current;
				return Fill(current ?? Create(t), v);
			}
			catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException || ex is InvalidOperationException)
			{
				return current;
			}
		}
	}
}
