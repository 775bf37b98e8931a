/*
 * Builds form property objects for each property of an object marked with FormPropertyAttribute.
 * The list of reflected properties is cached per runtime type under a lock. For each property, a
 * FormProperty<T> of the property's type is created by reflection, with a getter bound to the
 * object and, when the access rule allows, a setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Jaltelio.DST.Forms
{
	public class FormPropertyScanner
	{
		public static IFormProperty[] GetFormProperties(object context)
		{
			var result = new List<IFormProperty>();
			var formPropertyInfos = GetFormPropertyInfosForType(context.GetType());
			foreach (var propertyInfo in formPropertyInfos)
			{
				if (TryCreateFormProperty(out var p, propertyInfo, context))
				{
					result.Add(p);
				}
			}
			return result.ToArray();
		}

		private static bool TryCreateFormProperty(out IFormProperty? formProperty, PropertyInfo propertyInfo, object context)
		{
			// The out attribute carries the descriptor into the constructor arguments below.
			if (!propertyInfo.TryGetAttribute(out FormPropertyAttribute? attribute))
			{
				formProperty = null;
				return false;
			}
			Func<object?> getter = () => propertyInfo.GetValue(context);
			Action<object?>? setter = null;
			// A setter is exposed when the set accessor is public, or when the get accessor is not
			// public either. For example, a public get with a private set gets no setter, while a
			// wholly private property gets one.
			if (propertyInfo.CanWrite && propertyInfo.GetSetMethod(true) != null
				&& (propertyInfo.GetSetMethod(true)!.IsPublic || !propertyInfo.GetGetMethod(true)!.IsPublic))
			{
				setter = (value) => propertyInfo.SetValue(context, value);
			}
			// The argument order must match a FormProperty<T> constructor that takes context,
			// name, attribute, getter and setter.
			var args = new object?[] { context, propertyInfo.Name, attribute, getter, setter };
			var type = typeof(FormProperty<>).MakeGenericType(propertyInfo.PropertyType);
			formProperty = type.CreateInstance<FormProperty>(args);
			return true;
		}
		
		private static PropertyInfo[] GetFormPropertyInfosForType(Type type)
		{
			// The lock guards the shared static dictionary and covers the whole lookup, including
			// any scan done for a type not yet cached.
			lock (formPropertiesByType)
			{
				return formPropertiesByType.GetValue(type, ScanFormPropertiesForType);
			}
		}

		private static PropertyInfo[] ScanFormPropertiesForType(Type type)
			=> type.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.HasAttribute<FormPropertyAttribute>())
				.ToArray();

		private static readonly Dictionary<Type, PropertyInfo[]> formPropertiesByType
			= new Dictionary<Type, PropertyInfo[]>();
	}
}
