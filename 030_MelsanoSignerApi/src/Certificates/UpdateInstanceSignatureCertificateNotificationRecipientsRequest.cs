/*
 * Request carrying the list of notification recipient email addresses; the list has no default, so
 * it may be null.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Certificates;

public class UpdateInstanceSignatureCertificateNotificationRecipientsRequest
{
    public UpdateInstanceSignatureCertificateNotificationRecipientsRequest()
    {
    }

    public List<string> Emails { get; set; }
}
