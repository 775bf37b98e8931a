// Stand-in for Microsoft.Owin.Hosting.StartOptions: the URLs the self-hosted web application listens on.
using System.Collections.Generic;

namespace Microsoft.Owin.Hosting
{
    public class StartOptions
    {
        public StartOptions()
        {
        }

        public StartOptions(string url)
        {
            this.Urls.Add(url);
        }

        public List<string> Urls { get; } = new List<string>();
    }
}
