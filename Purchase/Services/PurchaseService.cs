/*
 * Implements order operations for the caller identified by an access token. Most methods first ask
 * the account service's Me endpoint who the caller is, then read or change orders through
 * DataContext. They call the market and payment services through ExternalClientService, whose
 * NotFound and ServiceUnavailable exceptions pass straight to callers. Cancel and status lookup
 * allow the order's owner or a user with the Admin role, and history allows users to view only
 * their own id. ClosePurchaseAsync takes no token.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Mivivia.Market.Purchase.Configurations;
using Mivivia.Market.Purchase.Controllers.DTO;
using Mivivia.Market.Purchase.Data;
using Mivivia.Market.Purchase.Exceptions;
using Mivivia.Market.Purchase.Models;
using Mivivia.Market.Purchase.Services.DTO;
using System.Text.Json;

namespace Mivivia.Market.Purchase.Services;

public interface IPurchaseService
{
    Task CancelPurchaseAsync(long id, string accessToken);

    Task<long> CreatePurchaseAsync(PurchaseCreateRequest request, string accessToken);

    Task<PurchaseHistoryInfoListDTO> GetPurchaseHistoryByUserIdAsync(long userId, int from, int count, string accessToken);

    Task<string> GetPurchaseStatusAsync(long id, string accessToken);

    /// <summary>
    /// Marks the order with this payment id Completed; no caller identity is checked.
    /// </summary>
    Task ClosePurchaseAsync(long paymentId);
}

public partial class PurchaseService(
    ExternalClientService externalClientService,
    IOptions<ExternalServiceBaseUrlConfig> baseUrlConfig,
    DataContext context) : IPurchaseService
{
    /// <summary>
    /// Lets the owner or an admin cancel an order, closing its payment first when one exists.
    /// </summary>
    public async Task CancelPurchaseAsync(
        long id,
        string accessToken)
    {
        // Проверить права на отмену покупки

        var accountMeInfo = await externalClientService.SendRequestAsync<AccountMeInfoResponse>(
            accessToken,
            $"{baseUrlConfig.Value.AccountService}/Me",
            HttpMethod.Post,
            null!);

        var userId = accountMeInfo.Id;

        // Exact, case-sensitive match against the role list returned by Me.
        var isAdmin = accountMeInfo.Roles.Contains("Admin");

        // FindAsync looks up by primary key and can return an already tracked entity without
        // querying.
        var purchase = await context.Purchases.FindAsync(id);

        if (purchase == null)
        {
            throw new NotFoundException("Заявка не найдена.");
        }

        // Admins may cancel any order, and other users only their own; a missing order is reported
        // before ownership is checked.
        if (!isAdmin && userId != purchase.UserId)
        {
            throw new UnauthorizedException();
        }

        // The payment is closed before the status changes, so if Close throws, the order keeps its
        // old status.
        if (purchase.PaymentId != null)
        {
            await externalClientService.SendRequestAsync<AccountMeInfoResponse>(
                accessToken,
                $"{baseUrlConfig.Value.PaymentService}/Close?id={purchase.PaymentId}",
                HttpMethod.Post,
                null!);
        }

        // Any current status, Completed included, is overwritten with Cancelled.
        purchase.Status = PurchseStatus.Cancelled;

        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Checks stock, decrements it in the catalogue service, saves the order, asks the payment service
    /// for a payment of its total cost and stores that PaymentId, then returns the order's Id.
    /// </summary>
    public async Task<long> CreatePurchaseAsync(PurchaseCreateRequest request, string accessToken)
    {
        // The caller's identity is awaited first; the product lookup below starts without await
        // and runs while the entity is built.
        var accountMeInfo = await externalClientService.SendRequestAsync<AccountMeInfoResponse>(
            accessToken,
            $"{baseUrlConfig.Value.AccountService}/Me",
            HttpMethod.Post,
            null!);

        var productInfoTask = externalClientService.SendRequestAsync<ProductDetailedInfoResponse>(
            accessToken,
            $"{baseUrlConfig.Value.MarketService}/Info?id={request.ProductId}",
            HttpMethod.Get,
            null!);

        var userId = accountMeInfo.Id;

        var purchaseEntity = new PurchaseEntity()
        {
            ProductId = request.ProductId,
            UserId = userId,
            Amount = request.Amount,
            Status = PurchseStatus.Created,
        };

        var productInfoResponse = await productInfoTask;

        // Проверить, достаточно ли доступного товара на складе

        if (productInfoResponse.Amount < request.Amount)
        {
            // Example: 5 requested with 3 in stock throws here, before any stock is decremented or
            // any row is saved.
            throw new UnprocessableException($"Недотостаточное количество товара на складе:" +
                $" запрошено {request.Amount}, есть доступно {productInfoResponse.Amount}.");
        }

        // Total is quantity times unit price, e.g. 3 × 19.5 = 58.5.
        purchaseEntity.TotalCost = request.Amount * productInfoResponse.Price;
        // Add only tracks the entity; the row is written by the first SaveChangesAsync below.
        context.Purchases.Add(purchaseEntity);

        // Stock is decremented before the order is saved; if this call throws, nothing is saved,
        // but if the save then fails, the decrement has already happened.
        await externalClientService.SendRequestAsync<object>(null!,
            $"{baseUrlConfig.Value.MarketService}/Decrement",
            HttpMethod.Post,
            new
            {
                ProductId = request.ProductId,
                Amount = request.Amount
            });

        // This first save gives the order the Id that the payment request needs.
        await context.SaveChangesAsync();

        var payment = await externalClientService.SendRequestAsync<CreatePaymentResponse>(accessToken,
            $"{baseUrlConfig.Value.PaymentService}/Create",
            HttpMethod.Post,
            new CreatePaymentRequest
            {
                PurchaseId = purchaseEntity.Id,
                Price = purchaseEntity.TotalCost
            });

        // If the payment call threw, the order would stay saved as Created with a null PaymentId.
        purchaseEntity.PaymentId = payment.PaymentId;

        await context.SaveChangesAsync();

        return purchaseEntity.Id;
    }

    /// <summary>
    /// Returns one page of the caller's orders, ordered by Id, and only when userId matches the
    /// caller's own id.
    /// </summary>
    public async Task<PurchaseHistoryInfoListDTO> GetPurchaseHistoryByUserIdAsync(
        long userId,
        int from,
        int count,
        string accessToken)
    {
        var accountMeInfo = await externalClientService.SendRequestAsync<AccountMeInfoResponse>(
            accessToken,
            $"{baseUrlConfig.Value.AccountService}/Me",
            HttpMethod.Post,
            null!);

        if (accountMeInfo.Id != userId)
        {
            throw new UnauthorizedException();
        }

        // This builds a query without running it; ordering by Id keeps pages stable between calls.
        var purchases = context.Purchases
            .Where(p => p.UserId == accountMeInfo.Id)
            .OrderBy(p => p.Id)
            .Select(p => new PurchaseHistoryInfoDTO()
            {
                Id = p.Id,
                Status = p.Status.ToString(),
                TotalPrice = p.TotalCost,
                PaymentId = p.PaymentId ?? 0,
                ProductId = p.ProductId,
                Amount = p.Amount,
            });

        // Two queries run here: the page and the full count. For example, from = 10 and count = 5
        // return the 11th to 15th orders, while TotalCount counts all of them.
        return new PurchaseHistoryInfoListDTO()
        {
            Purchases = purchases
                        .Skip(from)
                        .Take(count)
                        .ToList(),
            TotalCount = purchases.Count()
        };
    }

    /// <summary>
    /// Returns the order's status name, such as "Created", to its owner or an admin.
    /// </summary>
    public async Task<string> GetPurchaseStatusAsync(long id, string accessToken)
    {
        // Проверить права доступа

        var accountMeInfo = await externalClientService.SendRequestAsync<AccountMeInfoResponse>(
            accessToken,
            $"{baseUrlConfig.Value.AccountService}/Me",
            HttpMethod.Post,
            null!);

        var userId = accountMeInfo.Id;
        var isAdmin = accountMeInfo.Roles.Contains("Admin");

        // Runs a synchronous query despite the async method.
        var purchase = context.Purchases.Where(p => p.Id == id).FirstOrDefault();

        if (purchase == null)
        {
            throw new NotFoundException("Заявка не найдена.");
        }

        if (!isAdmin && userId != purchase.UserId)
        {
            throw new UnauthorizedException();
        }

        return purchase.Status.ToString();
    }

    /// <summary>
    /// Finds the order by payment id and marks it Completed, whatever its current status; an
    /// unknown payment id throws NotFoundException.
    /// </summary>
    public async Task ClosePurchaseAsync(long paymentId)
    {
        var purchaseEntity = await context.Purchases
            .Where(p => p.PaymentId == paymentId)
            .FirstOrDefaultAsync();

        if (purchaseEntity == null)
        {
            throw new NotFoundException("Заявка не найдена.");
        }

        purchaseEntity.Status = PurchseStatus.Completed;

        await context.SaveChangesAsync();
    }
}
