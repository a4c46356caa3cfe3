/*
 * Connection details for one conference room: id, domain, room name, display name, a JWT and a
 * join link.
 */
using System;

namespace Melsano.AmpliaRegNg.Api
{
    public class VideoConferenceInfo
    {
        public Guid Id { get; set; }

        /// <example>meet.jit.si</example>
        public string Domain { get; set; }

        public string Room { get; set; }

        public string DisplayName { get; set; }

        public string JwtToken { get; set; }

        public string JoinLink { get; set; }
    }
}
