// Stand-in for Microsoft.Owin.Hosting.WebApp (OWIN self-host over HttpListener): builds the application with the
// startup class's Configuration(IAppBuilder) and serves it on the given URLs until the returned object is disposed.
using System;
using System.Reflection;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        public static IDisposable Start<TStartup>(string url)
        {
            return Start<TStartup>(new StartOptions(url));
        }

        public static IDisposable Start<TStartup>(StartOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));
            if (options.Urls.Count == 0)
                throw new ArgumentException("No URL to listen on.", nameof(options));

            var builder = new AppBuilder();

            var configuration = typeof(TStartup).GetMethod("Configuration", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static, null, new[] { typeof(IAppBuilder) }, null);
            if (configuration == null)
                throw new MissingMethodException(typeof(TStartup).FullName, "Configuration(IAppBuilder)");

            var startup = configuration.IsStatic ? null : Activator.CreateInstance(typeof(TStartup), true);
            try
            {
                configuration.Invoke(startup, new object[] { builder });
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                throw ex.InnerException;
            }

            // Katana runs an empty pipeline and answers each request with 404, whereas this stub
            // refuses to start when Configuration set no handler.
            if (builder.Handler == null)
                throw new InvalidOperationException($"{typeof(TStartup).FullName}.Configuration did not set a request handler.");

            return new HttpListenerHost(builder.Handler, options.Urls);
        }

        private class AppBuilder : IAppBuilder
        {
            public System.Net.Http.HttpMessageHandler Handler { get; private set; }

            public IAppBuilder Use(System.Net.Http.HttpMessageHandler handler)
            {
                // A later call replaces the earlier handler here, whereas the real builder chains
                // each Use into the pipeline in order.
                this.Handler = handler ?? throw new ArgumentNullException(nameof(handler));
                return this;
            }
        }
    }
}
