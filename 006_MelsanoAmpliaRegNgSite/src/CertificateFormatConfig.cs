/*
 * Holds a single settable list of CertificateFormats values.
 */
using System.Collections.Generic;
using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Site;

public class CertificateFormatConfig
{
	public List<CertificateFormats> CertificateFormats { get; set; }
}
