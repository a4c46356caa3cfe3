/*
 * Converts between the PKI library's objects and the program's models, mostly by calling the
 * shared Extensions conversions. For PAdES visual representations, it copies the newer model into
 * the older one, converts that, and then applies the signing-time format, culture and time zone
 * from the options. For PDF marks, it applies the coordinate system's units and page optimization
 * before converting. An invalid culture or time zone becomes a CommandException with its own
 * return code.
 */
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using Melsano.PkiExpress.Commands;
using Melsano.PkiExpress.Models;
using Melsano.WebPki.CommonApi;
using System;
using System.Globalization;

namespace Melsano.PkiExpress {
	/// <summary>
	/// Conversions between the PKI library's objects and the output/input models, through the
	/// shared conversions of the Web PKI common API, adding the program's options (culture, time
	/// zone, coordinates system).
	/// </summary>
	internal static class ModelConversions {

		public static CertificateModel ToModel(PKCertificate certificate, bool canRemove = false) {
			return Extensions.ToModel(certificate, canRemove);
		}

		public static CadesSignerModel ToModel(CadesSignerInfo signer, ValidationResults validationResults) {
			return Extensions.ToModel(signer, validationResults);
		}

		public static PadesSignerModel ToModel(PadesSignerInfo signer, ValidationResults validationResults) {
			return Extensions.ToModel(signer, validationResults);
		}

		public static PadesVisualRepresentation2 ToEntity(PadesVisualRepresentationModel2 model, PKCertificate signerCertificate, CommonOptions options) {
			// Only the text, image and position are copied, so the shared conversion can be
			// reused. The signing-time format is added to the result afterwards.
			var entity = Extensions.ToEntity(new PadesVisualRepresentationModel {
				Text = model.Text,
				Image = model.Image,
				Position = model.Position,
			}, signerCertificate);
			// A representation without text skips all of the format, culture and time-zone
			// settings.
			if (entity.Text != null) {
				entity.Text.SigningTimeFormat = model.Text.SigningTimeFormat;
				if (!string.IsNullOrEmpty(options.Culture)) {
					try {
						entity.Text.SigningTimeFormatProvider = CultureInfo.GetCultureInfo(options.Culture);
					} catch (CultureNotFoundException ex) {
						throw new CommandException("Culture not found: " + options.Culture, ReturnCodes.CultureNotFound, ex);
					}
				}
				if (!string.IsNullOrEmpty(options.TimeZone)) {
					try {
						// The time zone id is looked up among the operating system's time zones.
						entity.Text.SigningTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(options.TimeZone);
					} catch (TimeZoneNotFoundException ex) {
						throw new CommandException("Time zone not found: " + options.TimeZone, ReturnCodes.TimeZoneNotFound, ex);
					}
				}
			}
			return entity;
		}

		/// <summary>
		/// The coordinates system's units and page optimization apply to every mark.
		/// </summary>
		public static PdfMark ToEntity(PdfMarkModel model, IPdfCoordinatesSystem coordinatesSystem, CommonOptions options) {
			// This changes the model passed in, and the coordinate system's units always take
			// priority over the model's own units.
			if (coordinatesSystem.MeasurementUnits != null) {
				model.MeasurementUnits = coordinatesSystem.MeasurementUnits.Value;
			}
			// The coordinate system's page optimization is used only when the model sets none.
			if (model.PageOptimization == null) {
				model.PageOptimization = coordinatesSystem.PageOptimization;
			}
			return Extensions.ToEntity(model, null);
		}
	}
}
