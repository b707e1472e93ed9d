/*
 * Carries an immutable description of a polymorphic file-reference corrector: a key, a numeric
 * type and a delegate that fetches an entity's parent object. The full constructor also sets a
 * reference key and a delegate that derives a long from the entity.
 */
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Correctors;

public class RefFilePolymorphicCorrectorInfo
{
    /// <summary>
    /// IsnRefDocKey and KindDoc are not assigned here, so they stay null for objects built with
    /// this constructor.
    /// </summary>
    [Obsolete($"Используйте конструктор с передачей IsnRefDoc и {nameof(KindDoc)}")]
    public RefFilePolymorphicCorrectorInfo(string key, long type,
        Func<DataContextHelperService, IKeyedEntity, CancellationToken, Task<IKeyedEntity>> parentObjectExtractor)
    {
        Key = key;
        Type = type;
        ParentObjectExtractor = parentObjectExtractor;
    }

    public RefFilePolymorphicCorrectorInfo(string key, long type, string isnRefDocKey, Func<IKeyedEntity, long> kindDoc,
        Func<DataContextHelperService, IKeyedEntity, CancellationToken, Task<IKeyedEntity>> parentObjectExtractor)
    {
        Key = key;
        Type = type;
        IsnRefDocKey = isnRefDocKey;
        KindDoc = kindDoc;
        ParentObjectExtractor = parentObjectExtractor;
    }

    public string Key { get; }

    public long Type { get; }

    public string IsnRefDocKey { get; }
    /// <summary>
    /// Computes a long value from the entity. It is null when the obsolete constructor was used.
    /// </summary>
    public Func<IKeyedEntity, long> KindDoc { get; }

    public Func<DataContextHelperService, IKeyedEntity, CancellationToken, Task<IKeyedEntity>> ParentObjectExtractor
    {
        get;
    }
}
