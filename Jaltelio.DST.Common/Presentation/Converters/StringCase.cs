/*
 * Target letter case for string conversion: lower or upper.
 */
namespace Jaltelio.DST.Presentation.Converters
{
	public enum StringCase
	{
		Lower,
		Upper
	}
}
