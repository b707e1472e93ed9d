using System.Net;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

[Collection(nameof(Database))]
public class ExtProtTests(Database database)
{
    [Fact]
    public async Task ViewedRecordIsProtocolled()
    {
        await database.AddUserAsync(80, "1");
        await database.SeedAsync(db => Database.Add<ICustomStorage>(db, p => { p.ValueId = "DeloWeb.Hotkeys.Default"; p.Ordernum = 1; p.Value = "x"; }));

        // The call comes from another machine, with a forwarded-address header of its own.
        var read = await database.QueryAsync("80", db => db.CustomStorages.Where(p => p.ValueId == "DeloWeb.Hotkeys.Default"), q =>
        {
            q.GetDeloContext().ExtProtOperationType = ExtProtOperationType.View;
            var call = database.Provider.GetRequiredService<IHttpContextAccessor>().HttpContext!;
            call.Connection.RemoteIpAddress = IPAddress.Parse("192.0.2.7");
            call.Request.Headers["X-Forwarded-For"] = "198.51.100.9";
        });

        Assert.Single(read);
        // The protocol names the machine that called, not the one its header names.
        var row = await WaitForRowAsync(ExtProtMessages.ExtProtResultSuccess, "192.0.2.7");
        Assert.Equal(ExtProtMessages.OperationView, row.OperName);
    }

    [Fact]
    public async Task RefusedReadIsProtocolledAsFailed()
    {
        await database.AddUserAsync(81, "1");

        var refused = await Assert.ThrowsAsync<DeniedEntityAccessException>(() => database.QueryAsync("81", _ => Array.Empty<IProtWrite>().AsQueryable(),
            q => q.GetDeloContext().ExtProtOperationType = ExtProtOperationType.View));

        var row = await WaitForRowAsync(ExtProtMessages.ExtProtResultFail);
        Assert.Equal((ExtProtMessages.OperationView, refused.Message), (row.OperName, row.ResultComment));
    }

    /// <summary>
    /// The rows are written in the background: the first view of the result from the machine (a
    /// call of the host's stand-in comes from this one), within a few seconds.
    /// </summary>
    private async Task<IExtProt> WaitForRowAsync(string operResult, string machine = "127.0.0.1")
    {
        for (var i = 0; i < 50; i++)
        {
            await using var scope = database.Provider.CreateAsyncScope();
            var row = await scope.ServiceProvider.GetRequiredService<IDataContext>().ExtProts.AsNoTracking()
                .FirstOrDefaultAsync(p => p.OperResult == operResult && p.OperName == ExtProtMessages.OperationView && p.Machine == machine);
            if (row != null)
                return row;
            await Task.Delay(100);
        }
        throw new TimeoutException($"No ext_prot row with the result {operResult}.");
    }
}
