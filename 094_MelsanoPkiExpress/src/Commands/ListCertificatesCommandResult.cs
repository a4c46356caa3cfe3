/*
 * Holds certificate models and renders them as text, printing each certificate's output lines
 * followed by two blank lines; an empty list yields an empty string.
 */
using System.Collections.Generic;
using Melsano.WebPki.CommonApi;
using System.Text;

namespace Melsano.PkiExpress.Commands {

	internal class ListCertificatesCommandResult {

		public List<CertificateModel> Certificates { get; set; } = new List<CertificateModel>();

		public override string ToString() {
			var output = new StringBuilder();
			foreach (var certModel in Certificates) {
				Util.GetOutput(certModel).ForEach(s => output.AppendLine(s));
				output.AppendLine();
				output.AppendLine();
			}
			return output.ToString();
		}
	}
}
