// Stand-in for the OWIN app builder (package "Owin"): the object a startup class's Configuration(IAppBuilder)
// receives. Here it only takes the message handler (ASP.NET Web API's HttpServer) that answers the requests.
using System.Net.Http;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>Sets the handler that answers every request the host receives.</summary>
        IAppBuilder Use(HttpMessageHandler handler);
    }
}
