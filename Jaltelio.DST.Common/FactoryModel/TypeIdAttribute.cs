/*
 * Attribute that assigns a type id string to a class, with helpers that read it from a Type, a
 * generic argument or an object's runtime type. The generic lookup caches the result per T in a
 * static field of a nested generic class, so the reflection runs once per type.
 */
using System;

namespace Jaltelio.DST.FactoryModel
{
	public class TypeIdAttribute : System.Attribute
	{
		public TypeIdAttribute(string value)
		{
			Value = value;
		}

		public string Value { get; }
	}

	public static class TypeIdHelper
	{
		public static string? GetFromType(Type type) => type.GetAttribute<TypeIdAttribute>()?.Value;
		public static string? GetFromType<T>() => GenericTypeIdResolver<T>.TypeId;
		/// <summary>
		/// A null object yields null instead of throwing.
		/// </summary>
		public static string? GetFromObject(object obj) => obj == null ? null : GetFromType(obj.GetType());

		private class GenericTypeIdResolver<T>
		{
			public static string? TypeId = GetFromType(typeof(T));
		}
	}
}
