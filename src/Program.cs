/*
 * Entry point. It builds the Autofac container first so the Windows service settings can be read
 * from it, then hands control to Topshelf, which creates ServiceControl from the container and
 * calls its Start and Stop. The service runs as LocalSystem, starts automatically with a delay,
 * and is restarted by service recovery after a failure.
 */
using bnNETUglDownloadService.Infrastructure;
using Autofac;
using Alvedor.bnNETServiceBasics.Extensions;
using Alvedor.bnNETServiceBasics.Service.Contracts;
using ALVEDOR.Logging;
using Topshelf;
using Topshelf.Autofac;
using Topshelf.NLog;
using bnNETUglDownloadService.CoreWrapper;
using Alvedor.bnNETServiceBasics.Settings;
using bnNETUglDownloadService.Services;
using bnNETUglDownloadService.Settings;

namespace bnNETUglDownloadService
{
    class Program
    {
        /// <summary>
        /// Minutes that service recovery waits before restarting the service after a failure.
        /// </summary>
        private const int RestartDelayInMinutes = 2;

        static void Main(string[] args)
        {
            var container = BuildContainer();
            var serviceSettings = container.ResolveWindowsServiceSettings();

            HostFactory.Run(cfg =>
            {
                cfg.UseNLog(container.Resolve<ILogger>().GetLogFactory());
                cfg.UseAutofacContainer(container);
                cfg.Service<Infrastructure.ServiceControl>(srv =>
                {
                    srv.ConstructUsingAutofacContainer();
                    srv.WhenStarted((s, c) => s.Start(c));
                    srv.WhenStopped((s, c) => s.Stop(c));
                });
                cfg.RunAsLocalSystem();
                cfg.StartAutomaticallyDelayed();
                cfg.EnableServiceRecovery(opt => opt.RestartService(RestartDelayInMinutes));

                cfg.SetDescription(serviceSettings.ServiceDescription);        // Service Beschreibung
                cfg.SetDisplayName(serviceSettings.ServiceDisplayName);        // Service Name (im Service unter display name)
                cfg.SetServiceName(serviceSettings.ServiceName);               // Die eindeutige Serviceidentität

                cfg.EnableShutdown();
            });
        }

        internal static IContainer BuildContainer()
        {
            var c = new ContainerBuilder();
            // Registered as a single instance, so the scheduler field set in Start is the same one
            // that Stop shuts down.
            c.RegisterType<Infrastructure.ServiceControl>().SingleInstance();
            c.RegisterType<DownloadSettings>().SingleInstance();

            // Registered without a lifetime, so each resolution builds a new job and a new
            // DownloadService.
            c.RegisterType<DownloadJob>();
            c.RegisterType<DownloadService>();

            // Shared within a lifetime scope, so a DownloadService and anything else resolved in
            // the same scope use one connector wrapper.
            c.RegisterType<UglFtpConnectWrapper>().InstancePerLifetimeScope();

            // "vorbidden" is passed as a named constructor parameter; it must match the parameter
            // name exactly, or Autofac will not apply it.
            c.RegisterType<BnWinMandantConfiguration>().SingleInstance()
                .AsImplementedInterfaces()
                .WithParameter("vorbidden", true);

            c.PrepareServiceConsoleDatabaseAdapterSetForExplicitMandantUsage();
            c.RegisterServiceConsoleDependencies();
            c.RegisterUpdaterDependencies();
            c.RegisterBasicAlvedorServiceInternals("ServiceBasics");

            return c.Build();
        }
    }
}
