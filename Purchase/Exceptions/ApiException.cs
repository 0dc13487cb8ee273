using Microsoft.AspNetCore.Http;

namespace Mivivia.Market.Purchase.Exceptions;

/// <summary>
/// An error that GlobalExceptionFilter answers with its own status code and message; 400 by default.
/// </summary>
public class ApiException(string message, int statusCode = StatusCodes.Status400BadRequest) : Exception(message)
{
    public int StatusCode { get; } = statusCode;
}
