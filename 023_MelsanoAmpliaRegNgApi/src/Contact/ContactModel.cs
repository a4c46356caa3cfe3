/*
 * Plain contact values returned to clients: the same four fields as ContactData, without any
 * validation attributes.
 */
namespace Melsano.AmpliaRegNg.Api.Contact
{
    public class ContactModel
    {
        public string Phone { get; set; }
        public string AlternativePhone { get; set; }
        public string EmailAddress { get; set; }
        public string AlternativeEmailAddress { get; set; }
    }
}
