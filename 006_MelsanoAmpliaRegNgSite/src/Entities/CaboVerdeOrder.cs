/*
 * Order subclass for the Cabo Verde certificate format, with typed views of the base Holder and
 * Type.
 */
using Melsano.Amplia.Api;
using Melsano.AmpliaRegNg.Api;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.AmpliaRegNg.Site.Entities;


public class CaboVerdeOrder : Order
{
    public override CertificateFormats CertificateFormat => CertificateFormats.CaboVerde;
    /// <summary>
    /// Not mapped; the cast throws when Holder is set to a non-Cabo Verde holder.
    /// </summary>
    [NotMapped]
    public CaboVerdeHolder TypedHolder => (CaboVerdeHolder)Holder;
    [NotMapped]
    public CaboVerdeCertificateType TypedCertificateType => (CaboVerdeCertificateType)Type;
}
