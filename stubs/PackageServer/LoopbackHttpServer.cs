// Shared plumbing of the HTTP stand-ins (the package server here, the document server beside it): a listener on
// 127.0.0.1, on a free port unless one is given, that hands each request to Handle and answers a failure with 500.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace PackageServer
{
    public abstract class LoopbackHttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        protected LoopbackHttpServer(int port)
        {
            if (port == 0)
            {
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
            }

            this.Port = port;
        }

        public int Port { get; }

        // Called by the derived constructor once its own state is set.
        protected void Start()
        {
            this.listener.Prefixes.Add($"http://127.0.0.1:{this.Port}/");
            this.listener.Start();
            Task.Run(() => this.Serve());
        }

        protected abstract void Handle(HttpListenerContext context);

        protected virtual byte[] ErrorBody(Exception e, out string contentType)
        {
            contentType = "text/plain";
            return Encoding.UTF8.GetBytes(e.Message);
        }

        private void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    this.Handle(context);
                }
                catch (Exception e)
                {
                    Reply(context, 500, this.ErrorBody(e, out var contentType), contentType);
                }
            }
        }

        protected static void Reply(HttpListenerContext context, int status, byte[] body, string contentType)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            this.listener.Close();
        }
    }
}
