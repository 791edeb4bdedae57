using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using Databases.Model;

namespace Databases
{
    /// <summary>
    /// The migration file: a zip of the copy's export and MigrationInfo.xml.
    /// </summary>
    public class MigrationFile
    {
        private readonly MigrationInfo _info;

        private readonly string _bacpacFile;

        public MigrationFile(MigrationInfo info, string bacpacFile)
        {
            _info = info;
            _bacpacFile = bacpacFile;
        }

        /// <summary>
        /// Writes the migration file at path, replacing one that is there.
        /// </summary>
        public void Create(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Create))
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(_bacpacFile, Path.GetFileName(_bacpacFile));
                using (Stream entry = archive.CreateEntry("MigrationInfo.xml").Open())
                {
                    new XmlSerializer(typeof(MigrationInfo)).Serialize(entry, _info);
                }
            }
        }
    }
}
