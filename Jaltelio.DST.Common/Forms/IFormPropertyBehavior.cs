/*
 * Base contract for disposable form property behaviors, each attached to a settable context
 * object.
 */
using System;

namespace Jaltelio.DST.Forms
{
	public interface IFormPropertyBehavior : IDisposable
	{
		#region properties

		object Context { get; set; }

		#endregion properties
	}
}
