/*
 * A JSON object node that keeps its pairs in a list, so lookups scan linearly and output follows
 * insertion order. Parsing and binary loading fill it through Add. Writing emits JSON text, or
 * binary with the count first and each key before its value.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LitJson
{
    /// <summary>
    /// A JSON object; keys keep their order, a repeated key keeps its last value.
    /// </summary>
    public class JSONClass : JSONNode
    {
        private List<KeyValuePair<string, JSONNode>> m_Items = new List<KeyValuePair<string, JSONNode>>();

        public override JSONNode this[string aKey]
        {
            get
            {
                foreach (KeyValuePair<string, JSONNode> item in m_Items)
                {
                    if (item.Key == aKey)
                        return item.Value;
                }
                // An absent key yields a missing value rather than null; that value's own string
                // indexer then returns null.
                return JSONData.Missing();
            }
        }

        internal void Add(string aKey, JSONNode aItem)
        {
            // A repeated key overwrites the earlier pair in place, so {"a":1,"b":2,"a":3} keeps
            // the order a, b with a = 3.
            int index = m_Items.FindIndex(item => item.Key == aKey);
            KeyValuePair<string, JSONNode> pair = new KeyValuePair<string, JSONNode>(aKey, aItem);
            if (index >= 0)
                m_Items[index] = pair;
            else
                m_Items.Add(pair);
        }

        internal override void WriteJSON(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < m_Items.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                WriteString(sb, m_Items[i].Key);
                sb.Append(':');
                m_Items[i].Value.WriteJSON(sb);
            }
            sb.Append('}');
        }

        internal override void Serialize(BinaryWriter writer)
        {
            writer.Write((byte)JSONBinaryTag.Class);
            writer.Write(m_Items.Count);
            foreach (KeyValuePair<string, JSONNode> item in m_Items)
            {
                writer.Write(item.Key);
                item.Value.Serialize(writer);
            }
        }
    }
}
