using Microsoft.AspNetCore.Http;

namespace Mivivia.Market.Purchase.Exceptions;

/// <summary>
/// Maps to HTTP 403.
/// </summary>
public class ForbiddenException() : ApiException("Доступ запрещен", StatusCodes.Status403Forbidden);
