/*
 * Supplies English, Portuguese and Spanish display labels for the metadata keys that
 * LocalCertificateIssuingService adds to start-issue results.
 */
namespace Melsano.Amplia.Site.Services.CertificateIssuing
{
	public class LocalCertificateIssuingMetadataProvider : ICertificateIssuingMetadataProvider
	{
		#region Metadata names

		public static class MetadataNames
		{
			public const string BirthDate = "DataNascimento";
			public const string HolderName = "NomeResponsavel";
			public const string HolderCpf = "CpfResponsavel";
		}

		#endregion Metadata names


		public Dictionary<string, string>? GetMetadataLabels(string name)
		{
			// The name must equal a MetadataNames value exactly, case included, and any other name
			// returns null. Each call builds a new dictionary, so changes a caller makes to it do
			// not affect later calls.
			return name switch
			{
				MetadataNames.BirthDate => new()
				{
					{ "en", "Birth date" },
					{ "pt", "Data de nascimento" },
					{ "es", "Fecha de nacimiento" }
				},
				MetadataNames.HolderCpf => new()
				{
					{ "en", "Responsible's CPF" },
					{ "pt", "CPF do responsável" },
					{ "es", "CPF del responsable" }
				},
				MetadataNames.HolderName => new()
				{
					{ "en", "Responsible's name" },
					{ "pt", "Nome do responsável" },
					{ "es", "Nombre del responsable" }
				},
				_ => null
			};
		}
	}
}
