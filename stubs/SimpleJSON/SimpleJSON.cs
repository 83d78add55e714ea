// Replacement for SimpleJSON: a small lenient JSON parser (unquoted words are strings) and writer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => new JSONReader(aJSON ?? "").ReadDocument();
    }

    // A node; a missing key or index reads as an empty node whose Value is "".
    public class JSONNode
    {
        public virtual JSONNode this[string aKey] => new JSONNode();
        public virtual string Value => "";

        public virtual void Add(string aKey, JSONNode aItem) { }

        public int AsInt => int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : (int)AsDouble;
        private double AsDouble => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0.0;
        public JSONArray AsArray => this as JSONArray;

        public static implicit operator JSONNode(string s) => new JSONData(s);
        public static implicit operator string(JSONNode d) => d?.Value;

        public override string ToString() { var sb = new StringBuilder(); Write(sb); return sb.ToString(); }
        internal virtual void Write(StringBuilder sb) => sb.Append("null");

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s ?? "")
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
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        private readonly List<JSONNode> list = new List<JSONNode>();

        public override void Add(string aKey, JSONNode aItem) => list.Add(aItem);

        public IEnumerator<JSONNode> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < list.Count; i++) { if (i > 0) sb.Append(','); (list[i] ?? new JSONNode()).Write(sb); }
            sb.Append(']');
        }
    }

    public class JSONClass : JSONNode
    {
        private readonly List<KeyValuePair<string, JSONNode>> members = new List<KeyValuePair<string, JSONNode>>();

        private int IndexOf(string key) => members.FindIndex(m => m.Key == key);

        /// <summary>
        /// A missing key gives a fresh empty node that is neither stored in the object nor equal to
        /// null; SimpleJSON's JSONClass returns a lazy creator that compares equal to null and adds
        /// itself to the object when assigned.
        /// </summary>
        public override JSONNode this[string aKey] { get { int i = IndexOf(aKey); return i >= 0 ? members[i].Value : new JSONNode(); } }

        public override void Add(string aKey, JSONNode aItem)
        {
            // Only a null key gets a generated Guid; an empty key is stored as "", whereas
            // SimpleJSON gives empty keys a Guid too.
            aKey = aKey ?? Guid.NewGuid().ToString();
            int i = IndexOf(aKey);
            var member = new KeyValuePair<string, JSONNode>(aKey, aItem);
            if (i >= 0) members[i] = member; else members.Add(member);
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < members.Count; i++)
            {
                if (i > 0) sb.Append(',');
                WriteString(sb, members[i].Key);
                sb.Append(':');
                (members[i].Value ?? new JSONNode()).Write(sb);
            }
            sb.Append('}');
        }
    }

    // A value. Given strings are written quoted; parsed numbers, booleans and null are written bare.
    public class JSONData : JSONNode
    {
        private readonly string data;
        private readonly bool bare;

        public JSONData(string aData) { data = aData; }
        internal JSONData(string aData, bool isBare) { data = aData; bare = isBare; }

        public override string Value => data;

        internal override void Write(StringBuilder sb)
        {
            // SimpleJSON's JSONData quotes every value it writes; here a parsed 5 or true is
            // written back bare as 5 or true, not "5" or "true".
            if (bare) sb.Append(data); else WriteString(sb, data);
        }
    }

    internal sealed class JSONReader
    {
        private readonly string s;
        private int pos;

        public JSONReader(string text) { s = text; }

        public JSONNode ReadDocument()
        {
            SkipSpace();
            if (pos >= s.Length) return null;
            var node = ReadValue();
            SkipSpace();
            if (pos < s.Length) throw new FormatException("JSON: unexpected '" + s[pos] + "' at " + pos);
            return node;
        }

        private void SkipSpace() { while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++; }

        private JSONNode ReadValue()
        {
            SkipSpace();
            if (pos >= s.Length) throw new FormatException("JSON: unexpected end");
            char c = s[pos];
            if (c == '{') return ReadObject();
            if (c == '[') return ReadArray();
            if (c == '"' || c == '\'') return new JSONData(ReadQuoted(), false);
            string word = ReadWord();
            bool bare = word == "true" || word == "false" || word == "null"
                || double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
            return new JSONData(word, bare);
        }

        private JSONClass ReadObject()
        {
            var obj = new JSONClass();
            pos++;
            SkipSpace();
            if (Peek('}')) { pos++; return obj; }
            while (true)
            {
                SkipSpace();
                string key = pos < s.Length && (s[pos] == '"' || s[pos] == '\'') ? ReadQuoted() : ReadWord();
                SkipSpace();
                Expect(':');
                obj.Add(key, ReadValue());
                SkipSpace();
                if (Peek(',')) { pos++; continue; }
                Expect('}');
                return obj;
            }
        }

        private JSONArray ReadArray()
        {
            var arr = new JSONArray();
            pos++;
            SkipSpace();
            if (Peek(']')) { pos++; return arr; }
            while (true)
            {
                arr.Add(null, ReadValue());
                SkipSpace();
                if (Peek(',')) { pos++; continue; }
                Expect(']');
                return arr;
            }
        }

        private bool Peek(char c) => pos < s.Length && s[pos] == c;

        private void Expect(char c)
        {
            if (!Peek(c)) throw new FormatException("JSON: expected '" + c + "' at " + pos);
            pos++;
        }

        private string ReadWord()
        {
            int start = pos;
            while (pos < s.Length && ",:]}".IndexOf(s[pos]) < 0) pos++;
            if (pos == start) throw new FormatException("JSON: value expected at " + pos);
            return s.Substring(start, pos - start).Trim();
        }

        private string ReadQuoted()
        {
            char quote = s[pos++];
            var sb = new StringBuilder();
            while (pos < s.Length && s[pos] != quote)
            {
                char c = s[pos++];
                if (c != '\\' || pos >= s.Length) { sb.Append(c); continue; }
                char e = s[pos++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber));
                        pos += 4;
                        break;
                    default: sb.Append(e); break;
                }
            }
            Expect(quote);
            return sb.ToString();
        }
    }
}
