/*
 * Holds the application's single Autofac container. RegisterCoreDependencies adds the core
 * services to a builder, and Publish builds that builder into Container. AppService and others
 * then resolve from Container.
 */
namespace Zenvador.NormeTia.Core.Services
{
    using Zenvador.NormeTia.Core.Services.Authentication;
    using System;
    using Autofac;
    using Zenvador.NormeTia.Core.Interfaces;

    public static class IoC
    {
        /// <summary>
        /// Null until Publish runs, so a Resolve call before that throws NullReferenceException.
        /// </summary>
        public static IContainer Container;

        public static void Publish(this ContainerBuilder builder)
        {
            Container = builder.Build();
        }


        public static void RegisterCoreDependencies(this ContainerBuilder builder)
        {
            try
            {
                // Each service is a single instance, so every Resolve of the interface returns the
                // same object for the container's lifetime.
                builder.RegisterType<OfflineMapService>().As<IOfflineMapService>().SingleInstance();
                builder.RegisterType<TrailService>().As<ITrailService>().SingleInstance();
                builder.RegisterType<B2CAuthenticationService>().As<IAuthenticationService>().SingleInstance();

            }
            catch (Exception)
            {

                throw;
            }

        }

    }
}
