using System.Collections.Generic;
using Melsano.WebPki.CommonApi;

namespace Melsano.PkiExpress.Commands {

	/// <summary>
	/// Representa as alterações a serem feitas em um documento PDF
	/// </summary>
	internal class PdfChangesModel {

		/// <summary>
		/// Marcas visuais a serem incluídas no documento
		/// </summary>
		public List<PdfMarkModel> Marks { get; set; }

		/// <summary>
		/// Deve ser informado para otimização da geração de assinaturas. Se for informado, possibilita que as marcas e os dados da
		/// assinatura já sejam incluídos na mesma revisão do documento, de modo a utilizar apenas um incremento da assinatura, e
		/// a página de assinatura receberá apenas uma revisão após a assinatura.
		/// </summary>
		public PadesPageOptimizationModel PageOptimization { get; set; } 
	}
}
