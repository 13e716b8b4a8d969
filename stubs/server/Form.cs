// Part of the cloud service stand-in: a request's fields from its urlencoded or multipart/form-data body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

static class Form
{
    public static Dictionary<string, byte[]> Read(HttpListenerRequest req)
    {
        var f = new Dictionary<string, byte[]>();
        if (!req.HasEntityBody) return f;
        byte[] body;
        using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
        string type = req.ContentType ?? "";
        Match b = Regex.Match(type, "boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
        if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && b.Success)
            Multipart(f, body, b.Groups[1].Value);
        else
            AddUrlEncoded(f, Encoding.UTF8.GetString(body));
        return f;
    }

    public static void AddUrlEncoded(Dictionary<string, byte[]> f, string s)
    {
        foreach (string pair in s.Split('&'))
        {
            if (pair == "") continue;
            int eq = pair.IndexOf('=');
            string k = eq < 0 ? pair : pair.Substring(0, eq);
            string v = eq < 0 ? "" : pair.Substring(eq + 1);
            f[Uri.UnescapeDataString(k.Replace('+', ' '))] = Encoding.UTF8.GetBytes(Uri.UnescapeDataString(v.Replace('+', ' ')));
        }
    }

    public static string Text(Dictionary<string, byte[]> f, string name)
    {
        byte[] v;
        return f.TryGetValue(name, out v) ? Encoding.UTF8.GetString(v) : "";
    }

    // Parts are "--boundary CRLF headers CRLF CRLF data CRLF", closed by "--boundary--".
    static void Multipart(Dictionary<string, byte[]> f, byte[] body, string boundary)
    {
        byte[] delim = Encoding.ASCII.GetBytes("--" + boundary);
        byte[] headEndMark = { 13, 10, 13, 10 };
        int pos = IndexOf(body, delim, 0);
        while (pos >= 0)
        {
            int start = pos + delim.Length + 2;
            int next = IndexOf(body, delim, start);
            int headEnd = IndexOf(body, headEndMark, start);
            if (next < 0 || headEnd < 0 || headEnd > next) break;
            string head = Encoding.UTF8.GetString(body, start, headEnd - start);
            Match name = Regex.Match(head, "[;\\s]name=\"?([^\";\\r\\n]*)\"?", RegexOptions.IgnoreCase);
            int dataStart = headEnd + 4, dataEnd = next - 2;
            if (name.Success && dataEnd >= dataStart)
            {
                byte[] d = new byte[dataEnd - dataStart];
                Buffer.BlockCopy(body, dataStart, d, 0, d.Length);
                f[name.Groups[1].Value] = d;
            }
            pos = next;
        }
    }

    static int IndexOf(byte[] data, byte[] pat, int from)
    {
        for (int i = from; i <= data.Length - pat.Length; i++)
        {
            int j = 0;
            while (j < pat.Length && data[i + j] == pat[j]) j++;
            if (j == pat.Length) return i;
        }
        return -1;
    }
}
