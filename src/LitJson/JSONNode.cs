/*
 * The base of the JSON tree, together with its parser. Parse walks the text with a shared position
 * index: ParseValue dispatches on the first non-space character to objects, arrays, strings or
 * bare literals, recursing for nested values, and ParseString decodes escapes. Malformed input
 * raises a FormatException that names the character, or the end of input, and its position. Nodes
 * turn back into text through the subclasses' WriteJSON, with WriteString quoting keys and
 * strings. They turn into a tagged binary stream through Serialize, which Deserialize reads back
 * recursively; SaveToFile and LoadFromFile wrap these two in files.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace LitJson
{
    /// <summary>
    /// A node of a JSON tree. Value nodes have no children: their indexers return null.
    /// </summary>
    public abstract class JSONNode
    {
        public virtual JSONNode this[string aKey]
        {
            get { return null; }
        }

        /// <summary>
        /// Integer text parses directly; otherwise a number in int range is truncated toward zero,
        /// so "3.9" gives 3 and "-2.5" gives -2, while "1e10", other text and a missing value give
        /// 0.
        /// </summary>
        public int AsInt
        {
            get
            {
                // ToString is virtual: a value node gives its raw text, and other nodes give their
                // JSON text.
                string text = ToString();
                int i;
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                    return i;
                double d;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)
                    && d >= int.MinValue && d <= int.MaxValue)
                    return (int)d;
                return 0;
            }
        }

        public bool AsBool
        {
            get
            {
                bool b;
                // Only text that bool.TryParse reads as true, such as "true", gives true; anything
                // else, including a missing value, gives false.
                return bool.TryParse(ToString(), out b) && b;
            }
        }

        public JSONArray AsArray
        {
            // Null for any node that is not an array.
            get { return this as JSONArray; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            WriteJSON(sb);
            return sb.ToString();
        }

        internal abstract void WriteJSON(StringBuilder sb);

        internal abstract void Serialize(BinaryWriter writer);

        public void SaveToFile(string aFileName)
        {
            // FileMode.Create replaces an existing file.
            using (BinaryWriter writer = new BinaryWriter(File.Open(aFileName, FileMode.Create)))
            {
                Serialize(writer);
            }
        }

        public static JSONNode LoadFromFile(string aFileName)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(aFileName)))
            {
                return Deserialize(reader);
            }
        }

        private static JSONNode Deserialize(BinaryReader reader)
        {
            // Each node starts with its tag byte; containers then read an Int32 count and that
            // many children.
            JSONBinaryTag tag = (JSONBinaryTag)reader.ReadByte();
            switch (tag)
            {
                case JSONBinaryTag.Array:
                {
                    int count = reader.ReadInt32();
                    JSONArray array = new JSONArray();
                    for (int i = 0; i < count; i++)
                        array.Add(Deserialize(reader));
                    return array;
                }
                case JSONBinaryTag.Class:
                {
                    int count = reader.ReadInt32();
                    JSONClass obj = new JSONClass();
                    for (int i = 0; i < count; i++)
                    {
                        // Object entries read the key string before the value, in the order
                        // JSONClass.Serialize writes them.
                        string key = reader.ReadString();
                        obj.Add(key, Deserialize(reader));
                    }
                    return obj;
                }
                case JSONBinaryTag.Value:
                    return new JSONData(reader.ReadString(), true);
                case JSONBinaryTag.IntValue:
                    return new JSONData(reader.ReadInt32().ToString(CultureInfo.InvariantCulture), false);
                case JSONBinaryTag.DoubleValue:
                    // The "R" format keeps enough digits for the double to read back unchanged.
                    return new JSONData(reader.ReadDouble().ToString("R", CultureInfo.InvariantCulture), false);
                case JSONBinaryTag.BoolValue:
                    return new JSONData(reader.ReadBoolean() ? "true" : "false", false);
                case JSONBinaryTag.FloatValue:
                    return new JSONData(reader.ReadSingle().ToString("R", CultureInfo.InvariantCulture), false);
                default:
                    // An unknown tag stops loading with a FormatException.
                    throw new FormatException("JSON: unknown binary tag " + (int)tag);
            }
        }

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
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        public static JSONNode Parse(string aJSON)
        {
            int pos = 0;
            JSONNode node = ParseValue(aJSON, ref pos);
            SkipSpace(aJSON, ref pos);
            // Anything other than whitespace after the first value is rejected, so "1 2" fails at
            // position 2.
            if (pos < aJSON.Length)
                throw Error(aJSON, pos);
            return node;
        }

        private static JSONNode ParseValue(string s, ref int pos)
        {
            SkipSpace(s, ref pos);
            // Empty or all-space input ends here with an "unexpected end" error.
            if (pos >= s.Length)
                throw Error(s, pos);
            char c = s[pos];
            if (c == '{')
            {
                JSONClass obj = new JSONClass();
                pos++;
                SkipSpace(s, ref pos);
                // An empty object is closed at once; otherwise the loop needs a pair, then either
                // the closing brace or a comma, so a trailing comma fails.
                if (pos < s.Length && s[pos] == '}')
                {
                    pos++;
                    return obj;
                }
                while (true)
                {
                    SkipSpace(s, ref pos);
                    // Keys must be quoted strings.
                    if (pos >= s.Length || s[pos] != '"')
                        throw Error(s, pos);
                    string key = ParseString(s, ref pos);
                    SkipSpace(s, ref pos);
                    Expect(s, ref pos, ':');
                    obj.Add(key, ParseValue(s, ref pos));
                    SkipSpace(s, ref pos);
                    if (pos < s.Length && s[pos] == '}')
                    {
                        pos++;
                        return obj;
                    }
                    Expect(s, ref pos, ',');
                }
            }
            if (c == '[')
            {
                JSONArray array = new JSONArray();
                pos++;
                SkipSpace(s, ref pos);
                // An empty array closes at once; after a comma another value is required, so [1,]
                // fails when the empty literal before ']' is rejected.
                if (pos < s.Length && s[pos] == ']')
                {
                    pos++;
                    return array;
                }
                while (true)
                {
                    array.Add(ParseValue(s, ref pos));
                    SkipSpace(s, ref pos);
                    if (pos < s.Length && s[pos] == ']')
                    {
                        pos++;
                        return array;
                    }
                    Expect(s, ref pos, ',');
                }
            }
            if (c == '"')
                return new JSONData(ParseString(s, ref pos), true);
            int start = pos;
            // A bare literal is the longest run of letters, digits, '+', '-' and '.'. It must be
            // true, false, null, or a number ending in a digit, so "1." and "Infinity" are
            // rejected while "-0.5" and "2e8" pass.
            while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || "+-.".IndexOf(s[pos]) >= 0))
                pos++;
            string text = s.Substring(start, pos - start);
            double d;
            if (text != "true" && text != "false" && text != "null"
                && !(double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)
                && char.IsDigit(text[text.Length - 1])))
                throw Error(s, start);
            // The literal keeps its source text, so "1.50" is stored as written and not
            // reformatted.
            return new JSONData(text, false);
        }

        private static string ParseString(string s, ref int pos)
        {
            StringBuilder sb = new StringBuilder();
            // pos starts on the opening quote, which is skipped; on return pos is just past the
            // closing quote.
            pos++;
            while (pos < s.Length)
            {
                char c = s[pos++];
                if (c == '"')
                    return sb.ToString();
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                // A backslash at the very end breaks out to the unterminated-string error below.
                if (pos >= s.Length)
                    break;
                c = s[pos++];
                switch (c)
                {
                    case '"': case '\\': case '/': sb.Append(c); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        int code;
                        if (pos + 4 > s.Length || !int.TryParse(s.Substring(pos, 4), NumberStyles.AllowHexSpecifier,
                            CultureInfo.InvariantCulture, out code))
                            throw Error(s, pos);
                        sb.Append((char)code);
                        pos += 4;
                        break;
                    default:
                        // Any other escaped character is an error reported at that character.
                        throw Error(s, pos - 1);
                }
            }
            // Running out of text before a closing quote is an error at the end of input.
            throw Error(s, pos);
        }

        private static void SkipSpace(string s, ref int pos)
        {
            // Only space, tab, newline and carriage return count as whitespace.
            while (pos < s.Length && (s[pos] == ' ' || s[pos] == '\t' || s[pos] == '\n' || s[pos] == '\r'))
                pos++;
        }

        private static void Expect(string s, ref int pos, char c)
        {
            if (pos >= s.Length || s[pos] != c)
                throw Error(s, pos);
            pos++;
        }

        private static FormatException Error(string s, int pos)
        {
            // The message shows the offending character in quotes, or "end" when pos is past the
            // text, as in JSON: unexpected 'x' at 4.
            return new FormatException("JSON: unexpected " + (pos < s.Length ? "'" + s[pos] + "'" : "end") + " at " + pos);
        }
    }
}
