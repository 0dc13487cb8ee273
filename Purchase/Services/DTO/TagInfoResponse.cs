/*
 * Id and name of one tag, as listed in a product reply.
 */
namespace Mivivia.Market.Purchase.Services.DTO;

public class TagInfoResponse
{
    public long Id { get; set; }

    public string Name { get; set; }
}
