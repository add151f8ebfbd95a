using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace OMSqlite2020a
{
    /// <summary>
    /// Entity Framework finds this configuration beside OM2020Entities. The netstandard build of
    /// System.Data.SQLite reports no provider factory for its connections, so the resolver names
    /// the factories itself.
    /// </summary>
    public class OM2020aConfiguration : DbConfiguration
    {
        public OM2020aConfiguration()
        {
            SetProviderFactoryResolver(new ProviderFactoryResolver());
        }

        private class ProviderFactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                if (connection is SQLiteConnection) return SQLiteProviderFactory.Instance;
                if (connection is EntityConnection) return EntityProviderFactory.Instance;
                return null;
            }
        }
    }
}
