/*
 * The user display fields (id, name, identifier, birth date) extended with a contact model.
 */
using Melsano.AmpliaRegNg.Api.Contact;

namespace Melsano.AmpliaRegNg.Api.Users
{
    public class UserContactDisplayModel : UserDisplayModel
    {
        /// <summary>
        /// The user contact.
        /// </summary>
        public ContactModel Contact { get; set; }
    }
}
