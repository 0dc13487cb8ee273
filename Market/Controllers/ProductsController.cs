using Microsoft.AspNetCore.Mvc;
using Mivivia.Market.Purchase.Attributes;
using Mivivia.Market.Market.Controllers.DTO;
using Mivivia.Market.Market.Services;
using System.ComponentModel.DataAnnotations;
using System.IdentityModel.Tokens.Jwt;
using System.Net;

namespace Mivivia.Market.Market.Controllers
{
    /// <summary>
    /// Routes resolve under api/Products. With [ApiController], a request body that fails the data
    /// annotations on the request types is answered with 400 before any action runs.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class ProductsController : ControllerBase
    {
        private readonly IProductService _productService;

        public ProductsController(IProductService marketService)
        {
            _productService = marketService;
        }

        /// <summary>
        /// Получение полной информации о продукте по идентификатору
        /// </summary>
        /// <param name="id">Идентификатор товара</param>
        [HttpGet("{id:long}")]
        [ApiAuthorize]
        public async Task<IActionResult> GetProductByIdAsync([Required] long id)
        {
            // Ids that are not whole numbers never reach this action, because the {id:long} route
            // constraint leaves them unmatched.
            var product = await _productService.GetProductByIdAsync(id);

            return Ok(product);
        }

        /// <summary>
        /// Создание продукта
        /// </summary>
        /// <param name="request">Информация о необходимых данных продукта</param>
        [HttpPost]
        [ApiAuthorize("Admin,Seller")]
        public async Task<IActionResult> CreateProduct([FromBody] ProductCreateRequest request)
        {
            // Write actions forward the caller's token so the service can check it again. Read
            // actions rely on [ApiAuthorize] alone.
            var accessTokenHeader = HttpContext.Request.Headers["Authorization"].ToString();
            // Every "Bearer " substring is removed, leaving the raw token the service takes. A
            // header without that text is passed on unchanged.
            var accessToken = accessTokenHeader.Replace("Bearer ", "");
            var productId = await _productService.CreateProductAsync(request, accessToken);

            // The new id is returned as the plain response body with status 200.
            return Ok(productId);
        }

        /// <summary>
        /// Обновление информации о товаре
        /// </summary>
        /// <param name="id">Идентификатор продукта</param>
        /// <param name="request">Информация о необходимых данных продукта</param>
        [HttpPut("{id:long}")]
        [ApiAuthorize("Admin,Seller")]
        public async Task<IActionResult> UpdateProduct([Required] long id, [FromBody] ProductUpdateRequest request)
        {
            var accessTokenHeader = HttpContext.Request.Headers["Authorization"].ToString();
            var accessToken = accessTokenHeader.Replace("Bearer ", "");
            await _productService.UpdateProductAsync(id, request, accessToken);

            return Ok();
        }

        /// <summary>
        /// Удаление товара по идентификатору
        /// </summary>
        /// <param name="id">Идентификатор продукта</param>
        [HttpDelete("{id:long}")]
        [ApiAuthorize("Admin,Seller")]
        public async Task<IActionResult> DeleteProductByIdAsync([Required] long id)
        {
            var accessTokenHeader = HttpContext.Request.Headers["Authorization"].ToString();
            var accessToken = accessTokenHeader.Replace("Bearer ", "");
            await _productService.DeleteProductByIdAsync(id, accessToken);

            return Ok();
        }

        /// <summary>
        /// Увеличение количества товара в корзине
        /// </summary>
        /// <param name="id">Идентификатор продукта</param>
        /// <param name="request">Информация о необхоимых данных</param>
        [HttpPost("{id:long}/Increase")]
        [ApiAuthorize("Admin,Seller")]
        public async Task<IActionResult> IncreaseProductAmountByIdAsync([Required] long id, [FromBody] ProductAmountRequest request)
        {
            var accessTokenHeader = HttpContext.Request.Headers["Authorization"].ToString();
            var accessToken = accessTokenHeader.Replace("Bearer ", "");
            await _productService.IncreaseProductAmountByIdAsync(id, request, accessToken);

            return Ok();
        }

        /// <summary>
        /// Уменьшение количества товара в корзине
        /// </summary>
        /// <param name="id">Идентификатор продукта</param>
        /// <param name="request">Информация о необхоимых данных</param>
        [HttpPost("{id:long}/Decrease")]
        [ApiAuthorize("Admin,Seller")]
        public async Task<IActionResult> DecreaseProductAmountByIdAsync([Required] long id, [FromBody] ProductAmountRequest request)
        {
            var accessTokenHeader = HttpContext.Request.Headers["Authorization"].ToString();
            var accessToken = accessTokenHeader.Replace("Bearer ", "");
            await _productService.DecreaseProductAmountByIdAsync(id, request, accessToken);

            return Ok();
        }

        /// <summary>
        /// Получение списка продуктов с применением фильтров по имени и тегам
        /// </summary>
        /// <param name="name">Имя товара</param>
        /// <param name="tags">Теги товара</param>
        [HttpGet]
        [ApiAuthorize]
        public async Task<IActionResult> GetAll([FromQuery] string? name, [FromQuery] List<string>? tags)
        {
            // The filter carries name and tags exactly as bound from the query. Tags come from
            // repeated keys, so ?tags=a&tags=b gives two entries.
            var filter = new Services.DTO.ProductListFilterDTO
            {
                Name = name,
                Tags = tags
            };
            // Unlike the write actions, search passes no token on to the service.
            var response = await _productService.GetAllProductsAsync(filter);

            return Ok(response);
        }
    }
}
