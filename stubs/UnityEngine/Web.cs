// Stand-in for the Unity engine: WWW and WWWForm, written from the game's calls. A WWW does real
// HTTP (System.Net.Http) on a background task, or reads a file:// URL, and is yielded from a
// coroutine until it is done. The host can wait for the requests in flight with Host.WaitForWeb.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>A web request started on construction: a GET, or a POST of form data when data is given.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_client = new HttpClient();
        static readonly List<WWW> s_pending = new List<WWW>();

        readonly string m_url;
        readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        volatile bool m_done;
        byte[] m_bytes = new byte[0];
        string m_error;

        public WWW(string url) : this(url, null) { }

        /// <summary>Posts the bytes as application/x-www-form-urlencoded (a GET when they are null).</summary>
        public WWW(string url, byte[] postData)
        {
            m_url = url;
            lock (s_pending) s_pending.Add(this);
            byte[] body = postData == null ? null : (byte[])postData.Clone();
            Task.Run(() => Fetch(body));
        }

        public override bool keepWaiting { get { return !m_done; } }

        /// <summary>Null on success; the status line ("404 Not Found") or the failure's message otherwise.</summary>
        public string error { get { return m_done ? m_error : null; } }

        /// <summary>The body received (empty until done, or when nothing came).</summary>
        public byte[] bytes { get { return m_done ? m_bytes : new byte[0]; } }

        /// <summary>Stops the request if it still runs.</summary>
        public void Dispose()
        {
            if (!m_done) m_cancel.Cancel();
        }

        async Task Fetch(byte[] postData)
        {
            try
            {
                Uri uri;
                if (string.IsNullOrEmpty(m_url) || !Uri.TryCreate(m_url, UriKind.Absolute, out uri))
                {
                    m_error = "Invalid URL: \"" + m_url + "\"";
                }
                else if (uri.IsFile)
                {
                    m_bytes = await File.ReadAllBytesAsync(uri.LocalPath, m_cancel.Token);
                }
                else
                {
                    var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
                    if (postData != null)
                    {
                        request.Content = new ByteArrayContent(postData);
                        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                    }
                    using (HttpResponseMessage response = await s_client.SendAsync(request, m_cancel.Token))
                    {
                        m_bytes = await response.Content.ReadAsByteArrayAsync(m_cancel.Token);
                        if (!response.IsSuccessStatusCode)
                        {
                            m_error = (int)response.StatusCode + " " + (response.ReasonPhrase ?? response.StatusCode.ToString());
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                m_error = "Aborted";
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
            finally
            {
                if (m_bytes == null) m_bytes = new byte[0];
                m_done = true;
                lock (s_pending) s_pending.Remove(this);
            }
        }

        /// <summary>Blocks until every request in flight is done or the time is over; tells whether all are done.</summary>
        internal static bool WaitAll(TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (true)
            {
                lock (s_pending)
                {
                    if (s_pending.Count == 0) return true;
                }
                if (DateTime.UtcNow >= end) return false;
                Thread.Sleep(5);
            }
        }
    }

    /// <summary>Form fields, encoded as application/x-www-form-urlencoded.</summary>
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        /// <summary>The fields as "name=value&amp;..." in UTF-8, escaped.</summary>
        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (KeyValuePair<string, string> entry in m_fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(WebUtility.UrlEncode(entry.Key)).Append('=').Append(WebUtility.UrlEncode(entry.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}
