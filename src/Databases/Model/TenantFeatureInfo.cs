using System;

namespace Databases.Model
{
    /// <summary>
    /// A feature that the tenant books, with the amount it needs.
    /// </summary>
    public class TenantFeatureInfo
    {
        public Guid FeatureId { get; set; }

        public string Name { get; set; }

        public int Amount { get; set; }
    }
}
