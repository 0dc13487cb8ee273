/*
 * Creates the PostgreSQL schema: an orders table with snake_case columns, and Products and Tags
 * tables whose column names match the entity properties. Each table has a bigint identity key
 * generated by default, so explicit ids may still be inserted. No foreign keys join the tables:
 * orders.product_id and Tags.ProductId are plain bigint columns. Down drops the same three tables.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Mivivia.Market.Purchase.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // total_cost, like Products.Price, is double precision, so costs are binary floating
            // point rather than exact decimals; payment_id is the only nullable column here.
            migrationBuilder.CreateTable(
                name: "orders",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    product_id = table.Column<long>(type: "bigint", nullable: false),
                    amount = table.Column<int>(type: "integer", nullable: false),
                    total_cost = table.Column<double>(type: "double precision", nullable: false),
                    user_id = table.Column<long>(type: "bigint", nullable: false),
                    status = table.Column<int>(type: "integer", nullable: false),
                    payment_id = table.Column<long>(type: "bigint", nullable: true)
                },
                constraints: table =>
                {
                    // The key is named PK_orders after the lower-case table name.
                    table.PrimaryKey("PK_orders", x => x.id);
                });

            // Products keeps PascalCase names, unlike orders, so raw SQL against it must quote
            // them, since PostgreSQL folds unquoted identifiers to lower case.
            migrationBuilder.CreateTable(
                name: "Products",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: false),
                    Amount = table.Column<int>(type: "integer", nullable: false),
                    Price = table.Column<double>(type: "double precision", nullable: false),
                    UserId = table.Column<long>(type: "bigint", nullable: false),
                    IsDeleted = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    // Deleted products stay as rows with IsDeleted set, so the key keeps counting
                    // past them.
                    table.PrimaryKey("PK_Products", x => x.Id);
                });

            // One row per tag name per product; no unique index, so the database itself lets a
            // name repeat on one product.
            migrationBuilder.CreateTable(
                name: "Tags",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: false),
                    ProductId = table.Column<long>(type: "bigint", nullable: false)
                },
                constraints: table =>
                {
                    // Tag rows have no key into Products, so removing a product row leaves its
                    // tags in place.
                    table.PrimaryKey("PK_Tags", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // With no foreign keys between the tables, the order of these drops does not matter.
            migrationBuilder.DropTable(
                name: "orders");

            migrationBuilder.DropTable(
                name: "Products");

            migrationBuilder.DropTable(
                name: "Tags");
        }
    }
}
