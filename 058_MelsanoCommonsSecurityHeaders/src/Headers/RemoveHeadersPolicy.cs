/*
 * Copies the configured header names into the result's RemoveHeaders collection each time it is
 * applied.
 */
using System.Collections.Generic;

namespace Melsano.Commons.SecurityHeaders.Headers;

internal class RemoveHeadersPolicy : IHeaderPolicy
{
    private readonly IEnumerable<string> headers;

    public RemoveHeadersPolicy(IEnumerable<string> headers)
    {
        this.headers = headers;
    }

    public static RemoveHeadersPolicy Build(RemoveHeadersOptions options)
    {
        // Keeps a reference to the options' list rather than a copy, so names added to that list
        // later still appear on the next Apply.
        return new RemoveHeadersPolicy(options.Headers);
    }

    public void Apply(CustomHeadersResult result)
    {
        foreach (string header in headers)
        {
            result.RemoveHeaders.Add(header);
        }
    }
}
