/*
 * Converts the site's API request models for PAdES visual signatures, PDF marks, colors and
 * digests into the Melsano PKI library's types, and turns a few PKI positioning types back into
 * API models. A visual representation is built from three parts: text, positioning and image. In
 * the text, {{tag}} placeholders are filled from the signer certificate when one is passed.
 * Positioning takes per-request values first and falls back to optional signature options. Images
 * given by URL are downloaded through the file resolver and cached in memory by URL. Bad input is
 * reported mostly as ApiException, with error codes from ErrorCodesV2.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Site.Classes;
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using Melsano.TelreTo.Site.Configuration;

namespace Melsano.TelreTo.Site.Services
{
	/// <summary>
	/// Keeps no state between calls other than what is stored in the shared memory cache.
	/// </summary>
	public class PkiModelConverter
	{
		/// <summary>
		/// In this class it is read only for RemoteResourceCacheDuration, which sets how long a
		/// downloaded image stays cached.
		/// </summary>
		private readonly IOptions<AppGeneralConfig> appConfig;
		/// <summary>
		/// Holds downloaded resource bytes keyed by the resource URL string.
		/// </summary>
		private readonly IMemoryCache memoryCache;
		/// <summary>
		/// Called only on a cache miss, to fetch the bytes behind a resource URL.
		/// </summary>
		private readonly FileResolver fileResolver;

		public PkiModelConverter(
			IOptions<AppGeneralConfig> appConfig,
			IMemoryCache memoryCache,
			FileResolver fileResolver
		) {
			this.appConfig = appConfig;
			this.memoryCache = memoryCache;
			this.fileResolver = fileResolver;
		}

		/// <summary>
		/// Full form: options supply page optimization and measurement units when the model leaves
		/// them out, and the certificate turns on {{tag}} replacement in the text.
		/// </summary>
		public async Task<PadesVisualRepresentation2> ToPkiAsync(PadesVisualRepresentationModel model, PdfSignatureOptions options, PKCertificate signerCertificate, DateTimeFormatOptions dateTimeFormatOptions)
		{
			var visualRepresentation = await toPkiAsync(model, dateTimeFormatOptions, options, signerCertificate);

			return visualRepresentation;
		}

		/// <summary>
		/// Without options or certificate, text is kept as typed, tags included. Measurement units
		/// fall back to centimeters, and page optimization comes only from the model.
		/// </summary>
		public async Task<PadesVisualRepresentation2> ToPkiAsync(PadesVisualRepresentationModel model, DateTimeFormatOptions dateTimeFormatOptions)
		{
			var visualRepresentation = await toPkiAsync(model, dateTimeFormatOptions);

			return visualRepresentation;
		}

		/// <summary>
		/// Text and position are converted synchronously. Only the image is awaited, because it may
		/// need a download. Position conversion throws when the model has neither Auto nor Manual
		/// set.
		/// </summary>
		private async Task<PadesVisualRepresentation2> toPkiAsync(PadesVisualRepresentationModel model, DateTimeFormatOptions dateTimeFormatOptions, PdfSignatureOptions options = null, PKCertificate signerCertificate = null)
		{
			return new PadesVisualRepresentation2 {
				Text = toPki(model.Text, signerCertificate, dateTimeFormatOptions),
				Position = visualPositionFromModel(model.Position, options),
				Image = await toPkiAsync(model.Image)
			};
		}

		/// <summary>
		/// Copies all six values as given, with no check that they agree with each other. A null
		/// model gives null, so optional containers stay unset.
		/// </summary>
		public PadesVisualRectangle ToPki(PadesVisualRectangleModel model) {
			if (model == null) {
				return null;
			}
			return new PadesVisualRectangle {
				Bottom = model.Bottom,
				Height = model.Height,
				Left = model.Left,
				Right = model.Right,
				Top = model.Top,
				Width = model.Width,
			};
		}

		/// <summary>
		/// Maps by name, not by number: value.ToString() gives the member name, and Enum.Parse
		/// looks it up in T. For example, API Left becomes "Left" and then PKI Left. A name T does
		/// not define makes Enum.Parse throw, while a numeric string is parsed as the underlying
		/// value.
		/// </summary>
		public T ConvertEnum<T>(object value) 
        { 
            return (T)Enum.Parse(typeof(T), value.ToString()); 
        } 

		/// <summary>
		/// Horizontal alignment defaults to Left here. This differs from image alignment, which
		/// defaults to Center.
		/// </summary>
		private PadesVisualText toPki(PadesVisualTextModel model, PKCertificate signerCertificate, DateTimeFormatOptions dateTimeFormatOptions) {
			if (model == null) {
				return null;
			}
			var padesText = new PadesVisualText {
				FontSize = model.FontSize,
				IncludeSigningTime = model.IncludeSigningTime,
				HorizontalAlign = ConvertEnum<Melsano.Pki.Pades.PadesTextHorizontalAlign>(model.HorizontalAlign ?? Melsano.TelreTo.Api.PadesSignature.PadesTextHorizontalAlign.Left),
				Container = ToPki(model.Container),
				CustomText = getCustomText(model, signerCertificate)
			};
			// The signing-time zone, format and culture are set whether or not IncludeSigningTime
			// is on.
			padesText.SigningTimeZoneInfo = dateTimeFormatOptions.TimeZone;
			padesText.SigningTimeFormat = dateTimeFormatOptions.Format;
			padesText.SigningTimeFormatProvider = dateTimeFormatOptions.Culture;
			return padesText;
		}

		/// <summary>
		/// Without a certificate there is nothing to fill the tags from, so the text is passed
		/// through unchanged.
		/// </summary>
		private string getCustomText(PadesVisualTextModel model, PKCertificate signerCertificate) {
			if (signerCertificate == null) {
				return model.Text;
			}
			return replaceTextTags(model.Text, signerCertificate);
		}

		/// <summary>
		/// Each tag maps to a delegate, so a certificate field is read only when its tag appears in
		/// the text. Tags not in the table, such as {{foo}}, stay in the output as typed. For
		/// example, "By {{name}}" with an empty Responsavel and subject CN "X" becomes "By X".
		/// </summary>
		private string replaceTextTags(string text, PKCertificate signerCertificate)
		{
			var tagActions = new Dictionary<string, Func<string>>
			{
				{ "name", () => getSignerName(signerCertificate) },
				{ "national_id", () => getSignerNationalId(signerCertificate) },
				{ "email", () => signerCertificate.EmailAddress },
				{ "subject_cn", () => signerCertificate.SubjectName.CommonName },
				{ "issuer_cn", () => signerCertificate.IssuerName.CommonName },

				{ "br_cpf", () => signerCertificate.PkiBrazil.CPF },
				{ "br_cpf_formatted", () => signerCertificate.PkiBrazil.CpfFormatted },
				{ "br_cpf_masked", () => Util.MaskCpf(signerCertificate.PkiBrazil.CPF, true) },
				{ "br_cnpj", () => signerCertificate.PkiBrazil.Cnpj },
				{ "br_cnpj_formatted", () => signerCertificate.PkiBrazil.CnpjFormatted },
				{ "br_responsavel", () => signerCertificate.PkiBrazil.Responsavel },
				{ "br_company", () => signerCertificate.PkiBrazil.CompanyName },

				{ "br_oab_numero", () => signerCertificate.PkiBrazil.OabNumero },

				{ "br_oab_uf", () => signerCertificate.PkiBrazil.OabUF },

				{ "br_rg_numero", () => signerCertificate.PkiBrazil.RGNumero },
				{ "br_rg_numero_masked", () => Util.MaskProperty(signerCertificate.PkiBrazil.RGNumero) },
				{ "br_rg_emissor", () => signerCertificate.PkiBrazil.RGEmissor },
				{ "br_rg_uf", () => signerCertificate.PkiBrazil.RGEmissorUF }
			};
			// add some aliases
			tagActions["signerName"] = tagActions["name"];
			// An alias shares the same delegate as its target, so both spellings always produce
			// identical text. The indexer assigns, so reusing an existing key would overwrite it
			// instead of throwing.
			tagActions["signerEmail"] = tagActions["email"];
			tagActions["signerNationalId"] = tagActions["national_id"];
			tagActions["issuerCommonName"] = tagActions["issuer_cn"];
			// Makes br_oab_numbero produce the same value as br_oab_numero.
			tagActions["br_oab_numbero"] = tagActions["br_oab_numero"];

			// One buffer takes every replacement in turn. StringBuilder.Replace replaces all
			// occurrences of a tag, not just the first.
			var sb = new StringBuilder(text);

			foreach (var tagAction in tagActions) {
				string tag = "{{" + tagAction.Key + "}}";
				// The check runs against the original text, not the buffer. This keeps the
				// delegate of a tag that is absent from the input from ever running.
				if (text.Contains(tag)) {
					sb.Replace(tag, tagAction.Value());
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Order of preference: the Brazilian Responsavel field, then the subject common name, then
		/// the whole subject name as a string.
		/// </summary>
		private string getSignerName(PKCertificate signerCertificate) {
			if (!string.IsNullOrEmpty(signerCertificate.PkiBrazil.Responsavel)) {
				return signerCertificate.PkiBrazil.Responsavel;
			}
			if (!string.IsNullOrEmpty(signerCertificate.SubjectName.CommonName)) {
				return signerCertificate.SubjectName.CommonName;
			}
			return signerCertificate.SubjectName.ToString();
		}

		/// <summary>
		/// Returns the first non-null ID in a fixed country order: Brazil, Italy, Ecuador,
		/// Paraguay, Peru, Argentina. An empty but non-null value still counts as found. An
		/// exception at any step ends the search early, and an empty string is returned.
		/// </summary>
		private string getSignerNationalId(PKCertificate signerCertificate) {
			try {
				if (signerCertificate.PkiBrazil.CPF != null) {
					return signerCertificate.PkiBrazil.CPF;
				}
				if (signerCertificate.PkiItaly.CodiceFiscale != null) {
					return signerCertificate.PkiItaly.CodiceFiscale;
				}
				if (signerCertificate.PkiEcuador.CedulaDeIdentidad != null) {
					return signerCertificate.PkiEcuador.CedulaDeIdentidad;
				}
				if (signerCertificate.PkiParaguay.CI != null) {
					return signerCertificate.PkiParaguay.CI;
				}
				if (signerCertificate.PkiPeru.DNI != null) {
					return signerCertificate.PkiPeru.DNI;
				}
				if (signerCertificate.PkiArgentina.Cuit != null) {
					return signerCertificate.PkiArgentina.Cuit;
				}
			} 
			catch {
				// the methods above can throw an exception if the certificate doesn't have all the necessary fields
			}
			return string.Empty;			
		}
		
		/// <summary>
		/// Request values win over options: page optimization comes from the model, else the
		/// options. Units come from the model, else the options, else centimeters. Auto is checked
		/// first, so a model with both Auto and Manual set is positioned automatically.
		/// </summary>
		private PadesVisualPositioning visualPositionFromModel(PadesVisualPositioningModel model, PdfSignatureOptions options) {
			var pageOptimization = model.PageOptimization ?? options?.PageOptimization;
			var measurementUnits = model.MeasurementUnits ?? options?.MeasurementUnits ?? Melsano.TelreTo.Api.PadesSignature.PadesMeasurementUnits.Centimeters;

			if (model.Auto != null) {
				return new PadesVisualAutoPositioning {
					PageNumber = model.PageNumber,
					PageOptimization = toPki(pageOptimization),
					MeasurementUnits = toPki(measurementUnits),
					Container = ToPki(model.Auto.Container),
					SignatureRectangleSize = toPki(model.Auto.SignatureRectangleSize),
					RowSpacing = model.Auto.RowSpacing,
					HorizontalDirection = toPki(model.Auto.HorizontalDirection),
					VerticalDirection = toPki(model.Auto.VerticalDirection),
				};
			}

			if (model.Manual != null) {
				return new PadesVisualManualPositioning {
					PageNumber = model.PageNumber,
					PageOptimization = toPki(pageOptimization),
					MeasurementUnits = toPki(measurementUnits),
					SignatureRectangle = ToPki(model.Manual),
				};
			}

			throw new ApiException(
				ErrorCodesV2.PadesPositionModelMustHaveFilledField,
				"PadesPositionModel must have either Auto or Manual fields filled"
			);
		}

		/// <summary>
		/// A null paper size stays null and a missing custom size is accepted, but a missing
		/// orientation becomes Auto.
		/// </summary>
		private PadesPageOptimization toPki(PadesPageOptimizationModel model) {
			if (model == null) {
				return null;
			}
			return new PadesPageOptimization {
				PaperSize = toPki(model.PaperSize),
				CustomPaperSize = toPki(model.CustomPaperSize, true),
				PageOrientation = toPki(model.PageOrientation)
			};
		}

		/// <summary>
		/// Null stays null, so no paper size is set. A value without a case falls through to Custom.
		/// </summary>
		private Melsano.Pki.Pades.PaperSizes? toPki(Melsano.TelreTo.Api.PadesSignature.PaperSizes? model) {
			if (model == null) {
				return null;
			}
			switch (model) {

				case Melsano.TelreTo.Api.PadesSignature.PaperSizes.Custom:
					return Melsano.Pki.Pades.PaperSizes.Custom;

				case Melsano.TelreTo.Api.PadesSignature.PaperSizes.Letter:
					return Melsano.Pki.Pades.PaperSizes.Letter;



				case Melsano.TelreTo.Api.PadesSignature.PaperSizes.Legal:
					return Melsano.Pki.Pades.PaperSizes.Legal;



				case Melsano.TelreTo.Api.PadesSignature.PaperSizes.A4:
					return Melsano.Pki.Pades.PaperSizes.A4;



				case Melsano.TelreTo.Api.PadesSignature.PaperSizes.A3:
					return Melsano.Pki.Pades.PaperSizes.A3;


			}
			// to prevent compiler from apointing this method can end without a return
			return Melsano.Pki.Pades.PaperSizes.Custom;
		}

		/// <summary>
		/// With acceptNull false, a missing size throws a plain Exception instead of an
		/// ApiException. The auto-positioning rectangle size uses this default, while the custom
		/// paper size passes true.
		/// </summary>
		private PadesSize toPki(PadesSizeModel model, bool acceptNull = false) {
			if (model == null) {
				if (acceptNull) {
					return null;
				}
				throw new Exception("PadesSizeModel expected, encountered null"); 
			}
			return new PadesSize(model.Width, model.Height);
		}

		/// <summary>
		/// The resource must carry content or a URL, otherwise resolveResourceAsync throws. Missing
		/// alignments become Center.
		/// </summary>
		private async Task<PadesVisualImage> toPkiAsync(PadesVisualImageModel model) {
			if (model == null) {
				return null;
			}
			return new PadesVisualImage {
				Content = await resolveResourceAsync(model.Resource),
				Opacity = model.Opacity,
				HorizontalAlign = toPki(model.HorizontalAlign),
				VerticalAlign = toPki(model.VerticalAlign)
			};
		}

		/// <summary>
		/// Unlike the paper size, a missing orientation becomes Auto rather than null.
		/// </summary>
		private Melsano.Pki.Pades.PageOrientations toPki(Melsano.TelreTo.Api.PadesSignature.PageOrientations? model) {
			if (model == null) {
				return Melsano.Pki.Pades.PageOrientations.Auto;
			}
			switch (model) {
				case Melsano.TelreTo.Api.PadesSignature.PageOrientations.Auto:
					return Melsano.Pki.Pades.PageOrientations.Auto;

				case Melsano.TelreTo.Api.PadesSignature.PageOrientations.Portrait:
					return Melsano.Pki.Pades.PageOrientations.Portrait;

				case Melsano.TelreTo.Api.PadesSignature.PageOrientations.Landscape:
					return Melsano.Pki.Pades.PageOrientations.Landscape;

			}
			// to prevent compiler from warning this method can end without returning
			return Melsano.Pki.Pades.PageOrientations.Auto;
		}

		/// <summary>
		/// A missing vertical direction means TopDown.
		/// </summary>
		private Pki.Pades.AutoPositioningVerticalDirections toPki(Melsano.TelreTo.Api.PadesSignature.AutoPositioningVerticalDirections? model) {
			if (model == null) {
				return Melsano.Pki.Pades.AutoPositioningVerticalDirections.TopDown;
			}
			switch (model) {
				case Melsano.TelreTo.Api.PadesSignature.AutoPositioningVerticalDirections.TopDown:
					return Melsano.Pki.Pades.AutoPositioningVerticalDirections.TopDown;

				case Melsano.TelreTo.Api.PadesSignature.AutoPositioningVerticalDirections.BottomUp:
					return Melsano.Pki.Pades.AutoPositioningVerticalDirections.BottomUp;
			}
			// to prevent compiler from warning this method can end without returning
			return Melsano.Pki.Pades.AutoPositioningVerticalDirections.TopDown;
		}

		/// <summary>
		/// A missing horizontal direction means LeftToRight.
		/// </summary>
		private Pki.Pades.AutoPositioningHorizontalDirections toPki(Melsano.TelreTo.Api.PadesSignature.AutoPositioningHorizontalDirections? model) {
			if (model == null) {
				return Melsano.Pki.Pades.AutoPositioningHorizontalDirections.LeftToRight;
			}
			switch (model) {
				case Melsano.TelreTo.Api.PadesSignature.AutoPositioningHorizontalDirections.RightToLeft:
					return Melsano.Pki.Pades.AutoPositioningHorizontalDirections.RightToLeft;

				case Melsano.TelreTo.Api.PadesSignature.AutoPositioningHorizontalDirections.LeftToRight:
					return Melsano.Pki.Pades.AutoPositioningHorizontalDirections.LeftToRight;
			}
			// to prevent compiler from warning this method can end without returning
			return Melsano.Pki.Pades.AutoPositioningHorizontalDirections.LeftToRight;
		}

		/// <summary>
		/// A null alignment becomes Center. Any other value is mapped by member name, the same way
		/// ConvertEnum does.
		/// </summary>
		private Melsano.Pki.Pades.PadesHorizontalAlign toPki(Melsano.TelreTo.Api.PadesSignature.PadesHorizontalAlign? model) {
			if (model == null) {
				return Melsano.Pki.Pades.PadesHorizontalAlign.Center;
			}
			return (Melsano.Pki.Pades.PadesHorizontalAlign)Enum.Parse(typeof(Melsano.Pki.Pades.PadesHorizontalAlign), model.ToString());
		}

		/// <summary>
		/// A null alignment becomes Center here, while mark text elements default their vertical
		/// alignment to Top.
		/// </summary>
		private Melsano.Pki.Pades.PadesVerticalAlign toPki(Melsano.TelreTo.Api.PadesSignature.PadesVerticalAlign? model) {
			if (model == null) {
				return Melsano.Pki.Pades.PadesVerticalAlign.Center;
			}
			return (Melsano.Pki.Pades.PadesVerticalAlign)Enum.Parse(typeof(Melsano.Pki.Pades.PadesVerticalAlign), model.ToString());
		}

		/// <summary>
		/// Inline content takes precedence over a URL. A URL's bytes are cached with an absolute
		/// expiration, so later calls with the same URL reuse them until it passes. A null or empty
		/// URL counts as missing.
		/// </summary>
		private async Task<byte[]> resolveResourceAsync(ResourceContentOrReference resource) {
			if (resource.Content != null) {
				return resource.Content;
			} else if (!string.IsNullOrEmpty(resource.Url)) {
				return await memoryCache.GetOrCreateAsync(resource.Url, async (entry) => {
					entry.SetAbsoluteExpiration(appConfig.Value.RemoteResourceCacheDuration);
					return await fileResolver.GetAsync(new FileReferenceModel { Url = resource.Url });
				});
			}
			throw new Exception("The resource must contain either a content or a url");
		}

		#region Helper methods

		/// <summary>
		/// Mapped by member name, so both enums must define the same names.
		/// </summary>
		private Melsano.Pki.Pades.PadesMeasurementUnits toPki(Melsano.TelreTo.Api.PadesSignature.PadesMeasurementUnits model) {
			return (Melsano.Pki.Pades.PadesMeasurementUnits)Enum.Parse(typeof(Melsano.Pki.Pades.PadesMeasurementUnits), model.ToString());
		}
		#endregion
		/// <summary>
		/// Raw bytes are preferred. The hex string is decoded only when Value is null.
		/// </summary>
		public DigestAlgorithmAndValue ToPki(DigestAlgorithmAndValueModel m)
		{
			byte[] value = m.Value ?? PkiUtil.DecodeHexString(m.HexValue);

			return new DigestAlgorithmAndValue(this.ToPki(m.Algorithm), value);
		}
		/// <summary>
		/// Only MD5, SHA1, SHA256, SHA384 and SHA512 are accepted; any other value throws
		/// NotSupportedException.
		/// </summary>
		public DigestAlgorithm ToPki(DigestAlgorithms algorithm)
		{
			if (algorithm == DigestAlgorithms.MD5)
			{
				return DigestAlgorithm.MD5;
			}
			else if (algorithm == DigestAlgorithms.SHA1)
			{
				return DigestAlgorithm.SHA1;
			}
			else if (algorithm == DigestAlgorithms.SHA256)
			{
				return DigestAlgorithm.SHA256;
			}
			else if (algorithm == DigestAlgorithms.SHA384)
			{
				return DigestAlgorithm.SHA384;
			}
			else if (algorithm == DigestAlgorithms.SHA512)
			{
				return DigestAlgorithm.SHA512;
			}
			else
			{
				throw new NotSupportedException("Digest algorithm not supported: " + algorithm);
			}
		}

		/// <summary>
		/// Reverse of the auto-positioning conversion. Enums map by name, and page optimization is
		/// copied only when present, so a null stays null in the model.
		/// </summary>
		public PadesVisualPositioningModel ToModel(PadesVisualAutoPositioning padesVisualAutoPositioning)
		{
			var result = new PadesVisualPositioningModel
			{
				PageNumber = padesVisualAutoPositioning.PageNumber,
				MeasurementUnits = ConvertEnum<Melsano.TelreTo.Api.PadesSignature.PadesMeasurementUnits>(padesVisualAutoPositioning.MeasurementUnits),
				Auto = new PadesVisualAutoPositioningModel
				{
					Container = this.ToModel(padesVisualAutoPositioning.Container),
					SignatureRectangleSize = ToModel(padesVisualAutoPositioning.SignatureRectangleSize),
					RowSpacing = padesVisualAutoPositioning.RowSpacing,
					HorizontalDirection = ConvertEnum<Melsano.TelreTo.Api.PadesSignature.AutoPositioningHorizontalDirections>(padesVisualAutoPositioning.HorizontalDirection),
					VerticalDirection = ConvertEnum<Melsano.TelreTo.Api.PadesSignature.AutoPositioningVerticalDirections>(padesVisualAutoPositioning.VerticalDirection),
				},
			};

			if (padesVisualAutoPositioning.PageOptimization != null)
			{
				result.PageOptimization = ToModel(padesVisualAutoPositioning.PageOptimization);
			}
			return result;
		}

		public PadesVisualRectangleModel ToModel(PadesVisualRectangle padesVisualRectangle)
		{
			return new PadesVisualRectangleModel
			{
				Bottom = padesVisualRectangle.Bottom,
				Height = padesVisualRectangle.Height,
				Left = padesVisualRectangle.Left,
				Right = padesVisualRectangle.Right,
				Top = padesVisualRectangle.Top,
				Width = padesVisualRectangle.Width
			};
		}

		public PadesSizeModel ToModel(PadesSize padesSize)
		{
			return new PadesSizeModel
			{
				Width = padesSize.Width,
				Height = padesSize.Height,
			};
		}

		/// <summary>
		/// Orientation is always copied. Paper size and custom size are set only when the source
		/// has them, so absent values stay unset in the model.
		/// </summary>
		public PadesPageOptimizationModel ToModel(PadesPageOptimization padesPageOptimization)
		{
			var result = new PadesPageOptimizationModel
			{
				PageOrientation = ConvertEnum<Melsano.TelreTo.Api.PadesSignature.PageOrientations>(padesPageOptimization.PageOrientation),
			};
			if (padesPageOptimization.PaperSize != null)
			{
				result.PaperSize = ConvertEnum<Melsano.TelreTo.Api.PadesSignature.PaperSizes>(padesPageOptimization.PaperSize);
			}
			if (padesPageOptimization.CustomPaperSize != null)
			{
				result.CustomPaperSize = ToModel(padesPageOptimization.CustomPaperSize);
			}
			return result;
		}

		/// <summary>
		/// Alpha is a percentage scaled to 0–255 and truncated: 50 gives 127.5, then 127. A missing
		/// alpha is treated as 100. Validation runs first, so the channels reach Color.FromArgb
		/// already within their ranges.
		/// </summary>
		public Color? ToPki(ColorModel model)
		{
			if (model == null)
			{
				return null;
			}
			validateColor(model);
			return Color.FromArgb((int)((model.Alpha ?? 100) * 2.55), model.Red, model.Green, model.Blue);
		}

		/// <summary>
		/// Alpha, when present, must be 0–100 and each RGB channel 0–255. Channels are checked in
		/// the order red, green, blue, and the first one out of range is the one reported.
		/// </summary>
		private void validateColor(ColorModel model)
		{
			if (model.Alpha != null)
			{
				if (model.Alpha < 0 || model.Alpha > 100)
				{
					var wellKownError = ErrorCodesV2.ColorAlphaInvalid;
					throw new ApiException(wellKownError, $"The color's Alpha must be between 0 and 100, but was {model.Alpha}.");
				}
			}
			if (model.Red < 0 || model.Red > 255)
			{
				throw new ApiException(ErrorCodesV2.ColorRgbInvalid, $"The color's Red must be between 0 and 255, but was {model.Red}.");
			}
			if (model.Green < 0 || model.Green > 255)
			{
				throw new ApiException(ErrorCodesV2.ColorRgbInvalid, $"The color's Green must be between 0 and 255, but was {model.Green}.");
			}
			if (model.Blue < 0 || model.Blue > 255)
			{
				throw new ApiException(ErrorCodesV2.ColorRgbInvalid, $"The color's Blue must be between 0 and 255, but was {model.Blue}.");
			}
		}

		/// <summary>
		/// Marks are validated and converted one at a time, in order. A failure on any mark aborts
		/// the whole list, and nothing is returned.
		/// </summary>
		public async Task<List<PdfMark>> ToPkiAsync(List<PdfMarkModel> marks, IPdfCoordinatesSystem coordinatesSystem, PKCertificate signerCertificate = null)
		{
			var entities = new List<PdfMark>();

			foreach (var mark in marks)
			{
				validateMarkFontSize(mark);
				entities.Add(await this.ToPkiAsync(mark, coordinatesSystem, signerCertificate));
			}

			return entities;
		}

		/// <summary>
		/// Only text sections are checked. Elements with a null or empty section list are skipped,
		/// and any section with a font size of zero or less is rejected.
		/// </summary>
		private void validateMarkFontSize(PdfMarkModel markModel)
		{
			var sections = markModel.Elements.Where(element => element.TextSections?.Count > 0)
				.SelectMany(element => element.TextSections);

			var hasSmallerFontSize = sections.Any(textSection => 
				textSection.FontSize <= 0);

			if (hasSmallerFontSize)
			{
				throw new ApiException(ErrorCodesV2.MarkFontSizeOutOfRange, "Marks elements must have font size greater than 0.");
			}
		}

		/// <summary>
		/// Elements of one mark are converted concurrently, and Task.WhenAll keeps their order.
		/// Defaults are a transparent background, a black border, centimeters, page option zero and
		/// page option number zero. Page optimization comes from the coordinate system when it has
		/// one.
		/// </summary>
		public async Task<PdfMark> ToPkiAsync(PdfMarkModel model, IPdfCoordinatesSystem coordinatesSystem, PKCertificate signerCertificate = null)
		{
			return new PdfMark
			{
				Container = ToPki(model.Container),
				Elements = (await Task.WhenAll(model.Elements.Select(e => toPkiAsync(e, signerCertificate)))).ToList(),
				BorderWidth = model.BorderWidth,
				BackgroundColor = ToPki(model.BackgroundColor) ?? Color.Transparent,
				BorderColor = ToPki(model.BorderColor) ?? Color.Black,
				MeasurementUnits = toPki(coordinatesSystem.MeasurementUnits ?? Melsano.TelreTo.Api.PadesSignature.PadesMeasurementUnits.Centimeters),
				PageOption = ConvertEnum<Melsano.Pki.Pdf.PdfMarkPageOptions>(model.PageOption ?? 0),
				PageOptionNumber = model.PageOptionNumber ?? 0,
				PageOptimization = coordinatesSystem.PageOptimization != null ? toPki(coordinatesSystem.PageOptimization) : null
			};
		}

		/// <summary>
		/// Picks the converter by element type. An unlisted type throws an ApiException naming that
		/// type.
		/// </summary>
		private async Task<PdfMarkElement> toPkiAsync(PdfMarkElementModel model, PKCertificate signerCertificate)
		{
			switch (model.ElementType)
			{
				case Melsano.TelreTo.Api.PadesSignature.PdfMarkElementType.Text:
					return pdfTextFromModel(model, signerCertificate);
				case Melsano.TelreTo.Api.PadesSignature.PdfMarkElementType.Image:
					return await pdfImageFromModelAsync(model);
				case Melsano.TelreTo.Api.PadesSignature.PdfMarkElementType.QRCode:
					return pdfImageFromQRCodeModel(model);
				default:
					throw new ApiException(ErrorCodesV2.UnkownPdfMarkElementType, "Unknown pdf mark element type " + model.ElementType.ToString());
			}
		}

		/// <summary>
		/// At least one section is required. Each section defaults to black, has its style mapped
		/// by name, and gets tag replacement only when a certificate is given. Opacity defaults to
		/// 100.
		/// </summary>
		private PdfMarkText pdfTextFromModel(PdfMarkElementModel model, PKCertificate signerCertificate)
		{
			if (model.TextSections == null || !model.TextSections.Any())
			{
				throw new ApiException(ErrorCodesV2.InvalidPdfMark, "A PDF mark of type text must have at least one text section");
			}
			var pdfMarkText = new PdfMarkText
			{
				RelativeContainer = ToPki(model.RelativeContainer),
				Rotation = rotationFromInt(model.Rotation),
				Align = ConvertEnum<Melsano.Pki.Pades.PadesHorizontalAlign>(model.Align.GetValueOrDefault(Melsano.TelreTo.Api.PadesSignature.PadesHorizontalAlign.Left)),
				VerticalAlign = ConvertEnum<Melsano.Pki.Pades.PadesVerticalAlign>(model.VerticalAlign.GetValueOrDefault(Melsano.TelreTo.Api.PadesSignature.PadesVerticalAlign.Top)),
				Opacity = model.Opacity ?? 100,
			};
			pdfMarkText.AddSections(model.TextSections.ConvertAll(t => new PdfTextSection
			{
				Color = ToPki(t.Color) ?? Color.Black,
				FontSize = t.FontSize,
				Style = ConvertEnum<Melsano.Pki.Pdf.PdfTextStyle>(t.Style),
				Text = signerCertificate == null ? t.Text :  replaceTextTags(t.Text, signerCertificate)
			}));
			return pdfMarkText;
		}

		/// <summary>
		/// Opacity is taken from the image first, then from the element, then 100.
		/// </summary>
		private async Task<PdfMarkImage> pdfImageFromModelAsync(PdfMarkElementModel model)
		{
			if (model.Image == null)
			{
				throw new ApiException(ErrorCodesV2.InvalidPdfMark, "A PDF mark of type image must have the Image field filled");
			}
			if (model.Image.Resource == null)
			{
				throw new ApiException(ErrorCodesV2.InvalidPdfMark, "A PDF mark of type image must have the Image.Resource field filled");
			}
			return new PdfMarkImage
			{
				RelativeContainer = ToPki(model.RelativeContainer),
				Rotation = rotationFromInt(model.Rotation),
				ImageContent = await resolveResourceAsync(model.Image.Resource),
				Opacity = model.Image.Opacity ?? model.Opacity ?? 100,
			};
		}

		/// <summary>
		/// The QR code is generated at error-correction level M. Quiet zones are drawn only when
		/// QRCodeDrawQuietZones is true.
		/// </summary>
		private PdfMarkImage pdfImageFromQRCodeModel(PdfMarkElementModel model)
		{
			if (string.IsNullOrEmpty(model.QRCodeData))
			{
				throw new ApiException(ErrorCodesV2.InvalidPdfMark, "A PDF mark of type QRCode must have the QRCodeData field filled");
			}
			var qrCode = Util.GenerateQRCode(model.QRCodeData, QRCodeGenerator.ECCLevel.M, model.QRCodeDrawQuietZones ?? false);
			return new PdfMarkImage
			{
				RelativeContainer = ToPki(model.RelativeContainer),
				Rotation = rotationFromInt(model.Rotation),
				ImageContent = qrCode,
				Opacity = model.Opacity ?? 100,
			};
		}

		/// <summary>
		/// Brings any integer into 0–359 and then requires a multiple of 90. For example, -90
		/// becomes 270, 450 becomes 90, and 45 throws. The cast uses the degree count as the enum's
		/// numeric value.
		/// </summary>
		private PdfMarkRotation rotationFromInt(int rotation) {
			rotation %= 360;
			if (rotation < 0) {
				rotation += 360;
			}
			if ((rotation % 90) != 0) {
				throw new ArgumentException("Only rotations multiples of 90 degrees (0, 90, 180, 270) are allowed");
			}

			return (PdfMarkRotation)rotation;
		}
	}
}
