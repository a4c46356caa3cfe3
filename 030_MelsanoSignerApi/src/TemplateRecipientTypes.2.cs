/*
 * Recipient-source modes for templates, numbered 0 to 2, each with a four-letter Code string.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum TemplateRecipientTypes
    {
        [Code("POST")] PostdefinedInformation = 0,
        [Code("PRED")] PredefinedInformation = 1,
        [Code("FILD")] DefinedByFields = 2
    }
}
