/*
 * Turns catalog definitions into Autofac registrations and maps the life style to a single
 * instance, one per lifetime scope or one per dependency. It attaches one shared
 * ComponentActivator to the activation of every registration.
 */
using System.Linq;
using Autofac;

namespace Jaltelio.DST.Ioc.Extensions
{
    public static class ContainerBuilderExtensions
    {
        /// <summary>
        /// Registers every component of the catalog with its services and life style; the container fills
        /// the imports of each component it creates and calls its initialize methods.
        /// </summary>
        public static ContainerBuilder RegisterCatalog(
            this ContainerBuilder builder,
            IComponentCatalog catalog)
        {
            // root is set by the build callback once the container exists; until then the
            // activator gets null and global imports use the resolving context.
            ILifetimeScope root = null;
            builder.RegisterBuildCallback(c => root = c);

            var activator = new ComponentActivator(() => root);

            foreach (var definition in catalog.ComponentDefinitions)
            {
                var registration = builder.RegisterType(definition.ImplementationType);

                // When a definition has service types and AsSelf, both As and AsSelf apply, so the
                // class is reachable through either.
                if (definition.ServiceTypes.Any())
                    registration.As(definition.ServiceTypes);

                if (definition.AsSelf)
                    registration.AsSelf();

                switch (definition.LifeStyle)
                {
                    case ComponentLifeStyle.Singleton:
                        registration.SingleInstance();
                        break;

                    case ComponentLifeStyle.Scope:
                        registration.InstancePerLifetimeScope();
                        break;

                    default:
                        registration.InstancePerDependency();
                        break;
                }

                registration.OnActivated(e => activator.Activate(e.Context, e.Instance, e.Parameters));
            }

            return builder;
        }
    }
}
