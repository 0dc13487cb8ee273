using Microsoft.AspNetCore.Http;

namespace Mivivia.Market.Purchase.Exceptions;

/// <summary>
/// Maps to HTTP 422.
/// </summary>
public class UnprocessableException(string message) : ApiException(message, StatusCodes.Status422UnprocessableEntity);
