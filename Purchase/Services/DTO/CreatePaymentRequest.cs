/*
 * Body posted to the payment service to open a payment for an order.
 */
namespace Mivivia.Market.Purchase.Services.DTO;

public class CreatePaymentRequest
{
    public long PurchaseId { get; set; }

    public double Price { get; set; }
}
