/*
 * Kinds of packed resource, each tagged with its root directory path.
 */
namespace Jaltelio.DST.Presentation.Resources
{
	public enum PackedResourceType
	{
		[RootDirectory("Resources/Xaml")]
		Xaml,

		[RootDirectory("Resources/Images")]
		Image,

		[RootDirectory("Resources")]
		Other
	}
}
