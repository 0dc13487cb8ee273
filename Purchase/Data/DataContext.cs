/*
 * EF Core context for a PostgreSQL database reached through Npgsql, with sets for orders, products
 * and tags. The connection string is read once per process, on first use of the class, from
 * appsettings.json with environment variables overriding it. OnConfiguring applies it to every
 * instance.
 */
using Microsoft.EntityFrameworkCore;
using Mivivia.Market.Market.Models;
using Mivivia.Market.Purchase.Models;

namespace Mivivia.Market.Purchase.Data;

public class DataContext : DbContext
{
    public DbSet<PurchaseEntity> Purchases { get; set; }

    public DbSet<Product> Products { get; set; }

    public DbSet<Tag> Tags { get; set; }

    /// <summary>
    /// Created with new DataContext() as well as by DI, so it reads ConnectionStrings:Default itself.
    /// </summary>
    private static readonly string ConnectionString = new ConfigurationBuilder()
        .AddJsonFile("appsettings.json")
        .AddEnvironmentVariables()
        .Build()
        .GetConnectionString("Default")!;

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.UseNpgsql(ConnectionString);
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Orders live in the "orders" table; the other sets keep EF's default table names.
        modelBuilder.Entity<PurchaseEntity>().ToTable("orders");
    }
}
