// Stand-in for the container extensions of the service basics library.
using Alvedor.bnNETServiceBasics.Adapter;
using Alvedor.bnNETServiceBasics.Infrastructure;
using Alvedor.bnNETServiceBasics.Service;
using Alvedor.bnNETServiceBasics.Settings;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Alvedor.bnNETServiceBasics.Wrapper;
using ALVEDOR.Logging;
using Autofac;
using Quartz.Spi;

namespace Alvedor.bnNETServiceBasics.Extensions
{
    public static class ContainerExtensions
    {
        public static IWindowsServiceSettings ResolveWindowsServiceSettings(this IContainer container)
            => container.Resolve<IWindowsServiceSettings>();

        /// <summary>
        /// Datenbankadapter, denen jeder Aufruf den Mandanten ausdruecklich nennt
        /// </summary>
        public static void PrepareServiceConsoleDatabaseAdapterSetForExplicitMandantUsage(this ContainerBuilder builder)
            => builder.RegisterType<MandantsDatabaseAdapter>();

        /// <summary>
        /// Was der Service fuer die Service-Konsole in die Datenbank schreibt
        /// </summary>
        public static void RegisterServiceConsoleDependencies(this ContainerBuilder builder)
            => builder.RegisterType<ServiceInfoWriteService>();

        public static void RegisterUpdaterDependencies(this ContainerBuilder builder)
            => builder.RegisterType<UpdateServiceControl>().SingleInstance();

        /// <summary>
        /// Logger, Einstellungen aus der Konfig-Sektion settingsSectionName, Quartz-JobFactory und bnWin-Zugang
        /// </summary>
        public static void RegisterBasicAlvedorServiceInternals(this ContainerBuilder builder, string settingsSectionName)
        {
            builder.Register(_ => new NLogLogger(NLog.LogManager.GetLogger("Service"))).As<ILogger>().SingleInstance();
            builder.Register(_ => new ServiceBasicsSettings(settingsSectionName)).AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AlvedorJobFactory>().As<IJobFactory>().SingleInstance();
            builder.RegisterType<BasisWrapper>();
        }
    }
}
