/*
 * Models for a signing session: the session's code, URL and status, and a start request. The
 * request carries a flow action id, consent, a ticket and separate lists of signature and initials
 * positions.
 */
using System;
using System.Collections.Generic;

using Melsano.Signer.Api.DocumentMark;

namespace Melsano.Signer.Api.Telrivik
{
    public class TelrivikSessionModel
    {
        public string Code { get; set; }
        public string Url { get; set; }
        public TelrivikSessionStatus Status { get; set; }
    }

    public class StartTelrivikSessionRequest
    {
        public List<DocumentMarkPositionModel> SignaturePositions { get; set; }
        public List<DocumentMarkPositionModel> SignatureInitialsPositions { get; set; }
        public string Ticket { get; set; }
        public Guid FlowActionId { get; set; }
        public Clickwrap.ClickwrapConsentModel Consent { get; set; }
    }
}
