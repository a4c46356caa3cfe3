using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Addresses
{
    /// <summary>
    /// Result of an address lookup. It may hold several candidate positions, each scored
    /// separately.
    /// </summary>
    public class AddressLocation
    {
        /// <summary>
        /// List of results found
        /// </summary>
        public List<PositionWrapper> Results { get; set; }
    }

    public class PositionWrapper
    {
        /// <summary>
        /// Score for this position
        /// </summary>
        public double Score { get; set; }
        /// <summary>
        /// Latitude, longitude and Height
        /// </summary>
        public GeoCoordinate Position { get; set; }
    }
}
