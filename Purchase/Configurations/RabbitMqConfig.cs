namespace Mivivia.Market.Purchase.Configurations;

/// <summary>
/// Broker settings, bound from the "RabbitMq" configuration section.
/// </summary>
public class RabbitMqConfig
{
    public string Host { get; set; }

    public string VirtualHost { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }
}
