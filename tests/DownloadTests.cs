/*
 * Runs the whole service against a temporary bnWin folder, with database.db built from
 * database.sql and a pyftpdlib server on loopback that serves three folders a, b and c, each
 * holding one file. Each test fills Mandanten, UglAccounts and DbLog and lets the service run one
 * cycle. It then checks which files arrived under out and what DbLog and ServiceInfo hold.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Autofac;
using Microsoft.Data.Sqlite;
using Quartz.Impl;
using Xunit;

namespace bnNETUglDownloadService.Tests
{
    /// <summary>
    /// Ganze Laeufe ueber den Container des Programms, die Connector-DLL und einen pyftpdlib-Server auf loopback
    /// </summary>
    public class DownloadTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("ugl").FullName;
        private readonly int _port;
        private readonly Process _ftp;

        public DownloadTests()
        {
            // Each folder gets one file named after the folder, such as a/a.ugl, which is the file
            // Downloaded looks for under out.
            foreach (var folder in new[] { "a", "b", "c" })
            {
                Directory.CreateDirectory(Path.Combine(_dir, "ftp", folder));
                File.WriteAllText(Path.Combine(_dir, "ftp", folder, folder + ".ugl"), folder);
            }

            // Binding to port 0 lets the system pick a free port, and the listener is stopped
            // again so that the FTP server can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _ftp = Process.Start("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p {_port} -d {Path.Combine(_dir, "ftp")} -u ugl -P geheim");
            for (var i = 0; ; i++)
            {
                // This retries every 100 ms while i is below 50; once that filter is false, the
                // SocketException escapes and the constructor fails.
                try { using var client = new TcpClient("127.0.0.1", _port); break; }
                catch (SocketException) when (i < 50) { Thread.Sleep(100); }
            }

            // The stubs open database.db with Mode ReadWrite, which needs an existing file, while
            // this connection string uses the default mode, so this call creates the file with its
            // schema.
            Sql(File.ReadAllText("database.sql"));
            ServiceTests.Configure("ServiceBasics", "BnWinPath", _dir);
            ServiceTests.Configure("ServiceBasics", "BnWinEigeneGrunddaten", "true");
            ServiceTests.Configure("appSettings", "DbLogMaxDays", "30");
            // The test expects mandant 'b' to be skipped under the exclusion "B", so the exclusion
            // must match without regard to case.
            ServiceTests.Configure("appSettings", "ExcludeMandantsFromDownload", "B");
        }

        public void Dispose() => _ftp.Kill();

        private object Sql(string sql, params object[] values)
        {
            using var connection = new SqliteConnection($"Data Source={Path.Combine(_dir, "database.db")};Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            for (var i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("$" + i, values[i]);
            return command.ExecuteScalar();
        }

        /// <summary>
        /// The columns are mandant, host, port, user, password, remote folder "/x" and local folder
        /// out/x, with x the folder name; the default password matches the one given to pyftpdlib.
        /// </summary>
        private void Account(string mandant, string folder, string password = "geheim")
            => Sql("INSERT INTO UglAccounts VALUES ($0, '127.0.0.1', $1, 'ugl', $2, $3, $4)", mandant, _port, password, "/" + folder, Path.Combine(_dir, "out", folder));

        private bool Downloaded(string folder) => File.Exists(Path.Combine(_dir, "out", folder, folder + ".ugl"));

        /// <summary>
        /// Startet den Service, wartet auf das Ende des ersten Laufs und stoppt ihn
        /// </summary>
        private void RunOnce()
        {
            var serviceControl = Program.BuildContainer().Resolve<Infrastructure.ServiceControl>();
            serviceControl.Start(null);
            // The test relies on the default factory handing back the scheduler that Start
            // launched.
            var scheduler = new StdSchedulerFactory().GetScheduler().Result;
            // A row with busy = 0 appears only once the end of the run has been written; the
            // 30-second timeout is not checked, so a slow run fails only in the asserts.
            SpinWait.SpinUntil(() => Sql("SELECT 1 FROM ServiceInfo WHERE busy = 0") != null, 30000);
            serviceControl.Stop(null);
            SpinWait.SpinUntil(() => scheduler.IsShutdown, 5000);
        }

        [Fact]
        public void RunDownloadsNotExcludedMandantsRemovesOldLogsAndMarksServiceInfo()
        {
            Sql("INSERT INTO Mandanten VALUES ('A'), ('b'), ('C')");
            Account("A", "a");
            Account("b", "b");
            Account("C", "c");
            Sql("INSERT INTO DbLog VALUES ('A', 'x', $0, 'alt'), ('A', 'x', $1, 'neu')", DateTime.Now.AddDays(-31), DateTime.Now.AddDays(-29));

            RunOnce();

            Assert.True(Downloaded("a"));
            Assert.False(Downloaded("b"));
            Assert.True(Downloaded("c"));
            Assert.Equal("neu", Sql("SELECT group_concat(text) FROM DbLog WHERE user = 'x'"));
            Assert.Equal("A,C", Sql("SELECT group_concat(mandant) FROM DbLog WHERE user = 'Service' AND text LIKE '%1 Datei(en)%'"));
            Assert.Equal(0L, Sql("SELECT busy FROM ServiceInfo WHERE lastStart <= lastEnd"));
        }

        [Fact]
        public void RefusedLoginFailsOnlyThatMandant()
        {
            Sql("INSERT INTO Mandanten VALUES ('A'), ('C')");
            // Pyftpdlib refuses the wrong password, so A's download throws; the test expects C to
            // be downloaded and logged regardless.
            Account("A", "a", "falsch");
            Account("C", "c");

            RunOnce();

            Assert.False(Downloaded("a"));
            Assert.True(Downloaded("c"));
            Assert.Equal("C", Sql("SELECT group_concat(mandant) FROM DbLog"));
        }

        [Fact]
        public void WithoutMandantsTheEmptyMandantIsRun()
        {
            // No Mandanten rows exist, so the test expects the accounts of the empty mandant to be
            // run.
            Account("", "a");

            RunOnce();

            Assert.True(Downloaded("a"));
        }
    }
}
