/*
 * Initializes component validation from a resource folder, with developer mode off by default.
 */
using System.IO;

namespace Jaltelio.DST.Ioc
{
	public interface IComponentValidatorServices
	{
		#region methods

		void Initialize(DirectoryInfo resourceFolder, bool isDeveloperMode = false);

		#endregion methods
	}
}
