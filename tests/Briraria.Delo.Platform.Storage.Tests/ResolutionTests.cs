using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Resolutions on a card, saved through the mutation pipeline behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class ResolutionTests(Database database)
{
    /// <summary>
    /// Absolute rights by position: 5 AddResolution, 27 AddResolutionIsUnlim, 28
    /// AddResolutionProjectIsUnlim.
    /// </summary>
    private static readonly string AuthorRights = "00001" + new string('0', 21) + "11";

    [Fact]
    public async Task DraftResolutionIsAddedAfterItsSiblingsOrRefusedWithoutTheAuthorRight()
    {
        await database.AddUserAsync(191, AuthorRights);
        await database.AddUserAsync(192, "0");
        await database.SeedAsync(db =>
        {
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 19101; p.KindDoc = 1; });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 191; p.IsnDoc = 19101; });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 192; p.IsnDoc = 19101; });
            Database.Add<IResolution>(db, p => { p.IsnResolution = 19111; p.IsnRefDoc = 19101; p.KindResolution = ResolutionKind.Resolution; p.Due = "0.191."; p.Layer = 1; p.Weight = 3; });
        });

        // No key given: the factory's provisional one holds the row until its sequence numbers it.
        void AddDraft(IDataContext db) => Database.Add<IResolution>(db, p =>
        {
            p.IsnRefDoc = 19101;
            p.KindResolution = ResolutionKind.Resolution;
            p.Due = "0.191.";
            p.ResolutionText = "Prepare an answer  ";
        });

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 192, AddDraft));
        Assert.Equal("NO_RIGHT_DOUBLE", refused.GetCode());
        Assert.Equal(1, await ReadAsync(db => db.Resolutions.CountAsync(p => p.IsnRefDoc == 19101)));

        await Database.MutateAsync(database.BehindTheGate, 191, AddDraft);

        var added = await ReadAsync(db => db.Resolutions.AsNoTracking().SingleAsync(p => p.IsnRefDoc == 19101 && p.IsnResolution != 19111));
        Assert.True(added.IsnResolution > 0);
        Assert.Equal((1L, 4L, 0L, 0L, 1L, "Prepare an answer"),
            (added.Layer, added.Weight, added.Approved, added.Confidentional, added.KindDoc, added.ResolutionText));
    }

    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }
}
