/*
 * Request body for creating a product. The [ApiController] attribute rejects it with a 400
 * response when these annotations fail, and the AutoMapper profile maps it onto Product.
 */
using System.ComponentModel.DataAnnotations;

namespace Mivivia.Market.Market.Controllers.DTO
{
    public class ProductCreateRequest
    {
        /// <summary>
        /// Required rejects null, empty and whitespace-only text, and StringLength adds a
        /// 512-character upper bound.
        /// </summary>
        [Required]
        [StringLength(512, ErrorMessage = "Название товара должно быть не больше 512 символов в длину")]
        public required string Name { get; set; }

        [Required]
        [StringLength(2000, ErrorMessage = "Описание товара должен быть не больше 2000 символов в длину")]
        public required string Description { get; set; }

        /// <summary>
        /// The range is inclusive, so a price of exactly 1 passes and 0.99 fails.
        /// </summary>
        [Required]
        [Range(1, double.MaxValue, ErrorMessage = "Стоимость товара должна быть больше {1}")]
        public required double Price { get; set; }

        /// <summary>
        /// Required only rejects null, so an empty tag list is accepted.
        /// </summary>
        [Required]
        public List<string> Tags { get; set; } = new List<string>();
    }
}
