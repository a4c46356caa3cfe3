/*
 * Records one user as a contact of another, keyed by both users' ids.
 */
namespace Melsano.Signer.Site.Entities;

public class Contact
{
	public Guid Id { get; set; }
	public Guid OwnerId { get; set; }
	public User? Owner { get; set; }
	public Guid UserId { get; set; }
	public User? User { get; set; }
}
