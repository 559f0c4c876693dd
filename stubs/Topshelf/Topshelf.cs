// Stand-in for Topshelf, Topshelf.Autofac and Topshelf.NLog (not served by NuGet here).
// Holds only what Program.cs calls. "run" (or no argument) runs the service in the console until
// Ctrl+C or SIGTERM; "install"/"uninstall" print the registration that the Windows service manager
// would get, since these machines have none.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Autofac;
using NLog;

namespace Topshelf
{
    /// <summary>The service class that the host starts and stops.</summary>
    public interface ServiceControl
    {
        bool Start(HostControl hostControl);
        bool Stop(HostControl hostControl);
    }

    /// <summary>The host that runs the service; handed to Start and Stop.</summary>
    public interface HostControl
    {
    }

    /// <summary>
    /// HostFactory.Run here returns nothing and reports failure through Environment.ExitCode, where
    /// Topshelf's HostFactory.Run returns a TopshelfExitCode; only the first command line argument
    /// is read, so Topshelf options such as -servicename are not parsed.
    /// </summary>
    public static class HostFactory
    {
        /// <summary>Configures the host, then acts on the first command line argument.</summary>
        public static void Run(Action<HostConfigurator> configure)
        {
            var cfg = new HostConfigurator();
            configure(cfg);
            var command = Environment.GetCommandLineArgs().Skip(1).FirstOrDefault() ?? "run";
            switch (command.ToLowerInvariant())
            {
                case "run":
                    cfg.RunInConsole();
                    break;
                case "install":
                    Console.WriteLine($"Install (stand-in, no service manager here): service name '{cfg.ServiceName}', display name '{cfg.DisplayName}', "
                        + $"description '{cfg.Description}', account {cfg.Account}, start mode {cfg.StartMode}, "
                        + $"recovery: restart after {cfg.RestartDelayInMinutes} min, shutdown {(cfg.Shutdown ? "enabled" : "disabled")}");
                    break;
                case "uninstall":
                    Console.WriteLine($"Uninstall (stand-in, no service manager here): would remove service '{cfg.ServiceName}'");
                    break;
                default:
                    Console.Error.WriteLine($"Unknown command '{command}': use run, install or uninstall");
                    Environment.ExitCode = 1;
                    break;
            }
        }
    }

    /// <summary>
    /// The configurator itself is the HostControl handed to Start and Stop, and HostControl here
    /// has no members, while Topshelf's HostControl offers RequestAdditionalTime and Stop.
    /// </summary>
    public class HostConfigurator : HostControl
    {
        private Func<HostControl, bool> _start;
        private Func<HostControl, bool> _stop;
        internal ILifetimeScope Container;
        internal Logger Log;
        internal string ServiceName, DisplayName, Description, Account, StartMode;
        internal int RestartDelayInMinutes;
        internal bool Shutdown;

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>(this);
            configure(service);
            T instance = null;
            _start = host => service.Start(instance = service.Factory(), host);
            _stop = host => service.Stop(instance, host);
        }

        public void RunAsLocalSystem() => Account = "LocalSystem";
        public void StartAutomaticallyDelayed() => StartMode = "automatic (delayed)";
        public void EnableShutdown() => Shutdown = true;
        public void SetDescription(string description) => Description = description;
        public void SetDisplayName(string displayName) => DisplayName = displayName;
        public void SetServiceName(string serviceName) => ServiceName = serviceName;

        public void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure)
        {
            var recovery = new ServiceRecoveryConfigurator();
            configure(recovery);
            RestartDelayInMinutes = recovery.RestartDelayInMinutes;
        }

        internal void RunInConsole()
        {
            Log.Info($"Service '{ServiceName}' ({DisplayName}): {Description}");
            if (!_start(this))
            {
                Environment.ExitCode = 1;
                return;
            }

            var stopped = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopped.Set(); };
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stopped.Set(); }))
                stopped.Wait();

            Log.Info($"Service '{ServiceName}' stopping");
            _stop(this);
        }
    }

    public class ServiceConfigurator<T> where T : class
    {
        internal readonly HostConfigurator Host;
        internal Func<T> Factory;
        internal Func<T, HostControl, bool> Start, Stop;

        internal ServiceConfigurator(HostConfigurator host) => Host = host;

        public void WhenStarted(Func<T, HostControl, bool> start) => Start = start;
        public void WhenStopped(Func<T, HostControl, bool> stop) => Stop = stop;
    }

    public class ServiceRecoveryConfigurator
    {
        internal int RestartDelayInMinutes;

        public void RestartService(int delayInMinutes) => RestartDelayInMinutes = delayInMinutes;
    }
}

namespace Topshelf.Autofac
{
    public static class AutofacExtensions
    {
        public static void UseAutofacContainer(this HostConfigurator cfg, ILifetimeScope container) => cfg.Container = container;

        /// <summary>The service instance is resolved from the container given to UseAutofacContainer.</summary>
        public static void ConstructUsingAutofacContainer<T>(this ServiceConfigurator<T> cfg) where T : class
            => cfg.Factory = () => cfg.Host.Container.Resolve<T>();
    }
}

namespace Topshelf.NLog
{
    public static class NLogExtensions
    {
        /// <summary>The host's own messages go to this factory.</summary>
        public static void UseNLog(this HostConfigurator cfg, global::NLog.LogFactory factory) => cfg.Log = factory.GetLogger("Topshelf");
    }
}
