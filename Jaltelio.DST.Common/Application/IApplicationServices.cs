/*
 * Application-wide display and startup switches; UIScalingChanged announces changes to the UI
 * scale factor, which is stored as a double.
 */
using System;

namespace Jaltelio.DST.Application
{
	public interface IApplicationServices
	{
		#region events

		event EventHandler UIScalingChanged;

		#endregion events

		#region properties

		bool IsSoftwareRenderingForced { get; set; }
		double UIScaling { get; set; }

		bool DownloadLatestSwPackagesOnStartup { get; set; }

		#endregion properties
	}
}
