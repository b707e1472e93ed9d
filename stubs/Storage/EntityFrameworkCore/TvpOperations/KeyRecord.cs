// Stand-in for the host platform's table-valued parameters (Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations):
// a list of keys sent to SQL Server as one structured parameter @Data.
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;

public class KeyRecord<T>
{
    public KeyRecord()
    {
    }

    public KeyRecord(T item1) => Item1 = item1;

    public T Item1 { get; set; }

    public static DbParameter CreateParameter<TSource>(IEnumerable<TSource> source, Func<TSource, KeyRecord<T>> selector)
    {
        var table = new DataTable();
        table.Columns.Add(nameof(Item1), Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        foreach (var record in source.Select(selector))
            table.Rows.Add(record.Item1);
        return new SqlParameter("@Data", SqlDbType.Structured) { Value = table, TypeName = "KeyRecord" };
    }
}
