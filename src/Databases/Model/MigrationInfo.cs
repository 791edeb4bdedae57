using System.Collections.Generic;

namespace Databases.Model
{
    /// <summary>
    /// What the migration file says about the export, written as MigrationInfo.xml.
    /// </summary>
    public class MigrationInfo
    {
        public string PbxLanguage { get; set; }

        /// <summary>
        /// The file name of the copy's export inside the migration file.
        /// </summary>
        public string DacpacFileName { get; set; }

        public string Name { get; set; }

        public string ExportVersion { get; set; }

        public List<TenantFeatureInfo> TenantFeatures { get; set; }

        public FeatureProfileInfo DefaultFeatureProfile { get; set; }

        public List<FeatureProfileInfo> AdditionalFeatureProfiles { get; set; }
    }
}
