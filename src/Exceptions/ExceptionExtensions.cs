/*
 * Turns database driver exceptions into BusinessLogicException objects coded "DBLogic" when they
 * carry an error raised on purpose by database-side code. Any other exception goes to the generic
 * AsStorageException conversion. AsDeloStorageException walks the exception and its InnerException
 * chain and tries the SQL Server, PostgreSQL and Oracle converters on each link. The first link
 * that converts wins. Each converter returns null when its error is not a business error.
 */
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.Data.SqlClient;
using Npgsql;
using Oracle.ManagedDataAccess.Client;
using System;

namespace Briraria.Delo.Platform.Storage.Exceptions
{
    public static class ExceptionExtensions
    {
        const string BusinessCode = "DBLogic";

        public static Exception AsDeloStorageException(this Exception ex)
        {
            var inner = AsDeloStorageExceptionInner(ex);
            // A provider business error found anywhere in the chain takes priority over the
            // generic conversion of the outer exception.
            if (inner != null)
                return inner;

            return ex.AsStorageException();
        }

        private static Exception AsDeloStorageExceptionInner(Exception ex)
        {
            // Null means the end of the InnerException chain, so the search stops without a match.
            if (ex == null)
                return null;

            Exception inner = ex switch
            {
                SqlException sqlEx => sqlEx.AsBusinessLogicExceptionSqlServer(),
                PostgresException npgsqlEx => npgsqlEx.AsBusinessLogicExceptionPostgres(),
                OracleException orclEx => orclEx.AsBusinessLogicExceptionOracle(),
                _ => null
            };
            if (inner != null)
                return inner;

            // A wrapped driver exception, for example one inside a wrapping exception, is still
            // found here.
            return AsDeloStorageExceptionInner(ex.InnerException);
        }

        // деловые исключения от Microsoft.SqlServer
        private static BusinessLogicException AsBusinessLogicExceptionSqlServer(this SqlException ex)
        {
            // 50000 is the SQL Server number for user-raised errors without a number of their own.
            // Only the first error's text becomes the message.
            if (ex.Number == 50000)
            {
                var businessEx = new BusinessLogicException(ex.Errors[0].Message, ex);
                businessEx.SetCode(BusinessCode);
                return businessEx;
            }

            return null;
        }

        // деловые исключения от Npgsql.PostgreSQL
        private static BusinessLogicException AsBusinessLogicExceptionPostgres(this PostgresException ex)
        {
            // RaiseException is the PL/pgSQL RAISE EXCEPTION state. MessageText holds the bare
            // message without a severity prefix.
            if (ex.SqlState == PostgresErrorCodes.RaiseException)
            {
                var businessEx = new BusinessLogicException(ex.MessageText, ex);
                businessEx.SetCode(BusinessCode);
                return businessEx;
            }

            return null;
        }

        // деловые исключения от Oracle
        private static BusinessLogicException AsBusinessLogicExceptionOracle(this OracleException ex)
        {
            if (ex.Number == 20000)
            {
                int ind;
                var text = ex.Message[10..];

                ind = text.IndexOf("ORA");
                var businessEx = new BusinessLogicException((ind >= 0 ? text[..ind] : text).Trim(), ex);
                businessEx.SetCode(BusinessCode);
                return businessEx;
            }

            return null;
        }
    }
}
