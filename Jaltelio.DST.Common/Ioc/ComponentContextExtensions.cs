using System;
using Autofac;

namespace Jaltelio.DST.Ioc
{
    public static class ComponentContextExtensions
    {
        /// <summary>
        /// Resolves a component and runs <paramref name="setup"/> on it after its imports are filled
        /// and before its <see cref="InitializeAttribute"/> methods run.
        /// </summary>
        public static T Resolve<T>(
            this IComponentContext context,
            Action<T> setup)
        {
            // The setup action reaches ComponentActivator through SetupParameter. It runs only
            // when the container creates a new instance, not when a shared Singleton or Scope
            // instance is reused.
            return context.Resolve<T>(new SetupParameter(o => setup((T)o)));
        }

        public static object Resolve(
            this IComponentContext context,
            Type serviceType,
            Action<object> setup)
        {
            return context.Resolve(serviceType, new SetupParameter(setup));
        }
    }
}
