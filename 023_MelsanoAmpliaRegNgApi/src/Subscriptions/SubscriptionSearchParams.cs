/*
 * Abstract paged filter shared by subscription searches, with optional name, corporate name,
 * location, creation date and status criteria.
 */
#nullable enable
namespace Melsano.AmpliaRegNg.Api.Subscriptions;

public abstract class SubscriptionSearchParams : Spa.Api.PaginatedSearchParams
{
	public string? Name { get; set; }
	public string? CorporateName { get; set; }
	public string? State { get; set; }
	public string? City { get; set; }
	public DateTimeOffset? CreationDate { get; set; }
	public SubscriptionStatus? Status { get; set; }
}
