// Stand-in for the UGL FTP connector (bnNETUglFtpConnect.Core.dll) that the service loads at run
// time: UGL accounts and DbLog live in database.db in the bnWin folder (stubs/database.sql);
// FluentFTP does the FTP work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FluentFTP;
using Microsoft.Data.Sqlite;

namespace ALVEDOR.Schnittstellen.FTP.bnNETUglFtpConnect.Core.Connectors
{
    /// <summary>
    /// Laedt die Dateien der UGL-Accounts eines Mandanten von ihren FTP-Servern
    /// </summary>
    public class UglDownloadServiceConnector
    {
        private readonly List<(string Host, int Port, string User, string Password, string RemoteFolder, string LocalFolder)> _uglAccounts = new();
        private string _database;
        private string _bnWinBenutzer;
        private bool _bnWinEigeneGrunddaten;
        private string _mandant;

        /// <summary>
        /// Bindet den Connector an Datenbank, Benutzer und Mandant
        /// </summary>
        public void Init(string bnWinPath, string bnWinBenutzer, bool bnWinEigeneGrunddaten, string mandant)
        {
            _database = new SqliteConnectionStringBuilder { DataSource = Path.Combine(bnWinPath, "database.db"), Mode = SqliteOpenMode.ReadWrite }.ToString();
            _bnWinBenutzer = bnWinBenutzer;
            _bnWinEigeneGrunddaten = bnWinEigeneGrunddaten;
            _mandant = mandant;
        }

        /// <summary>
        /// Loescht die DbLog-Eintraege des Mandanten, die aelter als days Tage sind
        /// </summary>
        public void RemoveOldLogs(int days)
        {
            Execute("DELETE FROM DbLog WHERE mandant = $mandant AND time < $time", DateTime.Now.AddDays(-days));
        }

        /// <summary>
        /// Liest die UGL-Accounts des Mandanten; ohne eigene Grunddaten die gemeinsamen (Mandant '')
        /// </summary>
        public void GetuglAccounts()
        {
            _uglAccounts.Clear();
            using var connection = Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT host, port, user, password, remoteFolder, localFolder FROM UglAccounts WHERE mandant = $mandant";
            command.Parameters.AddWithValue("$mandant", _bnWinEigeneGrunddaten ? _mandant : "");
            using var reader = command.ExecuteReader();
            while (reader.Read())
                _uglAccounts.Add((reader.GetString(0), reader.GetInt32(1), reader.GetString(2), reader.GetString(3), reader.GetString(4), reader.GetString(5)));
        }

        /// <summary>
        /// Laedt je Account die Dateien des entfernten Ordners in den lokalen Ordner und schreibt einen DbLog-Eintrag;
        /// ein Server, der die Anmeldung verweigert, wirft
        /// </summary>
        public void ExecuteDownloads()
        {
            foreach (var account in _uglAccounts)
            {
                using var ftp = new FtpClient(account.Host, account.User, account.Password, account.Port);
                ftp.Connect();
                var files = ftp.DownloadDirectory(account.LocalFolder, account.RemoteFolder, FtpFolderSyncMode.Update)
                    .Where(r => r.Type == FtpObjectType.File && r.IsSuccess && !r.IsSkipped)
                    .Select(r => r.Name).ToList();
                Execute("INSERT INTO DbLog (mandant, user, time, text) VALUES ($mandant, $user, $time, $text)", DateTime.Now,
                    $"UGL-Download {account.User}@{account.Host}:{account.Port}{account.RemoteFolder} nach {account.LocalFolder}: {files.Count} Datei(en) {string.Join(", ", files)}");
            }
        }

        private SqliteConnection Open()
        {
            var connection = new SqliteConnection(_database);
            connection.Open();
            return connection;
        }

        private void Execute(string sql, DateTime time, string text = null)
        {
            using var connection = Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            command.Parameters.AddWithValue("$mandant", _mandant);
            command.Parameters.AddWithValue("$user", _bnWinBenutzer);
            command.Parameters.AddWithValue("$time", time);
            command.Parameters.AddWithValue("$text", (object)text ?? DBNull.Value);
            command.ExecuteNonQuery();
        }
    }
}
