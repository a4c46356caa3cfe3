namespace Melsano.Spa.Api;

/// <summary>
/// Some extensions methods for the <see cref="PaginatedSearchResponse{T}"/> class.
/// Mostly meant to be used in tests.
/// </summary>
public static class PaginatedSearchResponseExtensions
{
    /// <summary>
    /// Converts this <see cref="PaginatedSearchResponse{T}"/> into a new one by applying the given converter function to each of its items.
    /// Mostly meant to be used in tests.
    /// </summary>
    /// <param name="converter">The function to convert each item</param>
    /// <param name="paginatedResponse">The <see cref="PaginatedSearchResponse{T}"/> to convert</param>
    /// <typeparam name="T">The type of the items contained in the source paginated search response</typeparam>
    /// <typeparam name="TOutput">The target type of the converted paginated search response</typeparam>
    /// <returns>A new <see cref="PaginatedSearchResponse{T}"/></returns>
    public static PaginatedSearchResponse<TOutput> Convert<T, TOutput>(this PaginatedSearchResponse<T> paginatedResponse, Func<T, TOutput> converter)
    {
        // Select is lazy: the converter runs each time Items is enumerated, not here. TotalCount
        // is copied unchanged, so the converter must map items one to one.
        return new PaginatedSearchResponse<TOutput>(paginatedResponse.Items.Select(converter), paginatedResponse.TotalCount);
    }
}
