using Briraria.Delo.Abstractions.ExtProt;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Prot;

/// <summary>
/// Collects the extended protocol rows of one operation and hands them to <see cref="IExtProtWrite"/>
/// on <see cref="Flush"/>, one batch per result and message, in the order they came.
/// </summary>
/// <remarks>
/// The row of an object is: its kind (its id in the object catalogue), its key, its parent's kind and
/// key, the object's description (empty: the catalogue's description of the kind) and the
/// operation's description (on success, the row's comment). Per request (scoped): the buffer is the
/// request's.
/// </remarks>
public class ExtProtHelperService
{
    private readonly IExtProtWrite _extProtWrite;
    private readonly DataContextHelperService _dataContextHelper;
    private readonly BrirariaObjectCachingService _brirariaObjectCachingService;
    private readonly ExtProtMap _extProtMap;
    private readonly List<(OperResult Result, string Message, List<ExtProtInfo> Items)> _buffer = new();

    public ExtProtHelperService(
        IExtProtWrite extProtWrite,
        DataContextHelperService dataContextHelper,
        BrirariaObjectCachingService brirariaObjectCachingService,
        ExtProtMap extProtMap)
    {
        _extProtWrite = extProtWrite;
        _dataContextHelper = dataContextHelper;
        _brirariaObjectCachingService = brirariaObjectCachingService;
        _extProtMap = extProtMap;
    }

    public static ExtProtOperation GetOperTypeByEntityState(EntityState entityState)
        => entityState switch
        {
            EntityState.Added => ExtProtOperation.Create,
            EntityState.Modified => ExtProtOperation.Update,
            EntityState.Deleted => ExtProtOperation.Delete,
            _ => throw new ArgumentOutOfRangeException(nameof(entityState), entityState, null)
        };

    /// <summary>
    /// Adds the row of an entity; with an error message it is a failed operation. A change that
    /// marks a user deleted (<paramref name="isDelDue"/>) or clears its name
    /// (<paramref name="isClassifName"/>) is a deletion.
    /// </summary>
    public async Task WriteAsync(IKeyedEntity entity, ExtProtOperation operation, string errorMessage,
        bool? isDelDue, bool isClassifName, CancellationToken cancellationToken = default)
    {
        if (operation == ExtProtOperation.Update && (isDelDue == true || isClassifName))
            operation = ExtProtOperation.Delete;

        var mainInterface = entity.GetDataContextMainInterface();
        var brirariaObjects = await _brirariaObjectCachingService.GetOrAddAsync(cancellationToken);
        var info = new ExtProtInfo
        {
            Oper = operation,
            kind = mainInterface != null && brirariaObjects.BrirariaObjectsByType.TryGetValue(mainInterface, out var brirariaObject)
                ? brirariaObject.IsnBrirariaObjects ?? 0
                : 0,
            isn = entity.KeyValues is [long key] ? key : null,
        };

        if (entity is IResolution resolution)
        {
            var (type, isnSource, res, kind, isnRefDoc, source) = await _dataContextHelper.ExtProtResolutionInfo(resolution, cancellationToken);
            (info.kind, info.isn, info.objDesc, info.parentKind, info.parentIsn, info.parentObjDesc) = (type, isnSource, res, kind, isnRefDoc, source);
        }
        else if (mainInterface != null && _extProtMap.ExtProtTypes.TryGetValue(mainInterface, out var extProtType))
        {
            switch (extProtType)
            {
                case ExtProtCommonType common:
                    (info.isn, info.parentIsn) = await common.Func(_dataContextHelper, entity, cancellationToken);
                    break;
                case ExtProtDoubleType card:
                    // The card that the entity belongs to: its kind, its key and its description.
                    (info.parentKind, info.parentIsn, info.parentObjDesc) = await card.Func(_dataContextHelper, entity, cancellationToken);
                    break;
            }
        }

        Add(info, errorMessage);
    }

    public void Delete(long kind, long? isn, long? parentKind, long? parentIsn, string objDesc, string operDesc, string errorMessage)
        => Add(ExtProtOperation.Delete, kind, isn, parentKind, parentIsn, objDesc, operDesc, errorMessage);

    public void FailDelete(long kind, long? isn, long? parentKind, long? parentIsn, string objDesc, string operDesc, string errorMessage)
        => Add(ExtProtOperation.Delete, kind, isn, parentKind, parentIsn, objDesc, operDesc, errorMessage);

    public void Update(long kind, long? isn, long? parentKind, long? parentIsn, string objDesc, string operDesc, string errorMessage)
        => Add(ExtProtOperation.Update, kind, isn, parentKind, parentIsn, objDesc, operDesc, errorMessage);

    public void FailUpdate(long kind, long? isn, long? parentKind, long? parentIsn, string objDesc, string operDesc, string errorMessage)
        => Add(ExtProtOperation.Update, kind, isn, parentKind, parentIsn, objDesc, operDesc, errorMessage);

    public void FailView(long kind, long? isn, long? parentKind, long? parentIsn, string objDesc, string operDesc, string errorMessage)
        => Add(ExtProtOperation.View, kind, isn, parentKind, parentIsn, objDesc, operDesc, errorMessage);

    /// <summary>
    /// A search; its description (the query) is what the row shows as the object.
    /// </summary>
    public void Search(string operDesc)
        => Add(new ExtProtInfo { Oper = ExtProtOperation.Search, operDesc = operDesc }, null);

    public void FailSearch(string errorMessage, string operDesc)
        => Add(new ExtProtInfo { Oper = ExtProtOperation.Search, operDesc = operDesc }, errorMessage);

    /// <summary>
    /// Writes the collected rows and empties the buffer.
    /// </summary>
    public void Flush()
    {
        foreach (var (result, message, items) in _buffer)
            _extProtWrite.WriteBuf(items, result, message);
        _buffer.Clear();
    }

    private void Add(ExtProtOperation operation, long kind, long? isn, long? parentKind, long? parentIsn, string objDesc, string operDesc, string errorMessage)
        => Add(new ExtProtInfo
        {
            Oper = operation,
            kind = kind,
            isn = isn,
            parentKind = parentKind,
            parentIsn = parentIsn,
            objDesc = objDesc,
            operDesc = operDesc,
        }, errorMessage);

    /// <summary>
    /// Without an error message the row is a success; rows of one result and message that come one
    /// after another go into one batch.
    /// </summary>
    private void Add(ExtProtInfo info, string errorMessage)
    {
        var result = string.IsNullOrEmpty(errorMessage) ? OperResult.Success : OperResult.Fail;
        var message = result == OperResult.Fail ? errorMessage : null;
        if (_buffer.Count > 0 && _buffer[^1].Result == result && _buffer[^1].Message == message)
            _buffer[^1].Items.Add(info);
        else
            _buffer.Add((result, message, new List<ExtProtInfo> { info }));
    }
}
