/*
 * An ApiException with HTTP 503, thrown when an external call returns neither 200 nor 404.
 */
using Microsoft.AspNetCore.Http;

namespace Mivivia.Market.Purchase.Exceptions;

public class ServiceUnavailableException : ApiException
{
    public ServiceUnavailableException(string message) : base(message, StatusCodes.Status503ServiceUnavailable)
    {
    }
}
