/*
 * Manages marketplace products through Entity Framework: stock changes, lookups, creation,
 * editing, soft deletion and filtered listing, with tags kept as separate rows linked by
 * ProductId. Methods that change data first ask the account service who owns the access token, by
 * a GET to its /api/Accounts/Me endpoint, and act only for an Admin or for the product's owner. A
 * product whose IsDeleted flag is set is filtered out of every query, so it behaves as absent
 * everywhere. Each method ends with its own SaveChangesAsync, so its changes persist together or
 * not at all.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Mivivia.Market.Purchase.Configurations;
using Mivivia.Market.Market.Controllers.DTO;
using Mivivia.Market.Purchase.Data;
using Mivivia.Market.Purchase.Exceptions;
using Mivivia.Market.Market.Models;
using Mivivia.Market.Market.Services.DTO;
using Mivivia.Market.Purchase.Services;
using Mivivia.Market.Purchase.Services.DTO;
using System.Net.Http;

namespace Mivivia.Market.Market.Services;

public class ProductService : IProductService
{
    private readonly DataContext _context;
    private readonly ExternalClientService _externalClientService;
    /// <summary>
    /// Read from the options once in the constructor; its AccountService value is the base URL that
    /// each /api/Accounts/Me address is built from.
    /// </summary>
    private readonly ExternalServiceBaseUrlConfig _externalServicesConfig;
    private readonly IMapper _mapper;

    public ProductService(DataContext context,
                          ExternalClientService externalClientService,
                          IOptions<ExternalServiceBaseUrlConfig> config,
                          IMapper mapper)
    {
        _context = context;
        _externalClientService = externalClientService;
        _externalServicesConfig = config.Value;
        _mapper = mapper;
    }

    /// <summary>
    /// Looks up the caller first, then the product. A null account response means the token was not
    /// accepted and ends in ApiException before the database is touched.
    /// </summary>
    public async Task IncreaseProductAmountByIdAsync(long id, ProductAmountRequest request, string accessToken)
    {
        var meInfoUrl = _externalServicesConfig.AccountService + "/api/Accounts/Me";
        var meInfo = await _externalClientService.SendRequestAsync<AccountMeInfoResponse>(accessToken, meInfoUrl, HttpMethod.Get)
            ?? throw new ApiException("Действие запрещено.");

        var product = await _context.Products.Where(p => p.Id == id && p.IsDeleted == false).FirstOrDefaultAsync()
            ?? throw new NotFoundException($"Товар с ID {id} не найдена.");
        // The Admin role check is an exact string match, so any other spelling counts as no role.
        // An Admin may change any product; anyone else may change only products whose UserId
        // equals their own Id.
        if (meInfo.Roles.Any(r => r == "Admin") == false 
            && meInfo.Id != product.UserId)
        {
            throw new NotFoundException($"Товар с ID {id} не найдена."); // чтобы не показывать, что есть такой товар
        }

        // The product is tracked by the context, so changing the property here is enough for the
        // next SaveChangesAsync to write it.
        product.Amount += request.Amount;

        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Follows the same caller and ownership steps as IncreaseProductAmountByIdAsync, then refuses
    /// to drive stock below zero.
    /// </summary>
    public async Task DecreaseProductAmountByIdAsync(long id, ProductAmountRequest request, string accessToken)
    {
        var meInfoUrl = _externalServicesConfig.AccountService + "/api/Accounts/Me";
        var meInfo = await _externalClientService.SendRequestAsync<AccountMeInfoResponse>(accessToken, meInfoUrl, HttpMethod.Get)
            ?? throw new ApiException("Действие запрещено.");

        var product = await _context.Products.Where(p => p.Id == id && p.IsDeleted == false).FirstOrDefaultAsync()
            ?? throw new NotFoundException($"Товар с ID {id} не найдена.");
        if (meInfo.Roles.Any(r => r == "Admin") == false
            && meInfo.Id != product.UserId)
        {
            throw new NotFoundException($"Товар с ID {id} не найдена."); // чтобы не показывать, что есть такой товар
        }

        // With Amount 4, a request for 5 gives -1 and throws with the current stock in the
        // message, while a request for 4 leaves exactly 0 and passes.
        if (product.Amount - request.Amount < 0)
        {
            throw new ApiException($"Не хватает товара на складе. Текущее количество: {product.Amount}");
        }

        product.Amount -= request.Amount;

        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Needs no token, so any caller can read any product that is not deleted. The product and its
    /// tags come back in one projected query, with tags gathered by a nested query on ProductId.
    /// </summary>
    public async Task<ProductDetailedInfoResponse> GetProductByIdAsync(long id)
    {
        var productInfo = await _context.Products.Where(p => p.IsDeleted == false && p.Id == id)
                                        .Select(p => new ProductDetailedInfoResponse
                                        {
                                            Id = p.Id,
                                            Name = p.Name,
                                            Description = p.Description,
                                            Amount = p.Amount,
                                            Price = p.Price,
                                            TagList = _context.Tags.Where(t => t.ProductId == p.Id)
                                                                   .Select(t => new TagInfoResponse { Id = t.Id, Name = t.Name })
                                                                   .ToList()
                                        })
                                            .FirstOrDefaultAsync()
            ?? throw new NotFoundException($"Товар с ID {id} не найдена.");

        return productInfo;
    }

    /// <summary>
    /// Only callers with the Admin or Seller role may create. The new product's name must be unique
    /// among that caller's products that are not deleted, so a name frees up again once its product
    /// is soft-deleted.
    /// </summary>
    public async Task<long> CreateProductAsync(ProductCreateRequest request, string accessToken)
    {
        var meInfoUrl = _externalServicesConfig.AccountService + "/api/Accounts/Me";
        var meInfo = await _externalClientService.SendRequestAsync<AccountMeInfoResponse>(accessToken, meInfoUrl, HttpMethod.Get)
            ?? throw new ApiException("Действие запрещено.");
        if (meInfo.Roles.Any(r => r == "Admin" || r == "Seller") == false) throw new ApiException("Действие запрещено.");


        var productExists = _context.Products.Any(p => p.Name == request.Name && p.UserId == meInfo.Id && p.IsDeleted == false);
        if (productExists)
        {
            throw new ApiException("Товар с таким названием уже существует.");
        }

        var product = _mapper.Map<Product>(request);
        // The owner always comes from the account service response, whatever the mapped request
        // held.
        product.UserId = meInfo.Id;

        var tags = request.Tags.Select(r => new Tag { Name = r }).ToList();

        // The product is saved first so that product.Id can be read and copied into each tag. If
        // anything throws before CommitAsync, the transaction is disposed without a commit and the
        // product row is rolled back with it.
        using var tr = _context.Database.BeginTransaction();
        {
            await _context.Products.AddAsync(product);
            await _context.SaveChangesAsync();

            foreach (var tag in tags)
            {
                tag.ProductId = product.Id;
            }

            await _context.Tags.AddRangeAsync(tags);
            await _context.SaveChangesAsync();

            await tr.CommitAsync();
            
            return product.Id;
        };
    }

    /// <summary>
    /// Loads the product before asking the account service, so an unknown or deleted id fails
    /// without any outside call.
    /// </summary>
    public async Task UpdateProductAsync(long id, ProductUpdateRequest request, string accessToken)
    {
        var product = await _context.Products.Where(h => h.Id == id && h.IsDeleted == false).FirstOrDefaultAsync()
            ?? throw new NotFoundException($"Товар с ID {id} не найдена.");

        var meInfoUrl = _externalServicesConfig.AccountService + "/api/Accounts/Me";
        var meInfo = await _externalClientService.SendRequestAsync<AccountMeInfoResponse>(accessToken, meInfoUrl, HttpMethod.Get)
            ?? throw new ApiException("Действие запрещено.");

        if(meInfo.Roles.Any(r => r == "Admin") == false
            && meInfo.Id != product.UserId)
        {
            throw new NotFoundException($"Товар с ID {id} не найдена."); // Чтобы юзер не видел, что такой товра существует
        }

        // Checks the name against the product owner's other products, not against the caller's. An
        // Admin renaming someone else's product therefore collides only with that owner's names,
        // and the product's own current name is never a clash.
        var productExists = _context.Products.Any(p => p.Id != id && p.Name == request.Name && p.UserId == product.UserId && p.IsDeleted == false);
        if (productExists)
        {
            throw new ApiException("Товар с таким названием уже существует.");
        }
        // Copies the request onto the tracked entity. The changed fields are written by the single
        // SaveChangesAsync at the end, together with the tag changes.
        _mapper.Map(request, product);

        var currentTags = await _context.Tags.Where(r => r.ProductId == id)
                                             .ToListAsync();

        // Определите, какие теги нужно удалить и какие нужно добавить
        var tagsToDelete = currentTags.Where(r => !request.Tags.Contains(r.Name))
                                      .ToList();
        // Current tags [a, b] and requested [b, c] give tagsToDelete [a] and tagsToAdd [c]. Tag b
        // keeps its existing row and Id.
        var tagsToAdd = request.Tags.Where(name => !currentTags.Any(r => r.Name == name))
                                    .Select(name => new Tag { ProductId = id, Name = name })
                                    .ToList();

        // Удалите старые теги и добавьте новые теги
        _context.Tags.RemoveRange(tagsToDelete);
        await _context.Tags.AddRangeAsync(tagsToAdd);

        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Deletion only sets IsDeleted. The row and its tag rows stay in the database but vanish from
    /// every query here, and the product's name becomes free for its owner again.
    /// </summary>
    public async Task DeleteProductByIdAsync(long id, string accessToken)
    {
        var product = await _context.Products.Where(p => p.Id == id && p.IsDeleted == false).FirstOrDefaultAsync()
            ?? throw new NotFoundException($"Товар с ID {id} не найдена.");

        var meInfoUrl = _externalServicesConfig.AccountService + "/api/Accounts/Me";
        var meInfo = await _externalClientService.SendRequestAsync<AccountMeInfoResponse>(accessToken, meInfoUrl, HttpMethod.Get)
            ?? throw new ApiException("Действие запрещено.");

        if (meInfo.Roles.Any(r => r == "Admin") == false
            && meInfo.Id != product.UserId)
        {
            throw new NotFoundException($"Товар с ID {id} не найдена.");
        }

        product.IsDeleted = true;

        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Needs no token. The filters are added to one IQueryable, and nothing runs against the
    /// database until ToListAsync at the end.
    /// </summary>
    public async Task<List<ProductInformationDTO>> GetAllProductsAsync(ProductListFilterDTO filter)
    {
        IQueryable<Product> availableProduct = _context.Products.Where(p => p.IsDeleted == false);
        if (string.IsNullOrEmpty(filter.Name) == false)
        {
            // Lowering both sides makes the match case-insensitive, and the surrounding % makes it
            // a substring match, so "ph" matches "Phone".
            availableProduct = availableProduct.Where(u => EF.Functions.Like(u.Name.ToLower(), "%" + filter.Name.ToLower() + "%"));
        }

        if (filter.Tags != null && filter.Tags.Count > 0)
        {
            // Keeps products that carry every requested tag. Filter [a, b] keeps a product tagged
            // [a, b, c] (2 distinct matches equal 2) and drops one tagged [a] only (1 match).
            IQueryable<long> availableProductIds = availableProduct.Join(_context.Tags.Where(t => filter.Tags.Contains(t.Name)),
                                                                         p => p.Id, t => t.ProductId, (p, t) => new {p, t})
                                                                  .GroupBy(h => h.p.Id, h => h.t.Name)
                                                                  .Where(g => g.Distinct().Count() == filter.Tags.Distinct().Count())
                                                                  .Select(g => g.Key);
            // availableProductIds is composed into this query as a subquery, not run on its own.
            availableProduct = availableProduct.Where(p => availableProductIds.Contains(p.Id));  
        }

        // Each product's full tag list is loaded, not only the tags used in the filter.
        return await availableProduct.Select(p => new ProductInformationDTO
        {
            Id = p.Id,
            Name = p.Name,
            Description = p.Description,
            Amount = p.Amount,
            Price = p.Price,
            Tags = _context.Tags.Where(t => t.ProductId == p.Id).Select(t => t.Name).ToList()
        }).ToListAsync();
    }
}
