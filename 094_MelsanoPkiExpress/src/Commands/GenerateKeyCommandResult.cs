/*
 * Holds generated key text and an optional CSR. ToString writes the key, then a blank line and the
 * CSR only if the CSR is non-empty.
 */
using Melsano.Pki;
using System.Text;

namespace Melsano.PkiExpress.Commands
{
    class GenerateKeyCommandResult
    {

        public string Key { get; set; }

        public string Csr { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(Key);
            if (!string.IsNullOrEmpty(Csr))
            {
                sb.AppendLine();
                sb.AppendLine(Csr);
            }
            return sb.ToString();
        }

    }

}
