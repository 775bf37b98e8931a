/*
 * Holds a two-part contract version with value equality, ordering and a "major.minor" text form,
 * and writes it to JSON as that string instead of an object. A version comes either from parsing
 * text or from the ContractAttribute on a contract type.
 */
namespace Jaltelio.DST.Versioning
{
	using System;
	using System.Reflection;
	using Newtonsoft.Json;

	[JsonConverter( typeof(ContractVersionJsonConverter) )]
	public sealed class ContractVersion : IEquatable< ContractVersion >, IComparable< ContractVersion >
	{
		#region Constructors

		public ContractVersion( Int32 major, Int32 minor )
		{
			this.Major = major;
			this.Minor = minor;
		}

		#endregion

		#region Public Properties

		public Int32 Major { get; }

		public Int32 Minor { get; }

		#endregion

		#region Public Methods

		public static ContractVersion FromType< T >()
		{
			return FromType( typeof(T) );
		}

		public static ContractVersion FromType( Type type )
		{
			// Returns null when the type has no ContractAttribute. The versioning services then
			// use their own default.
			return type.GetCustomAttribute< ContractAttribute >()?.Version;
		}

		public static ContractVersion Parse( String text )
		{
			var parts = text.Split( '.' );
			// Only the first two dot-separated parts are read: "2" gives 2.0, "1.3" gives 1.3, and
			// "1.3.7" also gives 1.3. A part that is not an integer throws FormatException.
			return new ContractVersion( Int32.Parse( parts[ 0 ] ), parts.Length > 1 ? Int32.Parse( parts[ 1 ] ) : 0 );
		}

		public Boolean Equals( ContractVersion other )
		{
			// The != here goes through the overloaded operator, which calls other.Equals(null).
			// That inner call stops at this same check and returns false, so the recursion ends
			// after one level.
			return other != null && other.Major == this.Major && other.Minor == this.Minor;
		}

		public override Boolean Equals( Object obj )
		{
			return this.Equals( obj as ContractVersion );
		}

		public override Int32 GetHashCode()
		{
			// Evaluates as (Major * 397) ^ Minor because * binds tighter than ^. For 1.2 that is
			// 397 ^ 2 = 399.
			return this.Major * 397 ^ this.Minor;
		}

		public Int32 CompareTo( ContractVersion other )
		{
			// A null version sorts below every version. Otherwise the majors decide and the minors
			// only break ties, so 1.9 sorts before 2.0.
			if ( other == null )
				return 1;

			return this.Major != other.Major ? this.Major.CompareTo( other.Major ) : this.Minor.CompareTo( other.Minor );
		}

		public override String ToString()
		{
			return $"{this.Major}.{this.Minor}";
		}

		/// <summary>
		/// Two nulls are equal, and a null never equals a version.
		/// </summary>
		public static Boolean operator ==( ContractVersion a, ContractVersion b ) => a?.Equals( b ) ?? b is null;

		public static Boolean operator !=( ContractVersion a, ContractVersion b ) => !( a == b );

		#endregion

		#region Nested Types

		private class ContractVersionJsonConverter : JsonConverter
		{
			public override Boolean CanConvert( Type objectType ) => objectType == typeof(ContractVersion);

			public override Object ReadJson( JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer )
			{
				// A JSON null gives null. Any other token is first turned into invariant text, so
				// both the string "1.2" and the number 2 parse; the number gives 2.0.
				return reader.TokenType == JsonToken.Null ? null : Parse( Convert.ToString( reader.Value, System.Globalization.CultureInfo.InvariantCulture ) );
			}

			public override void WriteJson( JsonWriter writer, Object value, JsonSerializer serializer )
			{
				writer.WriteValue( value.ToString() );
			}
		}

		#endregion
	}
}
