/*
 * Request body for updating a product, with the same validation rules as creation and mapped onto
 * the existing Product.
 */
using System.ComponentModel.DataAnnotations;

namespace Mivivia.Market.Market.Controllers.DTO
{
    public class ProductUpdateRequest
    {
        [Required]
        [StringLength(512, ErrorMessage = "Название товара должно быть не больше 512 символов в длину")]
        public required string Name { get; set; }

        /// <summary>
        /// Required rejects empty or whitespace text, and StringLength limits the description to
        /// 2000 characters.
        /// </summary>
        [Required]
        [StringLength(2000, ErrorMessage = "Описание товара должен быть не больше 2000 символов в длину")]
        public required string Description { get; set; }

        /// <summary>
        /// The lower bound is inclusive, so a price of 1 is valid.
        /// </summary>
        [Required]
        [Range(1, double.MaxValue, ErrorMessage = "Стоимость товара должна быть больше {1}")]
        public required double Price { get; set; }

        /// <summary>
        /// Defaults to an empty list when omitted, and Required passes an empty list.
        /// </summary>
        [Required]
        public List<string> Tags { get; set; } = new List<string>();
    }
}
