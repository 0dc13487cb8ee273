using System.Net;
using System.Net.Http.Json;
using Mivivia.Market.Purchase.Services;
using Mivivia.Market.Purchase.Services.DTO;

namespace Mivivia.Market.Tests;

[Collection("market")]
public class PurchaseTests(MarketApp app)
{
    static readonly HttpClient Payment = new() { BaseAddress = new Uri("http://localhost:5090") };

    async Task<(HttpClient User, HttpClient Seller, long ProductId)> Shop(int stock = 10)
    {
        var seller = await app.As("Seller");
        // Stock is set through CreateProduct's Increase call, 10 unless the test asks for less.
        return (await app.As("User"), seller, await seller.CreateProduct($"Book {Guid.NewGuid():N}", stock));
    }

    static async Task<int> Stock(HttpClient client, long productId) =>
        (await (await client.GetAsync($"api/Products/{productId}")).Json()).GetProperty("amount").GetInt32();

    [Fact]
    public async Task CreateTakesTheStockAndSavesTheOrder()
    {
        var (user, seller, productId) = await Shop();

        var purchaseId = await user.Buy(productId, 3);

        // 10 minus 3 bought leaves 7, taken when the purchase is created, before any payment.
        Assert.Equal(7, await Stock(seller, productId));
        Assert.Equal("Created", await user.GetStringAsync($"api/Purchase/{purchaseId}"));

        // Another service answers in ASP.NET's usual camelCase, as the catalogue itself does.
        var product = await new ExternalClientService().SendRequestAsync<ProductDetailedInfoResponse>(
            seller.DefaultRequestHeaders.Authorization!.Parameter!, $"{seller.BaseAddress}api/Products/{productId}", HttpMethod.Get);
        // The same 7 read through the purchase service's own HTTP client with the seller's token,
        // so ProductDetailedInfoResponse maps the catalogue's JSON.
        Assert.Equal(7, product.Amount);
    }

    [Fact]
    public async Task CompletedPaymentCompletesTheOrder()
    {
        // A known id lets the history query name the signed-in user.
        var userId = Api.NewUserId();
        var (_, _, productId) = await Shop();
        var user = await app.As("User", userId);
        var purchaseId = await user.Buy(productId, 1);
        var history = await (await user.GetAsync($"api/Purchase/History?userId={userId}&count=10")).Json();
        // The user is new and has one order, so the first entry in history is the one just bought.
        var paymentId = history.GetProperty("purchases")[0].GetProperty("paymentId").GetInt64();

        (await Payment.PostAsync($"Pay?id={paymentId}", null)).EnsureSuccessStatusCode();

        // Pay returns once the message is published, before the order changes, so the status is
        // polled.
        await Api.Eventually(async () => await user.GetStringAsync($"api/Purchase/{purchaseId}") == "Completed");
    }

    [Fact]
    public async Task CancelGivesTheStockBack()
    {
        var (user, seller, productId) = await Shop();
        var purchaseId = await user.Buy(productId, 4);

        // Cancel is a POST to the purchase's own URL and answers 204.
        Assert.Equal(HttpStatusCode.NoContent, (await user.PostAsync($"api/Purchase/{purchaseId}", null)).StatusCode);

        // Stock goes back to 6 + 4 = 10; it is polled, so the return may come after the 204.
        await Api.Eventually(async () => await Stock(seller, productId) == 10);
        // The order status is spelled "Cancelled", while the payment message uses "Canceled".
        Assert.Equal("Cancelled", await user.GetStringAsync($"api/Purchase/{purchaseId}"));
    }

    [Fact]
    public async Task HistoryPagesAndCountsAllTheUsersOrders()
    {
        var userId = Api.NewUserId();
        var (_, _, productId) = await Shop();
        var user = await app.As("User", userId);
        for (var i = 0; i < 3; i++)
        {
            await user.Buy(productId, 1);
        }

        // from=1&count=1 skips one order and takes one, so a single order comes back while
        // totalCount still counts all three.
        var page = await (await user.GetAsync($"api/Purchase/History?userId={userId}&from=1&count=1")).Json();

        Assert.Equal(3, page.GetProperty("totalCount").GetInt32());
        // A non-zero paymentId shows the order has its payment id right after purchase, without
        // paying.
        Assert.NotEqual(0, page.GetProperty("purchases").EnumerateArray().Single().GetProperty("paymentId").GetInt64());
    }

    [Fact]
    public async Task AnotherUsersOrderIsRefused()
    {
        var (user, _, productId) = await Shop();
        var purchaseId = await user.Buy(productId, 1);
        var other = await app.As("User");

        // Another user gets 401, not 403 or 404, for reading, cancelling, or asking for a history
        // under an id that is not theirs.
        Assert.Equal(HttpStatusCode.Unauthorized, (await other.GetAsync($"api/Purchase/{purchaseId}")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await other.PostAsync($"api/Purchase/{purchaseId}", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await other.GetAsync($"api/Purchase/History?userId={Api.NewUserId()}&count=10")).StatusCode);
    }

    [Fact]
    public async Task MoreThanTheStockIsRefused()
    {
        var (user, _, productId) = await Shop(2);

        var response = await user.PostAsJsonAsync("api/Purchase", new { productId, amount = 3 });

        Assert.Equal(HttpStatusCode.UnprocessableEntity, response.StatusCode);
        // The 422 message states both the requested 3 and the available 2.
        Assert.Equal("Недотостаточное количество товара на складе: запрошено 3, есть доступно 2.", await response.Error());
    }

    [Fact]
    public async Task UnknownProductAnswersNotFound()
    {
        // long.MaxValue serves as an id no product has.
        var response = await (await app.As("User")).PostAsJsonAsync("api/Purchase", new { productId = long.MaxValue, amount = 1 });

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }
}
