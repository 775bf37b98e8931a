/*
 * Says how a form property's value is used, for example as a file or directory path, or as a
 * password.
 */
namespace Jaltelio.DST.Forms
{
	public enum FormPropertyUsage
	{
		None,
		FilePath,
		DirectoryPath,
		ExistingFilePath,
		ExistingDirectoryPath,
		Browsable,
		Password
	}
}
