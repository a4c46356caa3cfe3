/*
 * Wraps the body string of a text message.
 */
namespace Melsano.Commons.Whatsapp.Models;

public class Text
{
    public string Body { get; set; }
}
