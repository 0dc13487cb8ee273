/*
 * Turns exceptions from MVC actions into JSON bodies of the form { error }. ApiException
 * subclasses keep their own message and status code and are marked handled. Any other exception
 * gets status 500 with a fixed message, so its text is never sent to the client.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Mivivia.Market.Purchase.Exceptions;

namespace Mivivia.Market.Purchase.Filters;

public class GlobalExceptionFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        if (context.Exception is ApiException apiException)
        {
            context.Result = new ObjectResult(new
            {
                error = apiException.Message
            })
            {
                StatusCode = apiException.StatusCode
            };

            context.ExceptionHandled = true;
        }
        else
        {
            // On this path ExceptionHandled is left unset, unlike the ApiException branch.
            context.Result = new ObjectResult(new
            {
                error = "Внутренняя ошибка сервера."
            })
            {
                StatusCode = StatusCodes.Status500InternalServerError
            };
        }
    }
}
