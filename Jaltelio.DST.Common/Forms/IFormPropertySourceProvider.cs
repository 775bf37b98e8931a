/*
 * Yields untyped objects that serve as sources of form properties.
 */
using System.Collections.Generic;

namespace Jaltelio.DST.Forms
{
	public interface IFormPropertySourceProvider
	{
		#region methods

		IEnumerable<object> GetFormPropertySources();

		#endregion methods
	}
}
