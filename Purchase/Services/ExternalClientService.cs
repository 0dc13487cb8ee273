/*
 * Sends a JSON request to another service and maps the reply to TResponse. The body is always
 * serialized, so a null body is sent as the JSON literal null. A bearer header is added only when
 * a token is given. A 404 reply throws NotFoundException, any other non-200 status throws
 * ServiceUnavailableException, and a 200 body is deserialized with case-insensitive property
 * names.
 */
using Microsoft.Extensions.Options;
using Mivivia.Market.Purchase.Configurations;
using Mivivia.Market.Purchase.Exceptions;
using System.Net;
using System.Text;
using System.Text.Json;

namespace Mivivia.Market.Purchase.Services;

public class ExternalClientService
{
    public async Task<TResponse> SendRequestAsync<TResponse>(
        string accessToken,
        string url,
        HttpMethod method,
        object body = null)
    {
        var request = new HttpRequestMessage(method, url);

        var bodyJson = JsonSerializer.Serialize(body);

        request.Content = new StringContent(bodyJson, Encoding.UTF8, "application/json");

        // Callers pass null! for service-to-service calls, which then go out without an
        // Authorization header.
        if (accessToken != null)
        {

            request.Headers.Add("Authorization", $"Bearer {accessToken}");
        }

        // A new HttpClient is created for each call and disposed when it returns.
        using (var httpClient = new HttpClient())
        {
            var serviceResponse = await httpClient.SendAsync(request);

            if (serviceResponse.StatusCode == HttpStatusCode.NotFound)
            {
                throw new NotFoundException("Запрошенный объект не найден.");
            }

            // Only exactly 200 counts as success, so 201 or 204 replies also throw here.
            if (serviceResponse.StatusCode != HttpStatusCode.OK)
            {
                throw new ServiceUnavailableException("Ошибка при отправки запроса во внешний сервис.");
            }

            var contentString = await serviceResponse.Content.ReadAsStringAsync();

            // Property names match in any casing, so camelCase and PascalCase replies both bind.
            var contentObject = JsonSerializer.Deserialize<TResponse>(contentString,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            // A body of "null" still returns null despite the ! operator, and an empty body makes
            // Deserialize throw JsonException.
            return contentObject!;
        }
    }
}
