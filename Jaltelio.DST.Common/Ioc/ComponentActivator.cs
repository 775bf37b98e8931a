/*
 * Finishes each instance the container activates, in a fixed order. First it fills fields marked
 * with ImportAttribute, then runs the SetupParameter actions from the resolve call. Next it
 * invokes the methods marked with InitializeAttribute, with arguments resolved from the context,
 * and calls IPostActivationCallback last. Field and method lookups are cached per type in static
 * dictionaries shared by all activators, and both walk the class hierarchy base first. The root
 * scope comes through a callback because it exists only after the container is built.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Core;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Ioc
{
    /// <summary>
    /// Completes a component created by the container: fills its <see cref="ImportAttribute"/> fields,
    /// runs the setup action passed to <c>Resolve</c>, calls its <see cref="InitializeAttribute"/> methods
    /// and finally <see cref="IPostActivationCallback.Invoke"/> when the component implements it.
    /// </summary>
    internal class ComponentActivator : ILoggable
    {
        //  Constructor
        //
        public ComponentActivator(
            Func<ILifetimeScope> getRootScope)
        {
            this.getRootScope = getRootScope;
        }


        //  Methods
        //
        public void Activate(
            IComponentContext context,
            object instance,
            IEnumerable<Parameter> parameters)
        {
            var type = instance.GetType();

            foreach (var field in GetImportFields(type))
            {
                InjectField(context, instance, field.Key, field.Value);
            }

            foreach (var setup in parameters.OfType<SetupParameter>())
            {
                setup.Setup(instance);
            }

            foreach (var method in GetInitializeMethods(type))
            {
                // Initialize parameters use Resolve, not TryResolve, so an unregistered parameter
                // type makes activation fail.
                var arguments = method.GetParameters()
                    .Select(p => context.Resolve(p.ParameterType))
                    .ToArray();

                try
                {
                    method.Invoke(instance, arguments);
                }
                catch (TargetInvocationException e)
                {
                    // Reflection wraps the method's own exception; it is unwrapped so the caller
                    // sees the real cause together with the type and method names.
                    throw new DependencyResolutionException($"Initialization of \"{type.FullName}\" failed in method \"{method.Name}\": {e.InnerException?.Message}", e.InnerException);
                }
            }

            (instance as IPostActivationCallback)?.Invoke(instance);
        }


        //  Implementation
        //
        private void InjectField(
            IComponentContext context,
            object instance,
            FieldInfo field,
            ImportAttribute import)
        {
            // Global imports use the root scope, but fall back to the current context while the
            // root is still null, that is, before the container has been built.
            var source = import.IsGlobal ? (getRootScope() ?? context) : context;

            try
            {
                // A false result means the service is not registered; an exception means it was
                // found but could not be created.
                if (source.TryResolve(field.FieldType, out var value))
                {
                    field.SetValue(instance, value);
                    return;
                }
            }
            catch (Exception e) when (!import.Throws && !import.Required)
            {
                // Reached only when neither Throws nor Required is set; for those imports the
                // filter lets resolution errors propagate, and here the field keeps its current
                // value.
                this.LogError(e, $"Unable to import \"{field.FieldType.FullName}\" into \"{instance.GetType().FullName}.{field.Name}\". Reason: {e.Message}");
                return;
            }

            // For an unregistered import, Required or Throws fail activation and AllowDefault or
            // Optional stay silent. Any other import is left empty with a debug message.
            if (import.Required || import.Throws)
            {
                throw new DependencyResolutionException($"The required import \"{field.FieldType.FullName}\" of \"{instance.GetType().FullName}.{field.Name}\" is not registered.");
            }

            if (!import.AllowDefault && !import.Optional)
            {
                this.LogDebug($"The import \"{field.FieldType.FullName}\" of \"{instance.GetType().FullName}.{field.Name}\" is not registered.");
            }
        }

        private static KeyValuePair<FieldInfo, ImportAttribute>[] GetImportFields(
            Type type)
        {
            // GetOrAdd may run the factory more than once on a concurrent first use, but the
            // results are equivalent, so whichever is kept works.
            return importFieldsByType.GetOrAdd(type, t => GetHierarchy(t)
                .SelectMany(h => h.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(f => new KeyValuePair<FieldInfo, ImportAttribute>(f, f.GetCustomAttribute<ImportAttribute>()))
                .Where(p => p.Value != null)
                .ToArray());
        }

        private static MethodInfo[] GetInitializeMethods(
            Type type)
        {
            // Each hierarchy level contributes only the methods it declares, and only those marked
            // with InitializeAttribute directly, so a method is found at the class that declares
            // it.
            return initializeMethodsByType.GetOrAdd(type, t => GetHierarchy(t)
                .SelectMany(h => h.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.IsDefined(typeof(InitializeAttribute), false))
                .ToArray());
        }

        // The base classes first, so that a class can rely on what its bases imported and initialized.
        private static IEnumerable<Type> GetHierarchy(
            Type type)
        {
            // Walking up from the type and pushing each level onto a stack yields the topmost
            // class below object first and the type itself last; object is left out.
            var hierarchy = new Stack<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                hierarchy.Push(t);

            return hierarchy;
        }


        //  Fields
        //
        private static readonly ConcurrentDictionary<Type, KeyValuePair<FieldInfo, ImportAttribute>[]> importFieldsByType = new ConcurrentDictionary<Type, KeyValuePair<FieldInfo, ImportAttribute>[]>();
        private static readonly ConcurrentDictionary<Type, MethodInfo[]> initializeMethodsByType = new ConcurrentDictionary<Type, MethodInfo[]>();
        private readonly Func<ILifetimeScope> getRootScope;
    }
}
