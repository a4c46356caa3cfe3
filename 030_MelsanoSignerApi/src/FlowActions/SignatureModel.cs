using System;
using System.Collections.Generic;

using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.FlowActions
{
    /// <summary>
    /// A signature given on a flow action.
    /// </summary>
    public class SignatureModel
    {
        public Guid FlowActionId { get; set; }
        public ParticipantUserModel User { get; set; }
        public DateTimeOffset Date { get; set; }
    }
}
