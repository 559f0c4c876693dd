/*
 * Checks that Start schedules the download job and Stop shuts the scheduler down, and how
 * DownloadSettings handles bad numbers and empty exclusions. Configure rewrites the test host's
 * config file, so each new container from Program.BuildContainer reads the values just set. Tests
 * run one at a time because they share that file and the default Quartz scheduler.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using Autofac;
using bnNETUglDownloadService.Settings;
using Quartz;
using Quartz.Impl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace bnNETUglDownloadService.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Setzt einen Wert in der Konfig des Testhosts; der naechste Container liest ihn.
        /// </summary>
        internal static void Configure(string section, string key, string value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The section is cast to AppSettingsSection, so ServiceBasics must be declared with
            // that type as well.
            var settings = ((AppSettingsSection)config.GetSection(section)).Settings;
            // Add on a key that already exists joins the new value to the old one with a comma, so
            // the old key is removed first.
            settings.Remove(key);
            settings.Add(key, value);
            config.Save();
            // Without the refresh, ConfigurationManager.GetSection would keep returning the cached
            // values.
            ConfigurationManager.RefreshSection(section);
        }

        [Fact]
        public void StartSchedulesDownloadJobAndStopShutsSchedulerDown()
        {
            Configure("appSettings", "CyclicDownloadIntervalInMinutes", "7");
            var serviceControl = Program.BuildContainer().Resolve<Infrastructure.ServiceControl>();

            Assert.True(serviceControl.Start(null));
            var scheduler = new StdSchedulerFactory().GetScheduler().Result;
            var trigger = (ISimpleTrigger)scheduler.GetTriggersOfJob(new JobKey("DownloadJob", TextKonstanten.ProgramName)).Result.Single();
            Assert.True(scheduler.IsStarted);
            Assert.Equal(TimeSpan.FromMinutes(7), trigger.RepeatInterval);
            // The first run is expected 3 to 5 seconds after Start, not at once.
            Assert.InRange(trigger.StartTimeUtc - DateTimeOffset.UtcNow, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(5));

            Assert.True(serviceControl.Stop(null));
            Assert.True(SpinWait.SpinUntil(() => scheduler.IsShutdown, 5000));
        }

        [Theory]
        [InlineData("abc")]
        [InlineData("0")]
        public void UnparsableOrNonPositiveNumbersFallBackTo30AndEmptyExclusionsAreDropped(string number)
        {
            Configure("appSettings", "CyclicDownloadIntervalInMinutes", number);
            Configure("appSettings", "DbLogMaxDays", number);
            // Splitting "A;;B;" on ';' gives A, empty, B and empty; the empty parts are expected
            // to be dropped.
            Configure("appSettings", "ExcludeMandantsFromDownload", "A;;B;");

            var settings = Program.BuildContainer().Resolve<DownloadSettings>();

            Assert.Equal(30, settings.CyclicDownloadIntervalInMinutes);
            Assert.Equal(30, settings.DbLogMaxDays);
            Assert.Equal(new[] { "A", "B" }, settings.ExcludeMandantsFromDownload);
        }
    }
}
