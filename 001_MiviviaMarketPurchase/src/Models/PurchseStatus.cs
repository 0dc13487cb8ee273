namespace Mivivia.Market.Purchase.Models;

/// <summary>
/// Order lifecycle; Created orders become Completed or Cancelled.
/// </summary>
public enum PurchseStatus
{
    Created,

    AwaitPayment,

    Completed,

    Cancelled,
}
