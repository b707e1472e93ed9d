// Stand-in for the host platform's Handle.CreateUri (Briraria.Platform.Storage.Blob): the database
// address of the column that holds a handle, read from the EF model of the context.
using Briraria.Platform.Storage.Blob.BlobUris;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace Briraria.Platform.Storage.Blob;

public static class HandleUriExtensions
{
    /// <summary>
    /// The table, column and key of the entity's column that holds this handle, on the context's
    /// connection and current transaction.
    /// </summary>
    public static DbUri CreateUri(this Handle handle, IDbContext context)
    {
        var entity = handle.Entity ?? throw new InvalidOperationException("The handle is not registered with an entity");
        var db = (DbContext)context;
        var entityType = db.Model.FindEntityType(entity.GetType())
            ?? throw new InvalidOperationException($"{entity.GetType().Name} is not in the model");
        var property = entityType.GetProperties().FirstOrDefault(p => p.ClrType == typeof(Handle) && ReferenceEquals(entity[p.Name], handle))
            ?? throw new InvalidOperationException($"No column of {entity.GetType().Name} holds the handle");
        var key = entityType.FindPrimaryKey()!;
        return new DbUri
        {
            TableName = entityType.GetTableName(),
            ColumnName = property.GetColumnName(),
            PKColumns = key.Properties.Select(p => p.GetColumnName()).ToArray(),
            PKValues = key.Properties.Select(p => entity[p.Name]).ToArray(),
            Connection = db.Database.GetDbConnection(),
            Transaction = db.Database.CurrentTransaction?.GetDbTransaction(),
        };
    }
}

/// <summary>
/// The order of an upload's steps: the entity's other properties first (the default), or the
/// uploaded file's property first.
/// </summary>
public enum FileToUploadSaveOrder
{
    EntityPropertiesFirst,
    UploadFilePropertyFirst,
}
