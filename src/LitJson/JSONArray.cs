/*
 * An ordered JSON array node. Items are appended with Add and read by index, and the array writes
 * itself out as JSON text or in the binary form that JSONNode.LoadFromFile reads. An index out of
 * range returns a new missing value instead of throwing.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LitJson
{
    public class JSONArray : JSONNode
    {
        private List<JSONNode> m_List = new List<JSONNode>();

        public JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= m_List.Count)
                    return JSONData.Missing();
                return m_List[aIndex];
            }
        }

        public int Count
        {
            get { return m_List.Count; }
        }

        public void Add(JSONNode aItem)
        {
            m_List.Add(aItem);
        }

        internal override void WriteJSON(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < m_List.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                m_List[i].WriteJSON(sb);
            }
            sb.Append(']');
        }

        internal override void Serialize(BinaryWriter writer)
        {
            writer.Write((byte)JSONBinaryTag.Array);
            // The item count is written before the items, so the reader knows how many nodes to
            // read back.
            writer.Write(m_List.Count);
            foreach (JSONNode node in m_List)
                node.Serialize(writer);
        }
    }
}
