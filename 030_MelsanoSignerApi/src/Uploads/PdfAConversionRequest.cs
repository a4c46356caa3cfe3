/*
 * Asks to convert the listed files to PDF/A; Required rejects only a null list, so an empty list
 * passes, and the profile may be null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Uploads
{
    public class PdfAConversionRequest
    {
        [Required]
        public List<Guid> Files { get; set; }

        public PdfAProfile? PdfAProfile { get; set; }
    }
}
