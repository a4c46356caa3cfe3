/*
 * Builds one byte array for output: certificate model lines, then PEM text, both written in the
 * console's encoding, then raw DER bytes.
 */
using System;
using Melsano.WebPki.CommonApi;
using System.IO;
using System.Linq;
using System.Text;

namespace Melsano.PkiExpress.Commands {
	class ReadCertificateCommandResult : IBinaryResult {

		public CertificateModel Info { get; set; }

		public string PemContent { get; set; }

		public byte[] DerContent { get; set; }

		public byte[] GetBinary() {
			using (var ms = new MemoryStream()) {
				using (var sw = new StreamWriter(ms, Console.Out.Encoding)) {
					if (Info != null)
						Util.GetOutput(Info).ForEach(s => sw.WriteLine(s));
					if (!String.IsNullOrEmpty(PemContent))
						sw.WriteLine(PemContent);
					if (DerContent != null) {
						// Pushes buffered text into the stream so it comes before the DER bytes.
						sw.Flush();
						ms.Write(DerContent, 0, DerContent.Length);
					}
				}
				return ms.ToArray();
			}
		}

	}
}
