using System;
using System.Collections.Generic;

using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.FlowActions
{
    /// <summary>
    /// A participant whose data was corrected: what was requested and what was kept.
    /// </summary>
    public class RectifiedParticipantModel
    {
        public Guid? UserId { get; set; }
        public ParticipantUserModel Requested { get; set; }
        public ParticipantUserModel Rectified { get; set; }
    }
}
