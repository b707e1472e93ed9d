// Stand-in for the host platform's HbmProviderType (Briraria.Platform.Metadata): the database
// provider of the metadata mapping, under the names the module's files use.
namespace Briraria.Platform.Metadata;

public enum HbmProviderType
{
    SqlServer,
    SQLServer = SqlServer,
    Npgsql,
    PostgreSQL = Npgsql,
    OracleManaged,
    Oracle = OracleManaged,
    OraMda = OracleManaged,
}
