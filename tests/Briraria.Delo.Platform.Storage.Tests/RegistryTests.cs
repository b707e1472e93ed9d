/*
 * Checks the registries of absolute rights, technical rights, stream scan rights and subsystems.
 * Registering Delo storage fills each registry once, a second Init is refused, and user flag
 * strings are read by position. GetInstance looks up an entry by number and gives null for an
 * unknown number. HasDeloRight and HasOption test one character of the flag string.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.License;
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

[Collection(nameof(Database))]
public class RegistryTests(Database database)
{
    [Fact]
    public void StartInitialisesEveryRegistryOnce()
    {
        // Registering the storage services fills every registry.
        new ServiceCollection().AddDeloStorage(Database.Configuration);

        Assert.Same(AbsoluteRightDelo.Admin, AbsoluteRightBase.GetInstance(1));
        Assert.Same(TechRightDelo.Users, TechRightBase.GetInstance((int)TechRightDelo.Users));
        Assert.Same(StreamScanRightDelo.Adm, StreamScanRightBase.GetInstance((int)StreamScanRightDelo.Adm));
        Assert.Equal("DeloWeb", SubSystemBase.GetInstance(2).Code);
        Assert.Same(SubSystemDelo.Scan, SubSystemBase.GetInstances().Single(p => p.Code == "Scan"));
        Assert.False(string.IsNullOrEmpty(SubSystemDelo.Scan.Name));
        // Number 17 is not a registered absolute right.
        Assert.Null(AbsoluteRightBase.GetInstance(17));
    }

    [Fact]
    public void SecondInitOfARegistryIsRefused()
    {
        var admin = AbsoluteRightDelo.Admin;

        // A repeated Init throws and leaves the registered instance in place.
        Assert.Throws<InvalidOperationException>(AbsoluteRightDelo.Init);
        Assert.Throws<InvalidOperationException>(SubSystemDelo.Init);
        Assert.Same(admin, AbsoluteRightBase.GetInstance(1));
    }

    [Fact]
    public void RightFlagsArePositional()
    {
        using var scope = database.Provider.CreateScope();
        // The user row is created only in memory and is never saved.
        var user = (IUserCl)scope.ServiceProvider.GetRequiredService<IDataContext>().Create(typeof(IUserCl));
        // Only a '1' grants a right. The space at position 2 and positions 3 and 4, which lie past
        // the end, all read as not held.
        user.DeloRights = "1 0";
        // Position 2 ("1") is DeloWeb, the subsystem with number 2.
        user.AvSystems = "01";

        Assert.True(user.HasDeloRight(AbsoluteRightDelo.Admin));
        Assert.False(user.HasDeloRight(AbsoluteRightDelo.SearchInAllCards));
        Assert.False(user.HasDeloRight(AbsoluteRightBase.GetInstance(3)));
        Assert.False(user.HasDeloRight(AbsoluteRightBase.GetInstance(4)));
        Assert.True(user.HasOption(SubSystemDelo.DeloWeb));
        Assert.False(user.HasOption(SubSystemDelo.Scan));
        // HasOption throws for a subsystem that is not personal.
        Assert.Throws<InvalidOperationException>(() => user.HasOption(SubSystemBase.GetInstances().First(p => !p.IsPersonal)));
    }
}
