/*
 * Checks for and opens application resource streams by URI.
 */
using System;
using System.IO;

namespace Jaltelio.DST.Resources
{
	public interface IApplicationResourceServices
	{
		#region methods

		bool HasStream(Uri uri);

		Stream OpenStream(Uri uri);

		#endregion methods
	}
}
