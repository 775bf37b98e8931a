/*
 * Form property behavior that returns a sequence of validation results.
 */
using System.Collections.Generic;

namespace Jaltelio.DST.Forms
{
	public interface IFormPropertyValidator : IFormPropertyBehavior
	{
		#region methods

		IEnumerable<FormPropertyValidation> Validate();

		#endregion methods
	}
}
