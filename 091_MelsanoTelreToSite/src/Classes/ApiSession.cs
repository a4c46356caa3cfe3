using Newtonsoft.Json;
using System;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// Base clas to be used by API session methods.
    /// </summary>
    public abstract class ApiSession
    {
        /// <summary>
        /// The expiration time of the object.
        /// </summary>
        public DateTimeOffset ExpiresOn { get; set; }

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <returns>String containing the serialized object.</returns>
        public string Serialize()
        {
            // Uses default Newtonsoft settings, so every public property of the concrete subclass
            // is written, including ExpiresOn. A subclass's extra fields are part of the
            // serialized output.
            return JsonConvert.SerializeObject(this);           
        }
    }
}
