using Microsoft.AspNetCore.WebUtilities;

namespace Melsano.Signer.Site.Classes;

/// <summary>
/// Link building for mails and action URLs: query parameters and path segments on absolute URIs.
/// </summary>
public static class UriExtensions
{
	/// <summary>
	/// The URI with the query parameter set to the value, replacing an existing one of that name.
	/// </summary>
	public static Uri AddOrSetQueryParam(this Uri uri, string name, string value)
	{
		var builder = new UriBuilder(uri);
		var query = QueryHelpers.ParseQuery(builder.Query);
		query[name] = value;
		builder.Query = string.Empty;
		var withoutQuery = builder.Uri.ToString().TrimEnd('?');
		var result = withoutQuery;
		foreach (var param in query)
		{
			foreach (var v in param.Value)
			{
				result = QueryHelpers.AddQueryString(result, param.Key, v);
			}
		}
		return new Uri(result);
	}

	/// <summary>
	/// The URI with the segment appended to its path ("https://h/a" + "b" gives "https://h/a/b").
	/// </summary>
	public static Uri AppendPath(this Uri uri, string segment)
	{
		var builder = new UriBuilder(uri);
		builder.Path = builder.Path.TrimEnd('/') + "/" + Uri.EscapeDataString(segment.TrimStart('/'));
		return builder.Uri;
	}

	/// <summary>
	/// The path joined to the URI's own path with one slash between them ("https://h/api" and
	/// "/v1/x" give "https://h/api/v1/x"); the path may carry its own query.
	/// </summary>
	public static Uri CombinePath(this Uri uri, string path)
		=> new(uri.GetLeftPart(UriPartial.Path).TrimEnd('/') + "/" + path.TrimStart('/'));
}
