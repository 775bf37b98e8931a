/*
 * Registers help contexts under a root directory, checks for and loads help by context id and
 * path, and builds help from XAML text with an optional width and height.
 */
using System.IO;
using System.Threading.Tasks;

namespace Jaltelio.DST.Help
{
	public interface IHelpServices
	{
		#region methods

		void RegisterHelpContext(string contextId, DirectoryInfo helpRootDirectory);

		bool HasHelp(string contextId, string helpPath);

		Task<HelpInfo> CreateHelpAsync(string contentXaml, double? width = null, double? height = null);
		Task<HelpInfo> LoadHelpAsync(string contextId, string helpPath);

		#endregion methods
	}
}
