/*
 * Plain settings for a public email, phone number and WhatsApp number.
 */
namespace Melsano.AmpliaRegNg.Site;

public class PublicContactConfig
{
    public string Email { get; set; }
    public string Phone { get; set; }
    public string WhatsappPhone { get; set; }
}
