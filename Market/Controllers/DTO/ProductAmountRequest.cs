/*
 * Request body carrying a stock change quantity.
 */
using System.ComponentModel.DataAnnotations;

namespace Mivivia.Market.Market.Controllers.DTO
{
    public class ProductAmountRequest
    {
        /// <summary>
        /// The range is inclusive, so a quantity of 1 passes and 0 fails.
        /// </summary>
        [Required]
        [Range(1, int.MaxValue, ErrorMessage = "Количество товара должно быть больше {1}")]
        public int Amount { get; set; }
    }
}
