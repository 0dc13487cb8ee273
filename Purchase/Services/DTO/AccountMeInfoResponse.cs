/*
 * Reply of the account service's Me endpoint: the caller's id, name and roles.
 */
namespace Mivivia.Market.Purchase.Services.DTO;

public class AccountMeInfoResponse
{
    public int Id { get; set; }

    public string UserName { get; set; }

    public string[] Roles { get; set; }
}
