// Stand-in for the Unity engine (UnityEngine): WWW; only this machine (loopback) is reached, at once, and the answer is handed on at 64 KB a frame (progress); any other address answers with an error.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string m_Url;
        bool m_Disposed;
        byte[] m_Bytes = new byte[0];
        string m_Error = "Cannot resolve destination host";
        readonly int m_Frame = Time.frameCount;
        const int BytesPerFrame = 65536;

        public WWW(string url)
        {
            m_Url = url;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.IsLoopback)
            {
                Debug.Log("WWW request (no network here): " + url);
                return;
            }
            // A server on this machine is asked at once, so the frame that asked sees the answer.
            try
            {
                using (var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(2) })
                using (var response = client.GetAsync(uri).GetAwaiter().GetResult())
                {
                    m_Bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    m_Error = response.IsSuccessStatusCode ? null : ((int)response.StatusCode + " " + response.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                m_Error = e.GetBaseException().Message;
                Debug.Log("WWW request (no network here): " + url);
            }
        }
        /// <summary>
        /// postData and headers are ignored in this stub, so every such request goes out as the
        /// plain GET of the one-argument constructor, unlike Unity, where a WWW given post data
        /// sends a POST with those headers.
        /// </summary>
        public WWW(string url, byte[] postData) : this(url) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url) { }

        public string url { get { return m_Url; } }
        public bool isDone { get { return progress >= 1f; } }
        public float progress { get { return Math.Min(1f, (Time.frameCount - m_Frame + 1f) * BytesPerFrame / Math.Max(1, m_Bytes.Length)); } }
        public string error { get { return m_Error; } }
        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
        public byte[] bytes { get { return m_Bytes; } }

        public override bool keepWaiting { get { return !isDone; } }

        /// <summary>
        /// Only a flag is set here, with no effect on anything else in this stub, unlike Unity,
        /// where disposing a WWW aborts a download still in progress.
        /// </summary>
        public void Dispose() { m_Disposed = true; }

        // As Unity's WWW.EscapeURL: UTF-8 percent-encoding, space as '+'.
        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (s == "") return "";
            StringBuilder sb = new StringBuilder();
            foreach (byte b in e.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*')
                    sb.Append(c);
                else if (c == ' ')
                    sb.Append('+');
                else
                    sb.Append('%').Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
