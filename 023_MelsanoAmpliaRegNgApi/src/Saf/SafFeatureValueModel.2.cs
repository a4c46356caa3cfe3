/*
 * A feature type together with its list of values. Each value also carries TypeId and TypeName, so
 * it can be shown without its parent type.
 */
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Saf
{
    public class SafFeatureTypeModel
    {
        public Guid Id { get; set; }

        public int Code { get; set; }

        public string Name { get; set; }

        public List<SafFeatureValueModel> Values { get; set; }
    }

    public class SafFeatureValueModel
    {
        public Guid Id { get; set; }

        public int Code { get; set; }

        /// <summary>
        /// The feature name.
        /// </summary>
        public string Name { get; set; }

        public Guid TypeId { get; set; }

        public string TypeName { get; set; }
    }
}
