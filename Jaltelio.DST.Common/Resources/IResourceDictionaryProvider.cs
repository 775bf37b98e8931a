/*
 * Supplies resource dictionary URIs together with an integer priority.
 */
using System;
using System.Collections.Generic;

namespace Jaltelio.DST.Resources
{
	public interface IResourceDictionaryProvider
	{
		#region methods

		IEnumerable<Uri> GetResourceDictionaryUris();

		int GetPriority();

		#endregion methods
	}
}
