/*
 * Attribute allowed on fields only. It carries one path string, set in the constructor and read
 * through Path.
 */
using System;

namespace Jaltelio.DST.Presentation.Resources
{
	[AttributeUsage(AttributeTargets.Field)]
	public class RootDirectoryAttribute : Attribute
	{
		#region constructors

		public RootDirectoryAttribute(string path)
		{
			Path = path;
		}

		#endregion constructors

		#region properties

		public string Path { get; }

		#endregion properties
	}
}
