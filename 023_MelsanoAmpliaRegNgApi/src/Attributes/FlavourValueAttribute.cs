using System;

namespace Melsano.AmpliaRegNg.Api.Attributes
{
    /// <summary>
    /// Plain marker that ties a field or property to one flavour; it validates nothing by itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class FlavourValueAttribute : Attribute
    {
        /// <summary>
        /// Property of flavour
        /// </summary>
        public Flavours Flavour { get; private set; }

        /// <summary>
        /// Creates a new <see cref="FlavourValueAttribute"/>
        /// </summary>
        /// <param name="flavour">Property of flavour</param>
        public FlavourValueAttribute(Flavours flavour)
        {
            Flavour = flavour;
        }
    }
}
