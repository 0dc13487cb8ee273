using Mivivia.Market.Purchase.Controllers.DTO;
using Mivivia.Market.Purchase.Services.DTO;

namespace Mivivia.Market.Purchase.Services
{
    public interface IPurchaseService
    {
        Task CancelPurchaseAsync(long id, string accessToken);
        Task<long> CreatePurchaseAsync(PurchaseCreateRequest request, string accessToken);
        Task<PurchaseHistoryInfoListDTO> GetPurchaseHistoryByUserIdAsync(long userId, int from, int count, string accessToken);
        /// <summary>
        /// Returns the status as a string, not as PurchseStatus.
        /// </summary>
        Task<string> GetPurchaseStatusAsync(long id, string accessToken);
        /// <summary>
        /// Unlike the other members, this takes no access token, only the payment id.
        /// </summary>
        Task ClosePurchaseAsync(long paymentId);
    }
}
