/*
 * Contract for envelope-creation requests: an envelope name plus the list of uploaded files it
 * holds.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Documents
{
    public interface IBaseCreateEnvelopeRequest
    {
        string EnvelopeName { get; set; }
        List<FileUploadModel> Files { get; set; }
    }
}
