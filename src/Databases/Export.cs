using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Databases.DataAdapter;
using Databases.Model;
using Npgsql;

namespace Databases
{
    /// <summary>
    /// Reaches the production database that the PBX's registry names, and makes, prepares,
    /// exports and drops its temporary copy. The database server's own tools write and read the
    /// export files.
    /// </summary>
    public class Export
    {
        /// <summary>
        /// Null while the integrated login of the current user is used.
        /// </summary>
        private string _userName;

        private string _password;

        /// <summary>
        /// The production database's product version, logged when the copy is updated.
        /// </summary>
        public Version SourceVersion { get; set; }

        /// <summary>
        /// Returns the database server as the registry names it.
        /// </summary>
        public string GetDatabaseInstance(out string instance)
        {
            instance = RegistryDataAdapter.GetDatabaseName();
            return RegistryDataAdapter.GetDatabaseServer();
        }

        /// <summary>
        /// Logs in to the production database and reads its versions. A failed login asks for
        /// credentials through needUserInput.
        /// </summary>
        public bool CheckDatabaseConnection(out bool needUserInput, out string message, out int databaseVersion, out Version productVersion)
        {
            needUserInput = false;
            databaseVersion = 0;
            productVersion = null;
            using (NpgsqlConnection connection = new NpgsqlConnection(GetConnectionString(RegistryDataAdapter.GetDatabaseName())))
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    needUserInput = true;
                    message = ex.Message;
                    return false;
                }
                try
                {
                    using (NpgsqlCommand command = new NpgsqlCommand("SELECT DatabaseVersion, ProductVersion FROM SchemaVersion", connection))
                    using (NpgsqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            databaseVersion = reader.GetInt32(0);
                            Version.TryParse(reader.IsDBNull(1) ? null : reader.GetString(1), out productVersion);
                        }
                    }
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                    return false;
                }
            }
            message = "OK";
            return true;
        }

        /// <summary>
        /// Keeps the credentials for every later login when a login with them works.
        /// </summary>
        public bool SetCustomDatabaseCredentials(string user, string password, out string err)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(GetConnectionString(RegistryDataAdapter.GetDatabaseName()))
            {
                Username = user,
                Password = password
            };
            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(builder.ConnectionString))
                {
                    connection.Open();
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
            _userName = user;
            _password = password;
            err = null;
            return true;
        }

        /// <summary>
        /// Configuration.ServerType of the production database, null when it is missing.
        /// </summary>
        public ServerType? GetProductionServerType(Action<string> log)
        {
            string value = new TenantDataAdapter(GetConnectionString(RegistryDataAdapter.GetDatabaseName())).GetConfiguration("ServerType");
            ServerType? type = value == null ? (ServerType?)null : (ServerType)int.Parse(value);
            log("Server type:\t\t\t" + (type?.ToString() ?? "not set"));
            return type;
        }

        /// <summary>
        /// Dumps the production database to a file in the temp folder and returns its path.
        /// </summary>
        public string ExportProductionDatabase(Action<string> log)
        {
            string database = RegistryDataAdapter.GetDatabaseName();
            string file = Path.Combine(Path.GetTempPath(), $"{database}-{DateTime.Now:yyyyMMddHHmmss}.bacpac");
            log("Exporting production database...");
            RunTool("pg_dump", GetConnectionString(database), $"--format=custom --file=\"{file}\"");
            log("Exporting production database...Done");
            return file;
        }

        /// <summary>
        /// Restores the file into a new database of its own and returns that copy's connection
        /// string.
        /// </summary>
        public string ImportTemporaryDatabase(string file, Action<string> log)
        {
            string production = RegistryDataAdapter.GetDatabaseName();
            string copy = $"{production}_copy_{Guid.NewGuid():N}".ToLowerInvariant();
            log("Importing temporary database " + copy + "...");
            TenantDataAdapter.Execute(GetConnectionString(production), $"CREATE DATABASE \"{copy}\"");
            string connection = GetConnectionString(copy);
            RunTool("pg_restore", connection, $"--no-owner \"{file}\"");
            log("Importing temporary database...Done");
            return connection;
        }

        /// <summary>
        /// Gives the copy the tenant schema with the script shipped in this assembly.
        /// </summary>
        public void UpdateTemporaryDatabase(string connection, Action<string> log)
        {
            log("Updating temporary database from version " + SourceVersion + "...");
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BrideRio.Databases.UpdateTemporaryDatabase.sql"))
            using (StreamReader reader = new StreamReader(stream))
            {
                TenantDataAdapter.Execute(connection, reader.ReadToEnd());
            }
            log("Updating temporary database...Done");
        }

        /// <summary>
        /// Dumps the copy into the folder and returns the file's path.
        /// </summary>
        public string ExportTemporaryDatabase(string connection, string folder, Action<string> log)
        {
            string file = Path.Combine(folder, new NpgsqlConnectionStringBuilder(connection).Database + ".bacpac");
            RunTool("pg_dump", connection, $"--format=custom --file=\"{file}\"");
            log("Exported " + file);
            return file;
        }

        /// <summary>
        /// Drops the copy from the production database's connection, since a database can't drop
        /// itself.
        /// </summary>
        public void DeleteTemporaryDatabase(string connection)
        {
            NpgsqlConnection.ClearAllPools();
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(connection);
            string copy = builder.Database;
            builder.Database = RegistryDataAdapter.GetDatabaseName();
            TenantDataAdapter.Execute(builder.ConnectionString, $"DROP DATABASE IF EXISTS \"{copy}\" WITH (FORCE)");
        }

        /// <summary>
        /// The integrated login is the current user's own role; accepted credentials replace it.
        /// </summary>
        private string GetConnectionString(string database)
        {
            return new NpgsqlConnectionStringBuilder
            {
                Host = RegistryDataAdapter.GetDatabaseServer(),
                Database = database,
                Username = _userName ?? Environment.UserName,
                Password = _password
            }.ConnectionString;
        }

        /// <summary>
        /// Runs pg_dump or pg_restore against the connection's database and throws with what it
        /// printed when it fails.
        /// </summary>
        private static void RunTool(string tool, string connection, string arguments)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(connection);
            ProcessStartInfo info = new ProcessStartInfo(tool, $"--host=\"{builder.Host}\" --port={builder.Port} --username=\"{builder.Username}\" --dbname=\"{builder.Database}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            if (builder.Password != null)
            {
                info.EnvironmentVariables["PGPASSWORD"] = builder.Password;
            }
            using (Process process = Process.Start(info))
            {
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(tool + " failed: " + errors);
                }
            }
        }
    }
}
