/*
 * One order row in the "orders" table, with explicit snake_case column names. PaymentId stays null
 * until the payment service returns one after the order is first saved.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Mivivia.Market.Purchase.Models;

public class PurchaseEntity
{
    [Column("id")]
    public long Id { get; set; }

    [Column("product_id")]
    public long ProductId { get; set; }

    [Column("amount")]
    public int Amount { get; set; }

    [Column("total_cost")]
    public double TotalCost { get; set; }

    [Column("user_id")]
    public long UserId { get; set; }

    [Column("status")]
    public PurchseStatus Status { get; set; }

    [Column("payment_id")]
    public long? PaymentId { get; set; }
}
