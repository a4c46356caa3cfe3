using Melsano.DataAnnotations;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api.Documents
{
    /// <summary>
    /// StringEnumConverter writes member names rather than numbers, so renaming a member changes
    /// the JSON contract.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EditedFlowActionType
    {
        Signer,
        Approver,
        SignRule,
        Observer,
        ApproverRule
    }

    public interface IActionInfo
    {
        string Identifier { get; set; }

        /// <summary>
        /// Adds the possibility to send a different e-mail to notify the user that it's actions are required
        /// </summary>
        [Email]
        string EmailAddress { get; set; }
    }
}
