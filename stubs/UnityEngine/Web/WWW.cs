// Stand-in for the engine's WWW: real HTTP (GET, or POST with a body and headers) run in the
// background; isDone turns true when the answer or the failure is in, and progress follows the
// answer's bytes as they arrive. An HTTP status of 400 or more, or a failed connection, is reported
// in error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using UnityEngine.Host;

namespace UnityEngine
{
    public sealed class WWW : IDisposable, IYieldWait
    {
        static readonly HttpClient s_Client = new HttpClient();

        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        volatile bool m_Done;
        string m_Error;
        byte[] m_Bytes = new byte[0];
        long m_Received;
        long m_Length;
        readonly Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            HttpRequestMessage lRequest = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
            {
                lRequest.Content = new ByteArrayContent(postData);
                lRequest.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> lHeader in headers)
                {
                    if (!lRequest.Headers.TryAddWithoutValidation(lHeader.Key, lHeader.Value) && lRequest.Content != null)
                    {
                        lRequest.Content.Headers.Remove(lHeader.Key);
                        lRequest.Content.Headers.TryAddWithoutValidation(lHeader.Key, lHeader.Value);
                    }
                }
            }
            Send(lRequest);
        }

        async void Send(HttpRequestMessage lRequest)
        {
            try
            {
                using (HttpResponseMessage lResponse = await s_Client.SendAsync(lRequest, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token))
                using (Stream lStream = await lResponse.Content.ReadAsStreamAsync())
                {
                    m_Length = lResponse.Content.Headers.ContentLength ?? 0;
                    MemoryStream lBytes = new MemoryStream();
                    byte[] lBuffer = new byte[4096];
                    int lRead;
                    while ((lRead = await lStream.ReadAsync(lBuffer, 0, lBuffer.Length, m_Cancel.Token)) > 0)
                    {
                        lBytes.Write(lBuffer, 0, lRead);
                        m_Received = lBytes.Length;
                    }
                    m_Bytes = lBytes.ToArray();
                    m_ResponseHeaders["STATUS"] = "HTTP/1.1 " + (int)lResponse.StatusCode + " " + lResponse.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> lHeader in lResponse.Headers)
                    {
                        m_ResponseHeaders[lHeader.Key.ToUpperInvariant()] = string.Join(",", lHeader.Value);
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> lHeader in lResponse.Content.Headers)
                    {
                        m_ResponseHeaders[lHeader.Key.ToUpperInvariant()] = string.Join(",", lHeader.Value);
                    }
                    if ((int)lResponse.StatusCode >= 400)
                    {
                        m_Error = (int)lResponse.StatusCode + " " + lResponse.ReasonPhrase;
                    }
                }
            }
            catch (Exception lException)
            {
                m_Error = lException is OperationCanceledException ? "Aborted" : "Cannot connect to destination host: " + lException.Message;
            }
            m_Done = true;
        }

        public bool isDone
        {
            get { return m_Done; }
        }

        public string error
        {
            get { return m_Done ? m_Error : null; }
        }

        public float progress
        {
            get { return m_Length > 0 ? (float)m_Received / m_Length : m_Done && m_Error == null ? 1f : 0f; }
        }

        public byte[] bytes
        {
            get { return m_Bytes; }
        }

        public string text
        {
            get { return System.Text.Encoding.UTF8.GetString(m_Bytes); }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return m_ResponseHeaders; }
        }

        public Texture2D textureNonReadable
        {
            get
            {
                Texture2D lTexture = new Texture2D(2, 2);
                LoadImageIntoTexture(lTexture);
                return lTexture;
            }
        }

        /// <summary>Reads the image's size from a PNG answer; the pixels are not kept.</summary>
        public void LoadImageIntoTexture(Texture2D texture)
        {
            // A JPG answer leaves the texture's size untouched in this stub (2x2 for
            // textureNonReadable), whereas Unity decodes JPG as well as PNG.
            texture.ReadImageSize(m_Bytes);
        }

        public void Dispose()
        {
            m_Cancel.Cancel();
        }

        bool IYieldWait.IsDone
        {
            get { return m_Done; }
        }
    }
}
