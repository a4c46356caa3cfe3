/*
 * Entity contract with a settable email address, a phone and an associated User.
 */
namespace Melsano.Signer.Site.Entities.Contracts
{
    public interface IHasContactOverride
    {
        string EmailAddress { get; set; }

        string Phone { get; set; }

        User User { get; set; }
    }
}
