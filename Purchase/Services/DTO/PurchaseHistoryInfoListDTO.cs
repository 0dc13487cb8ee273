/*
 * One page of a user's orders, plus the count of all their orders.
 */
using System.Collections.Generic;

namespace Mivivia.Market.Purchase.Services.DTO;

public class PurchaseHistoryInfoListDTO
{
    public List<PurchaseHistoryInfoDTO> Purchases { get; set; } = default!;

    public int TotalCount { get; set; }
}
