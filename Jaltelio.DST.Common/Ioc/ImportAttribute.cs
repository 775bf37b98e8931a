using System;

namespace Jaltelio.DST.Ioc
{
    /// <summary>
    /// Marks a field (of the class or of its bases) that the container fills when it creates the object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ImportAttribute : Attribute
    {
        //  Constructor
        //
        /// <param name="required">The component must be registered; creating the object fails otherwise.</param>
        /// <param name="throws">An error while resolving the component is passed on instead of being logged.</param>
        /// <param name="allowDefault">The field may stay empty when the component is not registered.</param>
        /// <param name="optional">Same as <paramref name="allowDefault"/>.</param>
        /// <param name="isGlobal">The component is resolved from the root container instead of the current scope.</param>
        public ImportAttribute(
            bool required = false,
            bool throws = false,
            bool allowDefault = false,
            bool optional = false,
            bool isGlobal = false)
        {
            // Stored as given; conflicting flags such as Required together with Optional are not
            // rejected here.
            Required = required;
            Throws = throws;
            AllowDefault = allowDefault;
            Optional = optional;
            IsGlobal = isGlobal;
        }


        //  Properties
        //
        public bool Required { get; set; }

        /// <summary>
        /// The flags are settable as well, so they can also be given as named properties where the
        /// attribute is applied.
        /// </summary>
        public bool Throws { get; set; }

        public bool AllowDefault { get; set; }

        public bool Optional { get; set; }

        public bool IsGlobal { get; set; }
    }
}
