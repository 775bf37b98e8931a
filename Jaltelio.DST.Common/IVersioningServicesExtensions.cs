/*
 * Stream and file helpers around IVersioningServices. Reading deserializes a VersionedContract
 * wrapper and hands it, with the requested type, to the service; writing serializes whatever the
 * service's WriteContract returns. File loading turns missing, empty or unreadable files into a
 * logged null, which the generic LoadContract then turns into an exception. Each Async variant
 * runs its synchronous counterpart on the thread pool via Task.Run, and each FileInfo overload
 * passes FullName to the path overload.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Jaltelio.DST.Json;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Versioning;

[EditorBrowsable( EditorBrowsableState.Never )]
public static class IVersioningServicesExtensions
{
	public static TContract ReadContract< TContract >( this IVersioningServices self, Stream sourceStream )
	{
		// The cast throws if the service returns an object of another type, while a null result
		// passes through for reference types.
		return (TContract)self.ReadContract( typeof(TContract), sourceStream );
	}

	public static Task< TContract > ReadContractAsync< TContract >( this IVersioningServices self, Stream sourceStream )
	{
		return
			Task.Run( () => self.ReadContract< TContract >( sourceStream ) );
	}

	public static TContract ReadContract< TContract >( this IVersioningServices self, VersionedContract versionedContract )
	{
		return (TContract) self.ReadContract( typeof(TContract), versionedContract );
	}

	public static object ReadContract( this IVersioningServices self, Type contractType, Stream sourceStream )
	{
		// Deserialization errors propagate to the caller here; only LoadContract catches them.
		var versionedContract = sourceStream
			.Deserialize< VersionedContract >( false );

		return self.ReadContract( contractType, versionedContract );
	}

	public static Task< object > ReadContractAsync( this IVersioningServices self, Type contractType, Stream sourceStream )
	{
		return
			Task.Run( () => self.ReadContract( contractType, sourceStream ) );
	}

	public static TContract LoadContract< TContract >( this IVersioningServices self, string filePath )
	{
		// The object overload reports every failure by returning null, so this turns any failed
		// load into a NullReferenceException. The actual reason is found only in the error log.
		var contract = self.LoadContract( typeof(TContract), filePath );
		if ( contract == null )
			throw new NullReferenceException();

		return (TContract)contract;
	}

	public static Task< TContract > LoadContractAsync< TContract >( this IVersioningServices self, string filePath )
	{
		return
			Task.Run( () => self.LoadContract< TContract >( filePath ) );
	}

	public static object LoadContract( this IVersioningServices self, Type contractType, string filePath )
	{
		if ( !File.Exists( filePath ) )
		{
			LogManager.Current
				.GetLogger< IVersioningServices >()
				.Error( $"Unable to load contract of type: \"{contractType.Name}\" from file: \"{filePath}\". Reason: the file does not exist." );

			return null;
		}

		using ( var file = File.OpenRead( filePath ) )
		{
			// Checked before reading so an empty file gets its own log reason instead of a
			// deserialization error.
			if ( file.Length == 0 )
			{
				LogManager.Current
					.GetLogger< IVersioningServices >()
					.Error( $"Unable to load contract of type: \"{contractType.Name}\" from file: \"{filePath}\". Reason: the file is empty." );

				return null;
			}

			// Any exception from reading or converting is logged with its message and becomes
			// null, and the using block still closes the file.
			try
			{
				return self.ReadContract( contractType, file );
			}
			catch ( Exception error )
			{
				LogManager.Current
					.GetLogger< IVersioningServices >()
					.Error( $"Unable to load contract of type: \"{contractType.Name}\" from file: \"{filePath}\". Reason: {error.Message}" );

				return null;
			}
		}
	}

	public static Task< object > LoadContractAsync( this IVersioningServices self, Type contractType, FileInfo file )
	{
		return self.LoadContractAsync( contractType, file.FullName );
	}

	public static TContract LoadContract< TContract >( this IVersioningServices self, FileInfo file )
	{
		return self.LoadContract< TContract >( file.FullName );
	}

	public static Task< TContract > LoadContractAsync< TContract >( this IVersioningServices self, FileInfo file )
	{
		return self.LoadContractAsync< TContract >( file.FullName );
	}

	public static object LoadContract( this IVersioningServices self, Type contractType, FileInfo file )
	{
		return self.LoadContract( contractType, file.FullName );
	}

	public static Task< object > LoadContractAsync( this IVersioningServices self, Type contractType, string filePath )
	{
		return Task.Run( () => self.LoadContract( contractType, filePath ) );
	}

	public static void WriteContract( this IVersioningServices self, object contract, Stream targetStream )
	{
		self
			.WriteContract( contract )
			.Serialize( targetStream, true, false );
	}

	public static Task WriteContractAsync( this IVersioningServices self, object contract, Stream targetStream )
	{
		return Task.Run( () => self.WriteContract( contract, targetStream ) );
	}

	public static void SaveContract( this IVersioningServices self, object contract, string filePath )
	{
		// DirectoryInfo.Create also creates missing parent directories. FileInfo.Create overwrites
		// an existing file, so its previous content is gone before writing starts.
		var file = new FileInfo( filePath );
		var directory = file.Directory;
		if ( !directory.Exists )
			directory.Create();

		// The stream is closed after writing, including when WriteContract throws.
		using ( var stream = file.Create() )
		{
			self.WriteContract( contract, stream );
		}
	}

	public static Task SaveContractAsync( this IVersioningServices self, object contract, string filePath )
	{
		return Task.Run( () => self.SaveContract( contract, filePath ) );
	}

	public static void SaveContract( this IVersioningServices self, object contract, FileInfo file )
	{
		self.SaveContract( contract, file.FullName );
	}

	public static Task SaveContractAsync( this IVersioningServices self, object contract, FileInfo file )
	{
		return self.SaveContractAsync( contract, file.FullName );
	}
}
