// Stand-in for the database access of the service basics library: the product's database is
// replaced by the SQLite file database.db in the folder BnWinPath (schema: stubs/database.sql).
using System.Collections.Generic;
using System.IO;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Microsoft.Data.Sqlite;

namespace Alvedor.bnNETServiceBasics.Adapter
{
    public class Mandant
    {
        public string firmenKuerzel { get; set; }
    }

    /// <summary>
    /// Liest die Mandanten aus der Datenbank
    /// </summary>
    public class MandantsDatabaseAdapter
    {
        private readonly IBasicServiceSettings _basicServiceSettings;

        public MandantsDatabaseAdapter(IBasicServiceSettings basicServiceSettings)
        {
            _basicServiceSettings = basicServiceSettings;
        }

        public IEnumerable<Mandant> LoadMandants()
        {
            using var connection = Database.Open(_basicServiceSettings);
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT firmenKuerzel FROM Mandanten";
            using var reader = command.ExecuteReader();
            var mandants = new List<Mandant>();
            while (reader.Read())
                mandants.Add(new Mandant { firmenKuerzel = reader.GetString(0) });
            return mandants;
        }
    }

    internal static class Database
    {
        /// <summary>
        /// Oeffnet die vorhandene database.db im bnWin-Ordner
        /// </summary>
        public static SqliteConnection Open(IBasicServiceSettings settings)
        {
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = Path.Combine(settings.BnWinPath.Value, "database.db"),
                Mode = SqliteOpenMode.ReadWrite
            }.ToString());
            connection.Open();
            return connection;
        }
    }
}
