/*
 * QuemMeViu settings: the API key sent as a request header and the data provider CNPJ, added to
 * the shared endpoint options.
 */
using System;

namespace Melsano.PgccService.QuemMeViu
{
	public class QuemMeViuOptions : PgccServiceProviderOptions
	{
		public String ApiKey { get; set; }

		public String DataProviderCnpj { get; set; }


		internal override String ProductionEndpoint => "https://company.quemmeviu.com.br";

		internal override String HomologationEndpoint => "https://company.hml.quemmeviu.com.br";
	}
}
