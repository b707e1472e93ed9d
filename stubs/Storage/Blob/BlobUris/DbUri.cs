// Stand-in for the host platform's database blob address (Briraria.Platform.Storage.Blob.BlobUris.DbUri):
// contents kept in a column of a table row, found by its key columns.
using System.Data;
using System.Data.Common;

namespace Briraria.Platform.Storage.Blob.BlobUris;

/// <summary>
/// Contents kept in ColumnName of the row of TableName whose PKColumns hold PKValues. A save inserts
/// the row (CreateNewOnSave, with AdditionalColumnValuesToWrite beside the key) or updates the
/// column of the existing one; it runs on Connection and Transaction when they are given.
/// </summary>
public class DbUri : BlobUri
{
    public string TableName { get; set; }

    public string ColumnName { get; set; }

    public DbType? ColumnType { get; set; }

    public string[] PKColumns { get; set; }

    public object[] PKValues { get; set; }

    public DbTransaction Transaction { get; set; }

    public DbConnection Connection { get; set; }

    public bool CreateNewOnSave { get; set; }

    public IEnumerable<KeyValuePair<string, object>> AdditionalColumnValuesToWrite { get; set; }
}
