/*
 * Severity of a form property validation result: Warning (0) or Error (1).
 */
namespace Jaltelio.DST.Forms
{
	public enum FormPropertyValidationStatus
	{
		Warning,
		Error
	}
}
