// Stand-in for SimpleJSON (not available here): a small JSON node tree parsed with System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            using (JsonDocument document = JsonDocument.Parse(aJSON))
            {
                return From(document.RootElement);
            }
        }

        private static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONObject obj = new JSONObject();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        obj.Add(p.Name, From(p.Value));
                    }
                    return obj;
                case JsonValueKind.Array:
                    JSONArray array = new JSONArray();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        array.Add(From(item));
                    }
                    return array;
                case JsonValueKind.String:
                    return new JSONString(e.GetString());
                case JsonValueKind.Number:
                    return new JSONNumber(e.GetDouble());
                case JsonValueKind.True:
                    return new JSONBool(true);
                case JsonValueKind.False:
                    return new JSONBool(false);
                default:
                    return new JSONNull();
            }
        }
    }

    // Values convert from their text, so numbers given as strings read as numbers and the other way round.
    public abstract class JSONNode
    {
        // A missing key or index gives an empty node (SimpleJSON's lazy creator): 0, false, null string.
        public virtual JSONNode this[string aKey] => new JSONLazyCreator();

        public virtual JSONNode this[int aIndex] => new JSONLazyCreator();

        public virtual int Count => 0;

        public virtual string Value => "";

        public JSONArray AsArray => this as JSONArray;

        internal virtual double AsDouble =>
            double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0.0;

        public float AsFloat => (float)AsDouble;

        public int AsInt => (int)AsDouble;

        public virtual bool AsBool => bool.TryParse(Value, out bool v) ? v : !string.IsNullOrEmpty(Value);

        internal virtual bool IsNull => false;

        public static implicit operator string(JSONNode d)
        {
            return d == null || d.IsNull ? null : d.Value;
        }

        public static implicit operator int(JSONNode d)
        {
            return d == null ? 0 : d.AsInt;
        }

        public static implicit operator float(JSONNode d)
        {
            return d == null ? 0f : d.AsFloat;
        }

        public static implicit operator bool(JSONNode d)
        {
            return d != null && d.AsBool;
        }
    }

    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> list = new List<JSONNode>();

        public override JSONNode this[int aIndex] =>
            aIndex >= 0 && aIndex < list.Count ? list[aIndex] : new JSONLazyCreator();

        public override int Count => list.Count;

        internal void Add(JSONNode node)
        {
            list.Add(node);
        }
    }

    /// <summary>
    /// Count is not overridden here, so an object reads as 0 entries, unlike SimpleJSON, where
    /// Count gives the number of keys.
    /// </summary>
    internal sealed class JSONObject : JSONNode
    {
        private readonly Dictionary<string, JSONNode> dict = new Dictionary<string, JSONNode>();

        /// <summary>
        /// Read-only in this stub, while SimpleJSON also lets a key be set or added through this
        /// indexer.
        /// </summary>
        public override JSONNode this[string aKey] =>
            aKey != null && dict.TryGetValue(aKey, out JSONNode node) ? node : new JSONLazyCreator();

        internal void Add(string key, JSONNode node)
        {
            dict[key] = node;
        }
    }

    internal sealed class JSONString : JSONNode
    {
        private readonly string data;

        internal JSONString(string aData)
        {
            data = aData;
        }

        public override string Value => data;
    }

    internal sealed class JSONNumber : JSONNode
    {
        private readonly double data;

        internal JSONNumber(double aData)
        {
            data = aData;
        }

        public override string Value => data.ToString("R", CultureInfo.InvariantCulture);

        internal override double AsDouble => data;

        public override bool AsBool => data != 0.0;
    }

    internal sealed class JSONBool : JSONNode
    {
        private readonly bool data;

        internal JSONBool(bool aData)
        {
            data = aData;
        }

        public override string Value => data ? "true" : "false";

        public override bool AsBool => data;
    }

    internal sealed class JSONNull : JSONNode
    {
        public override string Value => "null";

        public override bool AsBool => false;

        internal override bool IsNull => true;
    }

    // What a missing key or index reads as.
    internal sealed class JSONLazyCreator : JSONNode
    {
        /// <summary>
        /// No == operator is defined here, so comparing a missing key's node, or a JSON null, with
        /// null gives false, unlike SimpleJSON, where it gives true; the string conversion still
        /// gives null for both.
        /// </summary>
        internal override bool IsNull => true;
    }
}
