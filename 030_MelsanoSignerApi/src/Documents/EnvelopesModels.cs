/*
 * Declares shared envelope request shapes: a name with uploaded files, the action kinds of an
 * edited flow, and an action's identifier and email.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Melsano.Signer.Api.Documents
{
    public interface IBaseCreateEnvelopeRequest
    {
        string EnvelopeName { get; set; }
        List<FileUploadModel> Files { get; set; }
    }

    /// <summary>
    /// Newtonsoft writes these as member names, such as "Signer", not as numbers.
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
        String Identifier { get; set; }

        [Email]
        String EmailAddress { get; set; }
    }
}
