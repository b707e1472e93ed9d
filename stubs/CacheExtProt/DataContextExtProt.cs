// Stand-in for the extended protocol's data context (CacheExtProt.Model): the rows go to the module's
// own table ext_prot (IExtProt of the module's model) through the module's data context. It needs the
// module's model, so the module's project compiles this file (linked); the Stubs project leaves it out.
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore;

namespace CacheExtProt.Model;

public interface IDataContextExtProt
{
    IExtProt CreateExtProt();

    void SetAddedState(IExtProt extProt);

    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// The table has no key, so EF cannot track its rows: the added rows are inserted on save, one
/// statement each, every value a parameter.
/// </summary>
public class DataContextExtProt(IDataContext dataContext) : IDataContextExtProt
{
    private readonly List<IExtProt> _added = new();

    public IExtProt CreateExtProt() => dataContext.CreateExtProt();

    public void SetAddedState(IExtProt extProt) => _added.Add(extProt);

    public async Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        var entityType = dataContext.Model.GetEntityTypes().Single(p => typeof(IExtProt).IsAssignableFrom(p.ClrType));
        var properties = entityType.GetProperties().ToList();
        var sql = $"insert into \"{entityType.GetTableName()}\" ({string.Join(", ", properties.Select(p => $"\"{p.GetColumnName()}\""))}) "
            + $"values ({string.Join(", ", properties.Select((_, i) => $"{{{i}}}"))})";
        var count = 0;
        foreach (var extProt in _added)
            count += await dataContext.Database.ExecuteSqlRawAsync(sql, properties.Select(p => p.PropertyInfo.GetValue(extProt)), cancellationToken);
        _added.Clear();
        return count;
    }
}
