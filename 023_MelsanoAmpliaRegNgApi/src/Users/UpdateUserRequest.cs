/*
 * Base user fields plus an optional contact, without the identifier that CreateUserRequest has.
 */
using Melsano.AmpliaRegNg.Api.Contact;

namespace Melsano.AmpliaRegNg.Api.Users
{
    public class UpdateUserRequest : BaseUserRequest
    {
        public ContactData Contact { get; set; }
    }
}
