// Stand-in for the UseWebApi extension of Microsoft.AspNet.WebApi.Owin: hands the requests to Web API's own HttpServer.
using System;
using System.Web.Http;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            return builder.Use(new HttpServer(configuration));
        }
    }
}
