/*
 * Lists the message kinds, with Unknown for types outside the list.
 */
namespace Melsano.Commons.Whatsapp.Models
{
    public enum MessageType
    {
        Audio,
        Button,
        Document,
        Text,
        Image,
        Interactive,
        Order,
        Sticker,
        System,
        Unknown,
        Video,
    }
}
