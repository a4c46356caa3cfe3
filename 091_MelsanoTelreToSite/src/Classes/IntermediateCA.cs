/*
 * Entity that keeps an intermediate CA certificate uploaded for a user, as its encoded bytes plus
 * its SHA-1 thumbprint. Rows are built through the Create factories, which assign a new GUID key
 * and copy both values from a PKCertificate.
 */
using Melsano.CommonEntityFramework;
using Melsano.Pki;
using Melsano.TelreTo.Api.StoredFile;
using Melsano.TelreTo.Api;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;
using Newtonsoft.Json;
using System.Data.Entity;
using Microsoft.AspNet.Identity;
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Site.Classes.DbSerialization;
using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site.Classes
{
	public class IntermediateCA
	{
		internal const string ClassId = "w38KxkUPs9KsT4H28vJEkDNb5OA6/ZMU0/RlFiXpNz3VBojvkKNodDtQJaQN5PFGUm1tij52J1KIX0zsJm5NUqQE08XEHWGXFXu/4chMvsuK25h3xfe71ezFZtbx+L3kueRwz1wFee20feQv9ACZv8xi/UzfCzD8O4czQNP2r7bA78eMhMf6O80esvLZU5XPe7saixTR33Cocki+vbPeKWJYjN9RzE+Y0H/5r8oIqxXcXYdnxuNtmvdkcGQZzrxxOVhIdgT/t8p/b8vNbZMhjN48mpSDteAvzIa50SJ9ebc5nNwiNf6ME9f1/YtdKlyMeJC0srX+AVF8k3yuuNLYSlDO2BSZL9YRP2ne6ngVEkLUM+A5o75bKK6K48OSprOFVFbNzV2viRvJupYdBcxmdmgFzugThyg25WwH8YFLepJgTiZ/RkyRkCWlFxA0XIa2CBuBv3LOqOkdrrhMAW8lJTFQKDIiOKTx4EBUu81nYR/Ohm0TGU2BiWt7d/ZoPutNOcf3cJA09ieynPGQl7wizwkDFwyI8qDtP4TlSSoxw85UCIiR5YgRpXa0P9ueMy4YlyG2QwqkFmOYNlf5gazKyDSqMxbEqK3e7PVxOG4VHTuwHulMWlC901L0VMEYFaGT6nR/PsOwI5hTmWi6z0OEfV+QCkCgFiRRQLO1lekE0B1TGq+esbZSO7EJiBWnO4OnXr/zM6r4Ha148vPHrOv0uatONLimBhNi/GKvXD8BRFI4zcqrRkD/A4noUnCqu5kEQ8U08h/yYAYomv3dr3q+IuyPx5a5d/WVmVSqd3si8D0cl0ETMPg+y7vrUrsBkUt0Gj/ozhQ9yX7D2WJr0bDiKhMYJU0bGIVQLIr66Z1VjomZwaFLVQR2XblFURppu1mSe/QveayESSZ7RTHR6IfAiaOn1X+ubKdB9YJE0h/nAuWhsY6pTID6THPUT7oVQfYyEuu9YEEt7jb54ZncihhxL0stbmAw2RWzHYFpr5IosAmJiM1F4ee3CbgHP9kJVwcMJo7K2HTGYk7coX/eSeEBzC7kKxEqGvUI+CikxD8yqat9mv36DOnIcvzt67Ehltx9pVvupXSmsSkbim71wCRCmGx47I+4i9nPjTtT/DVmpV9+I+P1+clM1bBUQh0PiCU4aAxoCFHmWifnTKRDYpsyOAJyhGtKVef/HuC3PrBNR044FR9A1phWboy3gR5UdJ8AtLFMYna+NVswIxxfBouVQFKHD5yDBJ0gXgHnnytmZcwncMIQq7y/yyN90R1xlDlVWmlzQadopxfR6NQ2R8mJgMyIpNTINeuKE8utdN1DNsQXCxl84PAe61Prrc0Q/IwsGIg+OKT+8bL2X7tMDbsHnWcUq8Ft/2suUS2PK1BlBPKHZgJkFmocEH4dmmctHRa/RgZBvh9fmca+DxfuKecZhC0YgvrF5ZtuvSFlmuW0g/zQkjK4bIW418pVoZRiDnbNoCWV9vSsWGOSRyt8adCJHOe22iAeHrirqWGjM94yVLhQeDV2vAVRQ1WR4F+SKOiFRlooCOcYXU/3kh8AAcif94rcRd0=";
		public Guid Id { get; set; }

		/// <summary>
		/// First column of the unique index IX_CertificateThumbprint over UserId and thumbprint.
		/// One user can store a given certificate only once, while different users may each store
		/// it.
		/// </summary>
		[Index("IX_CertificateThumbprint", 0, IsUnique = true, IsClustered = false)]
		public string UserId { get; set; }

		public virtual ApplicationUser User { get; set; }

		/// <summary>
		/// Exactly 20 bytes, the length of a SHA-1 digest, which matches the ThumbprintSHA1 value
		/// that Create copies in.
		/// </summary>
		[Required]
		[MinLength(20)]
		[MaxLength(20)]
		[Index("IX_CertificateThumbprint", 1, IsUnique = true, IsClustered = false)]
		public byte[] CertificateThumbprint { get; set; }

		[Required]
		public byte[] CertificateContent { get; set; }

		/// <summary>
		/// Sets only the key. User and certificate fields stay unset, and the required ones must be
		/// filled before saving.
		/// </summary>
		public static IntermediateCA Create()
		{
			return new IntermediateCA() { Id = Guid.NewGuid() };
		}

		/// <summary>
		/// Fills the entity from a parsed certificate; nothing is added to a context here.
		/// </summary>
		public static IntermediateCA Create(string userId, PKCertificate cert)
		{
			var ic = Create();
			ic.UserId = userId;
			ic.CertificateContent = cert.EncodedValue;
			ic.CertificateThumbprint = cert.ThumbprintSHA1;
			return ic;
		}
	}
}
