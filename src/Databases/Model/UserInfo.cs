namespace Databases.Model
{
    /// <summary>
    /// A user of the copy with the feature profile it is to have in the tenant.
    /// </summary>
    public class UserInfo
    {
        public int UserId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Null while the user has no profile.
        /// </summary>
        public FeatureProfileInfo SelectedFeatureProfileInfo { get; set; }
    }
}
