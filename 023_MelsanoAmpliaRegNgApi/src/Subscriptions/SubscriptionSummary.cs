/*
 * Listing row for a subscription with its id, name, location, creation date, status and the
 * actions permitted on it.
 */
namespace Melsano.AmpliaRegNg.Api.Subscriptions;

public class SubscriptionSummary
{
	public Guid Id { get; set; }
	public string Name { get; set; } = null!;
	public string? City { get; set; }
	public string? State { get; set; }
	public DateTimeOffset CreationDate { get; set; }
	public SubscriptionStatus Status { get; set; }
	public SubscriptionActionPermissions Permissions { get; set; }
}
