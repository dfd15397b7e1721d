// Stand-in for the SimpleJSON package: a JSON node tree (JSONNode and its object, array, string,
// number, bool and null nodes), parsed through System.Text.Json and written back as compact JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        /// <summary>The node tree of a JSON text; null for null or empty text; throws on invalid text.</summary>
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            using (var doc = JsonDocument.Parse(text)) return FromElement(doc.RootElement);
        }

        static JSONNode FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JSONObject();
                    foreach (var p in e.EnumerateObject()) obj[p.Name] = FromElement(p.Value);
                    return obj;
                case JsonValueKind.Array:
                    var arr = new JSONArray();
                    foreach (var item in e.EnumerateArray()) arr.Add(FromElement(item));
                    return arr;
                case JsonValueKind.String: return new JSONString(e.GetString());
                case JsonValueKind.Number: return new JSONNumber(e.GetDouble());
                case JsonValueKind.True: return new JSONBool(true);
                case JsonValueKind.False: return new JSONBool(false);
                default: return new JSONNull();
            }
        }
    }

    /// <summary>
    /// A JSON value. Reading a key that is not there (or reading any key of a node that is no
    /// object) gives a JSONNull: IsNull is true, the other Is… checks are false, the numbers are 0,
    /// AsBool is false, Value is "" and AsObject is a new empty object.
    /// </summary>
    public abstract class JSONNode
    {
        public virtual JSONNode this[string key]
        {
            get => new JSONNull();
            set => throw new InvalidOperationException("JSON node is not an object: " + GetType().Name);
        }

        public virtual string Value { get => ""; set { } }

        public virtual bool IsNull => false;
        public virtual bool IsString => false;
        public virtual bool IsNumber => false;
        public virtual bool IsBoolean => false;

        public virtual double AsDouble
        {
            get => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0.0;
        }
        public virtual int AsInt => (int)AsDouble;
        public virtual bool AsBool => bool.TryParse(Value, out var b) && b;
        public JSONObject AsObject => this as JSONObject ?? new JSONObject();

        public virtual void Add(string key, JSONNode item) => throw new InvalidOperationException("JSON node is not an object: " + GetType().Name);
        public virtual void Add(JSONNode item) => throw new InvalidOperationException("JSON node is not an array: " + GetType().Name);

        /// <summary>Compact JSON text.</summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal abstract void Write(StringBuilder sb);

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
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        public static implicit operator JSONNode(string s) => s == null ? new JSONNull() : new JSONString(s);
    }

    /// <summary>Keys keep the order they were first added in; setting an existing key replaces its value in place.</summary>
    public class JSONObject : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        readonly OrderedDictionary<string, JSONNode> theItems = new OrderedDictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            get => theItems.TryGetValue(key, out var node) ? node : new JSONNull();
            set => theItems[key] = value ?? new JSONNull();
        }

        public override void Add(string key, JSONNode item) => this[key] = item;

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => theItems.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (var pair in theItems)
            {
                if (!first) sb.Append(',');
                first = false;
                WriteString(sb, pair.Key);
                sb.Append(':');
                pair.Value.Write(sb);
            }
            sb.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> theItems = new List<JSONNode>();

        public override void Add(JSONNode item) => theItems.Add(item ?? new JSONNull());
        /// <summary>Arrays have no keys: the item is appended.</summary>
        public override void Add(string key, JSONNode item) => Add(item);

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < theItems.Count; i++)
            {
                if (i > 0) sb.Append(',');
                theItems[i].Write(sb);
            }
            sb.Append(']');
        }
    }

    public class JSONString : JSONNode
    {
        string theValue;

        public JSONString(string value) { theValue = value ?? ""; }

        public override string Value { get => theValue; set => theValue = value ?? ""; }
        public override bool IsString => true;

        internal override void Write(StringBuilder sb) => WriteString(sb, theValue);
    }

    public class JSONNumber : JSONNode
    {
        double theValue;

        public JSONNumber(double value) { theValue = value; }

        public override string Value
        {
            get => theValue.ToString("R", CultureInfo.InvariantCulture);
            set { if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) theValue = d; }
        }
        public override bool IsNumber => true;
        public override double AsDouble => theValue;
        public override bool AsBool => theValue != 0.0;

        internal override void Write(StringBuilder sb) => sb.Append(Value);
    }

    public class JSONBool : JSONNode
    {
        bool theValue;

        public JSONBool(bool value) { theValue = value; }

        public override string Value
        {
            get => theValue ? "true" : "false";
            set { if (bool.TryParse(value, out var b)) theValue = b; }
        }
        public override bool IsBoolean => true;
        public override double AsDouble => theValue ? 1.0 : 0.0;
        public override bool AsBool => theValue;

        internal override void Write(StringBuilder sb) => sb.Append(Value);
    }

    /// <summary>
    /// JSON null, also what a missing key reads as. Its Value is "" (no text), so a default of
    /// new JSONNull().Value parses back (JSON.Parse("") is null) to a null node; its JSON text is "null".
    /// </summary>
    public class JSONNull : JSONNode
    {
        public override bool IsNull => true;

        internal override void Write(StringBuilder sb) => sb.Append("null");
    }
}
