using System;

namespace Jaltelio.DST.Ioc
{
    /// <summary>
    /// Marks a class as a component of the container. Without service types it is registered as itself;
    /// with service types only as those, unless <see cref="AsSelf"/> is set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ExportAttribute : Attribute
    {
        //  Constructors
        //
        public ExportAttribute()
            : this(new Type[0])
        {
        }

        public ExportAttribute(
            params Type[] serviceTypes)
        {
            // An explicit null array becomes empty, so the component is then registered as itself.
            ServiceTypes = serviceTypes ?? new Type[0];
        }

        public ExportAttribute(
            ComponentLifeStyle lifeStyle)
            : this()
        {
            LifeStyle = lifeStyle;
        }

        public ExportAttribute(
            Type serviceType,
            ComponentLifeStyle lifeStyle)
            : this(serviceType)
        {
            LifeStyle = lifeStyle;
        }


        //  Properties
        //
        public Type[] ServiceTypes { get; }

        /// <summary>
        /// Transient means a new instance for every dependency in RegisterCatalog.
        /// </summary>
        public ComponentLifeStyle LifeStyle { get; set; } = ComponentLifeStyle.Transient;

        public bool AsSelf { get; set; }
    }
}
