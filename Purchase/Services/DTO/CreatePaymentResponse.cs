namespace Mivivia.Market.Purchase.Services.DTO;

/// <summary>
/// Payment service reply to Create; its PaymentId is then stored on the order.
/// </summary>
public class CreatePaymentResponse
{
    public long PaymentId { get; set; }
}
