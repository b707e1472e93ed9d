/*
 * Checks that deleting a file-share settings row removes the library of the same name and that
 * library's parameters. The deletion runs behind the gate as an administrator who holds the
 * system-parameters right. Each check reads through its own fresh Provider scope, so it sees only
 * what the mutation stored.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Settings.Abstractions;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// The logic of the settings rows, behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class SettingsTests(Database database)
{
    private const string Admin = "1";

    // Technical rights by position: 26 system parameters.
    private static readonly string SystemParmsRights = new string('0', 25) + "1";

    [Fact]
    public async Task DeletedSmbSettingsTakeTheirFileLibraryWithThem()
    {
        await database.AddUserAsync(121, Admin, SystemParmsRights);
        await database.SeedAsync(db =>
        {
            // Nothing but the name "share121" links the settings row and the library: it is
            // Instance here and Name below.
            Database.Add<IAppSettings>(db, p => { p.Namespace = typeof(SmbCfg).Namespace; p.Typename = nameof(SmbCfg); p.Instance = "share121"; });
            Database.Add<ILibLibrary>(db, p => { p.IsnLibrary = 1210; p.Name = "share121"; p.Description = "Share 121"; });
            Database.Add<ILibParam>(db, p => { p.IsnLibrary = 1210; p.ParamName = "TYPE"; p.ParamValue = "FS"; });
        });

        await Database.MutateAsync(database.BehindTheGate, 121,
            db => db.SetDeletedState(db.AsQueryable<IAppSettings>().Single(p => p.Instance == "share121")));

        Assert.False(await ReadAsync(db => db.AsQueryable<IAppSettings>().AnyAsync(p => p.Instance == "share121")));
        Assert.False(await ReadAsync(db => db.LibLibraries.AnyAsync(p => p.IsnLibrary == 1210)));
        Assert.False(await ReadAsync(db => db.LibParams.AnyAsync(p => p.IsnLibrary == 1210)));
    }

    /// <summary>
    /// The scope is disposed once the delegate's task completes, so the delegate must finish its
    /// query before returning.
    /// </summary>
    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }
}
