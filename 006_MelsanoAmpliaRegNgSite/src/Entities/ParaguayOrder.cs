/*
 * Order subclass for the Paraguayan certificate format, exposing the base Holder and Type through
 * casts to the Paraguay-specific types.
 */
using Melsano.Amplia.Api;
using Melsano.AmpliaRegNg.Api;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.AmpliaRegNg.Site.Entities;


public class ParaguayOrder : Order
{
    public override CertificateFormats CertificateFormat => CertificateFormats.ParaguayanCertificate;
    [NotMapped]
    public ParaguayHolder TypedHolder => (ParaguayHolder)Holder;
    [NotMapped]
    public ParaguayCertificateType TypedCertificateType => (ParaguayCertificateType)Type;
}
