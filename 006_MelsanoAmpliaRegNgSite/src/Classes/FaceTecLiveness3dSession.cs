/*
 * Session payload tying a liveness attempt to its order and to FaceTec's proxy state, rebuilt from
 * its JSON string by Deserialize.
 */
using System;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes
{
    public class FaceTecLiveness3dSession : ApiSession
    {
        public Guid OrderId { get; set; }
        public string ProxyState { get; set; }

        public static FaceTecLiveness3dSession Deserialize(string serialized)
        {
            return JsonConvert.DeserializeObject<FaceTecLiveness3dSession>(serialized);
        }
    }
}
