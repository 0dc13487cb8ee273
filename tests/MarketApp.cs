using Microsoft.AspNetCore.Mvc.Testing;
using Mivivia.Market.Purchase.Controllers;

namespace Mivivia.Market.Tests;

/// <summary>
/// The program as Program.cs joins it (PurchaseController only names its assembly), on Kestrel at its own
/// address from appsettings.json, so the stand-ins in stubs/ can call back into it.
/// </summary>
public class MarketApp : WebApplicationFactory<PurchaseController>
{
    public MarketApp() => UseKestrel();
}

[CollectionDefinition("market")]
public class MarketCollection : ICollectionFixture<MarketApp>;
