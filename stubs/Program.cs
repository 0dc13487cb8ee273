// Stand-in, not the real services: one small program for the account service (a sign-in stand-in, Validate, Me),
// the payment service (Create, Close, Pay) and the market service's internal API (Info, Decrement, Increment),
// which hands on to the program's own catalogue. It reads the program's appsettings.json.
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Text;
using MassTransit;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
config.AddJsonFile(Path.Combine(builder.Environment.ContentRootPath, "..", "appsettings.json"));
var catalogue = config["Urls"]!.Split(';')[0];
builder.WebHost.UseUrls(config["BaseUrl:AccountService"]!);
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
builder.Services.AddMassTransit(bus => bus.UsingRabbitMq((_, rabbit) => rabbit.Host(config["RabbitMq:Host"], config["RabbitMq:VirtualHost"], host =>
{
    host.Username(config["RabbitMq:UserName"]);
    host.Password(config["RabbitMq:Password"]);
})));
var app = builder.Build();

var tokens = new JsonWebTokenHandler();
var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(config["JWT:Key"]!));

string Issue(int id, string name, IEnumerable<string> roles) => tokens.CreateToken(new SecurityTokenDescriptor
{
    Issuer = config["JWT:Issuer"],
    Audience = config["JWT:Audience"],
    Expires = DateTime.UtcNow.AddHours(1),
    SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256),
    Subject = new ClaimsIdentity([new Claim("sub", id.ToString()), new Claim("name", name), .. roles.Select(role => new Claim("role", role))]),
});

async Task<Account?> Read(string? token)
{
    var result = await tokens.ValidateTokenAsync(token, new TokenValidationParameters
    {
        ValidIssuer = config["JWT:Issuer"],
        ValidAudience = config["JWT:Audience"],
        IssuerSigningKey = key,
    });
    return result.IsValid
        ? new Account(int.Parse(result.ClaimsIdentity.FindFirst("sub")!.Value), result.ClaimsIdentity.FindFirst("name")!.Value,
            result.ClaimsIdentity.FindAll("role").Select(claim => claim.Value).ToArray())
        : null;
}

Task<Account?> Caller(HttpRequest request) => Read(request.Headers.Authorization.ToString().Replace("Bearer ", ""));

// Account service.
app.MapGet("/Token", (int id, string name, string roles) => Issue(id, name, roles.Split(',', StringSplitOptions.TrimEntries)));
app.MapPost("/Validate", async (ValidateRequest request) =>
{
    var account = await Read(request.AccessToken);
    var wanted = request.Roles?.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries) ?? [];
    var isValid = account != null && (wanted.Length == 0 || wanted.Intersect(account.Roles).Any());
    return new { isValid, userId = account?.Id, roles = account?.Roles };
});
app.MapPost("/Me", async (HttpRequest request) => await Caller(request) is { } account ? Results.Json(account) : Results.Unauthorized());
app.MapGet("/api/Accounts/Me", async (HttpRequest request) => await Caller(request) is { } account ? Results.Json(account) : Results.Unauthorized());

// Payment service: ids go on from the clock, so they stay new when the stand-in restarts.
var payments = new ConcurrentDictionary<long, CreatePaymentRequest>();
var lastPaymentId = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
app.MapPost("/Create", (CreatePaymentRequest request) =>
{
    var paymentId = Interlocked.Increment(ref lastPaymentId);
    payments[paymentId] = request;
    return new { PaymentId = paymentId };
});
app.MapPost("/Close", async (long id, IPublishEndpoint bus) => payments.TryRemove(id, out _)
    ? await Publish(bus, id, "Canceled")
    : Results.NotFound());
app.MapPost("/Pay", async (long id, IPublishEndpoint bus) => payments.ContainsKey(id)
    ? await Publish(bus, id, "Completed")
    : Results.NotFound());

async Task<IResult> Publish(IPublishEndpoint bus, long paymentId, string status)
{
    await bus.Publish(new Domain.PaymentMessage(paymentId, status));
    return Results.Json(new { PaymentId = paymentId, Status = status });
}

// Market service's internal API, handed on to the program's catalogue with an Admin token.
var http = new HttpClient();
async Task<HttpResponseMessage> ToCatalogue(HttpMethod method, string path, object? body = null)
{
    using var request = new HttpRequestMessage(method, $"{catalogue}/api/Products/{path}") { Content = body == null ? null : JsonContent.Create(body) };
    request.Headers.Authorization = new("Bearer", Issue(0, "market", ["Admin"]));
    return await http.SendAsync(request);
}

app.MapGet("/Info", async (long id) =>
{
    using var response = await ToCatalogue(HttpMethod.Get, $"{id}");
    return response.IsSuccessStatusCode ? Results.Json(await response.Content.ReadFromJsonAsync<ProductInfo>()) : Results.StatusCode((int)response.StatusCode);
});
app.MapPost("/Decrement", (StockChange change) => ChangeStock(change, "Decrease"));
app.MapPost("/Increment", (StockChange change) => ChangeStock(change, "Increase"));

async Task<IResult> ChangeStock(StockChange change, string action)
{
    using var response = await ToCatalogue(HttpMethod.Post, $"{change.ProductId}/{action}", new { change.Amount });
    return response.IsSuccessStatusCode ? Results.Json(change) : Results.StatusCode((int)response.StatusCode);
}

app.Run();

record Account(int Id, string UserName, string[] Roles);
record ValidateRequest(string AccessToken, string? Roles);
record CreatePaymentRequest(long PurchaseId, double Price);
record StockChange(long ProductId, int Amount);
record TagInfo(long Id, string Name);
record ProductInfo(long Id, string Name, string Description, int Amount, double Price, List<TagInfo> TagList);

namespace Domain
{
    /// <summary>
    /// The message the program's PaymentConsumer takes, under the same name.
    /// </summary>
    public record PaymentMessage(long PaymentId, string Status);
}
