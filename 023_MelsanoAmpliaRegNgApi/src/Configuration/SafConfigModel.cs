/*
 * Saf settings: an enabled switch and the list of Saf feature types.
 */
using Melsano.AmpliaRegNg.Api.Saf;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Configuration
{
    public class SafConfigModel
    {
        public bool Enabled { get; set; }

        public List<SafFeatureTypeModel> FeatureTypes { get; set; }
    }
}
