/*
 * Result of opening a signature: its signers, CMS content type, and whether the content is
 * encapsulated.
 */
using System.Collections.Generic;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Services.RemoteSignature;

public class OpenSignatureResult {
    public List<SignerModel> Signers { get; set; }
    public CmsContentTypes? CmsContentType { get; set; }
    public bool? HasEncapsulatedContent { get; set; }
}
