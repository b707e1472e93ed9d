/*
 * Reads and writes file contents kept as numbered chunk rows of a database table. LoadAsync
 * selects every chunk row for a key, with its compression flag, in sequence order, and wraps the
 * open reader in a FileContentsStream. SaveAsync has GetStreamsAsync cut the body into fixed-size
 * chunks. GetDbUri gives each chunk its own uri keyed by file id and chunk number, and the chunks
 * are saved in turn through the base processor.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Blob.BlobUris;
using Briraria.Platform.Metadata;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Blob.BlobApiProcessors.DbProcessors;
using Briraria.Platform.Storage.Blob.BlobUris;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using System.Buffers;
using System.Data.Common;
using System.Runtime.CompilerServices;
using IStorageDbContext = Briraria.Delo.Platform.Storage.Model.IDataContext;

namespace Briraria.Delo.Platform.Storage.Services.Blob.BlobApiProcessors;

/// <summary>
/// Процессор работы для файлового хранилища
/// </summary>
public class BlobApiFileContentsProcessor(IServiceProvider provider,
    IStringLocalizer<Briraria.Platform.Storage.Blob.BlobApi> localizer,
    IOptions<BlobDbOptions> dbOptions) : BlobApiDbProcessorWrapper<FileContentsDbUri>(provider, dbOptions, localizer)
{
    /// <summary>
    /// Chunk size in bytes is 32,000. It is both the size of the rented buffer and the maximum read
    /// per chunk row.
    /// </summary>
    private const int CHUNK_SIZE = 32 * 1000; // 32 KB pagesize

    /// <summary>
    /// Загрузка файла из Oracle. На фронт выдаётся поток, ошибки в котором
    /// не обрабатываются на бэке.
    /// </summary>
    /// <param name="baseUri"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public override async Task<Stream> LoadAsync(
        FileContentsDbUri baseUri,
        CancellationToken cancellationToken = default)
    {
        var dbUri = baseUri;
        var prefix = "@";
        // Oracle binds named parameters with a colon, other providers with an at sign; the SQL
        // text and the parameter names share this prefix, so they must stay in sync.
        if (DbOptions.ProviderType == HbmProviderType.Oracle)
        {
            prefix = ":";
        }
        // With PKColumns X and Y outside Oracle, the filter reads "X" = @X and "Y" = @Y. Ordering
        // by the sequence column returns the chunks in order.
        string selectCommand =
            $"select \"{dbUri.ColumnName}\", \"{dbUri.ComprFlagName}\" {(DbOptions.ProviderType == HbmProviderType.Oracle ? ", rowid" : "")} from \"{dbUri.TableName}\" where " +
            $"{string.Join(" and ", dbUri.PKColumns.Select(c => $"\"{c}\" = {prefix}{c}"))}" +
            $" order by \"{dbUri.OrderNumberName}\" ";

        // A connection given in the uri stays the caller's. Only a connection created here is
        // handed to the stream with the reader, or disposed on failure.
        bool isConnectionCreating = dbUri.Connection == null;
        DbConnection connection = isConnectionCreating ? CreateConnection() : dbUri.Connection;
        try
        {
            await using DbCommand sqlCommand = connection.CreateCommand();
            sqlCommand.CommandText = selectCommand;
            sqlCommand.CommandType = System.Data.CommandType.Text;
            for (int i = 0; i < dbUri.PKColumns.Length; i++)
            {
                DbParameter parameter = sqlCommand.CreateParameter();
                parameter.ParameterName = prefix + dbUri.PKColumns[i];
                parameter.Value = dbUri.PKValues[i];
                sqlCommand.Parameters.Add(parameter);
            }
            if (connection.State != System.Data.ConnectionState.Open)
            {
                await connection.OpenAsync(cancellationToken);
            }
            var reader = await sqlCommand.ExecuteReaderAsync(cancellationToken);

            // The reader stays open inside the returned stream, so rows are read only as the
            // caller consumes it.
            return new FileContentsStream(reader, isConnectionCreating ? connection : null);
        }
        catch
        {
            // Если возникла ошибка при подготовке/выполнении запроса
            // и соединение создавалось в этом методе - очищаем его.
            if (isConnectionCreating) connection.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Builds one chunk row's uri keyed by file id and chunk number, with the compression flag
    /// written as 0. A missing transaction throws ArgumentNullException.
    /// </summary>
    private FileContentsDbUri GetDbUri(FileContentsDbUri baseDbUri, long? isnRefFile, long orderNum)
    {
        var dbUri = new FileContentsDbUri
        {
            TableName = baseDbUri.TableName,
            ColumnName = baseDbUri.ColumnName,
            ColumnType = baseDbUri.ColumnType,
            PKColumns = [baseDbUri.PKColumns.First(), baseDbUri.OrderNumberName],
            PKValues = [isnRefFile, orderNum],
            Transaction = baseDbUri.Transaction ?? throw new ArgumentNullException(nameof(baseDbUri.Transaction)),
            Connection = baseDbUri.Connection,
            CreateNewOnSave = true
        };
        dbUri.AdditionalColumnValuesToWrite ??= new List<KeyValuePair<string, object>>();
        ((List<KeyValuePair<string, object>>)dbUri.AdditionalColumnValuesToWrite)
            .Add(new KeyValuePair<string, object>(baseDbUri.ComprFlagName, 0));
        return dbUri;
    }

    /// <summary>
    /// Создание итератора потоков для записи по чанкам
    /// </summary>
    /// <param name="dbUri"></param>
    /// <param name="body"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async IAsyncEnumerable<(FileContentsDbUri, Stream)> GetStreamsAsync(FileContentsDbUri dbUri, Stream body,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // One rented buffer backs every yielded MemoryStream, so each chunk must be saved before
        // the next read overwrites it.
        var buffer = ArrayPool<byte>.Shared.Rent(CHUNK_SIZE);

        long chunkIndex = 0;
        try
        {
            while (true)
            {
                int read = await body.ReadChunkAsync(buffer, 0, CHUNK_SIZE, cancellationToken);
                if (read == 0)
                {
                    break;
                }
                // The pre-increment numbers chunks from 1. If each read returns a full chunk, a
                // 70,000-byte body yields chunks 1, 2 and 3 holding 32,000, 32,000 and 6,000
                // bytes.
                yield return (GetDbUri(dbUri, (long?)dbUri.PKValues[0], ++chunkIndex), new MemoryStream(buffer, 0, read));
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    /// <summary>
    /// Сохранение потоков
    /// </summary>
    /// <param name="baseUri"></param>
    /// <param name="body"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public override async Task SaveAsync(BlobUri baseUri, Stream body, CancellationToken cancellationToken = default)
    {
        await foreach (var (uri, stm) in GetStreamsAsync((FileContentsDbUri)baseUri, body,
                           cancellationToken: cancellationToken))
        {
            // Each save is awaited before the next read, which the shared buffer in
            // GetStreamsAsync relies on.
            await base.SaveAsync(uri, stm, cancellationToken);
        }
    }
}
