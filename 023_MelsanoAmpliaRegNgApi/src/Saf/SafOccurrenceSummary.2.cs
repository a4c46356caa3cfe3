using Melsano.Spa.Api;
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Saf
{
    /// <summary>
    /// Compact occurrence entry used in list views, carrying photos and selected features.
    /// </summary>
    public class SafOccurrenceSummary
    {
        /// <summary>
        /// The unique occurrence identifier.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The occurrence number.
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// The top identification status for the occurrence informant.
        /// </summary>
        public bool Top { get; set; }

        /// <summary>
        /// The list of selected features by the informant.
        /// </summary>
        public List<SafFeatureValueModel> Features { get; set; }

        /// <summary>
        /// The informant photos.
        /// </summary>
        public List<FileModel> Photos { get; set; }

        /// <summary>
        /// The date that the informant was created on the appliance.
        /// </summary>
        public DateTime? Date { get; set; }
    }
}
