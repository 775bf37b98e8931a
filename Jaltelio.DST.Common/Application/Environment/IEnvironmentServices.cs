/*
 * Contract for looking up a path by variable name and for registering a path under a variable.
 */
using System;

namespace Jaltelio.DST.Application.Environment
{
	public interface IEnvironmentServices
	{
		#region methods

		string GetPath(string variable);

		void RegisterPath(string variable, string path);

		#endregion methods
	}
}
