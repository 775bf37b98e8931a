using Owin;
using System.Web.Http;

namespace Jaltelio.DST.Automation.Web
{
	public class WebAppConfiguration
	{
		// Set by AutomationServices before the web app starts: the contexts the controllers serve.
		internal static IAutomationServices AutomationServices { get; set; }

		/// <summary>
		/// Called by WebApp.Start. Removing the XML formatter makes every response JSON.
		/// </summary>
		public void Configuration(IAppBuilder app)
		{
			var config = new HttpConfiguration();

			config.MapHttpAttributeRoutes();
			config.Formatters.Remove(config.Formatters.XmlFormatter);

			app.UseWebApi(config);
		}
	}
}
