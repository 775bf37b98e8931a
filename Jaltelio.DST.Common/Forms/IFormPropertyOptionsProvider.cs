/*
 * Form property behavior that supplies option objects and signals through OptionsChanged that they
 * have changed.
 */
using System;
using System.Collections.Generic;

namespace Jaltelio.DST.Forms
{
	public interface IFormPropertyOptionsProvider : IFormPropertyBehavior
	{
		#region events

		event EventHandler OptionsChanged;

		#endregion events

		#region methods

		IEnumerable<object> GetOptions();

		#endregion methods
	}
}
