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
			return JSONNode.Parse(aJSON);
		}
	}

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

		public virtual int Count
		{
			get { return 0; }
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

		public override bool Equals(object obj)
		{
			return ReferenceEquals(this, obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		internal static string Escape(string text)
		{
			var sb = new StringBuilder(text.Length + 2);
			foreach (char c in text)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
						break;
				}
			}
			return sb.ToString();
		}

		public static JSONNode Parse(string aJSON)
		{
			if (string.IsNullOrWhiteSpace(aJSON)) return null;
			int pos = 0;
			return new Parser(aJSON).ReadValue(ref pos);
		}

		// A forgiving reader: strings are unescaped, anything else up to , ] } is kept as its text.
		class Parser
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
				if (c == '{') return ReadObject(ref pos);
				if (c == '[') return ReadArray(ref pos);
				if (c == '"') return new JSONData(ReadString(ref pos));
				return new JSONData(ReadBare(ref pos));
			}

			JSONClass ReadObject(ref int pos)
			{
				var obj = new JSONClass();
				pos++;
				while (true)
				{
					SkipSpace(ref pos);
					if (pos >= s.Length) return obj;
					if (s[pos] == '}') { pos++; return obj; }
					if (s[pos] == ',') { pos++; continue; }
					string key = s[pos] == '"' ? ReadString(ref pos) : ReadBare(ref pos, ':');
					SkipSpace(ref pos);
					if (pos < s.Length && s[pos] == ':') pos++;
					obj[key] = ReadValue(ref pos);
				}
			}

			JSONArray ReadArray(ref int pos)
			{
				var arr = new JSONArray();
				pos++;
				while (true)
				{
					SkipSpace(ref pos);
					if (pos >= s.Length) return arr;
					if (s[pos] == ']') { pos++; return arr; }
					if (s[pos] == ',') { pos++; continue; }
					arr.Add(ReadValue(ref pos));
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
						switch (e)
						{
							case 'n': sb.Append('\n'); break;
							case 'r': sb.Append('\r'); break;
							case 't': sb.Append('\t'); break;
							case 'b': sb.Append('\b'); break;
							case 'f': sb.Append('\f'); break;
							case 'u':
								if (pos + 4 <= s.Length)
								{
									sb.Append((char)Convert.ToInt32(s.Substring(pos, 4), 16));
									pos += 4;
								}
								break;
							default: sb.Append(e); break;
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

		public override int Count
		{
			get { return m_List.Count; }
		}

		public void Add(JSONNode aItem)
		{
			m_List.Add(aItem);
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

		public override int Count
		{
			get { return m_Dict.Count; }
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
				arr.Add(value);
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
