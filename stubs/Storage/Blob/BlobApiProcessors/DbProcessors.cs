// Stand-in for the host platform's database blob processors
// (Briraria.Platform.Storage.Blob.BlobApiProcessors.DbProcessors): the contents of a DbUri read,
// written and deleted with plain SQL on the blob database (BlobDbOptions), the values as parameters.
using System.Data.Common;
using Briraria.Platform.Metadata;
using Briraria.Platform.Storage.Blob.BlobUris;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace Briraria.Platform.Storage.Blob.BlobApiProcessors.DbProcessors;

/// <summary>
/// The database that holds the blobs: its provider, connection string and ADO.NET provider factory.
/// </summary>
public class BlobDbOptions
{
    public HbmProviderType ProviderType { get; set; } = HbmProviderType.PostgreSQL;

    public string ConnectionString { get; set; }

    public DbProviderFactory ProviderFactory { get; set; }
}

/// <summary>
/// The processor of one kind of DbUri: a row's column read whole into a stream, written from a
/// stream (a new row when CreateNewOnSave, else the column of the existing row), the row deleted.
/// </summary>
public abstract class BlobApiDbProcessorWrapper<TUri>(IServiceProvider provider, IOptions<BlobDbOptions> dbOptions,
    IStringLocalizer<BlobApi> localizer) : BlobApiProcessor where TUri : DbUri
{
    protected IServiceProvider Provider { get; } = provider;

    protected BlobDbOptions DbOptions { get; } = dbOptions.Value;

    protected IStringLocalizer<BlobApi> Localizer { get; } = localizer;

    private string Prefix => DbOptions.ProviderType == HbmProviderType.Oracle ? ":" : "@";

    /// <summary>
    /// A new, closed connection to the blob database; the caller owns it.
    /// </summary>
    protected DbConnection CreateConnection()
    {
        var connection = (DbOptions.ProviderFactory ?? throw new InvalidOperationException("BlobDbOptions.ProviderFactory is not set")).CreateConnection();
        connection.ConnectionString = DbOptions.ConnectionString;
        return connection;
    }

    public virtual async Task<Stream> LoadAsync(TUri uri, CancellationToken cancellationToken = default)
    {
        var bytes = await RunAsync(uri, async command =>
        {
            command.CommandText = $"select \"{uri.ColumnName}\" from \"{uri.TableName}\" where {KeyFilter(command, uri)}";
            return await command.ExecuteScalarAsync(cancellationToken);
        }, cancellationToken);
        if (bytes is not byte[] data)
            throw new FileNotFoundException(Localizer["BlobNotFound"].ResourceNotFound ? $"No blob in {uri.TableName}.{uri.ColumnName}" : Localizer["BlobNotFound"].Value);
        return new MemoryStream(data, false);
    }

    public override Task<Stream> LoadAsync(BlobUri uri, CancellationToken cancellationToken = default)
        => LoadAsync((TUri)uri, cancellationToken);

    public override async Task SaveAsync(BlobUri baseUri, Stream body, CancellationToken cancellationToken = default)
    {
        var uri = (TUri)baseUri;
        using var buffer = new MemoryStream();
        await body.CopyToAsync(buffer, cancellationToken);
        await RunAsync(uri, async command =>
        {
            var value = AddParameter(command, "blob_value", buffer.ToArray());
            if (uri.CreateNewOnSave)
            {
                var columns = uri.PKColumns.Select((c, i) => (c, v: uri.PKValues[i]))
                    .Concat((uri.AdditionalColumnValuesToWrite ?? []).Select(p => (c: p.Key, v: p.Value)))
                    .ToList();
                var names = columns.Select(p => $"\"{p.c}\"").Append($"\"{uri.ColumnName}\"");
                var values = columns.Select(p => AddParameter(command, p.c, p.v)).Append(value);
                command.CommandText = $"insert into \"{uri.TableName}\" ({string.Join(", ", names)}) values ({string.Join(", ", values)})";
            }
            else
            {
                command.CommandText = $"update \"{uri.TableName}\" set \"{uri.ColumnName}\" = {value} where {KeyFilter(command, uri)}";
            }
            return await command.ExecuteNonQueryAsync(cancellationToken);
        }, cancellationToken);
    }

    public override Task DeleteAsync(BlobUri baseUri, CancellationToken cancellationToken = default)
    {
        var uri = (TUri)baseUri;
        return RunAsync(uri, async command =>
        {
            command.CommandText = $"delete from \"{uri.TableName}\" where {KeyFilter(command, uri)}";
            return await command.ExecuteNonQueryAsync(cancellationToken);
        }, cancellationToken);
    }

    private string KeyFilter(DbCommand command, TUri uri)
        => string.Join(" and ", uri.PKColumns.Select((c, i) => $"\"{c}\" = {AddParameter(command, c, uri.PKValues[i])}"));

    private string AddParameter(DbCommand command, string name, object value)
    {
        var parameter = command.CreateParameter();
        parameter.ParameterName = Prefix + name;
        parameter.Value = value ?? DBNull.Value;
        command.Parameters.Add(parameter);
        return parameter.ParameterName;
    }

    /// <summary>
    /// Runs the command on the address's connection and transaction, or on a connection of its own.
    /// </summary>
    private async Task<T> RunAsync<T>(TUri uri, Func<DbCommand, Task<T>> run, CancellationToken cancellationToken)
    {
        var own = uri.Connection == null;
        var connection = own ? CreateConnection() : uri.Connection;
        try
        {
            if (connection.State != System.Data.ConnectionState.Open)
                await connection.OpenAsync(cancellationToken);
            await using var command = connection.CreateCommand();
            command.Transaction = uri.Transaction;
            return await run(command);
        }
        finally
        {
            if (own)
                await connection.DisposeAsync();
        }
    }
}

/// <summary>
/// The processor of a plain DbUri.
/// </summary>
public class BlobApiDbProcessor(IServiceProvider provider, IOptions<BlobDbOptions> dbOptions, IStringLocalizer<BlobApi> localizer)
    : BlobApiDbProcessorWrapper<DbUri>(provider, dbOptions, localizer);
