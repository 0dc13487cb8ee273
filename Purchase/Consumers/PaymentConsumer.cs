/*
 * Applies payment status messages from the message bus to the order with the same PaymentId.
 * "Completed" only marks the order Completed. "Canceled" first posts the order's product id and
 * amount to the market service's Increment endpoint, then marks the order Cancelled. The HTTP call
 * runs before the save, so if it throws, the status change is not stored and the exception leaves
 * Consume.
 */
using MassTransit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Mivivia.Market.Purchase.Configurations;
using Mivivia.Market.Purchase.Data;
using Mivivia.Market.Purchase.Models;
using Mivivia.Market.Purchase.Services;

namespace Mivivia.Market.Purchase.Consumers;

public partial class PaymentConsumer(
    DataContext dataContext,
    ExternalClientService externalClientService,
    IOptions<ExternalServiceBaseUrlConfig> baseUrlConfig) : IConsumer<Domain.PaymentMessage>
{
    /// <summary>
    /// Completes or cancels the order that matches the payment id; other status strings, and
    /// payment ids that match no order, are ignored.
    /// </summary>
    public async Task Consume(ConsumeContext<Domain.PaymentMessage> context)
    {
        // Exact, case-sensitive string match; the cancel branch expects "Canceled" spelled with
        // one l, unlike the enum member.
        if (context.Message.Status == "Completed")
        {
            var purchaseEntity = await dataContext.Purchases.
                                   Where(p => p.PaymentId == context.Message.PaymentId)
                                  .FirstOrDefaultAsync();

            if (purchaseEntity == null)
            {
                return;
            }

            purchaseEntity.Status = PurchseStatus.Completed;

            await dataContext.SaveChangesAsync();
        }
        else if (context.Message.Status == "Canceled")
        {
            var purchaseEntity = await dataContext.Purchases
                .Where(p => p.PaymentId == context.Message.PaymentId)
                .FirstOrDefaultAsync();

            if (purchaseEntity == null)
            {
                return;
            }

            // No token is passed, so the market call carries no Authorization header.
            await externalClientService.SendRequestAsync<object>(null!,
                $"{baseUrlConfig.Value.MarketService}/Increment",
                HttpMethod.Post,
                new
                {
                    ProductId = purchaseEntity.ProductId,
                    Amount = purchaseEntity.Amount
                });

            purchaseEntity.Status = PurchseStatus.Cancelled;

            await dataContext.SaveChangesAsync();
        }
    }
}
