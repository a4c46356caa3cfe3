/*
 * Four kinds of flow action, written to and read from JSON by member name instead of number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FlowActionType
    {
        Signer,
        Approver,
        SignRule,
        ApproverRule
    }
}
