using Melsano.PkiExpress.Attributes;

namespace Melsano.PkiExpress.Commands {

	/// <summary>
	/// Options for reading a certificate; with no flags the command shows info only.
	/// </summary>
	internal class ReadCertificateCommandOptions : CommonOptions {

		/// <summary>
		/// Se incluído, transforma o conteúdo do certificado para o formato DER (formato binário)
		/// </summary>
		[ShortName("d")]
		public bool Der { get; set; }

		/// <summary>
		/// Se incluído, extrai o certificado do arquivo
		/// </summary>
		[ShortName("c")]
		public bool Content { get; set; }

		/// <summary>
		/// Se incluído, mostra informações do certificado
		/// </summary>
		[ShortName("i")]
		public bool Info { get; set; }

		/// <summary>
		/// Pathname do arquivo do certificado
		/// </summary>
		[ShortName("f")]
		public string File { get; set; }
	}
}
