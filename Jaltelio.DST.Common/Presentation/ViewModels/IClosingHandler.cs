/*
 * Answers asynchronously whether closing may go ahead.
 */
using System.Threading.Tasks;

namespace Jaltelio.DST.Presentation.ViewModels
{
	public interface IClosingHandler
	{
		#region methods

		Task<bool> CanCloseAsync();

		#endregion methods
	}
}
