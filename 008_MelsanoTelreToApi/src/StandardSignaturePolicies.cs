/*
 * Fixed policy ids grouped by signature format (CAdES, PAdES and XML), each with a nested
 * PkiBrazil class for the ICP-Brasil policies. They are Guids of the type that
 * SignatureStartRequest.SignaturePolicyId and OpenSignatureRequestModel.DefaultSignaturePolicyId
 * take. Each id belongs to one format: the CAdES PkiBrazil.AdrBasica and the PAdES
 * PkiBrazil.AdrBasica are different ids, so the class must match the API being called.
 */
using System;

namespace Melsano.TelreTo.Api
{
	// Ids of the signature policies every instance has (the site lists them in its
	// SignaturePolicyRepository and finds the policy by id). No source names their values: these
	// were fixed when the classes were written from their callers.

	public static class StandardCadesSignaturePolicies
	{
		/// <summary>
		/// These are static readonly rather than const because a Guid cannot be a constant. As a
		/// result they cannot appear in attribute arguments or switch case labels; compare them
		/// with == or Equals.
		/// </summary>
		public static readonly Guid CadesBes = new Guid("ce9f8e64-2bc9-44ee-98a4-112fdcc0e7c5");
		public static readonly Guid CadesBesWithSigningTimeAndNoCrls = new Guid("db0d160d-5427-4acc-b081-5c6ce90f55df");
		public static readonly Guid CmsPermissive = new Guid("27083d9a-b9a6-4618-96c5-8df121b391ee");

		public static class PkiBrazil
		{
			public static readonly Guid AdrBasica = new Guid("0f1af8f6-2c4e-4c00-b259-7289b89cce08");
			public static readonly Guid AdrTempo = new Guid("53d7ba06-1b52-4909-a400-3aa09e85a52d");
			public static readonly Guid AdrCompleta = new Guid("4fda4d8e-8c40-44f0-a452-bb0d31b01c6a");
			public static readonly Guid AdrArquivamento = new Guid("47caa0ca-e65e-4f95-819b-2a438ef06704");
			/// <summary>
			/// The WithoutCrls variants are separate ids, not flags on the base policy, so choosing
			/// between them means picking a different field.
			/// </summary>
			public static readonly Guid AdrBasicaWithoutCrls = new Guid("01afb4dc-a056-430b-823b-27b4d57d03c9");
			public static readonly Guid AdrTempoWithoutCrls = new Guid("2a96d978-2ffe-4674-8129-cca0c398a8f5");
		}
	}

	public static class StandardPadesSignaturePolicies
	{
		public static readonly Guid Basic = new Guid("2edd56e8-4796-4693-bf60-515f3a5b0fca");
		public static readonly Guid BasicWithoutLtv = new Guid("a1908900-2900-44d1-a37c-e54f899d6033");
		public static readonly Guid AdobeReader = new Guid("d5b505c9-fd81-4893-8fb4-a3378366c021");

		public static class PkiBrazil
		{
			public static readonly Guid AdrBasica = new Guid("67000b45-6baa-4684-849e-73fa09d0d9c5");
			public static readonly Guid AdrTempo = new Guid("de7604d0-e6fa-4773-9e6c-244b806a226f");
			public static readonly Guid BasicWithPkiBrazilCerts = new Guid("88b3b843-48a4-4b0d-aecf-24e45ccde310");
			public static readonly Guid PadesTWithPkiBrazilCerts = new Guid("34831c2d-bc5f-48ca-ac14-58be0a594039");
		}
	}

	public static class StandardXmlSignaturePolicies
	{
		public static readonly Guid XmlDSigBasic = new Guid("9691b5e9-f264-4712-8311-25bb07a97287");
		public static readonly Guid XadesBes = new Guid("95150644-26d7-4d1b-b3f9-a86ef7fab5c6");
		public static readonly Guid CodSha1 = new Guid("4b231ffb-b353-4544-9deb-701117a79547");
		public static readonly Guid CodSha256 = new Guid("21adca44-8760-4138-9c47-a419c48c0912");

		public static class PkiBrazil
		{
			public static readonly Guid XadesAdrBasica = new Guid("2d818113-88b8-4e2b-9c71-b1f0ee433b2f");
			public static readonly Guid XadesAdrTempo = new Guid("411e281c-bacb-428e-904d-72ea1e346178");
			public static readonly Guid XadesAdrArquivamento = new Guid("c1456bc9-432d-40fd-9e94-41d0d0cc3917");
			public static readonly Guid XadesAdrCompleta = new Guid("c3071a83-6ec8-4be2-ada2-63baa35ea2c1");
			/// <summary>
			/// NFePadraoNacionalSha256 is a separate id from NFePadraoNacional, not an option on
			/// it; CodSha1 and CodSha256 above work the same way.
			/// </summary>
			public static readonly Guid NFePadraoNacional = new Guid("bb7ada50-a109-4562-b59d-5c2cec320f6f");
			public static readonly Guid NFePadraoNacionalSha256 = new Guid("4ebc6608-1243-41b7-acd6-5b16d1182763");
		}
	}
}
