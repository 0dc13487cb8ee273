namespace Domain;

/// <summary>
/// Published by the payment service: Status is "Completed" or "Canceled".
/// </summary>
public class PaymentMessage
{
    public long PaymentId { get; set; }

    public string Status { get; set; }
}
