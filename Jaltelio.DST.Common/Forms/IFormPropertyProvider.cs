/*
 * Contract for anything that yields a sequence of form properties.
 */
using System.Collections.Generic;

namespace Jaltelio.DST.Forms
{
	public interface IFormPropertyProvider
	{
		#region methods

		IEnumerable<IFormProperty> GetFormProperties();

		#endregion methods
	}
}
