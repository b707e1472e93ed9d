/*
 * Checks how AsDeloStorageException maps provider errors. A PostgreSQL raise, a SQL Server error
 * number 50000 and an Oracle application error all become a BusinessLogicException with code
 * DBLogic. Any other exception is returned as the very same instance. The SQL Server and Oracle
 * exception types have no public constructors, so these tests build them by reflection over
 * non-public members.
 */
using System.Reflection;
using Briraria.Delo.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.Data.SqlClient;
using Npgsql;
using Oracle.ManagedDataAccess.Client;

namespace Briraria.Delo.Platform.Storage.Tests;

public class ExceptionTranslationTests
{
    /// <summary>
    /// These binding flags reach the non-public constructors and methods of the provider exception
    /// types.
    /// </summary>
    private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    [Fact]
    public void PostgresRaiseBecomesBusinessErrorAnywhereInTheChain()
    {
        var db = new PostgresException("Card is locked", "ERROR", "ERROR", PostgresErrorCodes.RaiseException);

        // The database error sits as an inner exception of a wrapper, so the translation has to
        // look down the chain, not only at the top exception.
        var result = new InvalidOperationException("save failed", db).AsDeloStorageException();

        AssertBusiness("Card is locked", db, result);
    }

    [Fact]
    public void SqlServerUserErrorBecomesBusinessError()
    {
        var result = SqlServerError(50000, "Card is locked").AsDeloStorageException();

        Assert.Equal("Card is locked", Assert.IsType<BusinessLogicException>(result).Message);
        Assert.Equal("DBLogic", result.GetCode());
    }

    [Fact]
    public void OracleApplicationErrorKeepsOnlyItsText()
    {
        // The message holds an error code prefix and a following stack line. The translated
        // message must be just Card is locked, and the inner exception must stay the
        // OracleException.
        var ora = (OracleException)typeof(OracleException)
            .GetConstructor(Hidden, [typeof(int), typeof(string), typeof(string), typeof(string), typeof(Exception)])!
            .Invoke([20000, "db", "proc", "ORA-20000: Card is locked\nORA-06512: at line 1", new TimeoutException()]);

        AssertBusiness("Card is locked", ora, ora.AsDeloStorageException());
    }

    [Fact]
    public void OtherErrorsPassUnchanged()
    {
        var plain = new InvalidOperationException("other");
        var otherState = new PostgresException("unique", "ERROR", "ERROR", PostgresErrorCodes.UniqueViolation);
        var otherNumber = SqlServerError(2627, "duplicate");

        // Assert.Same, not Equal, is used because an untranslated exception must come back as the
        // object that was passed in.
        Assert.Same(plain, plain.AsDeloStorageException());
        Assert.Same(otherState, otherState.AsDeloStorageException());
        Assert.Same(otherNumber, otherNumber.AsDeloStorageException());
    }

    /// <summary>
    /// These checks are shared by the tests: the business error keeps the original database
    /// exception as InnerException (not the wrapper) and carries the code DBLogic.
    /// </summary>
    private static void AssertBusiness(string message, Exception cause, Exception result)
    {
        var business = Assert.IsType<BusinessLogicException>(result);
        Assert.Equal(message, business.Message);
        Assert.Same(cause, business.InnerException);
        Assert.Equal("DBLogic", business.GetCode());
    }

    private static SqlException SqlServerError(int number, string message)
    {
        // The arguments follow the non-public constructor picked by the type list. The first
        // argument is the error number that decides translation: 50000 is translated, 2627 is not.
        var error = typeof(SqlError)
            .GetConstructor(Hidden, [typeof(int), typeof(byte), typeof(byte), typeof(string), typeof(string), typeof(string), typeof(int), typeof(Exception)])!
            .Invoke([number, (byte)1, (byte)16, "server", message, "proc", 1, null]);
        // The error collection has only a non-public constructor, so CreateInstance is called with
        // nonPublic set to true.
        var errors = (SqlErrorCollection)Activator.CreateInstance(typeof(SqlErrorCollection), true)!;
        // The collection's Add method is non-public as well, so it is invoked by reflection.
        typeof(SqlErrorCollection).GetMethod("Add", Hidden)!.Invoke(errors, [error]);
        // The static CreateException builds the SqlException from the collection. The second
        // argument is a server version string.
        return (SqlException)typeof(SqlException)
            .GetMethod("CreateException", Hidden, [typeof(SqlErrorCollection), typeof(string)])!
            .Invoke(null, [errors, "16.0"])!;
    }
}
