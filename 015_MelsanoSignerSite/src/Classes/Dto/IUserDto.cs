/*
 * A read-only user view whose get-only members expose an id, a name, phone, email, a single
 * Identifier string and a collection of Identifier entities.
 */
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Classes.Dto;

public interface IUserDto
{
    public Guid Id { get; }
    public string Name { get; }
    public string Identifier { get; }
    public IEnumerable<Identifier> Identifiers { get; }
    public string Phone { get; }
    public string EmailAddress { get; }
}
