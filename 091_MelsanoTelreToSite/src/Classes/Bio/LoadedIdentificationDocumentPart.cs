/*
 * Pairs one document image or file blob with the FaceTec attempt that produced it.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Classes.Bio;

public class LoadedIdentificationDocumentPart
{
	public BlobModel Blob { get; set; }
	public FaceTecAttempt OriginFaceTecAttempt { get; set; }
}
