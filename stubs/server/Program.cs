// Stand-in for the SDK's cloud service: licence endpoint, cloud recognition, key packages, catalog files, crash logs.
// Start: mono CloudServer.exe <port, 0 for a free one> <catalog folder>; prints
// "listening on http://127.0.0.1:<port>/", then one line per request.
// POST /auth   licence (Auth.oauthUrl): always refuses, retCode 401005 (the SDK's wrong-key case) and a comment.
// POST /reco   recognition (apis.recognize.recognize): token + JPEG "image" part -> retCode 0 and every catalog target.
// POST /keys   key package (apis.recognize.get_keys): token + files=<id> -> zip holding <catalog>/<id>.db, else 404.
// GET  /files/<path>  a catalog file (bundles, videos) as it is.
// POST /crash  crash log (apis.log.crash): token + content -> stored in <catalog>/crashlogs/, retCode 0.
// Catalog: <catalog>/targets.txt, one target a line, '#' comments, fields split by spaces or tabs:
//   <id> <name> <width> <height> [<resource_type>,<resource id>,<content> ...]
// A content that is not an absolute URL is a path in the catalog, answered as http://<host>/files/<content>.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;

static class Program
{
    static string catalog;
    static int crashCount;

    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: CloudServer <port|0> <catalog folder>");
            return 2;
        }
        int port = int.Parse(args[0]);
        catalog = Path.GetFullPath(args[1]).TrimEnd(Path.DirectorySeparatorChar);
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        string prefix = "http://127.0.0.1:" + port + "/";
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Console.WriteLine("listening on " + prefix);
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            string line = ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " -> ";
            try { line += Handle(ctx); }
            catch (Exception e)
            {
                try { line += Status(ctx, 500, e.Message); } catch (Exception) { line += "failed: " + e.Message; }
            }
            Console.WriteLine(line);
        }
    }

    static string Handle(HttpListenerContext ctx)
    {
        string path = ctx.Request.Url.AbsolutePath;
        Dictionary<string, byte[]> form = Form.Read(ctx.Request);
        if (path.StartsWith("/files/")) return Files(ctx, Uri.UnescapeDataString(path.Substring(7)));
        if (path == "/auth") return Licence(ctx, form);
        if (path != "/reco" && path != "/keys" && path != "/crash") return Status(ctx, 404, "no such endpoint");
        if (Form.Text(form, "token") == "")
            return path == "/keys" ? Status(ctx, 401, "token is missing") : Json(ctx, 402001, "token is missing", "");
        if (path == "/reco") return Reco(ctx, form);
        if (path == "/keys") return Keys(ctx, Form.Text(form, "files"));
        return Crash(ctx, Form.Text(form, "content"));
    }

    static string Licence(HttpListenerContext ctx, Dictionary<string, byte[]> form)
    {
        var fields = new Dictionary<string, byte[]>();
        try
        {
            string data = Form.Text(form, "data").Replace(' ', '+');
            Form.AddUrlEncoded(fields, Encoding.UTF8.GetString(Convert.FromBase64String(data)));
        }
        catch (FormatException) { }
        string appKey = Form.Text(fields, "appKey");
        return Json(ctx, 401005, appKey == "" ? "no appKey in the request" : "appKey " + appKey + " and its secret are not accepted", "");
    }

    static string Reco(HttpListenerContext ctx, Dictionary<string, byte[]> form)
    {
        byte[] image;
        if (!form.TryGetValue("image", out image) || !IsJpeg(image)) return Json(ctx, 402002, "image is not a JPEG", "");
        List<string[]> targets = Targets();
        if (targets.Count == 0) return Json(ctx, 402003, "no target in the catalog", "");
        string host = ctx.Request.Url.GetLeftPart(UriPartial.Authority);
        var sb = new StringBuilder(",\"instances\":[");
        for (int i = 0; i < targets.Count; i++)
        {
            string[] t = targets[i];
            sb.Append(i > 0 ? "," : "").Append("{\"material\":{\"target_id\":").Append(Q(t[0])).Append(",\"name\":").Append(Q(t[1]))
              .Append(",\"width\":").Append(int.Parse(t[2])).Append(",\"height\":").Append(int.Parse(t[3])).Append("},\"resources\":[");
            for (int j = 4; j < t.Length; j++)
            {
                string[] r = t[j].Split(new[] { ',' }, 3);
                if (r.Length < 3) throw new FormatException("targets.txt: resource " + t[j] + " is not type,id,content");
                string content = r[2].Contains("://") ? r[2] : host + "/files/" + r[2].TrimStart('/');
                sb.Append(j > 4 ? "," : "").Append("{\"id\":").Append(Q(r[1])).Append(",\"resource_type\":").Append(Q(r[0]))
                  .Append(",\"resource_data\":{\"content\":").Append(Q(content)).Append("}}");
            }
            sb.Append("]}");
        }
        return Json(ctx, 0, "found " + targets[0][0] + (targets.Count > 1 ? " and " + (targets.Count - 1) + " more" : ""), sb.Append("]").ToString());
    }

    static string Keys(HttpListenerContext ctx, string id)
    {
        string db = Path.Combine(catalog, id + ".db");
        if (id == "" || id != Path.GetFileName(id) || !File.Exists(db)) return Status(ctx, 404, "no key " + id);
        var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        using (Stream s = zip.CreateEntry(id + ".db").Open())
        {
            byte[] d = File.ReadAllBytes(db);
            s.Write(d, 0, d.Length);
        }
        Send(ctx, 200, "application/zip", ms.ToArray());
        return "200 zip of " + id + ".db";
    }

    static string Files(HttpListenerContext ctx, string rel)
    {
        string full = Path.GetFullPath(Path.Combine(catalog, rel));
        if (!full.StartsWith(catalog + Path.DirectorySeparatorChar) || !File.Exists(full)) return Status(ctx, 404, "no file " + rel);
        byte[] d = File.ReadAllBytes(full);
        Send(ctx, 200, "application/octet-stream", d);
        return "200 " + rel + ", " + d.Length + " bytes";
    }

    static string Crash(HttpListenerContext ctx, string content)
    {
        if (content == "") return Json(ctx, 402004, "no crash log content", "");
        string dir = Path.Combine(catalog, "crashlogs");
        Directory.CreateDirectory(dir);
        string name = "crash-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + (++crashCount) + ".txt";
        File.WriteAllText(Path.Combine(dir, name), content);
        return Json(ctx, 0, "crash log stored as crashlogs/" + name, "");
    }

    static List<string[]> Targets()
    {
        var list = new List<string[]>();
        string file = Path.Combine(catalog, "targets.txt");
        if (!File.Exists(file)) return list;
        foreach (string line in File.ReadAllLines(file))
        {
            string l = line.Trim();
            if (l == "" || l.StartsWith("#")) continue;
            string[] p = l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length < 4) throw new FormatException("targets.txt: " + l);
            list.Add(p);
        }
        return list;
    }

    // SOI and EOI markers, then a full decode.
    static bool IsJpeg(byte[] b)
    {
        if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8 || b[b.Length - 2] != 0xFF || b[b.Length - 1] != 0xD9) return false;
        try
        {
            using (var bm = new Bitmap(new MemoryStream(b)))
                return bm.RawFormat.Equals(ImageFormat.Jpeg) && bm.Width > 0 && bm.Height > 0;
        }
        catch (ArgumentException) { return false; }
    }

    static string Json(HttpListenerContext ctx, int retCode, string comment, string rest)
    {
        string body = "{\"retCode\":" + retCode + ",\"comment\":" + Q(comment) + rest + "}";
        Send(ctx, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(body));
        return "retCode " + retCode + ", " + comment;
    }

    static string Status(HttpListenerContext ctx, int code, string text)
    {
        Send(ctx, code, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));
        return code + " " + text;
    }

    static void Send(HttpListenerContext ctx, int code, string type, byte[] body)
    {
        ctx.Response.StatusCode = code;
        ctx.Response.ContentType = type;
        ctx.Response.ContentLength64 = body.Length;
        ctx.Response.OutputStream.Write(body, 0, body.Length);
        ctx.Response.Close();
    }

    static string Q(string s)
    {
        var sb = new StringBuilder("\"");
        foreach (char c in s)
        {
            if (c == '"' || c == '\\') sb.Append('\\').Append(c);
            else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
            else sb.Append(c);
        }
        return sb.Append('"').ToString();
    }
}
