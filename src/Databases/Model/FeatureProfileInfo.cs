using System;

namespace Databases.Model
{
    /// <summary>
    /// A feature profile of the copy. Only the tenant profiles have a GUID.
    /// </summary>
    public class FeatureProfileInfo
    {
        public int FeatureProfileId { get; set; }

        public string Name { get; set; }

        public Guid? FeatureProfileGuidId { get; set; }

        /// <summary>
        /// The number of users on this profile, counted when the users page commits.
        /// </summary>
        public int? Amount { get; set; }
    }
}
