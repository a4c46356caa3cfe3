/*
 * Serializes an EmailMessage to raw MIME bytes by converting it through System.Net.Mail into a
 * MimeKit message and writing that message to a memory buffer.
 */
using MimeKit;

namespace Melsano.Commons.EmailSender.MailKit;

internal class MimeMessageEncoder : IMimeMessageEncoder
{
    public byte[] Encode(EmailMessage message, string? senderAddress)
    {
        using var systemNetMailMessage = EmailSenderUtil.ConvertToSystemNetMail(message, senderAddress);
        using var mimeMessage = MimeMessage.CreateFromMailMessage(systemNetMailMessage);
        using var memoryStream = new MemoryStream();
        mimeMessage.WriteTo(memoryStream);
        return memoryStream.ToArray();
    }
}
