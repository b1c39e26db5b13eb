// Part of the SQL Server stand-in: swaps every reader EF gets for a BufferedDataReader, so that a
// query's result is read whole and its command ended before EF runs another (lazy loading while
// a result is still being read needs SQL Server's MultipleActiveResultSets).
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;

namespace POS.Stubs.SqlServerOnPostgres
{
    public class BufferingInterceptor : IDbCommandInterceptor
    {
        public void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            if (interceptionContext.Exception == null && interceptionContext.Result != null)
            {
                interceptionContext.Result = new BufferedDataReader(interceptionContext.Result);
            }
        }

        public void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext) { }
        public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext) { }
        public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext) { }
        public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) { }
        public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) { }
    }
}
