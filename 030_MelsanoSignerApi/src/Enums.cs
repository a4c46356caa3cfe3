/*
 * Declares enums used across the API: UF codes, webhook events and authentication kinds, XAdES
 * signature options and user report filters; most members carry a Code attribute with a short
 * string.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;
namespace Melsano.Signer.Api
{
	/// <summary>
	/// Codes match the member names, and values run from 1 to 27, so default(UF), which is 0, names
	/// no member.
	/// </summary>
	public enum UF
	{
		[Code("AC")]AC=1,
		[Code("AL")]AL=2,
		[Code("AP")]AP=3,
		[Code("AM")]AM=4,
		[Code("BA")]BA=5,
		[Code("CE")]CE=6,
		[Code("DF")]DF=7,
		[Code("ES")]ES=8,
		[Code("GO")]GO=9,
		[Code("MA")]MA=10,
		[Code("MT")]MT=11,
		[Code("MS")]MS=12,
		[Code("MG")]MG=13,
		[Code("PA")]PA=14,
		[Code("PB")]PB=15,
		[Code("PR")]PR=16,
		[Code("PE")]PE=17,
		[Code("PI")]PI=18,
		[Code("RJ")]RJ=19,
		[Code("RN")]RN=20,
		[Code("RS")]RS=21,
		[Code("RO")]RO=22,
		[Code("RR")]RR=23,
		[Code("SC")]SC=24,
		[Code("SP")]SP=25,
		[Code("SE")]SE=26,
		[Code("TO")]TO=27
	}

	public enum WebhookTypes
	{
		DocumentConcluded=1,
		InvoiceClosed=2, 

        #region v2
        DocumentRefused =3, 
        DocumentApproved=4, 
        DocumentSigned=5,
        DocumentCanceled=6,
        DocumentExpired=7,
        DocumentsCreated=8,
        DocumentDeleted=9
        #endregion
	}

    /// <summary>
    /// With no explicit values, NoAuth is 0 and so is the default.
    /// </summary>
    public enum WebhookAuthenticationTypes
    {
        [Code("NOA")]
        NoAuth,
        [Code("BAS")]
        Basic,
        [Code("BEA")]
        Bearer,
        [Code("XAK")]
        ApiKey
    }
		
	/// <summary>
	/// Numbering starts at 1, so XmlElement is 2, FullXmlAdRc is 3 and 0 names no member; the two
	/// Xades enums below follow the same pattern.
	/// </summary>
	public enum XadesSignatureTypes
	{
		[Code("FULL")]
		FullXml = 1,
		[Code("ELEM")]
		XmlElement,
		[Code("F_RC")]
		FullXmlAdRc
	}

	public enum XadesInsertionOptions
	{
		[Code("APP_CHLD")]
		AppendChild = 1,
		[Code("PRE_CHLD")]
		PrependChild,
		[Code("APP_SIBL")]
		AppendSibling,
		[Code("PRE_SIBL")]
		PrependSibling
	}

	public enum XadesElementIdentifierTypes
	{
		[Code("ID")]
		Id = 1,
		[Code("XPATH")]
		XPath
	}

	public enum UsersReportTypes
	{
		All = 0,
		Admin,
		Organizations
	}
}
