namespace Databases.Model
{
    /// <summary>
    /// The kind of PBX a database belongs to, stored as a number in Configuration.ServerType.
    /// </summary>
    public enum ServerType
    {
        OnPremises = 0,
        VelvodexOnTenant = 1
    }
}
