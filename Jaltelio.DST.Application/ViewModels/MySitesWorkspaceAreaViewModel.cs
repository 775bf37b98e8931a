/*
 * Lists the sites, including the default site, as a name-sorted collection of SiteInfoViewModel
 * items and opens a site's workspace on request. On activation the site service's list is copied
 * into _sites. The site-created and site-deleted events patch that same list. After each change
 * the list is sorted and the collection is resynchronized, and the collection's fetch delegate
 * just returns _sites. Opening a site reuses one cached SiteWorkspaceAreaViewModel per site id and
 * pushes it onto the workspace stack.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Jaltelio.DST.AppData;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Presentation.ViewModels.Dialog;
using Jaltelio.DST.Resources;
using Jaltelio.DST.Settings;

namespace Jaltelio.DST.Application.ViewModels
{
	[Export]
	public class MySitesWorkspaceAreaViewModel : WorkspaceAreaViewModel
	{
		#region Fields

		[Import(required: true)]
		private readonly ISiteServices _siteServices;
		[Import(required: true)]
		private readonly ILanguageServices _languageServices;
		[Import(required: true)]
		private readonly IAppDataServices _appDataServices;
		[Import(required: true)]
		private readonly IImcAPIServices _imcApiServices;

		/// <summary>
		/// Working list of displayed sites: refilled on activation, patched by the site events, and
		/// read by the collection's fetch delegate, so it is sorted before every SynchronizeAsync.
		/// </summary>
		private readonly List<ISite> _sites = new List<ISite>();
		/// <summary>
		/// Opened site workspaces keyed by site id, so opening the same site again pushes the same
		/// view model; this class only ever adds entries.
		/// </summary>
		private readonly Dictionary<string, SiteWorkspaceAreaViewModel> _siteViewModelsById = new Dictionary<string, SiteWorkspaceAreaViewModel>();

		/// <summary>
		/// Caption for the developer-menu toggle item, set by SetFtdiToggleText from the stored
		/// flag.
		/// </summary>
		private string _ftdiReminderToggle;
		private ISynchronizableViewModelCollection<SiteInfoViewModel> _siteInfoViewModels;

		#endregion

		#region Constructors

		#endregion

		#region Properties

		public string FtdiReminderToggle
		{
			get { return _ftdiReminderToggle; }
			set
			{
				_ftdiReminderToggle = value;
				OnPropertyChanged(nameof(FtdiReminderToggle));
			}
		}

		public override string Caption
		{
			get { return Strings.Get("MySites"); }
		}

		public IEnumerable<SiteInfoViewModel> SiteInfoViewModels
		{
			get { return _siteInfoViewModels; }
		}

		#endregion

		#region Methods

		[Initialize]
		private void Initialize()
		{
			_siteServices.SiteCreated += HandleSiteCreated;
			_siteServices.SiteDeleted += HandleSiteDeleted;

			// The delegate returns the live _sites list, so the collection shows whatever the list
			// holds at each SynchronizeAsync; it is empty until activation fills it.
			_siteInfoViewModels = GetSynchronizableViewModelCollectionFactory<SiteInfoViewModel>()
				.CreateCollection(
					fetchingCollectionAsync: async () =>
					{
						return _sites.AsEnumerable();
					});
		}

		/// <summary>
		/// Detaches the handlers attached in Initialize so the site service stops calling into this
		/// disposed view model.
		/// </summary>
		protected override void OnDispose()
		{
			_siteServices.SiteCreated -= HandleSiteCreated;
			_siteServices.SiteDeleted -= HandleSiteDeleted;

			base.OnDispose();
		}

		protected override async Task<string> GetAutomationContextPathAsync()
		{
			return "sites-page";
		}

		protected override async Task OnSetupAutomationContextAsync(AutomationContext context)
		{
			await base.OnSetupAutomationContextAsync(context);

			// "open-site" takes a site id; "repair-drive-with-port" takes a port name, and a
			// nonblank port skips the repair dialog.
			context.WithCommand<string>("open-site", async (string input) => await OpenSiteAsync(input));
			context.WithCommand("create-site", async () => await OnCreateSiteAsync());
			context.WithCommand<string>("repair-drive-with-port", async (string port) => await RepairDriveAsync(port));
		}

		internal async Task<SiteWorkspaceAreaViewModel> OpenSiteAsync(string siteId)
		{
			// Searches the service's sites, default included, rather than _sites, so it works
			// before activation; an unknown id throws ArgumentException.
			var site = _siteServices.GetSites(includeDefault: true).FirstOrDefault(s => s.Id == siteId)
				?? throw new ArgumentException($"Unknown site: {siteId}.");
			return await OpenSiteAsync(site);
		}

		internal async Task OnCreateSiteAsync()
		{
			using (var dialogViewModel = GetViewModelFactory<CreateSiteDialogViewModel>().CreateViewModel())
			{
				// Gives the dialog the names already in use.
				dialogViewModel.ExistingSiteNames = _sites.Select(i => i.Name).ToArray();

				var dialogResult = await DialogServices.ShowDialogAsync(dialogViewModel);

				// A cancelled dialog creates nothing; this method never touches _sites, which
				// grows only through HandleSiteCreated or the next activation.
				if (!dialogResult)
				{
					return;
				}

				await _siteServices.CreateSiteAsync(dialogViewModel.SiteName.Trim());
			}
		}

		internal async Task<SiteWorkspaceAreaViewModel> OpenSiteAsync(ISite site)
		{
			// Opening site "a" twice builds its view model on the first call and pushes the cached
			// one on the second.
			if (!_siteViewModelsById.TryGetValue(site.Id, out var siteViewModel))
			{
				siteViewModel = GetViewModelFactory<SiteWorkspaceAreaViewModel>().CreateViewModel(site);
				_siteViewModelsById.Add(site.Id, siteViewModel);
			}

			await WorkspaceAreaViewModelManager.PushWorkspaceAreaViewModelAsync(siteViewModel);

			return siteViewModel;
		}

		protected override async Task OnActivatedAsync()
		{
			await base.OnActivatedAsync();

			var sites = _siteServices.GetSites(includeDefault: true);

			// The field is readonly and read by the fetch delegate, so it is refilled in place.
			_sites.Clear();
			_sites.AddRange(sites);

			await RefreshSiteInfoViewModelsAsync();
		}

		protected override async Task OnConfigureMenuAsync(IMenuBuilder menuBuilder)
		{
			await base.OnConfigureMenuAsync(menuBuilder);
			menuBuilder.AddSelectable("add-site", ResourceUris.AddImage, "CreateSite", OnCreateSiteAsync);
			menuBuilder.AddSelectable("repair-drive", ResourceUris.AddImage, "RepairDrive", OnRepairDriveAsync);

			// The toggle text is computed just before the item is added so its caption matches the
			// stored flag.
			if (SettingsRoot<ApplicationSettings>._.IsDeveloperModeEnabled)
			{
				SetFtdiToggleText();

				menuBuilder.AddCaption("Developer")
					.AddSelectable("print-loose-strings", ResourceUris.SimulatorImage, "Print loose strings", OnPrintLooseStrings, () => true)
					.AddSelectable("toggle-ftdi-reminder", ResourceUris.AddImage, FtdiReminderToggle, OnToggleFtdiReminder)
					.AddSelectable("open-imc-api-docs", ResourceUris.AddImage, "Open IMC API Docs", OnOpenImcAPIDocs)
					.AddSeparator();
			}
		}

		private async Task OnOpenImcAPIDocs()
		{
			await _imcApiServices.OpenImcApiDocsAsync();
		}

		private void SetFtdiToggleText()
		{
			// A missing "ftdi-reminder" value defaults to true, so the reminder counts as enabled
			// until turned off.
			FtdiReminderToggle = _appDataServices.User.GetValue("ftdi-reminder", true) ? "Disable FTDI reminder" : "Enable FTDI reminder";
		}

		private async Task OnToggleFtdiReminder()
		{
			if (_appDataServices.User.GetValue("ftdi-reminder", true))
			{
				await DisableFtdiReminderAsync();
			}
			else
			{
				await EnableFtdiReminderAsync();
			}

			// Rebuilding the menu reruns SetFtdiToggleText, so the item's caption flips to the
			// opposite action.
			await SetupMenuAsync();
		}

		private async Task DisableFtdiReminderAsync()
		{
			_appDataServices.User.SetValue("ftdi-reminder", false);
			MessageBox.Show("FTDI driver reminder has now been disabled.");
		}

		private async Task EnableFtdiReminderAsync()
		{
			_appDataServices.User.SetValue("ftdi-reminder", true);
			MessageBox.Show("FTDI driver reminder has now been enabled.");
		}

		private async Task OnRepairDriveAsync()
		{
			await RepairDriveAsync(port: null);
		}

		/// <summary>
		/// With a nonblank port the repair runs at once without the dialog; otherwise it runs with
		/// a null port only if the dialog is confirmed. Either way the dialog view model is
		/// disposed.
		/// </summary>
		private async Task RepairDriveAsync(string port)
		{
			using (var dialogViewModel = GetViewModelFactory<RepairDriveDialogViewModel>().CreateViewModel())
			{
				if (!string.IsNullOrWhiteSpace(port))
				{
					await dialogViewModel.RepairDriveAsync(port);
					return;
				}

				var dialogResult = await DialogServices.ShowDialogAsync(dialogViewModel);

				if (dialogResult)
				{
					await dialogViewModel.RepairDriveAsync(null);
				}
			}
		}

		private async Task OnPrintLooseStrings()
		{
			var looseStrings = _languageServices.GetLooseStrings();

			foreach (var looseString in looseStrings)
			{
				Console.WriteLine(looseString);
			}
		}

		private async Task RefreshSiteInfoViewModelsAsync()
		{
			// Sorting by name in place sets the display order the collection picks up.
			_sites.Sort(s => s.Name);
			await _siteInfoViewModels.SynchronizeAsync();
		}

		private async void HandleSiteCreated(object sender, SiteCreatedEventArgs e)
		{
			// Fetches the new site by id from the service and appends it; the refresh then sorts
			// it into place.
			var site = _siteServices.GetSite(e.SiteId);

			_sites.Add(site);
			await RefreshSiteInfoViewModelsAsync();
		}

		private async void HandleSiteDeleted(object sender, SiteDeletedEventArgs e)
		{
			// Matches by id rather than by reference, since the event carries only the id.
			_sites.RemoveFirstWhere(s => s.Id == e.SiteId);
			await RefreshSiteInfoViewModelsAsync();
		}

		#endregion
	}
}
