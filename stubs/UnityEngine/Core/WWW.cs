// Stand-in for Unity's WWW (host engine, not rebuilt): a real HTTP request, sent synchronously in the constructor.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Runs the whole exchange inside the constructor, through one static client whose five-second
    /// timeout every instance shares. A status outside 200–299 leaves bytes empty and puts the code
    /// and reason phrase in error.
    /// </summary>
    public class WWW : IDisposable
    {
        // No proxy: the only server the game talks to runs on 127.0.0.1.
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(5) };

        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();
        public string text => Encoding.UTF8.GetString(bytes);

        public WWW(string url) : this(url, null, null) { }

        // GET when postData is null, POST otherwise; content headers (Content-Type...) go on the body.
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url))
                {
                    if (postData != null)
                    {
                        request.Content = new ByteArrayContent(postData);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                    }
                    if (headers != null)
                        foreach (KeyValuePair<string, string> h in headers)
                        {
                            if (request.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
                            if (request.Content == null) continue;
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    using (HttpResponseMessage response = client.Send(request))
                    {
                        byte[] body = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                        foreach (var h in response.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                        foreach (var h in response.Content.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                        int status = (int)response.StatusCode;
                        responseHeaders["STATUS"] = "HTTP/1.1 " + status + " " + response.ReasonPhrase;
                        if (status >= 200 && status < 300) bytes = body;
                        else error = status + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex is System.Threading.Tasks.TaskCanceledException ? "Request timeout" : ex.Message;
            }
        }

        public void Dispose() { }
    }
}
