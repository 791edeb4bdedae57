/*
 * Wraps the SQL that inspects and rewrites a PostgreSQL database through Npgsql: it counts rooms,
 * fax channels and transcription groups, reads users with their feature profiles, and deletes,
 * revokes or resets rows and configuration values. Every public method opens its own connection
 * from the stored connection string through the shared Execute and Query helpers, so calls share
 * no state but the database and can come in any order. Only PutUsersFeatureProfileId puts several
 * statements in one transaction. Configuration values are name/value text rows: GetConfiguration
 * reads them, SetConfiguration upserts them and DeleteConfiguration removes them by name prefix.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Databases.Model;
using Npgsql;

namespace Databases.DataAdapter
{
    /// <summary>
    /// Reads and prepares the temporary copy of the production database. Every write can run
    /// again on the same copy with the same result, because the connection page reruns them.
    /// </summary>
    public class TenantDataAdapter
    {
        /// <summary>
        /// Every query uses this connection string, and each call opens and disposes its own
        /// connection with it, so no connection outlives a method.
        /// </summary>
        private readonly string _connectionString;

        public TenantDataAdapter(string connectionString)
        {
            _connectionString = connectionString;
        }

        public List<FeatureProfileInfo> GetFeatureProfiles()
        {
            // Columns come in the order ReadFeatureProfile expects from offset 0 (id, name, GUID),
            // and ordering by id keeps the list stable across calls.
            return Query(_connectionString, "SELECT FeatureProfileId, Name, FeatureProfileGuidId FROM FeatureProfiles ORDER BY FeatureProfileId", r => ReadFeatureProfile(r, 0));
        }

        /// <summary>
        /// Each user with its feature profile, or null when it has none.
        /// </summary>
        public List<UserInfo> GetUsersInfo()
        {
            // The LEFT JOIN keeps users without a profile, whose profile columns come back null,
            // so column 2 is tested before ReadFeatureProfile reads columns 2 to 4. For example, a
            // user with no FeatureProfileId yields a UserInfo whose SelectedFeatureProfileInfo is
            // null, not a skipped row.
            return Query(_connectionString, "SELECT u.UserId, u.Name, f.FeatureProfileId, f.Name, f.FeatureProfileGuidId FROM Users u LEFT JOIN FeatureProfiles f ON f.FeatureProfileId = u.FeatureProfileId ORDER BY u.UserId", r => new UserInfo
            {
                UserId = r.GetInt32(0),
                Name = r.GetString(1),
                SelectedFeatureProfileInfo = r.IsDBNull(2) ? null : ReadFeatureProfile(r, 2)
            });
        }

        /// <summary>
        /// Writes every user's profile in one transaction.
        /// </summary>
        public void PutUsersFeatureProfileId(List<UserInfo> users)
        {
            // One connection and one transaction cover every update. If any update throws before
            // Commit, disposing the uncommitted transaction rolls back the earlier ones, so users
            // change all together or not at all.
            using (NpgsqlConnection connection = new NpgsqlConnection(_connectionString))
            {
                connection.Open();
                using (NpgsqlTransaction transaction = connection.BeginTransaction())
                {
                    foreach (UserInfo user in users)
                    {
                        // A fresh command per user binds that user's profile id and user id. An
                        // empty list runs no update and just commits.
                        using (NpgsqlCommand command = new NpgsqlCommand("UPDATE Users SET FeatureProfileId = @profile WHERE UserId = @user", connection, transaction))
                        {
                            command.Parameters.AddWithValue("profile", user.SelectedFeatureProfileInfo.FeatureProfileId);
                            command.Parameters.AddWithValue("user", user.UserId);
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        public int GetNumberConferenceRooms()
        {
            // COUNT(*) arrives as a 64-bit value, so it is read with GetInt64 and narrowed by
            // Convert.ToInt32, which throws above the Int32 range. Single holds because COUNT
            // always returns exactly one row.
            return Convert.ToInt32(Query(_connectionString, "SELECT COUNT(*) FROM ConferenceRooms", r => r.GetInt64(0)).Single());
        }

        public int GetNumberFaxChannels()
        {
            // Returns 0 when the row is missing (GetConfiguration gives null) or its text is not
            // an integer, such as an empty string; the text "8" gives 8.
            return int.TryParse(GetConfiguration("FaxServerChannels"), out int channels) ? channels : 0;
        }

        public int GetGroupsWithVoiceTranscription()
        {
            // Counts the groups whose VoiceTranscription column is true, with the same 64-bit read
            // and narrowing as the room count.
            return Convert.ToInt32(Query(_connectionString, "SELECT COUNT(*) FROM Groups WHERE VoiceTranscription", r => r.GetInt64(0)).Single());
        }

        /// <summary>
        /// True when call detail records are written internally or not at all.
        /// </summary>
        public bool IsCdrConfgurationInternalOrDisabled(out bool cdrCallsDisabled)
        {
            // A missing row gives null, which matches neither mode, so the method returns false
            // and sets cdrCallsDisabled to false.
            string mode = GetConfiguration("CallDetailRecords");
            // The out value tells the two accepted modes apart: "Disabled" gives true/true,
            // "Internal" gives true/false, and any other text gives false/false.
            cdrCallsDisabled = mode == "Disabled";
            return cdrCallsDisabled || mode == "Internal";
        }

        public void SetInternalCallDetailRecords()
        {
            // Because SetConfiguration upserts, this call and DisableWritingCallDetailRecords
            // overwrite the same row, and the last one called wins.
            SetConfiguration("CallDetailRecords", "Internal");
        }

        public void DisableWritingCallDetailRecords()
        {
            SetConfiguration("CallDetailRecords", "Disabled");
        }

        /// <summary>
        /// True when no file is kept outside the database.
        /// </summary>
        public bool CheckForAllFilesInDatabase()
        {
            // Only whether any row exists matters, so an empty Files table counts as all files
            // being in the database.
            return !Query(_connectionString, "SELECT FileId FROM Files WHERE Data IS NULL", r => r.GetInt32(0)).Any();
        }

        public void DeleteFilesNotInDatabase()
        {
            // Removes exactly the rows CheckForAllFilesInDatabase looks for, so that check returns
            // true afterwards.
            Execute(_connectionString, "DELETE FROM Files WHERE Data IS NULL");
        }

        public void DeleteLicenseData()
        {
            Execute(_connectionString, "DELETE FROM Licenses");
        }

        /// <summary>
        /// Sets the retention and quota values that a tenant gets.
        /// </summary>
        public void SetRetentionAndQuotas()
        {
            // Both values are stored as text through the upsert, so repeating the call leaves the
            // same two rows.
            SetConfiguration("CdrRetentionDays", "90");
            SetConfiguration("MailboxQuotaMB", "500");
        }

        /// <summary>
        /// Adds the tenant's feature profiles, each only when no profile has its GUID yet.
        /// </summary>
        public void AddVelvodexOnFeatureProfiles()
        {
            // Inserts the four name/GUID pairs from a VALUES list but skips any pair whose GUID
            // already exists in FeatureProfiles, so a second run adds nothing. An existing row
            // with a matching GUID keeps its own name.
            Execute(_connectionString, "INSERT INTO FeatureProfiles (Name, FeatureProfileGuidId) SELECT v.Name, v.Guid FROM (VALUES (@n1, @g1), (@n2, @g2), (@n3, @g3), (@n4, @g4)) AS v (Name, Guid) WHERE NOT EXISTS (SELECT 1 FROM FeatureProfiles f WHERE f.FeatureProfileGuidId = v.Guid)",
                new NpgsqlParameter("n1", "Deactivated"), new NpgsqlParameter("g1", new Guid("53D3A25E-3545-4579-A800-19F91770A686")),
                new NpgsqlParameter("n2", "VelvodexOn Basic"), new NpgsqlParameter("g2", new Guid("8B1F0C52-6E2A-4C71-9D3E-2F54A7B6C101")),
                new NpgsqlParameter("n3", "VelvodexOn Professional"), new NpgsqlParameter("g3", new Guid("8B1F0C52-6E2A-4C71-9D3E-2F54A7B6C102")),
                new NpgsqlParameter("n4", "VelvodexOn Premium"), new NpgsqlParameter("g4", new Guid("8B1F0C52-6E2A-4C71-9D3E-2F54A7B6C103")));
        }

        /// <summary>
        /// Revokes every table privilege that a role other than the copy's owner holds.
        /// </summary>
        public void DeleteAllDatabaseUsers()
        {
            Execute(_connectionString, @"DO $$
DECLARE grant_row record;
BEGIN
    FOR grant_row IN SELECT DISTINCT table_name, grantee FROM information_schema.table_privileges WHERE table_schema = 'public' AND grantee <> current_user LOOP
        EXECUTE format('REVOKE ALL ON TABLE %I FROM %I', grant_row.table_name, grant_row.grantee);
    END LOOP;
END $$");
        }

        public void DeleteAllUserNtAccounts()
        {
            Execute(_connectionString, "DELETE FROM UserNtAccounts");
        }

        public void DeleteAllAdminUsers()
        {
            Execute(_connectionString, "DELETE FROM AdminUsers");
        }

        /// <summary>
        /// In a tenant no admin profile keeps the system-wide right.
        /// </summary>
        public void ApplyChangesToAdminProfiles()
        {
            // Clears the flag on every row instead of deleting the profiles, so the profiles
            // themselves remain.
            Execute(_connectionString, "UPDATE AdminProfiles SET IsSystemAdmin = false");
        }

        public void DeleteRemoteConnectorConfig()
        {
            // The prefix includes the trailing dot, so a name like "RemoteConnector.Host" is
            // removed but one that merely starts with the same letters and has no dot is kept.
            DeleteConfiguration("RemoteConnector.");
        }

        public void DeleteScstConfig()
        {
            DeleteConfiguration("Scst.");
        }

        public void DeleteFileDataManagerConfig()
        {
            DeleteConfiguration("FileDataManager.");
        }

        public void DeleteAudioCodesConfig()
        {
            DeleteConfiguration("AudioCodes.");
        }

        public void DeleteSchemaVersion()
        {
            Execute(_connectionString, "DELETE FROM SchemaVersion");
        }

        public void DeleteUser(string name)
        {
            // Removes every user row with exactly this name. If no name matches, nothing is
            // deleted and no error is raised.
            Execute(_connectionString, "DELETE FROM Users WHERE Name = @name", new NpgsqlParameter("name", name));
        }

        public void SetServerType()
        {
            // The enum's integer value is stored as text, the form in which the Configuration
            // table holds all values.
            SetConfiguration("ServerType", ((int)ServerType.VelvodexOnTenant).ToString());
        }

        public void SetDCFProvisioningUrlAutoDetect()
        {
            SetConfiguration("DCFProvisioningUrlAutoDetect", "True");
        }

        public void SetSccUrlNeedsUpdate()
        {
            SetConfiguration("SccUrlNeedsUpdate", "True");
        }

        public TenantFeatureInfo GetConferenceFeature(int amount)
        {
            return GetTenantFeature("ConferenceRooms", amount);
        }

        public TenantFeatureInfo GetFaxFeature(int amount)
        {
            return GetTenantFeature("FaxServerChannels", amount);
        }

        public TenantFeatureInfo GetGroupVoiceTranscription(int amount)
        {
            return GetTenantFeature("GroupVoiceTranscription", amount);
        }

        /// <summary>
        /// Shared with the rest of the assembly. It opens a connection, binds the parameters and
        /// runs one non-query; the using blocks dispose the command and connection even when the
        /// statement throws.
        /// </summary>
        internal static int Execute(string connectionString, string sql, params NpgsqlParameter[] parameters)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddRange(parameters);
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Maps each row through read while the reader is still open, so read must copy out
        /// everything it needs. Rows keep the order the SQL gives, and an empty result yields an
        /// empty list.
        /// </summary>
        internal static List<T> Query<T>(string connectionString, string sql, Func<IDataRecord, T> read, params NpgsqlParameter[] parameters)
        {
            List<T> rows = new List<T>();
            using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddRange(parameters);
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(read(reader));
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Reads three consecutive columns starting at first, so a profile can sit at any offset: 0
        /// for the profile list and 2 for the user join. A null GUID column gives a null
        /// FeatureProfileGuidId.
        /// </summary>
        private static FeatureProfileInfo ReadFeatureProfile(IDataRecord record, int first)
        {
            return new FeatureProfileInfo
            {
                FeatureProfileId = record.GetInt32(first),
                Name = record.GetString(first + 1),
                FeatureProfileGuidId = record.IsDBNull(first + 2) ? (Guid?)null : record.GetGuid(first + 2)
            };
        }

        private TenantFeatureInfo GetTenantFeature(string name, int amount)
        {
            // Single throws unless exactly one TenantFeatures row has this name. The amount is not
            // read from the table; it is copied from the caller into the result.
            return Query(_connectionString, "SELECT FeatureId, Name FROM TenantFeatures WHERE Name = @name", r => new TenantFeatureInfo { FeatureId = r.GetGuid(0), Name = r.GetString(1), Amount = amount }, new NpgsqlParameter("name", name)).Single();
        }

        internal string GetConfiguration(string name)
        {
            // SingleOrDefault gives null when the name is absent and throws when the name occurs
            // more than once.
            return Query(_connectionString, "SELECT Value FROM Configuration WHERE Name = @name", r => r.GetString(0), new NpgsqlParameter("name", name)).SingleOrDefault();
        }

        private void SetConfiguration(string name, string value)
        {
            // ON CONFLICT (Name) turns a second write of the same name into an update, which
            // requires a unique constraint on Name. This is what makes every setter repeatable.
            Execute(_connectionString, "INSERT INTO Configuration (Name, Value) VALUES (@name, @value) ON CONFLICT (Name) DO UPDATE SET Value = EXCLUDED.Value", new NpgsqlParameter("name", name), new NpgsqlParameter("value", value));
        }

        /// <summary>
        /// Deletes the configuration rows whose names start with the prefix.
        /// </summary>
        private void DeleteConfiguration(string prefix)
        {
            // starts_with compares literally, so, unlike LIKE, the dot and any % or _ in the
            // prefix match only themselves.
            Execute(_connectionString, "DELETE FROM Configuration WHERE starts_with(Name, @prefix)", new NpgsqlParameter("prefix", prefix));
        }
    }
}
