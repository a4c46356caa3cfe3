using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Melsano.Pki.Xml;

namespace Melsano.Pki.Tsl.Xml
{
	/// <summary>
	/// Parses the SchemeInformation element. Every field is required except NextUpdate, and a
	/// missing or invalid required field throws, so the whole list is rejected.
	/// </summary>
	internal class XmlSchemeInformation : SchemeInformation {

		/// <summary>
		/// The XML representation of the SchemeInformation element in a TSL.
		/// </summary>
		private XmlNode _xml;

		/// <summary>
		/// The TSL version.
		/// </summary>
		private int _version;

		/// <summary>
		/// sequenceNumber: The number of TSLs issued to date for this Scheme.
		/// </summary>
		private int _number;

		/// <summary>
		/// schemeType: A URI identifying the type of this TSL.
		/// </summary>
		private TslType _tslType;

		/// <summary>
		/// schemeName: The name of the Scheme under which this TSL is established and operating.
		/// </summary>
		private List<MlName> _name;

		/// <summary>
		/// schemeOperatorName: The name of the Scheme Operator under which this TSL is issued.
		/// </summary>
		private List<MlName> _operatorName;

		/// <summary>
		/// schemeInformationURI: The URIs pointing to where further information directly related to systems or practices of the Scheme can be found.
		/// </summary>
		private List<MlUri> _informationUri;

		/// <summary>
		/// historicalInformationPeriod: The time period in days available for query for TSPs no longer listed in a TSL from the date of issuance of this TSL.
		/// </summary>
		private int _historicalInformationPeriod;

		/// <summary>
		/// listIssueDateTime: The date and time of issuance of this TSL
		/// </summary>
		private DateTimeOffset _thisUpdate;

		/// <summary>
		/// nextUpdate: The date and time by which, at the latest, a new TSL will be issued.
		/// </summary>
		private Nullable<DateTimeOffset> _nextUpdate;


		/// <summary>
		/// Initializes a new instance of the <see cref="XmlSchemeInformation"/> class.
		/// </summary>
		/// <param name="xmlInformation">The XML information.</param>
		/// <exception cref="System.Exception">
		/// Invalid tsl version
		/// or
		/// Invalid tsl number
		/// or
		/// Invalid scheme type
		/// or
		/// Invalid scheme information
		/// or
		/// Invalid historical information
		/// or
		/// Invalid this update
		/// </exception>
		public XmlSchemeInformation(XmlNode xmlInformation) {
			this._xml = xmlInformation;

			XmlNode versionId = XmlUtil.GetFirstChild(xmlInformation, "ns2:TSLVersionIdentifier");

			if (versionId == null) {
				throw new Exception("Invalid tsl version");
			}

			// int.Parse throws on non-numeric text, which also rejects the list, with a
			// FormatException instead of the messages above.
			Version = int.Parse(versionId.InnerText);

			XmlNode sequenceNumber = XmlUtil.GetFirstChild(xmlInformation, "default:TSLSequenceNumber");

			if (sequenceNumber == null) {
				throw new Exception("Invalid tsl number");
			}

			Number = int.Parse(sequenceNumber.InnerText);

			XmlNode tslType = XmlUtil.GetFirstChild(xmlInformation, "default:TSLType");

			// A type URI that is missing or not in TslTypesMapper rejects the list.
			if (tslType == null || !TslUriMappers.TslTypesMapper.ContainsKey(tslType.InnerText)) {
				throw new Exception("Invalid scheme type");
			}else {
				TslType = TslUriMappers.TslTypesMapper[tslType.InnerText];
			}

			Name = new List<MlName>();
			XmlNode schemeName = XmlUtil.GetFirstChild(xmlInformation, "default:SchemeName");

			if (schemeName == null) {
				throw new Exception("Invalid scheme information");
			}

			// An empty SchemeName element is accepted and produces an empty list; only a missing
			// element throws.
			foreach(XmlNode nameNode in XmlUtil.GetChilds(schemeName, "ns2:Name")) {
				Name.Add(new MlName(nameNode));
			}

			OperatorName = new List<MlName>();
			XmlNode operatorNameXml = XmlUtil.GetFirstChild(xmlInformation, "default:SchemeOperatorName");

			if (operatorNameXml == null) {
				throw new Exception("Invalid scheme information");
			}

			foreach (XmlNode operatorNode in XmlUtil.GetChilds(operatorNameXml, "ns2:Name")) {
				OperatorName.Add(new MlName(operatorNode));
			}

			InformationUri = new List<MlUri>();
			XmlNode schemeUriInformation = XmlUtil.GetFirstChild(xmlInformation, "default:SchemeInformationURI");

			if (schemeUriInformation == null) {
				throw new Exception("Invalid scheme information");
			}

			foreach(XmlNode informationUriNode in XmlUtil.GetChilds(schemeUriInformation, "default:URI")) {
				InformationUri.Add(new MlUri(informationUriNode));
			}

			XmlNode historicalInformationPeriodXml = XmlUtil.GetFirstChild(xmlInformation, "default:HistoricalInformationPeriod");

			if (historicalInformationPeriodXml == null) {
				throw new Exception("Invalid historical information");
			}

			HistoricalInformationPeriod = int.Parse(historicalInformationPeriodXml.InnerText);

			XmlNode listIssueDateTimeXml = XmlUtil.GetFirstChild(xmlInformation, "default:ListIssueDateTime");

			if (listIssueDateTimeXml == null) {
				throw new Exception("Invalid this update");
			}

			// DateTimeOffset.Parse reads a time without an offset as local time, which shifts the
			// validity window by the machine's time zone.
			ThisUpdate = DateTimeOffset.Parse(listIssueDateTimeXml.InnerText);

			// NextUpdate stays null when the element or its dateTime child is absent. Near-expiry
			// checks then skip the list.
			NextUpdate = null;

			listIssueDateTimeXml = null;

			listIssueDateTimeXml = XmlUtil.GetFirstChild(xmlInformation, "default:NextUpdate");

			if (listIssueDateTimeXml != null) {
				var dateTime = XmlUtil.GetFirstChild(listIssueDateTimeXml, "default:dateTime");

				if (dateTime != null) {
					NextUpdate = DateTimeOffset.Parse(dateTime.InnerText);
				}
			}
		}

		public override int Number {
			get {
				return _number;
			}
			protected set {
				_number = value;
			}
		}

		public override TslType TslType {
			get {
				return _tslType;
			}
			protected set {
				_tslType = value;
			}
		}

		public override List<MlName> Name {
			get {
				return _name;
			}
			protected set {
				_name = value;
			}
		}

		public override List<MlName> OperatorName {
			get {
				return _operatorName;
			}
			protected set {
				_operatorName = value;
			}
		}

		public override List<MlUri> InformationUri {
			get {
				return _informationUri;
			}
			protected set {
				_informationUri = value;
			}
		}

		public override int HistoricalInformationPeriod {
			get {
				return _historicalInformationPeriod;
			}
			protected set {
				_historicalInformationPeriod = value;
			}
		}

		public override DateTimeOffset ThisUpdate {
			get {
				return _thisUpdate;
			}
			protected set {
				_thisUpdate = value;
			}
		}

		public override Nullable<DateTimeOffset> NextUpdate {
			get {
				return _nextUpdate;
			}
			protected set {
				_nextUpdate = value;
			}
		}

		public override int Version {
			get {
				return _version;
			}

			protected set {
				_version = value;
			}
		}
	}
}
