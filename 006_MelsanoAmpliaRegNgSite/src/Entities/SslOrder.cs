/*
 * Order subclass for the SSL certificate format; TypedHolder and TypedCertificateType cast the
 * base Holder and Type, throwing on a mismatched type.
 */
using Melsano.Amplia.Api;
using Melsano.AmpliaRegNg.Api;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.AmpliaRegNg.Site.Entities;


public class SslOrder : Order
{
    public override CertificateFormats CertificateFormat => CertificateFormats.SSL;
    [NotMapped]
    public SslHolder TypedHolder => (SslHolder)Holder;
    [NotMapped]
    public SslCertificateType TypedCertificateType => (SslCertificateType)Type;
}
