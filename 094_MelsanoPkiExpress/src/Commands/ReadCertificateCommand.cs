/*
 * Implements the certificate read command. It loads a certificate from a file or, without one,
 * from the store selection in the common options. It then fills a result with the info model, the
 * encoded content, or both. Syntax holds the help lines shown for the command.
 */
using Melsano.Pki;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StringResources;

namespace Melsano.PkiExpress.Commands {

	/// <summary>
	/// Lê um certificado
	/// </summary>
	internal class ReadCertificateCommand : Command<ReadCertificateCommandOptions, ReadCertificateCommandResult> {

		public override string Name => "certificate read";

		public override string Description => Resources.ReadCertificateCommand_Description;

		public override int? MaxArguments => 0;

		public override IEnumerable<string> Syntax => new string[] {
					$"{Constants.CmdName} {Name} [-f <certificate-filename> [{Constants.CertTypes}]]",
					"",
					"-f",
					Resources.Syntax_ReadCertificate_File,
					Resources.CertTypes_DescriptionMessage,
					StringTable.GetString(487324739),
					StringTable.GetString(487324835),
					"",
					Constants.CertStoreOptionsWithThumb,
					"",
					"-d",
					Resources.Syntax_ReadCertificate_Der,
					"",
					"-c",
					Resources.Syntax_ReadCertificate_Content,
					StringTable.GetString(487293912),
					"",
					"-i",
					Resources.Syntax_ReadCertificate_Info
		};

		protected override ReadCertificateCommandResult Execute(List<string> arguments, ReadCertificateCommandOptions options) {

			// Any positional argument is rejected, in line with MaxArguments being zero.
			if (arguments.ListAny()) {
				throw new BadSyntaxException(string.Format(Resources.Exception_CommandDoesNotSupportArgsFormat, Name, arguments.Count));
			}

			PKCertificate certificate;
			// A file name takes precedence over any store options.
			if (!string.IsNullOrEmpty(options.File)) {
				certificate = Util.ReadCertificateFile(options.File);
			} else {
				certificate = Util.GetCertificateWithKey(options).Certificate;
			}

			var result = new ReadCertificateCommandResult();

			// Info is included when -i is given or when -c is absent, so a call with neither flag
			// prints info only.
			if (options.Info || (!options.Info && !options.Content)) {
				result.Info = ModelConversions.ToModel(certificate, false);
			}
			if (options.Content) {
				// -d selects raw DER bytes; otherwise the content is PEM text with the certificate
				// label. -d without -c has no effect.
				if (options.Der) {
					result.DerContent = certificate.EncodedValue;
				} else {
					result.PemContent = PemConvert.ToString(certificate.EncodedValue, PemConvert.CERTIFICATE_LABEL);
				}
			}

			return result;
		}
	}
}
