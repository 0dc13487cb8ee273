/*
 * Exposes purchase operations under api/Purchase: create an order, cancel one, read one order's
 * status and page a user's history. Each action runs only after ApiAuthorize has validated the
 * bearer token, then passes that same token, with its "Bearer " prefix stripped, to
 * IPurchaseService, which looks the account up again to decide ownership.
 */
using Microsoft.AspNetCore.Mvc;
using Mivivia.Market.Purchase.Attributes;
using Mivivia.Market.Purchase.Controllers.DTO;
using Mivivia.Market.Purchase.Models;
using Mivivia.Market.Purchase.Services;
using System.ComponentModel.DataAnnotations;

namespace Mivivia.Market.Purchase.Controllers;

[Route("api/[controller]")]
[ApiController]
public partial class PurchaseController(IPurchaseService purchaseService) : ControllerBase
{
    /// <summary>
    /// No role list, so any valid token may create an order.
    /// </summary>
    [HttpPost]
    [ApiAuthorize]
    public async Task<IActionResult> CreatePurchaseAsync([FromBody] PurchaseCreateRequest request)
    {

        // The token is read again here because the filter stores only the user id, while the
        // service needs the raw token for its own calls to other services.
        var accessToken = Request.Headers.Authorization.ToString().Replace("Bearer ", "");

        var purchaseId = await purchaseService.CreatePurchaseAsync(request, accessToken);

        return Ok(new { purchaseId = purchaseId });
    }

    /// <summary>
    /// A POST with an id cancels rather than creates; the long constraint keeps a non-numeric
    /// segment from matching this action.
    /// </summary>
    [HttpPost("{id:long}")]
    [ApiAuthorize("Admin,User")]
    public async Task<IActionResult> CancelPurchaseAsync([Required] long id)
    {
        var accessToken = HttpContext.Request.Headers.Authorization.ToString().Replace("Bearer ", "");

        await purchaseService.CancelPurchaseAsync(id, accessToken);

        return NoContent();
    }

    [HttpGet("{id:long}")]
    [ApiAuthorize("Admin,User")]
    public async Task<IActionResult> GetPurchaseAsync([Required] long id)
    {
        var accessToken = HttpContext.Request.Headers.Authorization.ToString().Replace("Bearer ", "");

        var response = await purchaseService.GetPurchaseStatusAsync(id, accessToken);

        return Ok(response);
    }

    /// <summary>
    /// The role string has a space after the comma, unlike the other actions.
    /// </summary>
    [HttpGet("History")]
    [ApiAuthorize("Admin, User")]
    public async Task<IActionResult> GetPurchaseAsync(
        [FromQuery][Required] long userId,
        [FromQuery] int from = 0,
        [FromQuery] int count = 0)
    {
        var accessToken = HttpContext.Request.Headers.Authorization.ToString().Replace("Bearer ", "");

        // With from and count both left at their default of 0, the reply holds an empty page but
        // the full TotalCount.
        var purchaseList = await purchaseService.GetPurchaseHistoryByUserIdAsync(userId, from, count, accessToken);

        return Ok(purchaseList);
    }
}
