/*
 * Describes how one exported class is registered: its implementation type, service types and life
 * style, and whether it is also registered as itself. FromType reads these from the class's own
 * ExportAttribute. It returns null for classes without that attribute and for abstract or open
 * generic classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jaltelio.DST.Ioc
{
    public class ComponentDefinition
    {
        //  Constructor
        //
        public ComponentDefinition(
            Type implementationType,
            IEnumerable<Type> serviceTypes,
            ComponentLifeStyle lifeStyle,
            bool asSelf)
        {
            ImplementationType = implementationType;
            ServiceTypes = serviceTypes.ToArray();
            LifeStyle = lifeStyle;
            // A definition without service types is always registered as itself; otherwise the
            // container could not reach it at all.
            AsSelf = asSelf || ServiceTypes.Length == 0;
        }


        //  Properties
        //
        public Type ImplementationType { get; }

        public Type[] ServiceTypes { get; }

        public ComponentLifeStyle LifeStyle { get; }

        public bool AsSelf { get; }


        //  Methods
        //
        public static ComponentDefinition FromType(
            Type type)
        {
            var export = (ExportAttribute)Attribute.GetCustomAttribute(type, typeof(ExportAttribute), false);
            if (export == null || type.IsAbstract || type.IsGenericTypeDefinition)
                return null;

            return new ComponentDefinition(type, export.ServiceTypes, export.LifeStyle, export.AsSelf);
        }

        public override string ToString()
        {
            // Gives, for example, "Ns.Foo (Singleton)" for logging.
            return $"{ImplementationType.FullName} ({LifeStyle})";
        }
    }
}
