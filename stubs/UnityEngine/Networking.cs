// Stand-in for Unity: web requests over HttpClient, forms sent url-encoded.
namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new();

        public void AddField(string fieldName, string value) => fields.Add(new(fieldName, value));

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        /// <summary>
        /// All requests share one HttpClient, which times out after its default 100 seconds and so
        /// gives a ConnectionError, while Unity's timeout defaults to none.
        /// </summary>
        static readonly HttpClient client = new();
        readonly CancellationTokenSource abort = new();
        readonly string url;
        readonly string method;
        HttpContent content;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Post(string uri, WWWForm form) => new(uri, "POST") { content = new FormUrlEncodedContent(form.fields), downloadHandler = new DownloadHandlerBuffer() };

        public AsyncOperation SendWebRequest() => new(Task.Run(Send));

        async Task Send()
        {
            try
            {
                using var response = await client.SendAsync(new HttpRequestMessage(new HttpMethod(method), url) { Content = content }, HttpCompletionOption.ResponseHeadersRead, abort.Token);
                if (downloadHandler != null) await downloadHandler.Receive(await response.Content.ReadAsStreamAsync(abort.Token), abort.Token);
                error = response.IsSuccessStatusCode ? null : "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            }
            catch (Exception e)
            {
                error = e.Message;
                result = Result.ConnectionError;
            }
        }

        // Aborts a request still in progress.
        public void Dispose()
        {
            abort.Cancel();
            content?.Dispose();
        }
    }

    public abstract class DownloadHandler
    {
        byte[] data;

        public string text => data == null ? "" : System.Text.Encoding.UTF8.GetString(data);

        internal virtual async Task Receive(Stream body, CancellationToken token)
        {
            var buffer = new MemoryStream();
            await body.CopyToAsync(buffer, token);
            data = buffer.ToArray();
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    // Writes the body to the file, an error page too, as Unity does.
    public class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;

        public DownloadHandlerFile(string path)
        {
            this.path = path;
        }

        public bool removeFileOnAbort { get; set; }

        internal override async Task Receive(Stream body, CancellationToken token)
        {
            try
            {
                using var file = File.Create(path);
                await body.CopyToAsync(file, token);
            }
            catch (OperationCanceledException) when (removeFileOnAbort)
            {
                File.Delete(path);
                throw;
            }
        }
    }
}
