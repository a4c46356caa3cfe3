/*
 * Attribute carrying one CertificateFormats value, exposed through Format, that tags the class it
 * decorates.
 */
using System;
using Melsano.Amplia.Api;

namespace Melsano.Amplia.Site.Classes;

public class CertificateFormatAttribute : Attribute
{
	public CertificateFormats Format { get; private set; }

	public CertificateFormatAttribute(CertificateFormats format)
	{
		Format = format;
	}
}
