/*
 * Holds one answer queued by automation for the next message box.
 */
namespace Jaltelio.DST.Presentation.ViewServices.Automation
{
	public class DialogResult
	{
		#region properties

		public DialogAnswer Answer { get; set; }

		#endregion properties
	}
}
