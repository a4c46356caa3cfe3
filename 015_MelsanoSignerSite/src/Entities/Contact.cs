/*
 * Links an owning User to another User, each by an id paired with its navigation property.
 */
namespace Melsano.Signer.Site.Entities
{
    public class Contact
    {
        public Guid Id { get; set; }

        public Guid OwnerId { get; set; }

        public User Owner { get; set; }

        public Guid UserId { get; set; }

        public User User { get; set; }

    }
}
