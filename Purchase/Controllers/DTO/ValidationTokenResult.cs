/*
 * Reply of the account service's Validate endpoint that ApiAuthorizeAttribute reads, bound from
 * camelCase JSON keys.
 */
using System.Text.Json.Serialization;

namespace Mivivia.Market.Purchase.Controllers.DTO;

public class ValidationTokenResult
{
    [JsonPropertyName("isValid")]
    public bool IsValid { get; set; }

    [JsonPropertyName("userId")]
    public int? UserId { get; set; }

    [JsonPropertyName("roles")]
    public string[] Roles { get; set; }
}
