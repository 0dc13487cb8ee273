namespace Mivivia.Market.Purchase.Models;

// Статусы для платежа
/// <summary>
/// Order lifecycle; Created orders become Completed or Cancelled.
/// Values are explicit so stored numbers stay stable; never renumber or reuse them.
/// </summary>
public enum PurchseStatus
{
    Created = 0,            // При создании платежа

    AwaitPayment = 1,       // Ожидание окончательного платежа

    Completed = 2,          // Успешного окончания

    Cancelled = 3,          // Отменен
}
