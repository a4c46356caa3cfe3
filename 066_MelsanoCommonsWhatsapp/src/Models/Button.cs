/*
 * Holds a button's payload and text, both plain strings with no JSON mapping.
 */
namespace Melsano.Commons.Whatsapp.Models
{
    public class Button
    {
        public string Payload { get; set; }

        public string Text { get; set; }
    }
}
