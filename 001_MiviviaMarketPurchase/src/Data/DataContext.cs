using Microsoft.EntityFrameworkCore;
using Mivivia.Market.Purchase.Models;

namespace Mivivia.Market.Purchase.Data;

public class DataContext : DbContext
{
    public DbSet<PurchaseEntity> Purchases { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The entity is stored in "orders", not a table named after the DbSet.
        modelBuilder.Entity<PurchaseEntity>().ToTable("orders");
    }
}
