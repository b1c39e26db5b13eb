// Stand-in for SQL Server: POSEntities' model and its SQL are SQL Server's (provider
// System.Data.SqlClient), but this machine runs PostgreSQL. This code-based configuration, named
// by Web.config, registers Npgsql and PostgresProviderServices under "System.Data.SqlClient".
using System.Data.Entity;
using Npgsql;

namespace POS.Stubs.SqlServerOnPostgres
{
    public class PostgresConfiguration : DbConfiguration
    {
        public PostgresConfiguration()
        {
            SetProviderFactory("System.Data.SqlClient", NpgsqlFactory.Instance);
            SetProviderServices("System.Data.SqlClient", PostgresProviderServices.Instance);
            // SQL Server serves several open readers on one connection (MultipleActiveResultSets);
            // PostgreSQL does not, so every result is read whole before EF sees it.
            AddInterceptor(new BufferingInterceptor());
        }
    }
}
