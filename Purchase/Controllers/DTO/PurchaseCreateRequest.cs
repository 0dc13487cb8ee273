/*
 * Request body for a new order: a product id and a quantity that validation requires to be at
 * least 1.
 */
using System.ComponentModel.DataAnnotations;

namespace Mivivia.Market.Purchase.Controllers.DTO;

public class PurchaseCreateRequest
{
    [Required]
    public long ProductId { get; set; }

    [Required]
    [Range(minimum: 1, maximum: long.MaxValue, ErrorMessage = "Стоимость товара должна быть больше {1}")]
    public int Amount { get; set; }
}
