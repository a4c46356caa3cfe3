namespace Melsano.Signer.Site.Entities.Contracts;

// Defines the simple polymorphic contract for contact information overrides
public interface IHasContactOverride
{
    /// <summary>
    /// Implementers must provide both getter and setter; read-only properties do not satisfy this
    /// interface.
    /// </summary>
    string EmailAddress { get; set; } // Override to have per-user email
    string Phone { get; set; }        // Override to have per-user phone
    // Defines the navigation for the user, supporting includes
    User User { get; set; }
}
