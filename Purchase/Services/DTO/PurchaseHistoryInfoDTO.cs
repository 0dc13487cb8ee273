/*
 * One order as shown in a user's history; PaymentId is 0 when the order has none.
 */
namespace Mivivia.Market.Purchase.Services.DTO;

public class PurchaseHistoryInfoDTO
{
    public long Id { get; set; }

    public string Status { get; set; }

    public double TotalPrice { get; set; }

    public long PaymentId { get; set; }

    public long ProductId { get; set; }

    public int Amount { get; set; }
}
