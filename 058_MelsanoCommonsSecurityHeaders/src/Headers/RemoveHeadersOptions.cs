/*
 * Collects header names to be removed. Duplicates and order are kept as added, and HasValue is
 * true once any name exists.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Commons.SecurityHeaders.Headers;

public class RemoveHeadersOptions : IHeaderOptions
{
    public void Add(string header)
    {
        Headers.Add(header);
    }

    public void AddRange(IEnumerable<string> headers)
    {
        Headers.AddRange(headers);
    }

    public bool HasValue => Headers.Any();

    public List<string> Headers { get; set; } = new List<string>();
}
