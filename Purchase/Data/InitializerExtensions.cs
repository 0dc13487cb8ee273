/*
 * Lets startup code call app.InitializeDatabaseAsync() to run migrations. The initializer comes
 * from a temporary DI scope, so DataContextInitializer must be registered.
 */
namespace Mivivia.Market.Purchase.Data;

public static class InitializerExtensions
{
    public static async Task InitializeDatabaseAsync(
        this WebApplication app)
    {
        using var serviceScope = app.Services.CreateScope();

        var initializer = serviceScope.ServiceProvider.GetRequiredService<DataContextInitializer>();

        await initializer.InitializeAsync();
    }
}
