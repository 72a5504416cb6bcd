// Stand-in for SimpleJSON (the old version the app was built with): a JSON tree whose values are kept as
// text. A JSON null or a bare word (number, true, false) reads as its text. A missing key or index gives
// a node that equals null; assigning through it, or asking it AsArray, creates it; [-1] = x appends.
// AsArray of a node that is there but is not an array is null.
// ToString() writes JSON text with every value quoted, as that version did.
using System;
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			if (string.IsNullOrWhiteSpace(aJSON)) return null;
			int pos = 0;
			return new JSONNode.Parser(aJSON).ReadValue(ref pos);
		}
	}

#pragma warning disable CS0660, CS0661	// Equals stays object's (by reference); == adds only that a missing node equals null
	public class JSONNode
	{
		public virtual JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set { }
		}

		public virtual JSONNode this[int aIndex]
		{
			get { return new JSONLazyCreator(this, aIndex); }
			set { }
		}

		public virtual string Value
		{
			get { return string.Empty; }
		}

		public virtual int AsInt
		{
			get
			{
				int i;
				if (int.TryParse(Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out i)) return i;
				double d;
				if (double.TryParse(Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)) return (int)d;
				return 0;
			}
		}

		public virtual bool AsBool
		{
			get
			{
				bool b;
				if (bool.TryParse(Value, out b)) return b;
				return AsInt != 0;
			}
		}

		public virtual JSONArray AsArray
		{
			get { return this as JSONArray; }
		}

		public override string ToString()
		{
			return string.Empty;
		}

		public static implicit operator JSONNode(string s)
		{
			return s == null ? null : new JSONData(s);
		}

		public static implicit operator string(JSONNode d)
		{
			return (d == null) ? null : d.Value;
		}

		// A missing node (JSONLazyCreator) equals null, as in SimpleJSON.
		public static bool operator ==(JSONNode a, object b)
		{
			if (ReferenceEquals(b, null))
			{
				return ReferenceEquals(a, null) || a is JSONLazyCreator;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		// The characters JSON escapes, and the letter after the backslash for each (escaping and parsing).
		const string Plain = "\"\\\n\r\t\b\f", Escaped = "\"\\nrtbf";

		internal static string Escape(string text)
		{
			var sb = new StringBuilder(text.Length + 2);
			foreach (char c in text)
			{
				int k = Plain.IndexOf(c);
				if (k >= 0) sb.Append('\\').Append(Escaped[k]);
				else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
				else sb.Append(c);
			}
			return sb.ToString();
		}

		// A forgiving reader: strings are unescaped, anything else up to , ] } is kept as its text.
		internal class Parser
		{
			readonly string s;

			public Parser(string text)
			{
				s = text;
			}

			void SkipSpace(ref int pos)
			{
				while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
			}

			public JSONNode ReadValue(ref int pos)
			{
				SkipSpace(ref pos);
				if (pos >= s.Length) return new JSONData(string.Empty);
				char c = s[pos];
				if (c == '{' || c == '[') return ReadList(ref pos, (c == '{') ? '}' : ']');
				if (c == '"') return new JSONData(ReadString(ref pos));
				return new JSONData(ReadBare(ref pos));
			}

			// an object (close '}': key, colon, value) or an array (close ']': values)
			JSONNode ReadList(ref int pos, char close)
			{
				JSONNode list = (close == '}') ? new JSONClass() : (JSONNode)new JSONArray();
				pos++;
				while (true)
				{
					SkipSpace(ref pos);
					if (pos >= s.Length) return list;
					if (s[pos] == close) { pos++; return list; }
					if (s[pos] == ',') { pos++; continue; }
					if (close == ']')
					{
						list[-1] = ReadValue(ref pos);
						continue;
					}
					string key = s[pos] == '"' ? ReadString(ref pos) : ReadBare(ref pos, ':');
					SkipSpace(ref pos);
					if (pos < s.Length && s[pos] == ':') pos++;
					list[key] = ReadValue(ref pos);
				}
			}

			string ReadString(ref int pos)
			{
				var sb = new StringBuilder();
				pos++;
				while (pos < s.Length && s[pos] != '"')
				{
					char c = s[pos++];
					if (c == '\\' && pos < s.Length)
					{
						char e = s[pos++];
						int k = Escaped.IndexOf(e);
						if (k >= 0) sb.Append(Plain[k]);
						else if (e != 'u') sb.Append(e);
						else if (pos + 4 <= s.Length)
						{
							sb.Append((char)Convert.ToInt32(s.Substring(pos, 4), 16));
							pos += 4;
						}
					}
					else
					{
						sb.Append(c);
					}
				}
				pos++;
				return sb.ToString();
			}

			string ReadBare(ref int pos, char stop = ',')
			{
				int start = pos;
				while (pos < s.Length && s[pos] != stop && s[pos] != ',' && s[pos] != ']' && s[pos] != '}') pos++;
				return s.Substring(start, pos - start).Trim();
			}
		}
	}

	public class JSONData : JSONNode
	{
		string m_Data;

		public JSONData(string aData)
		{
			m_Data = aData;
		}

		public override string Value
		{
			get { return m_Data; }
		}

		public override string ToString()
		{
			return "\"" + Escape(m_Data) + "\"";
		}
	}

	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> m_List = new List<JSONNode>();

		public override JSONNode this[int aIndex]
		{
			get
			{
				if (aIndex < 0 || aIndex >= m_List.Count) return new JSONLazyCreator(this, aIndex);
				return m_List[aIndex];
			}
			set
			{
				if (aIndex < 0 || aIndex >= m_List.Count) m_List.Add(value);
				else m_List[aIndex] = value;
			}
		}

		public int Count
		{
			get { return m_List.Count; }
		}

		public override string ToString()
		{
			var sb = new StringBuilder("[");
			for (int i = 0; i < m_List.Count; i++)
			{
				if (i > 0) sb.Append(',');
				sb.Append(ReferenceEquals(m_List[i], null) ? "\"\"" : m_List[i].ToString());
			}
			return sb.Append(']').ToString();
		}
	}

	public class JSONClass : JSONNode
	{
		readonly OrderedDictionary<string, JSONNode> m_Dict = new OrderedDictionary<string, JSONNode>();

		public override JSONNode this[string aKey]
		{
			get
			{
				JSONNode node;
				if (aKey != null && m_Dict.TryGetValue(aKey, out node)) return node;
				return new JSONLazyCreator(this, aKey);
			}
			set
			{
				m_Dict[aKey] = value;
			}
		}

		public override string ToString()
		{
			var sb = new StringBuilder("{");
			bool first = true;
			foreach (var pair in m_Dict)
			{
				if (!first) sb.Append(',');
				first = false;
				sb.Append('"').Append(Escape(pair.Key)).Append("\":");
				sb.Append(ReferenceEquals(pair.Value, null) ? "\"\"" : pair.Value.ToString());
			}
			return sb.Append('}').ToString();
		}
	}

	// The node a missing key or index gives: equals null; assigning through it adds it to its parent.
	internal class JSONLazyCreator : JSONNode
	{
		readonly JSONNode m_Parent;
		readonly string m_Key;
		readonly int m_Index;

		public JSONLazyCreator(JSONNode parent, string key)
		{
			m_Parent = parent;
			m_Key = key;
			m_Index = -1;
		}

		public JSONLazyCreator(JSONNode parent, int index)
		{
			m_Parent = parent;
			m_Index = index;
		}

		void Set(JSONNode node)
		{
			if (m_Key != null) m_Parent[m_Key] = node;
			else m_Parent[m_Index] = node;
		}

		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set
			{
				var obj = new JSONClass();
				obj[aKey] = value;
				Set(obj);
			}
		}

		public override JSONNode this[int aIndex]
		{
			get { return new JSONLazyCreator(this, aIndex); }
			set
			{
				var arr = new JSONArray();
				arr[-1] = value;
				Set(arr);
			}
		}

		// asked for as an array, a missing node becomes an empty array at its place (so its Count is 0)
		public override JSONArray AsArray
		{
			get
			{
				var arr = new JSONArray();
				Set(arr);
				return arr;
			}
		}
	}
}
