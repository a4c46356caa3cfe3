/*
 * Wraps one trust service provider node of a TSL. The constructor reads its TSPInformation eagerly
 * and builds a service object for each TSPServices/TSPService child.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Melsano.Pki.Xml;

namespace Melsano.Pki.Tsl.Xml
{
	internal class XmlTrustServiceProvider : TrustServiceProvider
	{
		private XmlNode xmlTspInstance;

		public XmlTrustServiceProvider(XmlNode xmlTspInstance) {
			this.xmlTspInstance = xmlTspInstance;

			// Extract Tsp Information:
			var xmlTspInformation = XmlUtil.GetChilds(xmlTspInstance, "TSPInformation").FirstOrDefault();
			if (xmlTspInformation != null) {
				TspInfo = new XmlTspInformation(xmlTspInformation);
			}

			var nsmgr = TslNsManager.GetManager(xmlTspInstance.OwnerDocument);
			XmlNodeList tspServiceNodeList = xmlTspInstance.SelectNodes("TSPServices/TSPService", nsmgr);
			TspServices = new List<TspService>();
			foreach (XmlNode tspService in tspServiceNodeList) {
				// A service whose constructor throws is left out, so the provider still lists its
				// other services.
				try {
					TspServices.Add(new XmlTspService(tspService));
				} catch { }
			}
		}

		private TspInformation tspInfo;
		public override TspInformation TspInfo {
			get {
				return tspInfo;
			}
			protected set {
				tspInfo = value;
			}
		}

		private List<TspService> tspServices;
		public override List<TspService> TspServices {
			get {
				return tspServices;
			}
			protected set {
				tspServices = value;
			}
		}
	}
}
