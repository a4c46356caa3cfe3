/*
 * The request requires a code string; the response returns a success flag plus a nullable failure
 * enum naming what went wrong.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    public class ConfirmSmsAuthNumberChangeRequest
    {
        [Required]
        public string Code { get; set; }
    }

    public class ConfirmSmsAuthNumberChangeResponse
    {
        public bool Success { get; set; }
        public ConfirmSmsAuthNumberChangeFailures? Failure { get; set; }
    }
}
