/*
 * Marker attribute that carries an optional Name and a ForceReadOnly flag for any code that
 * inspects it.
 */
using System;

namespace Jaltelio.DST.Automation
{
	public class AutomatedAttribute : Attribute
	{
		public string? Name { get; set; }
		public bool ForceReadOnly { get; set; }
	}
}
