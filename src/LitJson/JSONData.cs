/*
 * A leaf JSON value that holds its text and a flag telling whether the text was quoted. WriteJSON
 * escapes and quotes strings but writes other text as it is. Serialize picks a binary tag from the
 * text, trying string or null, then bool, then int, and falling back to double.
 */
using System.Globalization;
using System.IO;
using System.Text;

namespace LitJson
{
    /// <summary>
    /// A value: a string (quoted) or the raw text of a number, true, false or null.
    /// </summary>
    public class JSONData : JSONNode
    {
        private string m_Data;
        private bool m_IsString;

        internal JSONData(string aData, bool aIsString)
        {
            m_Data = aData;
            m_IsString = aIsString;
        }

        // What a missing key or index reads as: "", 0, false, no children.
        internal static JSONData Missing()
        {
            return new JSONData("", true);
        }

        public override string ToString()
        {
            return m_Data;
        }

        internal override void WriteJSON(StringBuilder sb)
        {
            if (m_IsString)
                WriteString(sb, m_Data);
            else
                sb.Append(m_Data);
        }

        internal override void Serialize(BinaryWriter writer)
        {
            int i;
            if (m_IsString || m_Data == "null")
            {
                writer.Write((byte)JSONBinaryTag.Value);
                writer.Write(m_Data);
            }
            else if (m_Data == "true" || m_Data == "false")
            {
                writer.Write((byte)JSONBinaryTag.BoolValue);
                writer.Write(m_Data == "true");
            }
            else if (int.TryParse(m_Data, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out i)
                && i.ToString(CultureInfo.InvariantCulture) == m_Data)
            {
                writer.Write((byte)JSONBinaryTag.IntValue);
                writer.Write(i);
            }
            else
            {
                writer.Write((byte)JSONBinaryTag.DoubleValue);
                // Any other numeric text is stored as a double, so "1.5e3" is written as 1500.
                writer.Write(double.Parse(m_Data, NumberStyles.Float, CultureInfo.InvariantCulture));
            }
        }
    }
}
