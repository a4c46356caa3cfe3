/*
 * Session payload naming the videoconference whose liveness test is being cancelled, rebuilt from
 * its JSON string by Deserialize.
 */
using System;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes
{
    public class FaceTecLiveness3dCancellationSession : ApiSession
    {
        public Guid VideoConferenceId { get; set; }

        public static FaceTecLiveness3dCancellationSession Deserialize(string serialized)
        {
            return JsonConvert.DeserializeObject<FaceTecLiveness3dCancellationSession>(serialized);
        }
    }
}
