/*
 * CSR upload request carrying the CSR and its file name, neither of them validated.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class UploadCsrRequest
    {
        public string Csr { get; set; }
        public string CsrFileName { get; set; }
    }
}
