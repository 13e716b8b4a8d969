// Ripple.Operation: HTTP GET, or POST of a form; the answer is saved to responseFile.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace Ripple.Operation
{
    /// <summary>
    /// Run, on the worker thread, sends the request and streams the answer into responseFile while
    /// reporting progress. It sets error on failure and removes the file on failure or cancel.
    /// Callers read error and responseFile once OnComplete fires.
    /// </summary>
    public class Request : Entry
    {
        /// <summary>
        /// A form value of this type is sent as a file part and forces multipart encoding.
        /// </summary>
        public class Data
        {
            internal readonly byte[] bytes;
            internal readonly string fileName;
            internal readonly string mimeType;

            public Data(byte[] bytes, string fileName, string mimeType)
            {
                this.bytes = bytes;
                this.fileName = fileName;
                this.mimeType = mimeType;
            }
        }

        /// <summary>
        /// This limits the whole exchange: sending, waiting and reading the body. It is read once,
        /// when Run creates the timer.
        /// </summary>
        public TimeSpan Timeout = TimeSpan.FromSeconds(100);
        /// <summary>
        /// This is null on success and is written on the worker thread.
        /// </summary>
        public Exception error;
        /// <summary>
        /// If this is still null when Run starts, a new path in the temp folder is used.
        /// </summary>
        public string responseFile;

        readonly string url;
        readonly Hashtable form;
        readonly bool multipart;
        readonly string method;
        readonly object sync = new object();
        /// <summary>
        /// This is guarded by sync so that Cancel on another thread sees it once Run has published
        /// it.
        /// </summary>
        HttpWebRequest web;

        // multipart: the form goes as multipart/form-data (always when it holds a Data), else url-encoded.
        public Request(string url, Hashtable form, bool multipart, string method)
        {
            this.url = url;
            this.form = form;
            this.multipart = multipart;
            this.method = method;
        }

        /// <summary>
        /// Without a form this is a GET. With a form it is a POST, url-encoded unless some value is
        /// a Data.
        /// </summary>
        public Request(string url, Hashtable form) : this(url, form, false, form == null ? "GET" : "POST")
        {
        }

        public override void Cancel()
        {
            // Cancelled is set before taking the lock. Either Run's check under the lock sees it
            // and returns, or web is already set and Abort makes Run's blocking call throw.
            base.Cancel();
            lock (sync)
            {
                if (web != null) web.Abort();
            }
        }

        protected override void Run()
        {
            if (responseFile == null)
            {
                responseFile = Path.Combine(Path.GetTempPath(), "ripple-" + Guid.NewGuid().ToString("N"));
            }
            bool timedOut = false;
            System.Threading.Timer timer = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                // The library's own timeouts are turned off, so the timer below is the only limit.
                request.Timeout = System.Threading.Timeout.Infinite;
                request.ReadWriteTimeout = System.Threading.Timeout.Infinite;
                lock (sync)
                {
                    // Returning here leaves no file behind, because none has been created yet.
                    if (IsCancelled) return;
                    web = request;
                }
                // Timeout by Abort: on Mono a request that times out by itself never frees its connection.
                timer = new System.Threading.Timer(delegate
                {
                    timedOut = true;
                    request.Abort();
                }, null, Timeout, System.Threading.Timeout.InfiniteTimeSpan);
                if (form != null)
                {
                    string type;
                    byte[] body = Encode(out type);
                    request.ContentType = type;
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(responseFile))
                {
                    // This is -1 when the answer has no Content-Length. In that case only the
                    // final Progress(1f) is reported.
                    long length = response.ContentLength;
                    long done = 0;
                    byte[] buffer = new byte[16384];
                    int n;
                    while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, n);
                        done += n;
                        // Example: with a length of 40000, the first 16384-byte read reports
                        // 0.4096. Min keeps the value at 1 if more bytes arrive than were
                        // announced.
                        if (length > 0) Progress(Math.Min(1f, (float)done / length));
                    }
                }
                Progress(1f);
            }
            catch (Exception e)
            {
                // An abort by the timer surfaces as some other exception, so it is replaced with a
                // Timeout WebException. An abort from Cancel also lands here, and its exception is
                // kept as it is.
                error = timedOut ? new WebException("The operation has timed out.", WebExceptionStatus.Timeout) : e;
                WebException we = e as WebException;
                // Closing the error response releases its connection.
                if (we != null && we.Response != null) we.Response.Close();
            }
            finally
            {
                if (timer != null) timer.Dispose();
            }
            // A failed or cancelled download may have left a partial file. It is removed, and a
            // failed delete is ignored.
            if (error != null || IsCancelled)
            {
                try
                {
                    File.Delete(responseFile);
                }
                catch (Exception)
                {
                }
            }
        }

        byte[] Encode(out string type)
        {
            bool files = false;
            foreach (object value in form.Values)
            {
                if (value is Data) files = true;
            }
            MemoryStream body = new MemoryStream();
            if (!multipart && !files)
            {
                type = "application/x-www-form-urlencoded";
                StringBuilder text = new StringBuilder();
                // Hashtable order is unspecified, so fields may appear in any order. Example: the
                // pair "a", "x y" becomes a=x%20y.
                foreach (DictionaryEntry pair in form)
                {
                    if (text.Length > 0) text.Append('&');
                    text.Append(Uri.EscapeDataString(Text(pair.Key))).Append('=').Append(Uri.EscapeDataString(Text(pair.Value)));
                }
                Write(body, text.ToString());
                return body.ToArray();
            }
            // The GUID makes the boundary unlikely to match anything in the content by chance.
            string boundary = "ripple" + Guid.NewGuid().ToString("N");
            type = "multipart/form-data; boundary=" + boundary;
            foreach (DictionaryEntry pair in form)
            {
                Data data = pair.Value as Data;
                // Each part is the boundary line, its headers, a blank line, the content and a
                // CRLF. The body ends with the boundary followed by two dashes.
                Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + Text(pair.Key) + "\"");
                if (data != null)
                {
                    Write(body, "; filename=\"" + data.fileName + "\"\r\nContent-Type: " + data.mimeType + "\r\n\r\n");
                    body.Write(data.bytes, 0, data.bytes.Length);
                    Write(body, "\r\n");
                }
                else
                {
                    Write(body, "\r\n\r\n" + Text(pair.Value) + "\r\n");
                }
            }
            Write(body, "--" + boundary + "--\r\n");
            return body.ToArray();
        }

        static string Text(object value)
        {
            // The invariant culture keeps 1.5 as "1.5" whatever the thread's culture. A null value
            // becomes an empty string.
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }

        static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
