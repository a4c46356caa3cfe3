/*
 * Adds a FaceTec session type and GUID to the base API session, and rebuilds such a session from
 * JSON text with Json.NET.
 */
using Melsano.TelreTo.Api;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    public class FaceTecApiSession : ApiSession
    {

        public FaceTecSessionTypes SessionType { get; set; }
        public System.Guid SessionId { get; set; }

        public static FaceTecApiSession Deserialize(string serialized)
        {
            return JsonConvert.DeserializeObject<FaceTecApiSession>(serialized);
        }
    }
}
