/*
 * Exposes one TSP service of a trust service list, reading its fields from the ServiceInformation
 * subtree of the wrapped node. Names are parsed in the constructor; every other field, including
 * the history list, is parsed on first access and cached. Compared with a history entry, a missing
 * certificate gives null and a missing or unmapped status gives Unknown. A missing type or
 * starting date still throws. The history list holds XmlServiceHistory objects sorted by their
 * starting dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Melsano.Pki.Xml;

using BC = Org.BouncyCastle;

namespace Melsano.Pki.Tsl.Xml
{
	internal class XmlTspService : TspService
	{
		private XmlNode xmlTspServiceInstance;
		private XmlNamespaceManager nsmgr;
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

		public XmlTspService(XmlNode xmlTspServiceInstance) {
			this.xmlTspServiceInstance = xmlTspServiceInstance;
			this.nsmgr = TslNsManager.GetManager(xmlTspServiceInstance.OwnerDocument);
			this.Name = new List<MlName>();
			// Names are parsed eagerly, so a malformed ServiceName makes the constructor throw,
			// and XmlTrustServiceProvider then leaves this service out.
			foreach (XmlNode serviceName in XmlUtil.GetChilds(xmlTspServiceInstance.SelectSingleNode("ServiceInformation/ServiceName", nsmgr), "Name")) {
				Name.Add(new MlName(serviceName));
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
		private LazyLoadedValue<List<ServiceHistory>> servicesHistory;
		public override List<ServiceHistory> ServicesHistory {
			get {
				if (!servicesHistory.IsLoaded) {
					servicesHistory.Value = getServicesHistory();
				}
				return servicesHistory.Value;
			}
			protected set { }
		}
		private PKCertificate getCertificate() {

			XmlNode UriCert = xmlTspServiceInstance.SelectSingleNode("ServiceInformation/ServiceDigitalIdentity/DigitalId/X509Certificate", nsmgr);
			if (UriCert == null) {
				// The message names the service by its first localized name; FirstOrDefault gives
				// null when the list is empty, and String.Format then inserts nothing.
				Logger.Trace(String.Format("No service certificate found for\nService '{0}'\nreturning null...", this.Name.FirstOrDefault()));
				// No X509 certificate, returns null.
				return null;
			}
			return PKCertificate.Decode(XmlUtil.FromBase64(UriCert.InnerText));
		}

		private byte[] getSubjectKeyId()
		{
			XmlNode xmlSubjectKeyId = xmlTspServiceInstance.SelectSingleNode("ServiceInformation/ServiceDigitalIdentity/DigitalId/X509SKI", nsmgr);
			if (xmlSubjectKeyId != null) {
				// Subject Key Identifier data is decoded in Base64.
				return XmlUtil.FromBase64(xmlSubjectKeyId.InnerText);
			}
			return null;
		}

		private Name getSubjectName()
		{
			XmlNode xmlSubjectName = xmlTspServiceInstance.SelectSingleNode("ServiceInformation/ServiceDigitalIdentity/DigitalId/X509SubjectName", nsmgr);
			if (xmlSubjectName == null) {
				return null;
			}

			// The text is parsed by BouncyCastle as a distinguished-name string, so malformed text
			// throws on the first read of SubjectName.
			var x509Name = new BC.Asn1.X509.X509Name(xmlSubjectName.InnerText);
			return Melsano.Pki.Name.GetInstance(x509Name);
		}

		private ServiceStatus getStatus() {
			XmlNode Status = xmlTspServiceInstance.SelectSingleNode("ServiceInformation/ServiceStatus", nsmgr);
			// A missing or unmapped status URI becomes ServiceStatus.Unknown instead of throwing,
			// unlike in XmlServiceHistory.
			if (Status == null || !TslUriMappers.ServiceStatusMapper.ContainsKey(Status.InnerText)) {
				return ServiceStatus.Unknown;
			}
			return TslUriMappers.ServiceStatusMapper[Status.InnerText];
		}

		private DateTimeOffset getStatusDate() {
			XmlNode StartingDate = xmlTspServiceInstance.SelectSingleNode("ServiceInformation/ServiceStatusStartingDate", nsmgr);
			// A missing date throws on the first read of StatusStartingDate, and so does text that
			// DateTimeOffset.Parse rejects.
			if (StartingDate == null) {
				throw new Exception("Missing service status date");
			}
			return DateTimeOffset.Parse(StartingDate.InnerText);
		}

		private ServiceType getType() {
			XmlNode Type = xmlTspServiceInstance.SelectSingleNode("ServiceInformation/ServiceTypeIdentifier", nsmgr);
			if (Type == null || !TslUriMappers.ServiceTypesMapper.ContainsKey(Type.InnerText)) {
				throw new Exception("Missing (or invalid) service type");
			}
			return TslUriMappers.ServiceTypesMapper[Type.InnerText];
		}

		private List<ServiceHistory> getServicesHistory()
		{
			List<ServiceHistory> statusHistoryList = new List<ServiceHistory>();
			// History instances are read from ServiceInformation/ServiceHistory; with none, the
			// result is an empty list.
			XmlNodeList serviceHistoryNodes = xmlTspServiceInstance.SelectNodes("ServiceInformation/ServiceHistory/ServiceHistoryInstance", nsmgr);
			foreach (XmlNode serviceHistory in serviceHistoryNodes) {
				// The try covers only the XmlServiceHistory constructor, which parses just the
				// names; entries that fail there are dropped.
				try {
					statusHistoryList.Add(new XmlServiceHistory(serviceHistory));
				} catch { }
			}
			// Sorting reads each entry's StatusStartingDate, which parses the date at this point,
			// outside the try, so a missing or bad date makes this method throw. OrderBy is
			// stable: the result runs oldest first, and equal dates keep document order.
			statusHistoryList = statusHistoryList.OrderBy(x => x.StatusStartingDate).ToList();
			return statusHistoryList;
		}
	}
}
