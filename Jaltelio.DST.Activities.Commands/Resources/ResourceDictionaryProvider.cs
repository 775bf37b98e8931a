/*
 * Supplies the two relative XAML resource paths, yielded in order, to the resource dictionary
 * provider base, exported as an IResourceDictionaryProvider.
 */
using System.Collections.Generic;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Resources;

namespace Jaltelio.DST.Activities.Commands.Resources
{
	[Export(typeof(IResourceDictionaryProvider))]
	public class ResourceDictionaryProvider : ResourceDictionaryProviderBase
	{
		protected override IEnumerable<string> GetLocalResourcePaths()
		{
			yield return @"Resources/DataTemplates.xaml";
			yield return @"Resources/CommandsActivityStyling.xaml";
		}
	}
}
