/*
 * Builds the final back-side fields by copying the consolidated OCR fields into a new object. When
 * back MRZ data exists and all its check digits are valid, the MRZ document number, date of birth
 * and expiration date replace the OCR values wherever the MRZ has them. A null input yields null.
 */
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using Melsano.TelreTo.Site.Classes.Bio;

namespace Melsano.TelreTo.Site.Services.Bio;

public static class IdentificationDocumentFieldsResolver
{
	public static IdentificationDocumentFields Resolve(
		IdentificationDocumentFields backConsolidatedFields,
		IdentificationDocumentMrzData backMrz
		)
	{
		// Minimally consolidates OCR fields and back MRZ to arrive at final set of backside fields.

		if (backConsolidatedFields == null)
		{
			return null;
		}

		// A new object leaves the caller's fields unchanged; country, type, names, Cpf, IdNumber2
		// and issue date always stay as OCR read them.
		var resolvedFields = new IdentificationDocumentFields
		{
			DocumentCountry = backConsolidatedFields.DocumentCountry,
			DocumentType = backConsolidatedFields.DocumentType,
			FullName = backConsolidatedFields.FullName,
			FirstName = backConsolidatedFields.FirstName,
			LastName = backConsolidatedFields.LastName,
			Cpf = backConsolidatedFields.Cpf,
			IdNumber = backConsolidatedFields.IdNumber,
			IdNumber2 = backConsolidatedFields.IdNumber2,
			DateOfBirth = backConsolidatedFields.DateOfBirth,
			DateOfIssue = backConsolidatedFields.DateOfIssue,
			DateOfExpiration = backConsolidatedFields.DateOfExpiration,
		};

		if (backMrz == null ||
			!backMrz.AllCheckDigitsValid)
		{
			return resolvedFields;
		}

		// An empty MRZ document number leaves the OCR IdNumber in place.
		if (!string.IsNullOrEmpty(backMrz.DocumentNumber))
		{
			resolvedFields.IdNumber = backMrz.DocumentNumber;
		}

		if (backMrz.DateOfBirth != null)
		{
			resolvedFields.DateOfBirth = backMrz.DateOfBirth;
		}

		if (backMrz.DateOfExpiration != null)
		{
			resolvedFields.DateOfExpiration = backMrz.DateOfExpiration;
		}

		return resolvedFields;
	}
}
