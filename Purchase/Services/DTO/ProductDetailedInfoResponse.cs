/*
 * Market service reply for one product. CreatePurchaseAsync treats Amount as the available stock
 * and Price as the unit price.
 */
using System.Collections.Generic;

namespace Mivivia.Market.Purchase.Services.DTO;

public class ProductDetailedInfoResponse
{
    public long Id { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public int Amount { get; set; }

    public double Price { get; set; }

    public List<TagInfoResponse> TagList { get; set; }
}
