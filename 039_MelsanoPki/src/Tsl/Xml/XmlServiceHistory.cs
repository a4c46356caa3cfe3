/*
 * Exposes one service-history entry of a trust service list as a ServiceHistory, reading each
 * field from the XML node it wraps. The constructor parses only the localized names from NameList.
 * Type, status, starting date, certificate, key identifier and subject name are each parsed on
 * first read and then cached. Every XPath query uses the namespace manager of the owning document.
 * A missing type, status, date or certificate throws, while a missing key identifier or subject
 * name yields null.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Melsano.Pki.Xml;

using BC = Org.BouncyCastle;

namespace Melsano.Pki.Tsl.Xml
{
	internal class XmlServiceHistory : ServiceHistory
	{
		/// <summary>
		/// The ServiceHistoryInstance element; every lazy getter queries relative to it.
		/// </summary>
		private XmlNode xmlServiceHistoryInstance;
		private XmlNamespaceManager nsmgr;

		public XmlServiceHistory(XmlNode xmlServiceHistoryInstance) {
			this.xmlServiceHistoryInstance = xmlServiceHistoryInstance;
			this.nsmgr = TslNsManager.GetManager(xmlServiceHistoryInstance.OwnerDocument);

			this.Name = new List<MlName>();
			// Names are read here rather than lazily, so a malformed name makes the constructor
			// throw; XmlTspService relies on that to drop the entry.
			foreach (XmlNode ServiceName in XmlUtil.GetChilds(xmlServiceHistoryInstance.SelectSingleNode("NameList", nsmgr), "Name")) {
				Name.Add(new MlName(ServiceName));
			}
		}

		private List<MlName> name;
		public override List<MlName> Name {
			get { return name; }
			protected set { name = value; }
		}
		private LazyLoadedValue<ServiceType> type;
		public override ServiceType Type {
			get {
				// The first read calls getType and stores the result, and later reads return the
				// stored value. The setter discards assigned values, so the XML is the only
				// source.
				if (!type.IsLoaded) {
					type.Value = getType();
				}
				return type.Value;
			}
			protected set { }
		}
		private LazyLoadedValue<ServiceStatus> status;
		public override ServiceStatus Status {
			get {
				if (!status.IsLoaded) {
					status.Value = getStatus();
				}
				return status.Value;
			}
			protected set { }
		}
		private LazyLoadedValue<DateTimeOffset> statusStartingDate;
		public override DateTimeOffset StatusStartingDate {
			get {
				if (!statusStartingDate.IsLoaded) {
					statusStartingDate.Value = getStatusDate();
				}
				return statusStartingDate.Value;
			}
			protected set { }
		}

		private LazyLoadedValue<PKCertificate> certificate;
		public override PKCertificate Certificate {
			get {
				if (!certificate.IsLoaded) {
					certificate.Value = getCertificate();
				}
				return certificate.Value;
			}
			protected set { }
		}
		private LazyLoadedValue<byte[]> subjectKeyIdentifier;
		public override byte[] SubjectKeyIdentifier {
			get {
				if (!subjectKeyIdentifier.IsLoaded) {
					subjectKeyIdentifier.Value = getSubjectKeyId();
				}
				return subjectKeyIdentifier.Value;
			}
			protected set { }
		}
		private LazyLoadedValue<Name> subjectName;
		public override Name SubjectName {
			get {
				if (!subjectName.IsLoaded) {
					subjectName.Value = getSubjectName();
				}
				return subjectName.Value;
			}
			protected set { }
		}

		/// <summary>
		/// Unlike the service-level getter, a history entry without an X509Certificate is an error
		/// rather than null.
		/// </summary>
		private PKCertificate getCertificate() {

			XmlNode UriCert = xmlServiceHistoryInstance.SelectSingleNode("ServiceDigitalIdentity/DigitalId/X509Certificate", nsmgr);
			if (UriCert == null) {
				throw new Exception("Instance without Service Certificate");
			}
			return PKCertificate.Decode(XmlUtil.FromBase64(UriCert.InnerText));
		}

		private byte[] getSubjectKeyId() {

			XmlNode SubjectKeyId = xmlServiceHistoryInstance.SelectSingleNode("ServiceDigitalIdentity/DigitalId/X509SKI", nsmgr);
			if (SubjectKeyId != null) {
				// Subject Key Identifier data is decoded in Base64.
				return XmlUtil.FromBase64(SubjectKeyId.InnerText);
			}
			return null;
		}

		private Name getSubjectName()
		{
			XmlNode xmlSubjectName = xmlServiceHistoryInstance.SelectSingleNode("ServiceDigitalIdentity/DigitalId/X509SubjectName", nsmgr);
			if (xmlSubjectName == null) {
				return null;
			}

			// The subject name text is parsed by BouncyCastle as a distinguished-name string, then
			// wrapped in the library's Name type.
			var x509Name = new BC.Asn1.X509.X509Name(xmlSubjectName.InnerText);
			return Melsano.Pki.Name.GetInstance(x509Name);
		}

		private ServiceStatus getStatus() {
			XmlNode Status = xmlServiceHistoryInstance.SelectSingleNode("ServiceStatus", nsmgr);
			// The status URI must be an exact key in the mapper; an unmapped URI is treated the
			// same as a missing element.
			if (Status == null || !TslUriMappers.ServiceStatusMapper.ContainsKey(Status.InnerText)) {
				throw new Exception("Missing (or invalid) service status");
			}
			return TslUriMappers.ServiceStatusMapper[Status.InnerText];
		}

		private DateTimeOffset getStatusDate() {
			XmlNode StartingDate = xmlServiceHistoryInstance.SelectSingleNode("ServiceStatusStartingDate", nsmgr);
			if (StartingDate == null) {
				throw new Exception("Missing service status date");
			}
			// DateTimeOffset.Parse throws on unparseable text, so the failure surfaces on the
			// first read of StatusStartingDate.
			return DateTimeOffset.Parse(StartingDate.InnerText);
		}

		private ServiceType getType() {
			XmlNode Type = xmlServiceHistoryInstance.SelectSingleNode("ServiceTypeIdentifier", nsmgr);
			if (Type == null || !TslUriMappers.ServiceTypesMapper.ContainsKey(Type.InnerText)) {
				throw new Exception("Missing (or invalid) service type");
			}
			return TslUriMappers.ServiceTypesMapper[Type.InnerText];
		}
	}
}
