/*
 * Checks that the program starts with every migration applied to its database and that the product
 * list answers 401 to a client with no token.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Mivivia.Market.Purchase.Data;

namespace Mivivia.Market.Tests;

[Collection("market")]
public class StartTests(MarketApp app)
{
    [Fact]
    public async Task StartsMigratedAndRefusesCatalogueWithoutToken()
    {
        using var scope = app.Services.CreateScope();
        // An empty list of pending migrations means the database was brought up to date before the
        // test ran.
        Assert.Empty(await scope.ServiceProvider.GetRequiredService<DataContext>().Database.GetPendingMigrationsAsync());

        var response = await app.CreateClient().GetAsync("api/Products");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }
}
