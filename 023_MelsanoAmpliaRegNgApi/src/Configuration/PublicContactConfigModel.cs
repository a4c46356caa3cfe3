/*
 * Public contact details held as three strings: an email and two phone numbers.
 */
namespace Melsano.AmpliaRegNg.Api.Configuration
{
    public class PublicContactConfigModel
    {
        public string Email { get; set; }

        public string Phone { get; set; }

        public string WhatsappPhone { get; set; }
    }
}
