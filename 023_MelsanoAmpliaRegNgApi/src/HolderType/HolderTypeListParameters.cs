/*
 * Holder-type list filters: name up to 200 characters, code up to 50 and a nullable disabled flag.
 * Every field may be left out.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.HolderType
{
    public class HolderTypeListParameters
    {
        [MaxLength(200)]
        public string Name { get; set; }

        [MaxLength(50)]
        public string Code { get; set; }

        public bool? IsDisabled { get; set; }
    }
}
