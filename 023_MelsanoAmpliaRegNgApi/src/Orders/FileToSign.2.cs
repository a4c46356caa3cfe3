using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Dados de um arquivo a ser assinado
	/// </summary>
	public class FileToSign
	{
		/// <summary>
		/// Arquivo
		/// </summary>
		public FileModel File { get; set; }
		/// <summary>
		/// Hash para assinatura com o algoritmo
		/// </summary>
		public DigestAlgorithmAndValueModel Hash { get; set; }
	}
}
