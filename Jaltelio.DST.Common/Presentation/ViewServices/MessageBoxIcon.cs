/*
 * Message box icons with explicit hexadecimal values, None being 0 and the others spaced 16 apart.
 */
namespace Jaltelio.DST.Presentation.ViewServices
{
	public enum MessageBoxIcon
	{
		None = 0x0,
		Error = 0x10,
		Question = 0x20,
		Warning = 0x30,
		Information = 0x40,
	}
}
