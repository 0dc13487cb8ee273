using System.Net.Http.Json;
using System.Text.Json;

namespace Mivivia.Market.Tests;

/// <summary>
/// Clients of the program that carry a token from the sign-in stand-in, and the catalogue calls the tests repeat.
/// </summary>
public static class Api
{
    static readonly HttpClient SignIn = new() { BaseAddress = new Uri("http://localhost:5090") };

    /// <summary>
    /// Ids run from 1,000,000 to int.MaxValue - 1, since the upper bound of Next is exclusive.
    /// </summary>
    public static int NewUserId() => Random.Shared.Next(1_000_000, int.MaxValue);

    public static async Task<HttpClient> As(this MarketApp app, string roles, int? userId = null)
    {
        var client = app.CreateClient();
        var token = await SignIn.GetStringAsync($"Token?id={userId ?? NewUserId()}&name=test&roles={roles}");
        client.DefaultRequestHeaders.Authorization = new("Bearer", token);
        return client;
    }

    public static async Task<long> CreateProduct(this HttpClient seller, string name, int amount = 0, params string[] tags)
    {
        var response = await seller.PostAsJsonAsync("api/Products", new { name, description = "test", price = 10.5, tags });
        response.EnsureSuccessStatusCode();
        var id = await response.Content.ReadFromJsonAsync<long>();
        // Creation sends no amount, so a stock of amount comes from one Increase call; 0 or less
        // skips the call.
        if (amount > 0)
        {
            (await seller.PostAsJsonAsync($"api/Products/{id}/Increase", new { amount })).EnsureSuccessStatusCode();
        }
        return id;
    }

    public static async Task<long> Buy(this HttpClient user, long productId, int amount)
    {
        var response = await user.PostAsJsonAsync("api/Purchase", new { productId, amount });
        response.EnsureSuccessStatusCode();
        // A response without purchaseId makes GetProperty throw KeyNotFoundException.
        return (await response.Json()).GetProperty("purchaseId").GetInt64();
    }

    /// <summary>
    /// Payment messages arrive through RabbitMQ, so their effect is awaited for up to ten seconds.
    /// </summary>
    public static async Task Eventually(Func<Task<bool>> check)
    {
        // Up to 50 checks 200 ms apart, then one final asserted check; a change that lands after 3
        // s passes on about the 16th check.
        for (var i = 0; i < 50 && !await check(); i++)
        {
            await Task.Delay(200);
        }
        Assert.True(await check());
    }

    public static async Task<JsonElement> Json(this HttpResponseMessage response) =>
        await response.Content.ReadFromJsonAsync<JsonElement>();

    public static async Task<string> Error(this HttpResponseMessage response) =>
        (await response.Json()).GetProperty("error").GetString()!;
}
