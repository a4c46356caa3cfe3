/*
 * Holder-type operation result with HolderTypeBaseFailures, plus the name of a conflicting holder
 * type.
 */
namespace Melsano.AmpliaRegNg.Api.HolderType
{
    public class HolderTypeBaseResponse : FailableResponse<HolderTypeBaseFailures>
    {
        public string ConflictingHolderTypeName { get; set; }
    }
}
