/*
 * Abstract base for named profile device elements, where copying goes through a protected abstract
 * Clone that subclasses supply, reachable by callers only through an ICloneable reference.
 */
using System;

namespace Jaltelio.DST.Services.Connectivity
{
    public abstract class ProfileDeviceElement : ICloneable
    {
        protected const string BoolType = "bool";
        protected const string DoubleType = "double";
        protected const string IntType = "int";
        protected const string EnumType = "enum";

        protected abstract ProfileDeviceElement Clone();

        protected ProfileDeviceElement(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Copy constructor that copies just Name; a null other throws NullReferenceException.
        /// </summary>
        protected ProfileDeviceElement(ProfileDeviceElement other):
            this(other.Name)
        {
        }

        public string Name { get; set; }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
