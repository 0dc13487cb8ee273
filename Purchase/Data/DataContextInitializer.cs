/*
 * Applies pending EF Core migrations, using its own DataContext instance that is disposed
 * afterwards.
 */
using Microsoft.EntityFrameworkCore;

namespace Mivivia.Market.Purchase.Data;

public class DataContextInitializer
{
    public async Task InitializeAsync()
    {
        using var context = new DataContext();

        await context.Database.MigrateAsync();
    }
}
