/*
 * Holds the Id and IdRef strings of a message response.
 */
using Newtonsoft.Json;

namespace Melsano.Commons.Whatsapp.Models.Zenvia
{
    public class ZenviaMessageResponse
    {
        public string Id { get; set; }

        public string IdRef { get; set; }
    }
}
