// Stand-in for the JSONObject asset (Defective Studios' JSONObject for Unity): a JSON value
// (object, array, string, number, bool or null) that parses and prints real JSON. Parsing is
// handed to System.Text.Json; the tree keeps the asset's shape (type, list, keys, str, n, i, b).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL, BAKED }

	public Type type = Type.NULL;
	/// <summary>The values of an array or object (for an object, in the order of keys).</summary>
	public List<JSONObject> list;
	/// <summary>The field names of an object, parallel to list.</summary>
	public List<string> keys;
	/// <summary>The text of a string (escapes decoded), or the raw text of a baked value.</summary>
	public string str;
	/// <summary>True when the number is a whole number held in i.</summary>
	public bool useInt;
	public long i;
	public bool b;
	private double num;

	/// <summary>The number as a float (the whole number when useInt).</summary>
	public float n
	{
		get { return useInt ? (float)i : (float)num; }
		set { num = value; useInt = false; i = (long)value; }
	}

	public float f { get { return n; } }

	public bool isContainer { get { return type == Type.ARRAY || type == Type.OBJECT; } }
	public bool IsNumber { get { return type == Type.NUMBER; } }
	public bool IsNull { get { return type == Type.NULL; } }
	public bool IsString { get { return type == Type.STRING; } }
	public bool IsArray { get { return type == Type.ARRAY; } }
	public bool IsObject { get { return type == Type.OBJECT; } }

	/// <summary>Number of elements or fields; -1 for a value that is no container.</summary>
	public int Count { get { return list == null ? -1 : list.Count; } }

	#region Construction

	public JSONObject() { }

	public JSONObject(Type t)
	{
		type = t;
		if (t == Type.ARRAY)
		{
			list = new List<JSONObject>();
		}
		else if (t == Type.OBJECT)
		{
			list = new List<JSONObject>();
			keys = new List<string>();
		}
	}

	public JSONObject(bool b)
	{
		type = Type.BOOL;
		this.b = b;
	}

	public JSONObject(float f)
	{
		type = Type.NUMBER;
		n = f;
	}

	public JSONObject(double d)
	{
		type = Type.NUMBER;
		num = d;
		i = (long)d;
	}

	public JSONObject(int i)
	{
		type = Type.NUMBER;
		SetInt(i);
	}

	public JSONObject(long l)
	{
		type = Type.NUMBER;
		SetInt(l);
	}

	/// <summary>
	/// Parses JSON text. Text that is not JSON gives a NULL value (and a warning), never an
	/// exception. maxDepth -2 means no limit; levels past the limit are kept as raw (baked) text
	/// when storeExcessLevels, else dropped. strict asks for an object or array at the top.
	/// </summary>
	public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
	{
		Parse(str, maxDepth, storeExcessLevels, strict);
	}

	public static JSONObject CreateStringObject(string val)
	{
		JSONObject obj = new JSONObject();
		obj.type = Type.STRING;
		obj.str = val;
		return obj;
	}

	private void SetInt(long value)
	{
		useInt = true;
		i = value;
		num = value;
	}

	#endregion

	#region Parsing

	private static readonly JsonDocumentOptions ParseOptions = new JsonDocumentOptions
	{
		AllowTrailingCommas = true,
		CommentHandling = JsonCommentHandling.Skip,
		MaxDepth = 1024,
	};

	private void Parse(string text, int maxDepth, bool storeExcessLevels, bool strict)
	{
		type = Type.NULL;
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		string trimmed = text.Trim();
		if (trimmed.Length == 0)
		{
			return;
		}
		if (strict && trimmed[0] != '[' && trimmed[0] != '{')
		{
			UnityEngine.Debug.LogWarning("Improper (strict) JSON formatting.  First character must be [ or {");
			return;
		}
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(trimmed, ParseOptions))
			{
				Fill(doc.RootElement, maxDepth, storeExcessLevels);
			}
		}
		catch (JsonException)
		{
			// The asset took bare words case-insensitively and numbers in any culture-free form.
			double d;
			if (string.Equals(trimmed, "true", StringComparison.OrdinalIgnoreCase))
			{
				type = Type.BOOL;
				b = true;
			}
			else if (string.Equals(trimmed, "false", StringComparison.OrdinalIgnoreCase))
			{
				type = Type.BOOL;
				b = false;
			}
			else if (string.Equals(trimmed, "null", StringComparison.OrdinalIgnoreCase))
			{
				type = Type.NULL;
			}
			else if (double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
			{
				SetNumber(trimmed, d);
			}
			else
			{
				UnityEngine.Debug.LogWarning("improper JSON formatting:" + text);
			}
		}
	}

	private void Fill(JsonElement e, int depth, bool storeExcessLevels)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				type = Type.OBJECT;
				list = new List<JSONObject>();
				keys = new List<string>();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					JSONObject child = Child(p.Value, depth, storeExcessLevels);
					if (child != null)
					{
						keys.Add(p.Name);
						list.Add(child);
					}
				}
				break;
			case JsonValueKind.Array:
				type = Type.ARRAY;
				list = new List<JSONObject>();
				foreach (JsonElement item in e.EnumerateArray())
				{
					JSONObject child = Child(item, depth, storeExcessLevels);
					if (child != null)
					{
						list.Add(child);
					}
				}
				break;
			case JsonValueKind.String:
				type = Type.STRING;
				str = e.GetString();
				break;
			case JsonValueKind.Number:
				{
					string raw = e.GetRawText();
					SetNumber(raw, double.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture));
				}
				break;
			case JsonValueKind.True:
				type = Type.BOOL;
				b = true;
				break;
			case JsonValueKind.False:
				type = Type.BOOL;
				b = false;
				break;
			default:
				type = Type.NULL;
				break;
		}
	}

	/// <summary>Null when the child lies past the depth limit and is dropped.</summary>
	private static JSONObject Child(JsonElement e, int depth, bool storeExcessLevels)
	{
		bool container = e.ValueKind == JsonValueKind.Object || e.ValueKind == JsonValueKind.Array;
		if (depth == 0 && container)
		{
			if (!storeExcessLevels)
			{
				return null;
			}
			JSONObject baked = new JSONObject();
			baked.type = Type.BAKED;
			baked.str = e.GetRawText();
			return baked;
		}
		JSONObject obj = new JSONObject();
		obj.Fill(e, depth < 0 ? depth : depth - 1, storeExcessLevels);
		return obj;
	}

	private void SetNumber(string raw, double d)
	{
		type = Type.NUMBER;
		long l;
		if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
		{
			SetInt(l);
		}
		else
		{
			useInt = false;
			num = d;
			i = (d >= long.MinValue && d <= long.MaxValue) ? (long)d : 0;
		}
	}

	#endregion

	#region Building

	public void Add(string str) { Add(CreateStringObject(str)); }

	/// <summary>Appends to an array; a value that is not yet an array becomes one. Null is skipped.</summary>
	public void Add(JSONObject obj)
	{
		if (obj == null)
		{
			return;
		}
		if (type != Type.ARRAY)
		{
			type = Type.ARRAY;
			if (list == null)
			{
				list = new List<JSONObject>();
			}
		}
		list.Add(obj);
	}

	public void AddField(string name, bool val) { AddField(name, new JSONObject(val)); }
	public void AddField(string name, float val) { AddField(name, new JSONObject(val)); }
	public void AddField(string name, double val) { AddField(name, new JSONObject(val)); }
	public void AddField(string name, int val) { AddField(name, new JSONObject(val)); }
	public void AddField(string name, long val) { AddField(name, new JSONObject(val)); }
	public void AddField(string name, string val) { AddField(name, CreateStringObject(val)); }

	/// <summary>
	/// Appends a field; a value that is not yet an object becomes one (an array's elements get
	/// their indexes as names). A null value is skipped.
	/// </summary>
	public void AddField(string name, JSONObject obj)
	{
		if (obj == null)
		{
			return;
		}
		if (type != Type.OBJECT)
		{
			if (keys == null)
			{
				keys = new List<string>();
			}
			if (type == Type.ARRAY)
			{
				for (int index = keys.Count; index < list.Count; index++)
				{
					keys.Add(index.ToString(CultureInfo.InvariantCulture));
				}
			}
			else if (list == null)
			{
				list = new List<JSONObject>();
			}
			type = Type.OBJECT;
		}
		keys.Add(name);
		list.Add(obj);
	}

	public void SetField(string name, bool val) { SetField(name, new JSONObject(val)); }
	public void SetField(string name, int val) { SetField(name, new JSONObject(val)); }

	/// <summary>Replaces the field's value in place, or adds the field when it is missing.</summary>
	public void SetField(string name, JSONObject obj)
	{
		int index = IndexOfKey(name);
		if (index >= 0 && obj != null)
		{
			list[index] = obj;
			return;
		}
		if (index >= 0)
		{
			RemoveField(name);
		}
		AddField(name, obj);
	}

	public void RemoveField(string name)
	{
		int index = IndexOfKey(name);
		if (index >= 0)
		{
			list.RemoveAt(index);
			keys.RemoveAt(index);
		}
	}

	#endregion

	#region Reading

	private int IndexOfKey(string name)
	{
		if (type != Type.OBJECT || keys == null)
		{
			return -1;
		}
		return keys.IndexOf(name);
	}

	public bool HasField(string name)
	{
		return IndexOfKey(name) >= 0;
	}

	/// <summary>The field's value, or null when this is no object or has no such field.</summary>
	public JSONObject GetField(string name)
	{
		int index = IndexOfKey(name);
		return index >= 0 ? list[index] : null;
	}

	public JSONObject this[int index]
	{
		get { return list != null && index >= 0 && index < list.Count ? list[index] : null; }
		set
		{
			if (list != null && index >= 0 && index < list.Count)
			{
				list[index] = value;
			}
		}
	}

	public JSONObject this[string index]
	{
		get { return GetField(index); }
		set { SetField(index, value); }
	}

	// Number conversions of a value: numbers as they are, strings that hold a number, bools as 1/0.
	private bool TryDouble(out double value)
	{
		switch (type)
		{
			case Type.NUMBER:
				value = useInt ? i : num;
				return true;
			case Type.BOOL:
				value = b ? 1 : 0;
				return true;
			case Type.STRING:
				return double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}
		value = 0;
		return false;
	}

	private bool TryLong(out long value)
	{
		if (type == Type.NUMBER && useInt)
		{
			value = i;
			return true;
		}
		if (type == Type.STRING && long.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
		{
			return true;
		}
		double d;
		if (TryDouble(out d) && d >= long.MinValue && d <= long.MaxValue)
		{
			value = (long)d;
			return true;
		}
		value = 0;
		return false;
	}

	private bool TryBool(out bool value)
	{
		switch (type)
		{
			case Type.BOOL:
				value = b;
				return true;
			case Type.NUMBER:
				value = (useInt ? i : num) != 0;
				return true;
			case Type.STRING:
				if (bool.TryParse(str, out value))
				{
					return true;
				}
				double d;
				if (double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				{
					value = d != 0;
					return true;
				}
				break;
		}
		value = false;
		return false;
	}

	/// <summary>A string value as it is; a number or bool as its JSON text; else null.</summary>
	private string AsText()
	{
		switch (type)
		{
			case Type.STRING:
			case Type.BAKED:
				return str;
			case Type.NUMBER:
			case Type.BOOL:
			case Type.OBJECT:
			case Type.ARRAY:
				return Print();
		}
		return null;
	}

	// GetField(ref field, name): sets field and returns true when the field exists and converts;
	// else leaves field as it was (or sets the fallback) and returns false.

	public bool GetField(ref bool field, string name)
	{
		JSONObject obj = GetField(name);
		bool value;
		if (obj != null && obj.TryBool(out value))
		{
			field = value;
			return true;
		}
		return false;
	}

	public bool GetField(ref bool field, string name, bool fallback)
	{
		if (GetField(ref field, name))
		{
			return true;
		}
		field = fallback;
		return false;
	}

	public bool GetField(ref float field, string name)
	{
		JSONObject obj = GetField(name);
		double value;
		if (obj != null && obj.TryDouble(out value))
		{
			field = (float)value;
			return true;
		}
		return false;
	}

	public bool GetField(ref int field, string name)
	{
		JSONObject obj = GetField(name);
		long value;
		if (obj != null && obj.TryLong(out value))
		{
			field = (int)value;
			return true;
		}
		return false;
	}

	public bool GetField(ref int field, string name, int fallback)
	{
		if (GetField(ref field, name))
		{
			return true;
		}
		field = fallback;
		return false;
	}

	public bool GetField(ref string field, string name)
	{
		JSONObject obj = GetField(name);
		if (obj != null)
		{
			field = obj.AsText();
			return true;
		}
		return false;
	}

	public bool GetField(ref string field, string name, string fallback)
	{
		if (GetField(ref field, name))
		{
			return true;
		}
		field = fallback;
		return false;
	}

	// Get<Kind>(name, fallback): the field's value, or the fallback when it is missing or does not
	// convert.

	public string GetString(string name, string fallback = "")
	{
		JSONObject obj = GetField(name);
		return obj == null || obj.type == Type.NULL ? fallback : obj.AsText();
	}

	public int GetInt(string name, int fallback = 0)
	{
		JSONObject obj = GetField(name);
		long value;
		return obj != null && obj.TryLong(out value) ? (int)value : fallback;
	}

	public float GetFloat(string name, float fallback = 0f)
	{
		JSONObject obj = GetField(name);
		double value;
		return obj != null && obj.TryDouble(out value) ? (float)value : fallback;
	}

	public bool GetBool(string name, bool fallback = false)
	{
		JSONObject obj = GetField(name);
		bool value;
		return obj != null && obj.TryBool(out value) ? value : fallback;
	}

	/// <summary>
	/// The field as an enum value: a string by the value's name (any case) or number, a number by
	/// its value; the fallback when the field is missing or names no value of the enum.
	/// </summary>
	public T GetEnum<T>(string key, T defaultValue = default(T)) where T : struct, Enum
	{
		T value;
		JSONObject obj = GetField(key);
		return obj != null && obj.TryEnum(out value) ? value : defaultValue;
	}

	/// <summary>Sets field to the enum value of the field (see GetEnum), else to the fallback.</summary>
	public bool GetFieldEnum<T>(ref T field, string name, T fallback) where T : struct, Enum
	{
		T value;
		JSONObject obj = GetField(name);
		if (obj != null && obj.TryEnum(out value))
		{
			field = value;
			return true;
		}
		field = fallback;
		return false;
	}

	private bool TryEnum<T>(out T value) where T : struct, Enum
	{
		long number;
		if (type == Type.STRING && !string.IsNullOrEmpty(str) && !char.IsDigit(str[0]) && str[0] != '-')
		{
			return Enum.TryParse(str.Trim(), true, out value) && Enum.IsDefined(typeof(T), value);
		}
		if ((type == Type.NUMBER || type == Type.STRING) && TryLong(out number))
		{
			value = (T)Enum.ToObject(typeof(T), number);
			return true;
		}
		value = default(T);
		return false;
	}

	/// <summary>A missing value (null) is false, any value is true.</summary>
	public static implicit operator bool(JSONObject o)
	{
		return o != null;
	}

	#endregion

	#region Printing

	/// <summary>The value as JSON text; pretty puts each element on its own line, tab-indented.</summary>
	public string Print(bool pretty = false)
	{
		StringBuilder sb = new StringBuilder();
		Write(sb, pretty, 0);
		return sb.ToString();
	}

	public override string ToString()
	{
		return Print();
	}

	private void Write(StringBuilder sb, bool pretty, int depth)
	{
		switch (type)
		{
			case Type.BAKED:
				sb.Append(str);
				break;
			case Type.STRING:
				if (str == null)
				{
					sb.Append("null");
				}
				else
				{
					WriteString(sb, str);
				}
				break;
			case Type.NUMBER:
				WriteNumber(sb);
				break;
			case Type.BOOL:
				sb.Append(b ? "true" : "false");
				break;
			case Type.NULL:
				sb.Append("null");
				break;
			case Type.OBJECT:
			case Type.ARRAY:
				{
					bool isObject = type == Type.OBJECT;
					sb.Append(isObject ? '{' : '[');
					int count = list == null ? 0 : list.Count;
					for (int index = 0; index < count; index++)
					{
						if (index > 0)
						{
							sb.Append(',');
						}
						if (pretty)
						{
							sb.Append('\n');
							sb.Append('\t', depth + 1);
						}
						if (isObject)
						{
							WriteString(sb, index < keys.Count ? keys[index] : index.ToString(CultureInfo.InvariantCulture));
							sb.Append(pretty ? ": " : ":");
						}
						if (list[index] == null)
						{
							sb.Append("null");
						}
						else
						{
							list[index].Write(sb, pretty, depth + 1);
						}
					}
					if (pretty && count > 0)
					{
						sb.Append('\n');
						sb.Append('\t', depth);
					}
					sb.Append(isObject ? '}' : ']');
				}
				break;
		}
	}

	private void WriteNumber(StringBuilder sb)
	{
		if (useInt)
		{
			sb.Append(i.ToString(CultureInfo.InvariantCulture));
		}
		else if (double.IsNaN(num))
		{
			sb.Append("\"NaN\"");
		}
		else if (double.IsPositiveInfinity(num))
		{
			sb.Append("\"Infinity\"");
		}
		else if (double.IsNegativeInfinity(num))
		{
			sb.Append("\"-Infinity\"");
		}
		else if ((double)(float)num == num)
		{
			// A value set from a float prints as that float (0.1f as 0.1, not 0.10000000149011612).
			sb.Append(((float)num).ToString("R", CultureInfo.InvariantCulture));
		}
		else
		{
			sb.Append(num.ToString("R", CultureInfo.InvariantCulture));
		}
	}

	/// <summary>A JSON string literal of s (DeltaDNA's MiniJSON writes its strings with it too).</summary>
	internal static void WriteString(StringBuilder sb, string s)
	{
		sb.Append('"');
		foreach (char c in s)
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
					if (c < 0x20)
					{
						sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
					}
					else
					{
						sb.Append(c);
					}
					break;
			}
		}
		sb.Append('"');
	}

	#endregion
}
