using Mivivia.Market.Market.Controllers.DTO;
using Mivivia.Market.Market.Services.DTO;
using Mivivia.Market.Purchase.Services.DTO;

namespace Mivivia.Market.Market.Services
{
    /// <summary>
    /// Each write method receives the caller's token as the controller forwards it, with "Bearer "
    /// removed. GetProductByIdAsync and GetAllProductsAsync take no token.
    /// </summary>
    public interface IProductService
    {
        /// <summary>
        /// Получить информацию о продукте по его идентификатору
        /// </summary>
        /// <param name="id">Идентификатор продукта</param>
        /// <returns>Возвращает объект с информацией о продукте</returns>
        Task<ProductDetailedInfoResponse> GetProductByIdAsync(long id);


        /// <summary>
        /// Создать новый продукт
        /// </summary>
        /// <param name="request">Объект запроса на создание</param>
        /// <returns>Идентификатор созданного продукта</returns>
        Task<long> CreateProductAsync(ProductCreateRequest request, string accessToken);


        /// <summary>
        /// Обновить информацию о продукте
        /// </summary>
        /// <param name="id">Идентификатор продукта</param>
        /// <param name="request">Объект запроса на обновление</param>
        Task UpdateProductAsync(long id, ProductUpdateRequest request, string accessToken);


        /// <summary>
        /// Удалить информацию о продукте по идентификатору
        /// </summary>
        /// <param name="id">Идентификатор продукта</param>
        Task DeleteProductByIdAsync(long id, string accessToken);


        /// <summary>
        /// Увеличить количество продукта на определённое количество
        /// </summary>
        /// <param name="id">Идентификатор продукта</param>
        /// <param name="request">Объект запроса на увеличение</param>
        Task IncreaseProductAmountByIdAsync(long id, ProductAmountRequest request, string accessToken);


        /// <summary>
        /// Уменьшить количество продукта на определённое количество
        /// </summary>
        /// <param name="id">Идентификатор продукта</param>
        /// <param name="request">Объект запроса на уменьшение</param>
        Task DecreaseProductAmountByIdAsync(long id, ProductAmountRequest request, string accessToken);


        /// <summary>
        /// Получить список всех продуктов с применением фильтров
        /// </summary>
        /// <param name="filter">Объект с информацией о фильтрации</param>
        /// <returns>Возвращает список сокращённой информации о продуктах</returns>
        Task<List<ProductInformationDTO>> GetAllProductsAsync(ProductListFilterDTO filter);
    }
}
