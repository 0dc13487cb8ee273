/*
 * Holds the base URLs that endpoint paths such as /Validate, /Me and /Create are appended to.
 */
namespace Mivivia.Market.Purchase.Configurations;

public class ExternalServiceBaseUrlConfig
{
    public string PaymentService { get; set; }

    public string MarketService { get; set; }

    public string AccountService { get; set; }
}
