/*
 * Result of a token check, deserialized from JSON whose camel-case names the attributes bind to
 * these properties.
 */
using System.Text.Json.Serialization;

namespace Mivivia.Market.Market.Controllers.DTO
{
    public class ValidationTokenResult
    {
        [JsonPropertyName("isValid")]
        public bool IsValid { get; set; }

        [JsonPropertyName("userId")]
        public int? UserId { get; set; }

        [JsonPropertyName("roles")]
        public string[]? Roles { get; set; }
    }
}
