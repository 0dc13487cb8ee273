/*
 * An ApiException with HTTP 404, which GlobalExceptionFilter turns into a JSON error.
 */
using Microsoft.AspNetCore.Http;

namespace Mivivia.Market.Purchase.Exceptions;

public class NotFoundException : ApiException
{
    public NotFoundException(string message) : base(message, StatusCodes.Status404NotFound)
    {
    }
}
