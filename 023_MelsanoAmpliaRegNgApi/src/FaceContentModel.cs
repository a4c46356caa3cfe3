/*
 * File content plus an optional ICAO justification of up to 500 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    public class FaceContentModel : FileContentModel
    {
        [MaxLength(500)]
        public string IcaoJustification { get; set; }
    }
}
