/*
 * Holds the built-in TrustServiceInfo entries and indexes them by name for TryGet. Each entry
 * pairs a TrustServiceName with a provider, a hub endpoint and a badge URL, and some also set a
 * protocol variant or a separate API endpoint. The constructor used here leaves ClientId and
 * ClientSecret unset. TrustServiceInfo's other constructor can take one of these entries as
 * standardInfo to fill in settings that a configuration leaves null.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Linq;

namespace Melsano.Pki.BrazilTrustServices {
	internal static class StandardTrustServices {
		/// <summary>
		/// NeoID and SerproID share their provider and endpoint and differ only in badge URL; both
		/// leave protocolVariant null.
		/// </summary>
		public static readonly TrustServiceInfo NeoID = new TrustServiceInfo(
			TrustServiceName.NeoID,
			"SERPRO",
			"https://neoid.estaleiro.serpro.gov.br/smartcert-api/",
			"https://cdn.signhub.example/img/psc/neoid.png");

		public static readonly TrustServiceInfo SerproID = new TrustServiceInfo(
			TrustServiceName.SerproID,
			"SERPRO",
			"https://neoid.estaleiro.serpro.gov.br/smartcert-api/",
			"https://cdn.signhub.example/img/psc/serproid.png");

		public static readonly TrustServiceInfo RemoteID = new TrustServiceInfo(
			TrustServiceName.RemoteID,
			"CERTISIGN",
			"https://remoteidcertisign.com.br/api/",
			"https://cdn.signhub.example/img/psc/remoteid.png");

		public static readonly TrustServiceInfo BirdID = new TrustServiceInfo(
			TrustServiceName.BirdID,
			"SOLUTI",
			"https://api.birdid.com.br/",
			badgeUrl: "https://cdn.signhub.example/img/psc/birdid.png",
			protocolVariant: "BirdID");

		public static readonly TrustServiceInfo Serasa = new TrustServiceInfo(
			TrustServiceName.Serasa,
			"SERASA",
			"https://kms.certificadodigital.com.br/",
			"https://cdn.signhub.example/img/psc/serasaid.png");

		public static readonly TrustServiceInfo SafeID = new TrustServiceInfo(
			TrustServiceName.SafeID,
			"SAFEWEB",
			"https://pscsafeweb.safewebpss.com.br/Service/Microservice/OAuth/api/",
			"https://cdn.signhub.example/img/psc/safeid.png",
			protocolVariant: "SafeID");

		public static readonly TrustServiceInfo VIDaaS = new TrustServiceInfo(
			TrustServiceName.VIDaaS,
			"VALID",
			"https://certificado.vidaas.com.br/",
			"https://cdn.signhub.example/img/psc/vidaas.png",
			protocolVariant: "VIDaaS");

		public static readonly TrustServiceInfo DSCloud = new TrustServiceInfo(
			TrustServiceName.DSCloud,
			"DigitalSign",
			"https://dscloud.psc.digitalsign.com.br/",
			"https://cdn.signhub.example/img/psc/dscloud.png",
			protocolVariant: "Melsano");

		public static readonly TrustServiceInfo Syngular = new TrustServiceInfo(
			TrustServiceName.Syngular,
			"Syngular",
			"https://psc.syngularid.com.br/",
			"https://cdn.signhub.example/img/psc/syngular.png");

		/// <summary>
		/// GovBR and GovBRStaging are the only entries that set apiEndpoint, which is kept apart
		/// from Endpoint.
		/// </summary>
		public static readonly TrustServiceInfo GovBR = new TrustServiceInfo(
			TrustServiceName.GovBR,
			"Gov BR",
			"https://cas.iti.br/oauth2.0/",
			"https://cdn.signhub.example/img/psc/govbr1.png",
			protocolVariant: "GovBR",
			apiEndpoint: "https://assinatura-api.iti.br/externo/v2/");

		/// <summary>
		/// GovBRStaging is defined here but not listed in Dictionary below, so TryGet returns null
		/// for it.
		/// </summary>
		public static readonly TrustServiceInfo GovBRStaging = new TrustServiceInfo(
			TrustServiceName.GovBRStaging,
			"Gov BR",
			"https://cas.staging.iti.br/oauth2.0/",
			"https://cdn.signhub.example/img/psc/govbr-hml.png",
			protocolVariant: "GovBR",
			apiEndpoint: "https://assinatura-api.staging.iti.br/externo/v2/");

		public static readonly TrustServiceInfo MelsanoID = new TrustServiceInfo(
			TrustServiceName.MelsanoID,
			"MelsanoID",
			"https://psc.signhub.example/",
			"https://cdn.signhub.example/img/psc/lacunaid.png");

		/// <summary>
		/// Dictionary is declared after every entry it lists because static fields initialize in
		/// text order; placed above them, it would see null entries. ToDictionary keys entries by
		/// Service, whose names compare case-insensitively, so a duplicate name would make it throw
		/// during type initialization. The read-only wrapper blocks changes made through the
		/// dictionary.
		/// </summary>
		public readonly static IReadOnlyDictionary<TrustServiceName, TrustServiceInfo> Dictionary
			= new System.Collections.ObjectModel.ReadOnlyDictionary<TrustServiceName, TrustServiceInfo>(
				new List<TrustServiceInfo> {
					NeoID,
					SerproID,
					RemoteID,
					BirdID,
					Serasa,
					SafeID,
					VIDaaS,
					GovBR,
					MelsanoID,
					DSCloud,
					Syngular
				}.ToDictionary(s => s.Service));

		/// <summary>
		/// Returns null instead of throwing when the name is not listed, for example a custom name
		/// or GovBRStaging.
		/// </summary>
		public static TrustServiceInfo TryGet(TrustServiceName service) {
			TrustServiceInfo info;
			if (!Dictionary.TryGetValue(service, out info)) {
				return null;
			}
			return info;
		}
	}

}
