using Microsoft.AspNetCore.Http;

namespace Mivivia.Market.Purchase.Exceptions;

/// <summary>
/// Maps to HTTP 401.
/// </summary>
public class UnauthorizedException() : ApiException("Текущий пользователь не авторизован", StatusCodes.Status401Unauthorized);
