/*
 * Represents one site in the site list: Caption shows its display name, and OpenCommand asks the
 * nearest ancestor MySitesWorkspaceAreaViewModel to open that site's workspace.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Windows;
using Jaltelio.DST.Commands;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;

namespace Jaltelio.DST.Application.ViewModels
{
	[Export]
	public class SiteInfoViewModel : ViewModelBase<ISite>
	{
		public SiteInfoViewModel()
		{
			OpenCommand = Commands.CreateAsyncCommand("open", OnOpenSiteAsync);
		}

		#region Properties

		public string Caption
		{
			get { return Model.DisplayName; }
		}

		public ICommand OpenCommand { get; }

		#endregion

		#region Methods

		private async Task OnOpenSiteAsync()
		{
			await this
				.FindAncestorViewModelOfType<MySitesWorkspaceAreaViewModel>()
				.OpenSiteAsync(Model);
		}

		#endregion
	}
}
