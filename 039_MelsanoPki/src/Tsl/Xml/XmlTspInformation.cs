/*
 * Collects each localized Name under the TSPName child of a provider information node, and throws
 * when TSPName is missing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Melsano.Pki.Xml;

namespace Melsano.Pki.Tsl.Xml
{
	internal class XmlTspInformation : TspInformation
	{
		private XmlNode xmlSchemeInformationInstance;

		public XmlTspInformation(XmlNode xmlSchemeInformationInstance) {
			this.xmlSchemeInformationInstance = xmlSchemeInformationInstance;

			XmlNode standardNode = XmlUtil.GetFirstChild(xmlSchemeInformationInstance, "TSPName");
			// This exception is not caught by the provider constructor, so XmlTsl skips that whole
			// provider.
			if (standardNode == null) {
				throw new Exception("Missing name info");
			}

			this.Name = new List<MlName>();
			foreach (XmlNode ServiceName in XmlUtil.GetChilds(standardNode, "Name")) {
				Name.Add(new MlName(ServiceName));
			}
		}

		private List<MlName> name;
		public override List<MlName> Name {
			get { return name; }
			protected set { name = value; }
		}
	}
}
