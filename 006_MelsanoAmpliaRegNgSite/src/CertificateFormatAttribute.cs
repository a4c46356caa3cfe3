/*
 * Attribute that tags a member with a CertificateFormats value, which is readable through Format.
 */
using Melsano.Amplia.Api;
using System;

namespace Melsano.AmpliaRegNg.Site
{
    public class CertificateFormatAttribute : Attribute
    {
        public CertificateFormats Format { get; private set; }

        public CertificateFormatAttribute(CertificateFormats format)
        {
            this.Format = format;
        }
    }
}
