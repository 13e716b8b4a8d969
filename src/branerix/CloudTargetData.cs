/*
 * Plain record of one cloud target, filled from explicit values, from an IKEY or from a JSON node.
 * ConvertToJsonNode and the JSONNode constructor mirror each other, so a record written by
 * CloudDataManager.flush comes back with the same fields when the file is reloaded.
 */
using System;
using System.Text;
using LitJson;

namespace branerix
{
    public class CloudTargetData
    {
        public string keyId;
        public string imgName;
        public string keyGrounp;
        public string sourceId;
        public string content;
        public int width;
        public int height;
        public string lastReference;
        public KeyType type;
        public int syncFlag;

        public CloudTargetData(string KeyID, string img, string KeyGrounp, string SourceID, string Content, int Width, int Height, KeyType keyType = KeyType.NONE, string LastRerence = "", int sync = 0)
        {
            keyId = KeyID;
            imgName = img;
            keyGrounp = KeyGrounp;
            sourceId = SourceID;
            content = Content;
            width = Width;
            height = Height;
            // An empty LastRerence is replaced by the current local time in yyyy-MM-dd HH:mm:ss
            // form.
            if (string.IsNullOrEmpty(LastRerence))
                lastReference = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            else
                lastReference = LastRerence;
            type = keyType;
            syncFlag = sync;
        }

        public CloudTargetData(IKEY key)
        {
            keyId = key.KeyID;
            imgName = key.ImgName;
            keyGrounp = key.KeyGroup;
            sourceId = key.SourceID;
            content = key.Content;
            width = key.Width;
            height = key.Height;
            lastReference = key.Reference;
            type = key.getType();
            // Records built from a key carry syncFlag 1; the explicit constructor defaults it to
            // 0.
            syncFlag = 1;
        }

        public CloudTargetData(JSONNode node)
        {
            keyId = node["keyId"].ToString();
            imgName = node["imgName"].ToString();
            keyGrounp = node["keyGrounp"].ToString();
            sourceId = node["sourceId"].ToString();
            content = node["content"].ToString();
            width = node["width"].AsInt;
            height = node["height"].AsInt;
            lastReference = node["lastReference"].ToString();
            // type is stored as the enum's integer value and cast back here; a width written as
            // "640" reads back as 640 through AsInt.
            type = (KeyType)node["type"].AsInt;
            syncFlag = node["syncFlag"].AsInt;
        }

        public JSONNode ConvertToJsonNode()
        {
            // Every value, including width, height, type and syncFlag, is written as a JSON
            // string, the text ones escaped. The reader turns the numeric ones back with AsInt.
            string json = "{\"keyId\":\"" + Escape(keyId)
                + "\",\"imgName\":\"" + Escape(imgName)
                + "\", \"keyGrounp\":\"" + Escape(keyGrounp)
                + "\", \"sourceId\":\"" + Escape(sourceId)
                + "\", \"content\":\"" + Escape(content)
                + "\", \"width\":\"" + width
                + "\", \"height\":\"" + height
                + "\", \"lastReference\":\"" + Escape(lastReference)
                + "\", \"type\":\"" + (int)type
                + "\", \"syncFlag\":\"" + syncFlag
                + "\"}";
            return JSONNode.Parse(json);
        }

        private static string Escape(string text)
        {
            StringBuilder sb = new StringBuilder();
            JSONNode.WriteString(sb, text ?? "");
            // WriteString emits the text with quotes round it; dropping the first and last
            // character leaves only the escaped content, and null is written as empty text.
            return sb.ToString(1, sb.Length - 2);
        }
    }
}
