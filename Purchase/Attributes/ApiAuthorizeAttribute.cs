/*
 * Checks a request's bearer token against the account service before an MVC action runs. It strips
 * "Bearer " from the Authorization header and posts the token with the attribute's Roles to
 * {AccountService}/Validate through ExternalClientService. On a valid reply it stores the user id
 * in HttpContext.Items under "X-User-Id" for later code. Otherwise it sets context.Result, which
 * stops the action: a missing token gives a bare 401, an invalid reply or UnauthorizedException a
 * 401 with a JSON error, ForbiddenException a 403, and any other exception a 500.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Mivivia.Market.Purchase.Configurations;
using System.Text.Json;
using Microsoft.Extensions.Options;
using Mivivia.Market.Purchase.Controllers.DTO;
using Mivivia.Market.Purchase.Exceptions;
using Mivivia.Market.Purchase.Services;
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;

namespace Mivivia.Market.Purchase.Attributes;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
public partial class ApiAuthorizeAttribute : AuthorizeAttribute, IAsyncAuthorizationFilter
{
    public ApiAuthorizeAttribute()
    {
    }

    /// <summary>
    /// The roles string is sent unchanged to the account service, which decides whether the token's
    /// user has them.
    /// </summary>
    public ApiAuthorizeAttribute(string roles)
    {
        Roles = roles;
    }

    public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
    {
        // Removes "Bearer " wherever it appears, so "Bearer abc" becomes "abc", and a header
        // without that prefix is passed on whole; a missing header yields an empty string.
        var bearerToken = context.HttpContext.Request.Headers.Authorization.ToString().Replace("Bearer ", "");

        if (string.IsNullOrEmpty(bearerToken))
        {
            context.Result = new UnauthorizedResult();

            return;
        }

        // One attribute instance serves every request, so the services come from the request's scope.
        var baseUrlConfig = context.HttpContext.RequestServices.GetRequiredService<IOptions<ExternalServiceBaseUrlConfig>>();
        var externalClientService = context.HttpContext.RequestServices.GetRequiredService<ExternalClientService>();

        var url = $"{baseUrlConfig.Value.AccountService}/Validate";

        var body = new
        {
            AccessToken = bearerToken,
            Roles = Roles,
        };

        try
        {
            // The token travels in the body, so no Authorization header is added to this call
            // (null token).
            var validationResult = await externalClientService.SendRequestAsync<ValidationTokenResult>(null!,
                url,
                HttpMethod.Post,
                body);

            // A JSON null reply deserializes to null and counts as not authorized, the same as
            // IsValid false.
            if (validationResult == null || !validationResult.IsValid)
            {
                context.Result = new ObjectResult(new { error = "Текущий пользователь не авторизован" })
                {
                    StatusCode = StatusCodes.Status401Unauthorized
                };

                return;
            }

            // UserId is a nullable int; when it has no value, ToString gives an empty string
            // rather than throwing.
            context.HttpContext.Items["X-User-Id"] = validationResult.UserId.ToString();
        }
        catch (UnauthorizedException)
        {
            context.Result = new ObjectResult(new { error = "Текущий пользователь не авторизован" })
            {
                StatusCode = StatusCodes.Status401Unauthorized
            };
        }
        catch (ForbiddenException)
        {
            context.Result = new ObjectResult(new { error = "Доступ запрещен" })
            {
                StatusCode = StatusCodes.Status403Forbidden
            };
        }
        catch (Exception)
        {
            // This catch-all also covers the NotFoundException and ServiceUnavailableException
            // that ExternalClientService throws for non-200 replies.
            context.Result = new ObjectResult(new { error = "Внутренняя ошибка сервера" })
            {
                StatusCode = StatusCodes.Status500InternalServerError
            };
        }
    }
}
