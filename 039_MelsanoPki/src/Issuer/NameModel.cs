using System.Collections.Generic;

namespace Melsano.Pki.Issuer
{
	/// <summary>
	/// This class represents an X.500 Distinguished Name.
	/// </summary>
	public class NameModel
	{
		/// <summary>
		/// Each field is an independent attribute; null means unset.
		/// </summary>
		private string commonName;
		private string surname;
		private string serialNumber;
		private string country;
		private string locality;
		private string stateName;
		private string streetAddress;
		private string organization;
		/// <summary>
		/// The only multi-valued attribute, since a name may carry several organizational units;
		/// null and empty are both possible.
		/// </summary>
		private ICollection<string> organizationalUnit;
		private string organizationIdentifier;
		private string title;
		private string businessCategory;
		private string postalCode;
		private string telephoneNumber;
		private string givenName;
		private string initials;
		private string generationQualifier;
		private string dnQualifier;
		private string pseudonym;
		/// <summary>
		/// This is the email attribute of the name itself, separate from any Rfc822Name in the
		/// Subject Alternative Name.
		/// </summary>
		private string emailAddress;
		private string unstructuredAddress;
		private string userId;
		private string domainComponent;
		private string description;

		/// <summary>
		/// Rdn Common Name (OID: 2.5.4.3).
		/// </summary>
		public string CommonName
		{
			get { return commonName; }
			set { commonName = value; }
		}

		/// <summary>
		/// Rdn Surname (OID: 2.5.4.4).
		/// </summary>
		public string Surname
		{
			get { return surname; }
			set { surname = value; }
		}

		/// <summary>
		/// Rdn Serial Number (OID: 2.5.4.5).
		/// </summary>
		public string SerialNumber
		{
			get { return serialNumber; }
			set { serialNumber = value; }
		}

		/// <summary>
		/// Rdn Country (OID: 2.5.4.6).
		/// </summary>
		public string Country
		{
			get { return country; }
			set { country = value; }
		}

		/// <summary>
		/// Rdn Locality (OID: 2.5.4.7).
		/// </summary>
		public string Locality
		{
			get { return locality; }
			set { locality = value; }
		}

		/// <summary>
		/// Rdn State Name (OID: 2.5.4.8).
		/// </summary>
		public string StateName
		{
			get { return stateName; }
			set { stateName = value; }
		}

		/// <summary>
		/// Rdn Street Address (OID: 2.5.4.9).
		/// </summary>
		public string StreetAddress
		{
			get { return streetAddress; }
			set { streetAddress = value; }
		}

		/// <summary>
		/// Rdn Organization (OID: 2.5.4.10).
		/// </summary>
		public string Organization
		{
			get { return organization; }
			set { organization = value; }
		}

		/// <summary>
		/// Rdn Organizational Unit (OID: 2.5.4.11).
		/// </summary>
		public ICollection<string> OrganizationalUnit
		{
			get { return organizationalUnit; }
			set { organizationalUnit = value; }
		}

		/// <summary>
		/// Rdn Organization Identifier (OID: 2.5.4.97).
		/// </summary>
		public string OrganizationIdentifier
		{
			get { return organizationIdentifier; }
			set { organizationIdentifier = value; }
		}

		/// <summary>
		/// Rdn Title (OID: 2.5.4.12).
		/// </summary>
		public string Title
		{
			get { return title; }
			set { title = value; }
		}

		/// <summary>
		/// Rdn Business Category (OID: 2.5.4.15).
		/// </summary>
		public string BusinessCategory
		{
			get { return businessCategory; }
			set { businessCategory = value; }
		}

		/// <summary>
		/// Rdn Postal Code (OID: 2.5.4.17).
		/// </summary>
		public string PostalCode
		{
			get { return postalCode; }
			set { postalCode = value; }
		}

		/// <summary>
		/// Rdn Telephone Number (OID: 2.5.4.20).
		/// </summary>
		public string TelephoneNumber
		{
			get { return telephoneNumber; }
			set { telephoneNumber = value; }
		}

		/// <summary>
		/// Rdn Given Name (OID: 2.5.4.42).
		/// </summary>
		public string GivenName
		{
			get { return givenName; }
			set { givenName = value; }
		}

		/// <summary>
		/// Rdn Initials (OID: 2.5.4.43).
		/// </summary>
		public string Initials
		{
			get { return initials; }
			set { initials = value; }
		}

		/// <summary>
		/// Rdn Generation Qualifier (OID: 2.5.4.44).
		/// </summary>
		public string GenerationQualifier
		{
			get { return generationQualifier; }
			set { generationQualifier = value; }
		}

		/// <summary>
		/// Rdn DNQualifier (OID: 2.5.4.46).
		/// </summary>
		public string DNQualifier
		{
			get { return dnQualifier; }
			set { dnQualifier = value; }
		}

		/// <summary>
		/// Rdn Pseudonym (OID: 2.5.4.65).
		/// </summary>
		public string Pseudonym
		{
			get { return pseudonym; }
			set { pseudonym = value; }
		}

		/// <summary>
		/// Rdn Email Address (OID: 1.2.840.113549.1.9.1).
		/// </summary>
		public string EmailAddress
		{
			get { return emailAddress; }
			set { emailAddress = value; }
		}

		/// <summary>
		/// Rdn Unstructured Address (OID: 1.2.840.113549.1.9.8).
		/// </summary>
		public string UnstructuredAddress
		{
			get { return unstructuredAddress; }
			set { unstructuredAddress = value; }
		}

		/// <summary>
		/// Rdn User ID (OID: 0.9.2342.19200300.100.1.1).
		/// </summary>
		public string UserId
		{
			get { return userId; }
			set { userId = value; }
		}

		/// <summary>
		/// Rdn Domain Component (OID: 0.9.2342.19200300.100.1.25).
		/// </summary>
		public string DomainComponent
		{
			get { return domainComponent; }
			set { domainComponent = value; }
		}

		/// <summary>
		/// Rdn Description (OID: 2.5.4.13).
		/// </summary>
		public string Description
		{
			get { return description; }
			set { description = value; }
		}
	}
}
