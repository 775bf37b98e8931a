/*
 * Acts as the singleton registry of automation contexts keyed by path, and optionally hosts the
 * automation web server. InitializeAsync starts that server only when settings enable it and list
 * URLs, while disposal stops it. DefineContext, RemoveContext, GetContext and GetContextPaths all
 * work on the shared dictionary under its lock.
 */
using Microsoft.Owin.Hosting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Automation.Web;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Settings;

namespace Jaltelio.DST.Automation
{
	[Export(typeof(IAutomationServices), LifeStyle = ComponentLifeStyle.Singleton)]
	public class AutomationServices : DisposableBase, IAutomationServices
	{
		private Dictionary<string, AutomationContext> contexts = new Dictionary<string, AutomationContext>();

		private IDisposable webApp;

		public async Task InitializeAsync()
		{
			await InitializeHostingAsync();
		}

		public AutomationContext DefineContext(string path)
		{
			var context = new AutomationContext(this, path);
			
			// Assigning through the indexer replaces any context already registered under the same
			// path.
			lock (contexts)
				contexts[path] = context;

			return context;
		}

		public void RemoveContext(string path)
		{
			lock (contexts)
				contexts.Remove(path);
		}

		public string[] GetContextPaths()
		{
			lock(contexts)
				return contexts.Keys.OrderBy(p => p).ToArray();
		}

		public AutomationContext GetContext(string path)
		{
			lock(contexts)
				return contexts.GetValueOrDefault(path);
		}

		protected override void OnDispose()
		{
			base.OnDispose();

			webApp?.Dispose();
		}

		private async Task InitializeHostingAsync()
		{
			if (!AutomationSettings._.IsEnabled)
				return;

			try
			{
				var options = new StartOptions();

				var urls = AutomationSettings._.Urls;

				// With no URLs configured, hosting is skipped and only a warning is logged.
				if (urls.IsEmpty())
				{
					this.LogWarning("No host names specifies in automation settings.");
					return;
				}

				options.Urls.AddRange(urls);

				foreach (var url in urls)
					this.LogInfo($"Automation web server is hosted on URL: \"{url}\".");

				// This must be set before WebApp.Start so the startup configuration can reach this
				// instance.
				WebAppConfiguration.AutomationServices = this;
				webApp = WebApp.Start<WebAppConfiguration>(options);
			}
			catch (Exception ex)
			{
				// Failures are logged and not rethrown, so InitializeAsync completes even when the
				// server does not start.
				this.LogError($"Failed to initialize automation web server. Reason: {ex.Message}");
			}
		}
	}
}
