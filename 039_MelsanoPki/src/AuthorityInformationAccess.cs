using System;
using System.Collections.Generic;
using BC = Org.BouncyCastle;

namespace Melsano.Pki
{
	/// <summary>
	/// The Authority Information Access extension.
	/// </summary>
	public partial class AuthorityInformationAccess
    {
        /// <summary>
        /// Kept for compatibility; the constructor never fills it, so it stays null.
        /// </summary>
        [Obsolete("Use DescriptionsMap instead")]
        public Dictionary<string, GeneralName> Descriptions { get; private set; }

        public Dictionary<string, List<GeneralName>> DescriptionsMap { get; private set; }

		private LazyLoadedValue _ocspUri;
		private Uri _ocspUriValue;
		private bool _ocspUriLoaded;

		internal AuthorityInformationAccess(BC.Asn1.X509.AuthorityInformationAccess aia)
		{
			// Entries are grouped by access method OID; repeated methods are kept in their
			// original order.
			this.DescriptionsMap = new Dictionary<string, List<GeneralName>>();

			foreach (var ad in aia.GetAccessDescriptions())
			{
                if (!this.DescriptionsMap.ContainsKey(ad.AccessMethod.Id))
                {
                    this.DescriptionsMap[ad.AccessMethod.Id] = new List<GeneralName>();
                }
                this.DescriptionsMap[ad.AccessMethod.Id].Add(GeneralName.GetInstance(ad.AccessLocation));
            }
		}

        private List<Uri> getCAIssuersUris()
        {
            var caIssuersUrls = new List<Uri>();
            List<GeneralName> generalNamesList;
            if (this.DescriptionsMap.TryGetValue(Oids.AccessDescriptionCAIssuers, out generalNamesList))
            {
                foreach (var generalName in generalNamesList)
                {
                    if (generalName.Choice == GeneralName.Choices.Uri)
                    {
                        caIssuersUrls.Add((Uri)generalName.Value);
                    }
                }
            }
            return caIssuersUrls;
        }

        /// <summary>
        /// Gets an URI pointing to the parent CA certificates. May be null.
        /// </summary>
        /// <summary>
        /// The URIs of the CA issuers access descriptions.
        /// </summary>
        public List<Uri> CAIssuersUris => getCAIssuersUris();

        public Uri CAIssuersUri
        {
            get
            {
                var caIssuersUrls = this.CAIssuersUris;
                // An empty list gives null.
                if (caIssuersUrls == null)
                {
                    return null;
                }
                return caIssuersUrls.ListFirstOrDefault(); 
            }
        }

		/// <summary>
		/// Gets an URI pointing to the OCSP responder. May be null.
		/// </summary>
		public Uri OcspUri
		{
			get
			{
                if (!_ocspUriLoaded)
                {
                    List<GeneralName> generalNamesList;
                    if (this.DescriptionsMap.TryGetValue(Oids.AccessDescriptionOcsp, out generalNamesList))
                    {
                        // Only the first OCSP entry is read; a first entry that is not a URI gives
                        // null even when later entries are URIs.
                        var generalName = generalNamesList.ListFirstOrDefault();
                        if (generalName.Choice == GeneralName.Choices.Uri)
                        {
                            _ocspUriValue = (Uri)generalName.Value;
                        }

                    }
                    // The result is cached after the first read, including a null result, so the
                    // map is searched only once.
                    _ocspUriLoaded = true; // it is not supposed to change during the validation process
                }

				return _ocspUriValue;
			}
		}
    }
}
