/*
 * Kinds of file change: Added (0), Removed (1) and Modified (2).
 */
namespace Jaltelio.DST.IO.Observation
{
	public enum FileAction
	{
		Added,
		Removed,
		Modified,
	}
}
