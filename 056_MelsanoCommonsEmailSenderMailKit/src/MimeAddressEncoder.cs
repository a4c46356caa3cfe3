/*
 * Formats an address and an optional display name as a MIME mailbox string, using an empty name
 * when none is given.
 */
using MimeKit;

namespace Melsano.Commons.EmailSender.MailKit;

internal class MimeAddressEncoder : IMimeAddressEncoder
{
    public string EncodeAddress(string address, string? name)
        => new MailboxAddress(name ?? string.Empty, address).ToString();
}
