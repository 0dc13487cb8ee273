using System.Net;
using System.Net.Http.Json;
using System.Text;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Mivivia.Market.Tests;

/// <summary>
/// The "market" collection shares one MarketApp and does not run its test classes in parallel with
/// each other.
/// </summary>
[Collection("market")]
public class ProductTests(MarketApp app)
{
    /// <summary>
    /// Unique("Phone") gives "Phone " followed by 32 lower-case hex digits without dashes.
    /// </summary>
    static string Unique(string name) => $"{name} {Guid.NewGuid():N}";

    [Fact]
    public async Task CreatedProductShowsInDetails()
    {
        var seller = await app.As("Seller");
        var name = Unique("Phone");

        var id = await seller.CreateProduct(name, 0, "mobile", "black");

        // Read by a separate User client, so the details need not come from the owner to be
        // visible.
        var product = await (await (await app.As("User")).GetAsync($"api/Products/{id}")).Json();
        Assert.Equal(name, product.GetProperty("name").GetString());
        Assert.Equal(10.5, product.GetProperty("price").GetDouble());
        // Tags are ordered before comparing, so the test does not depend on the order the response
        // lists them in.
        Assert.Equal(["black", "mobile"], product.GetProperty("tagList").EnumerateArray().Select(t => t.GetProperty("name").GetString()).Order());
    }

    [Fact]
    public async Task UpdateChangesFieldsAndTags()
    {
        var seller = await app.As("Seller");
        var id = await seller.CreateProduct(Unique("Lamp"), 0, "home", "old");
        var name = Unique("Desk lamp");

        // Replacing the tags with home and new drops old, keeps home and adds new; the whole set
        // is compared, so a leftover or duplicated tag fails the test.
        var response = await seller.PutAsJsonAsync($"api/Products/{id}", new { name, description = "new", price = 20, tags = new[] { "home", "new" } });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var product = await (await seller.GetAsync($"api/Products/{id}")).Json();
        Assert.Equal(name, product.GetProperty("name").GetString());
        Assert.Equal(["home", "new"], product.GetProperty("tagList").EnumerateArray().Select(t => t.GetProperty("name").GetString()).Order());
    }

    [Fact]
    public async Task DeletedProductIsGoneFromDetailsAndList()
    {
        var seller = await app.As("Seller");
        var name = Unique("Chair");
        var id = await seller.CreateProduct(name);

        Assert.Equal(HttpStatusCode.OK, (await seller.DeleteAsync($"api/Products/{id}")).StatusCode);

        Assert.Equal(HttpStatusCode.NotFound, (await seller.GetAsync($"api/Products/{id}")).StatusCode);
        // The search uses the unique name, so an empty array shows that the deleted product itself
        // is left out.
        Assert.Empty((await (await seller.GetAsync($"api/Products?name={name}")).Json()).EnumerateArray());
    }

    [Fact]
    public async Task StockMayReachZeroButNotBelow()
    {
        var seller = await app.As("Seller");
        var id = await seller.CreateProduct(Unique("Cup"), 5);

        // 5 in stock minus 5 leaves 0, which is allowed; a further 1 would leave -1 and is
        // refused, with the current 0 in the message.
        Assert.Equal(HttpStatusCode.OK, (await seller.PostAsJsonAsync($"api/Products/{id}/Decrease", new { amount = 5 })).StatusCode);
        var below = await seller.PostAsJsonAsync($"api/Products/{id}/Decrease", new { amount = 1 });

        Assert.Equal(HttpStatusCode.BadRequest, below.StatusCode);
        Assert.Equal("Не хватает товара на складе. Текущее количество: 0", await below.Error());
    }

    [Fact]
    public async Task ListMatchesNameIgnoringCaseAndEveryTag()
    {
        var seller = await app.As("Seller");
        var word = Guid.NewGuid().ToString("N");
        // word is in both names and is a tag on both, but only the first also has red, so
        // tags=word&tags=red must return that one alone.
        var both = await seller.CreateProduct($"Red {word} shirt", 0, word, "red");
        await seller.CreateProduct($"Blue {word} shirt", 0, word);

        var byTags = await (await seller.GetAsync($"api/Products?tags={word}&tags=red")).Json();
        // The GUID is lower-case hex and is sent upper-cased, so two hits show the name match
        // ignores case.
        var byName = await (await seller.GetAsync($"api/Products?name={word.ToUpper()}")).Json();

        Assert.Equal([both], byTags.EnumerateArray().Select(p => p.GetProperty("id").GetInt64()));
        Assert.Equal(2, byName.GetArrayLength());
    }

    [Fact]
    public async Task OnlyAdminOrOwnerChangesAProduct()
    {
        var id = await (await app.As("Seller")).CreateProduct(Unique("Table"));
        var otherSeller = await app.As("Seller");

        // The other seller gets 404 with the not-found message, as if the product did not exist,
        // and the same for delete.
        var refused = await otherSeller.PostAsJsonAsync($"api/Products/{id}/Increase", new { amount = 1 });
        Assert.Equal(HttpStatusCode.NotFound, refused.StatusCode);
        Assert.Equal($"Товар с ID {id} не найдена.", await refused.Error());
        Assert.Equal(HttpStatusCode.NotFound, (await otherSeller.DeleteAsync($"api/Products/{id}")).StatusCode);

        // Admin may change a product it does not own.
        Assert.Equal(HttpStatusCode.OK, (await (await app.As("Admin")).PostAsJsonAsync($"api/Products/{id}/Increase", new { amount = 1 })).StatusCode);
    }

    [Fact]
    public async Task TokenDecidesWhoMayCreate()
    {
        var product = new { name = Unique("Pen"), description = "test", price = 2, tags = Array.Empty<string>() };
        var foreign = app.CreateClient();
        foreign.DefaultRequestHeaders.Authorization = new("Bearer", new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Claims = new Dictionary<string, object> { ["sub"] = "1", ["role"] = "Admin", ["iss"] = "mivivia-account", ["aud"] = "mivivia-market" },
            SigningCredentials = new(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(new string('k', 40))), SecurityAlgorithms.HmacSha256),
        }));

        // A signed-in User gets 403: authenticated, but without a role allowed to create.
        Assert.Equal(HttpStatusCode.Forbidden, (await (await app.As("User")).PostAsJsonAsync("api/Products", product)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await foreign.PostAsJsonAsync("api/Products", product)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await (await app.As("Admin")).PostAsJsonAsync("api/Products", product)).StatusCode);
    }

    [Fact]
    public async Task SecondLiveProductWithTheSameNameIsRefused()
    {
        var seller = await app.As("Seller");
        var name = Unique("Bag");
        await seller.CreateProduct(name);

        // Same name while the first product is still live, so 400 with the duplicate-name message.
        var response = await seller.PostAsJsonAsync("api/Products", new { name, description = "test", price = 3, tags = Array.Empty<string>() });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("Товар с таким названием уже существует.", await response.Error());
    }

    [Fact]
    public async Task InvalidRequestIsRefused()
    {
        var seller = await app.As("Seller");

        var emptyName = await seller.PostAsJsonAsync("api/Products", new { name = "", description = "test", price = 3, tags = Array.Empty<string>() });
        // 0.5 must be refused as a price, while price 2 passes in TokenDecidesWhoMayCreate.
        var cheap = await seller.PostAsJsonAsync("api/Products", new { name = Unique("Gum"), description = "test", price = 0.5, tags = Array.Empty<string>() });

        Assert.Equal(HttpStatusCode.BadRequest, emptyName.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, cheap.StatusCode);
    }
}
