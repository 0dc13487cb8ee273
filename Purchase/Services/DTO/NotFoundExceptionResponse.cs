/*
 * Shape of an error body: a single Error message string.
 */
namespace Mivivia.Market.Purchase.Services.DTO;

public class NotFoundExceptionResponse
{
    public string Error { get; set; }
}
