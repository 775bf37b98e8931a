/*
 * Exposes application settings as form properties that read from and write straight through to the
 * language and application services, so the view model keeps no copy of its own that could go
 * stale. The language choices come from a nested options provider that hides "Developer" unless
 * developer mode is on. For automation, the area reports the context path "settings" and adds the
 * product version and the port number from _imcAPIServices as context properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Application;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Build;
using Jaltelio.DST.Settings;
using Jaltelio.DST.Automation;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export]
    public class SettingsWorkspaceAreaViewModel : WorkspaceAreaViewModel
    {
        #region Fields

        [Import(AllowDefault = true)]
        private readonly ILanguageServices _languageServices;

        [Import(AllowDefault = true)]
        private readonly IApplicationServices _applicationServices;

        [Import(AllowDefault = true)]
        private readonly IImcAPIServices _imcAPIServices;

        #endregion

        /// <summary>
        /// Gets a string denoting the current context path for automation purposes.
        /// </summary>
        protected override async Task<string> GetAutomationContextPathAsync()
        {
            // A fixed string with nothing awaited, so automation always finds this area under the
            // same path.
            return "settings";
        }

        protected override async Task OnSetupAutomationContextAsync(AutomationContext context)
        {
            await base.OnSetupAutomationContextAsync(context);

            // The base setup runs first, and these two properties are then added to the same
            // context; the port is passed in its string form, like the version.
            context.WithProperty("settings-version", this.Version);
            context.WithProperty("imc-api-port", _imcAPIServices.GetPortNumber().ToString());
        }

        /// <summary>
        /// Gets the caption.
        /// </summary>
        public override string Caption
        {
            get { return this.Strings.Get("Settings"); }
        }

        /// <summary>
        /// The provider's Context is the owning view model, which is how it can read the private
        /// _languageServices field.
        /// </summary>
        private class LanguageOptions : FormPropertyOptionsProviderBase<SettingsWorkspaceAreaViewModel>
        {
            protected override IEnumerable<object> GetOptions()
            {
                // A name is kept when developer mode is on, or when it is not exactly "Developer"
                // (ordinal comparison), so with the mode off a list of "English" and "Developer"
                // gives just "English".
                return this.Context._languageServices.LanguageNames
                    .Where(l => SettingsRoot<ApplicationSettings>.@_.IsDeveloperModeEnabled == true || l != "Developer");
            }
        }

        /// <summary>
        /// Gets or sets the UI scaling.
        /// </summary>
        [FormProperty("UIScaling", "", Increment = 0.1, MinValue = 0.5, MaxValue = 2.0)]
        public double UIScaling
        {
            get
            {
                // Rounded to one decimal to match the 0.1 increment, with ties rounded away from
                // zero: a stored 1.25 shows as 1.3 rather than the banker's 1.2, while the setter
                // passes the value on unrounded.
                return Math.Round(_applicationServices.UIScaling, 1, MidpointRounding.AwayFromZero);
            }
            set { _applicationServices.UIScaling = value; }
        }

        /// <summary>
        /// Gets or sets the current application language name.
        /// </summary>
        /// <value>The name of the current application language.</value>
        [FormProperty("Language", "", Options = typeof(LanguageOptions))]
        public string Language
        {
            get { return this._languageServices.CurrentLanguage.Name; }
            // The setter asks the service to select a language and the getter reads
            // CurrentLanguage.Name back, so the displayed value is whatever the service actually
            // selected.
            set { _languageServices.SelectLanguage(value); }
        }

        /// <summary>
        /// Gets or sets whether to force software rendering.
        /// </summary>
        [FormProperty("ForceSoftwareRendering", "", HelpContent = "Settings/force-software-rendering.hlp")]
        public bool IsSoftwareRenderingForced
        {
            get { return _applicationServices.IsSoftwareRenderingForced; }
            set { _applicationServices.IsSoftwareRenderingForced = value; }
        }

        /// <summary>
        /// Gets or sets whether to download software packages on startup.
        /// </summary>
        [FormProperty("DownloadLatestSwPackagesOnStartup", "")]
        public bool DownloadLatestSwPackagesOnStartup
        {
            get { return _applicationServices.DownloadLatestSwPackagesOnStartup; }
            set { _applicationServices.DownloadLatestSwPackagesOnStartup = value; }
        }

        /// <summary>
        /// Gets the product version.
        /// </summary>
        public string Version
        {
            // The same value is sent to automation as "settings-version".
            get { return BuildInfo.ProductVersion; }
        }

    }
}
