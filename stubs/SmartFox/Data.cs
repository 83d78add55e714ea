// Stand-in for SmartFox 2X's data containers (Sfs2X.Entities.Data): SFSObject and SFSArray with typed Put/Get, lenient numeric reads, dumps and JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Sfs2X.Entities.Data
{
    public interface ISFSObject
    {
        bool ContainsKey(string key);
        string[] GetKeys();
        SFSDataWrapper GetData(string key);
        int Size();
        bool GetBool(string key);
        int GetInt(string key);
        long GetLong(string key);
        float GetFloat(string key);
        double GetDouble(string key);
        string GetUtfString(string key);
        ISFSObject GetSFSObject(string key);
        ISFSArray GetSFSArray(string key);
        string[] GetUtfStringArray(string key);
        void PutBool(string key, bool val);
        void PutInt(string key, int val);
        void PutLong(string key, long val);
        void PutFloat(string key, float val);
        void PutDouble(string key, double val);
        void PutUtfString(string key, string val);
        void PutSFSObject(string key, ISFSObject val);
        void PutSFSArray(string key, ISFSArray val);
        void PutUtfStringArray(string key, string[] val);
        string GetDump();
        string ToJson();
    }

    public interface ISFSArray : IEnumerable
    {
        int Size();
        int Count { get; }
        object GetElementAt(int index);
        void RemoveElementAt(int index);
        int GetInt(int index);
        string GetUtfString(int index);
        ISFSObject GetSFSObject(int index);
        ISFSArray GetSFSArray(int index);
        void AddInt(int val);
        void AddUtfString(string val);
        void AddSFSObject(ISFSObject val);
        void AddSFSArray(ISFSArray val);
        string GetDump();
        string ToJson();
    }

    public class SFSDataWrapper
    {
        /// <summary>
        /// Type here is a lowercase name such as "utf_string", "int" or "sfs_object", taken from
        /// SFSValue.TypeName, whereas the SmartFox client's wrapper carries a numeric data type
        /// code.
        /// </summary>
        public string Type { get; }
        public object Data { get; }
        public SFSDataWrapper(string type, object data) { Type = type; Data = data; }
    }

    internal static class SFSValue
    {
        internal static T Read<T>(object v, string where) => (T)Read(v, typeof(T), where);

        static object Read(object v, Type target, string where)
        {
            if (v == null) return target.IsValueType ? Activator.CreateInstance(target) : null;
            if (target.IsInstanceOfType(v)) return v;
            try
            {
                if (target == typeof(string)) return v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v.ToString();
                if (target == typeof(bool) && v is string s) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
                if (target.IsPrimitive && v is IConvertible) return Convert.ChangeType(v, target, CultureInfo.InvariantCulture);
                if (target.IsArray && v is IEnumerable e && !(v is string))
                {
                    var items = e.Cast<object>().ToList();
                    var arr = Array.CreateInstance(target.GetElementType(), items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(Read(items[i], target.GetElementType(), where), i);
                    return arr;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException) { }
            throw new InvalidCastException($"SFS value {where} is {TypeName(v)} ({v}), not {target.Name}");
        }

        internal static string TypeName(object v)
        {
            switch (v)
            {
                case null: return "null";
                case string _: return "utf_string";
                case ISFSObject _: return "sfs_object";
                case ISFSArray _: return "sfs_array";
                case string[] _: return "utf_string_array";
                case Array a: return TypeName(Activator.CreateInstance(a.GetType().GetElementType())) + "_array";
                default: return v.GetType() == typeof(bool) ? "bool" : v.GetType().Name.ToLowerInvariant().Replace("int32", "int").Replace("int64", "long").Replace("int16", "short").Replace("single", "float");
            }
        }

        internal static object Copy(object v)
        {
            if (v is SFSObject o) return o.Clone();
            if (v is SFSArray a) return a.Clone();
            if (v is Array arr) return arr.Clone();
            return v;
        }

        internal static void Dump(StringBuilder sb, object v, int indent)
        {
            var pad = new string(' ', indent * 2);
            if (v is SFSObject o)
            {
                sb.Append("{\n");
                foreach (var kv in o.Entries) { sb.Append(pad).Append("  (").Append(TypeName(kv.Value)).Append(") ").Append(kv.Key).Append(": "); Dump(sb, kv.Value, indent + 1); sb.Append('\n'); }
                sb.Append(pad).Append('}');
            }
            else if (v is SFSArray a)
            {
                sb.Append("[\n");
                foreach (var e in a.Items) { sb.Append(pad).Append("  (").Append(TypeName(e)).Append(") "); Dump(sb, e, indent + 1); sb.Append('\n'); }
                sb.Append(pad).Append(']');
            }
            else if (v is Array arr && !(v is string)) sb.Append('[').Append(string.Join(", ", arr.Cast<object>().Select(x => Read<string>(x, "")))).Append(']');
            else sb.Append(v == null ? "null" : v is bool b ? (b ? "true" : "false") : Read<string>(v, ""));
        }

        internal static void Json(Utf8JsonWriter w, object v)
        {
            switch (v)
            {
                case null: w.WriteNullValue(); break;
                case bool b: w.WriteBooleanValue(b); break;
                case string s: w.WriteStringValue(s); break;
                case byte _: case short _: case int _: case long _: w.WriteNumberValue(Convert.ToInt64(v)); break;
                case float f: w.WriteNumberValue(f); break;
                case double d: w.WriteNumberValue(d); break;
                case SFSObject o: w.WriteStartObject(); foreach (var kv in o.Entries) { w.WritePropertyName(kv.Key); Json(w, kv.Value); } w.WriteEndObject(); break;
                case SFSArray a: w.WriteStartArray(); foreach (var e in a.Items) Json(w, e); w.WriteEndArray(); break;
                case IEnumerable e: w.WriteStartArray(); foreach (var x in e) Json(w, x); w.WriteEndArray(); break;
                default: w.WriteStringValue(v.ToString()); break;
            }
        }

        internal static string ToJson(object v)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                using (var w = new Utf8JsonWriter(ms)) Json(w, v);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        internal static object FromJson(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return SFSObject.From(e);
                case JsonValueKind.Array: return SFSArray.From(e);
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Number: return e.TryGetInt32(out var i) ? i : e.TryGetInt64(out var l) ? l : (object)e.GetDouble();
                default: return null;
            }
        }
    }

    public class SFSObject : ISFSObject
    {
        readonly Dictionary<string, object> data = new Dictionary<string, object>();
        readonly List<string> order = new List<string>();

        internal IEnumerable<KeyValuePair<string, object>> Entries => order.Select(k => new KeyValuePair<string, object>(k, data[k]));

        public static SFSObject NewInstance() => new SFSObject();

        public static SFSObject NewFromJsonData(string json)
        {
            using (var doc = JsonDocument.Parse(json)) return From(doc.RootElement);
        }

        internal static SFSObject From(JsonElement e)
        {
            var o = new SFSObject();
            foreach (var p in e.EnumerateObject()) o.Put(p.Name, SFSValue.FromJson(p.Value));
            return o;
        }

        internal SFSObject Clone()
        {
            var o = new SFSObject();
            foreach (var kv in Entries) o.Put(kv.Key, SFSValue.Copy(kv.Value));
            return o;
        }

        internal void Put(string key, object val)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (!data.ContainsKey(key)) order.Add(key);
            data[key] = val;
        }

        /// <summary>
        /// A missing key gives the type's default here (0, false or null), and a stored value of
        /// another type is converted where it can be, for instance a stored long read by GetInt, a
        /// stored int read by GetUtfString, or the string "1" read by GetBool as true; the SmartFox
        /// client's typed getters cast the stored value instead, so reading it as a different type
        /// throws.
        /// </summary>
        T Get<T>(string key) => data.TryGetValue(key, out var v) ? SFSValue.Read<T>(v, "'" + key + "'") : default;

        public bool ContainsKey(string key) => key != null && data.ContainsKey(key);
        public string[] GetKeys() => order.ToArray();
        public SFSDataWrapper GetData(string key) => data.TryGetValue(key, out var v) ? new SFSDataWrapper(SFSValue.TypeName(v), v) : null;
        public int Size() => order.Count;

        public bool GetBool(string key) => Get<bool>(key);
        public int GetInt(string key) => Get<int>(key);
        public long GetLong(string key) => Get<long>(key);
        public float GetFloat(string key) => Get<float>(key);
        public double GetDouble(string key) => Get<double>(key);
        public string GetUtfString(string key) => Get<string>(key);
        public ISFSObject GetSFSObject(string key) => Get<ISFSObject>(key);
        public ISFSArray GetSFSArray(string key) => Get<ISFSArray>(key);
        public string[] GetUtfStringArray(string key) => Get<string[]>(key);

        public void PutBool(string key, bool val) => Put(key, val);
        public void PutInt(string key, int val) => Put(key, val);
        public void PutLong(string key, long val) => Put(key, val);
        public void PutFloat(string key, float val) => Put(key, val);
        public void PutDouble(string key, double val) => Put(key, val);
        public void PutUtfString(string key, string val) => Put(key, val);
        public void PutSFSObject(string key, ISFSObject val) => Put(key, val);
        public void PutSFSArray(string key, ISFSArray val) => Put(key, val);
        public void PutUtfStringArray(string key, string[] val) => Put(key, val);

        public string GetDump() { var sb = new StringBuilder(); SFSValue.Dump(sb, this, 0); return sb.ToString(); }
        public string ToJson() => SFSValue.ToJson(this);
        public override string ToString() => ToJson();
    }

    public class SFSArray : ISFSArray
    {
        internal readonly List<object> Items = new List<object>();

        public static SFSArray NewInstance() => new SFSArray();

        public static SFSArray NewFromJsonData(string json)
        {
            using (var doc = JsonDocument.Parse(json)) return From(doc.RootElement);
        }

        internal static SFSArray From(JsonElement e)
        {
            var a = new SFSArray();
            foreach (var x in e.EnumerateArray()) a.Items.Add(SFSValue.FromJson(x));
            return a;
        }

        internal SFSArray Clone()
        {
            var a = new SFSArray();
            foreach (var x in Items) a.Items.Add(SFSValue.Copy(x));
            return a;
        }

        T Get<T>(int index) => SFSValue.Read<T>(Items[index], "[" + index + "]");

        public int Size() => Items.Count;
        public int Count => Items.Count;
        public object GetElementAt(int index) => Items[index];
        public void RemoveElementAt(int index) => Items.RemoveAt(index);
        public IEnumerator GetEnumerator() => Items.GetEnumerator();

        public int GetInt(int index) => Get<int>(index);
        public string GetUtfString(int index) => Get<string>(index);
        public ISFSObject GetSFSObject(int index) => Get<ISFSObject>(index);
        public ISFSArray GetSFSArray(int index) => Get<ISFSArray>(index);

        public void AddInt(int val) => Items.Add(val);
        public void AddUtfString(string val) => Items.Add(val);
        public void AddSFSObject(ISFSObject val) => Items.Add(val);
        public void AddSFSArray(ISFSArray val) => Items.Add(val);

        public string GetDump() { var sb = new StringBuilder(); SFSValue.Dump(sb, this, 0); return sb.ToString(); }
        public string ToJson() => SFSValue.ToJson(this);
        public override string ToString() => ToJson();
    }
}
