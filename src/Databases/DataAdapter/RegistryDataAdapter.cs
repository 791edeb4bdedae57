using Microsoft.Win32;

namespace Databases.DataAdapter
{
    /// <summary>
    /// Reads the PBX's settings from its registry key.
    /// </summary>
    public static class RegistryDataAdapter
    {
        private const string PbxKey = @"SOFTWARE\VelvodexWare";

        public static string GetPbxLanguage()
        {
            return GetValue("Language");
        }

        /// <summary>
        /// The server that holds the production database.
        /// </summary>
        public static string GetDatabaseServer()
        {
            return GetValue("DatabaseServer");
        }

        /// <summary>
        /// The name of the production database.
        /// </summary>
        public static string GetDatabaseName()
        {
            return GetValue("DatabaseName");
        }

        private static string GetValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PbxKey))
            {
                return key?.GetValue(name) as string;
            }
        }
    }
}
