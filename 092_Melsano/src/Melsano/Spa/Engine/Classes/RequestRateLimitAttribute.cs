/*
 * Counts requests per action identifier and client address in the shared memory cache, and answers
 * those over the limit with 429 instead of running the action.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Caching.Memory;

namespace Melsano.Spa.Engine.Classes;

/// <summary>
/// Allows at most <see cref="Limit"/> requests per client address to the action within <see cref="Seconds"/>
/// seconds; further requests get HTTP 429.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class RequestRateLimitAttribute : ActionFilterAttribute
{
    /// <summary>
    /// Attributes with the same Identifier share one counter per address.
    /// </summary>
    public string Identifier { get; set; } = "";
    public int Limit { get; set; } = 1;
    public int Seconds { get; set; } = 1;

    private class Counter
    {
        public int Count;
    }

    public override void OnActionExecuting(ActionExecutingContext context)
    {
        var cache = context.HttpContext.RequestServices.GetRequiredService<IMemoryCache>();
        var key = $"RequestRateLimit:{Identifier}:{context.HttpContext.Connection.RemoteIpAddress}";
        var counter = cache.GetOrCreate(key, entry =>
        {
            // The window is fixed at the first request. Later requests don't extend it, and the
            // count resets only when the entry expires.
            entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(Seconds);
            return new Counter();
        })!;
        // The atomic increment keeps concurrent requests from losing counts, and rejected requests
        // still count. With Limit 2, the third and later requests in the window get 429.
        if (Interlocked.Increment(ref counter.Count) > Limit)
        {
            // Setting Result stops the action from running.
            context.Result = new StatusCodeResult((int)HttpStatusCode.TooManyRequests);
        }
    }
}
