/*
 * Holds the account service base address, empty unless assigned.
 */
namespace Mivivia.Market.Market.Configurations
{
    public class ExternalServiceBaseUrlConfig
    {
        public string AccountService { get; set; } = string.Empty;
    }
}
