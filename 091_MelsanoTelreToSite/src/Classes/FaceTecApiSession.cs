/*
 * Holds a FaceTec session type and session id on top of an ApiSession, and rebuilds one from its
 * JSON text with Newtonsoft.Json.
 */
using Melsano.FaceTec.Client;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Classes
{
    public class FaceTecApiSession : ApiSession
    {
        public FaceTecSessionTypes SessionType { get; set; }

        public Guid SessionId { get; set; }


        public static FaceTecApiSession Deserialize(string serialized)
        {
            return JsonConvert.DeserializeObject<FaceTecApiSession>(serialized);
        }
    }
}
