// Stand-in for Unity's WWW and WWWForm (UnityEngine): file: URLs read the file,
// every other URL goes to the game server stand-in (GameServerStandIn.HandleWeb); a request is done one frame after it starts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    internal static class WebStandIn
    {
        // Runs a request now; returns the HTTP status (0 when it could not be made) and the response body.
        internal static int Send(string method, string url, byte[] body, out byte[] response)
        {
            response = new byte[0];
            try
            {
                if (url != null && url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    var path = Uri.UnescapeDataString(new Uri(url).LocalPath);
                    if (!File.Exists(path)) return 404;
                    response = File.ReadAllBytes(path);
                    return 200;
                }
                int status = GameServerStandIn.HandleWeb(method, url, body, out response);
                if (response == null) response = new byte[0];
                return status;
            }
            catch (Exception e) { Debug.LogWarning($"Web request {method} {url} failed: {e.Message}"); return 0; }
        }
        internal static string Text(byte[] b) =>
            b == null ? "" : b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? Encoding.UTF8.GetString(b, 3, b.Length - 3) : Encoding.UTF8.GetString(b);
        internal static string Error(int status) =>
            status == 0 ? "Cannot connect to destination host" : status >= 400 ? $"{status} {System.Text.RegularExpressions.Regex.Replace(((System.Net.HttpStatusCode)status).ToString(), "(?<=[a-z])(?=[A-Z])", " ")}" : null;
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly int startFrame;
        readonly byte[] response;
        readonly int status;
        public string url { get; }
        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            startFrame = Time.frameCount;
            status = WebStandIn.Send(postData == null ? "GET" : "POST", url, postData, out response);
        }

        public bool isDone => Time.frameCount != startFrame;
        /// <summary>
        /// Jumps from 0 to 1 when the next frame comes, while Unity's progress rises through the
        /// download.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public override bool keepWaiting => !isDone;
        public byte[] bytes => isDone ? response : new byte[0];
        public string text => isDone ? WebStandIn.Text(response) : "";
        public string error => isDone ? WebStandIn.Error(status) : null;
        /// <summary>
        /// Does nothing here. Unity's Dispose aborts a request still running and frees the
        /// download.
        /// </summary>
        public void Dispose() { }
    }

    public class WWWForm
    {
        readonly List<(string name, byte[] data, string file, string mime)> fields = new List<(string, byte[], string, string)>();
        readonly string boundary = "----StandInBoundary" + Guid.NewGuid().ToString("N");
        bool multipart;

        public void AddField(string fieldName, string value) => fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            multipart = true;
            fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded",
        };
        public byte[] data
        {
            get
            {
                if (!multipart)
                    return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.data)))));
                var ms = new MemoryStream();
                void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var f in fields)
                {
                    W("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
                    W(f.file != null ? "; filename=\"" + f.file + "\"\r\nContent-Type: " + f.mime + "\r\n\r\n" : "\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    W("\r\n");
                }
                W("--" + boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}

// src imports UnityEngine.Networking (UIChatBox) but uses nothing from it.
namespace UnityEngine.Networking { public static class NamespaceMarker { } }
