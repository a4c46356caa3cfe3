using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resultado da execução da consulta CNPJ enterprise
	/// </summary>
	public class QueryCnpjEnterpriseResponse : FailableResponse<QueryCnpjEnterpriseFailures>
	{
		/// <summary>
		/// Indica se os dados retornados na consulta do CNPJ enterprise possuem a estrutura societária vazia
		/// </summary>
		public bool EmptyCorporateStructure { get; set; }
	}
}
