// Stand-in for the Unity engine (UnityEngine): WWW; there is no network, so every request is done at once with an error.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string m_Url;
        bool m_Disposed;

        public WWW(string url)
        {
            m_Url = url;
            Debug.Log("WWW request (no network here): " + url);
        }
        public WWW(string url, byte[] postData) : this(url) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url) { }

        public string url { get { return m_Url; } }
        public bool isDone { get { return true; } }
        public string error { get { return "Cannot resolve destination host"; } }
        public string text { get { return ""; } }
        public byte[] bytes { get { return new byte[0]; } }

        public override bool keepWaiting { get { return false; } }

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
