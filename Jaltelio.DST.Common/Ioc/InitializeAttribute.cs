using System;

namespace Jaltelio.DST.Ioc
{
    /// <summary>
    /// Marks a method that the container calls after it filled the imports; its parameters are resolved from the container.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class InitializeAttribute : Attribute
    {
    }
}
