namespace OMSqlite2017a
{
    using System.Data.Entity;

    /// <summary>
    /// Entity Framework allows one DbConfiguration in a process. The upgrade opens this model
    /// together with OM2020Entities, so both use the configuration of OMSqlite2020a (its SQLite
    /// provider factory resolver), whichever of them is opened first.
    /// </summary>
    [DbConfigurationType("OMSqlite2020a.OM2020aConfiguration, OMSqlite2020a")]
    public partial class OM2017aEntities
    {
    }
}
