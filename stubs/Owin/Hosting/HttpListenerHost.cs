// Stand-in for Microsoft.Owin.Host.HttpListener: receives requests with System.Net.HttpListener, turns each into an
// HttpRequestMessage for the application's handler and writes the handler's HttpResponseMessage back.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Hosting;

namespace Microsoft.Owin.Hosting
{
    internal sealed class HttpListenerHost : IDisposable
    {
        private static readonly HashSet<string> HeadersSetByListener = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Content-Length", "Transfer-Encoding", "Keep-Alive", "Connection"
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly HttpMessageInvoker invoker;
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private volatile bool disposed;

        public HttpListenerHost(HttpMessageHandler handler, IEnumerable<string> urls)
        {
            foreach (var url in urls)
                this.listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");

            this.invoker = new HttpMessageInvoker(handler, true);
            this.listener.Start();

            Task.Run(() => this.ListenAsync());
        }

        public void Dispose()
        {
            if (this.disposed)
                return;

            this.disposed = true;
            this.cancellation.Cancel();
            this.listener.Close();
            this.invoker.Dispose();
        }

        private async Task ListenAsync()
        {
            while (!this.disposed)
            {
                HttpListenerContext context;
                try
                {
                    context = await this.listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (this.disposed)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }

                var ignored = this.ProcessAsync(context);
            }
        }

        private async Task ProcessAsync(HttpListenerContext context)
        {
            try
            {
                // Each request goes straight to the HttpMessageHandler as an HttpRequestMessage.
                // The OWIN HttpListener host instead hands an OWIN environment dictionary to an
                // application delegate and its middleware.
                using (var request = CreateRequest(context.Request))
                using (var response = await this.invoker.SendAsync(request, this.cancellation.Token).ConfigureAwait(false))
                    await WriteResponseAsync(response, context.Response).ConfigureAwait(false);
            }
            catch (Exception)
            {
                try
                {
                    context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                }
                catch (Exception)
                {
                    // The headers are already sent.
                }
            }
            finally
            {
                try
                {
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The client went away.
                }
            }
        }

        private static HttpRequestMessage CreateRequest(HttpListenerRequest source)
        {
            var request = new HttpRequestMessage(new HttpMethod(source.HttpMethod), source.Url)
            {
                Version = source.ProtocolVersion
            };

            if (source.HasEntityBody)
                request.Content = new StreamContent(source.InputStream);

            foreach (string name in source.Headers)
            {
                var values = source.Headers.GetValues(name);
                if (!request.Headers.TryAddWithoutValidation(name, values))
                    request.Content?.Headers.TryAddWithoutValidation(name, values);
            }

            var isLocal = source.IsLocal;
            request.Properties[HttpPropertyKeys.IsLocalKey] = new Lazy<bool>(() => isLocal);

            return request;
        }

        private static async Task WriteResponseAsync(HttpResponseMessage source, HttpListenerResponse target)
        {
            target.StatusCode = (int)source.StatusCode;
            if (!string.IsNullOrEmpty(source.ReasonPhrase))
                target.StatusDescription = source.ReasonPhrase;

            foreach (var header in source.Headers)
                AddHeader(target, header);

            var body = new byte[0];
            if (source.Content != null)
            {
                body = await source.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                foreach (var header in source.Content.Headers)
                    AddHeader(target, header);
            }

            target.ContentLength64 = body.Length;
            if (body.Length > 0)
                await target.OutputStream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
        }

        private static void AddHeader(HttpListenerResponse target, KeyValuePair<string, IEnumerable<string>> header)
        {
            if (HeadersSetByListener.Contains(header.Key))
                return;

            foreach (var value in header.Value)
                target.AppendHeader(header.Key, value);
        }
    }
}
