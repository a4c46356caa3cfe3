/*
 * Marks a string property for non-Unicode storage. A model-building convention registered by
 * AddCommonConventions applies it, so on SQL Server the column maps to varchar rather than
 * nvarchar.
 */
using System;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Melsano.CommonEntityFramework
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class NonUnicodeAttribute : Attribute
    {
    }

    internal class NonUnicodeAttributeConvention : PrimitivePropertyAttributeConfigurationConvention<NonUnicodeAttribute>
    {
        public override void Apply(
            System.Data.Entity.ModelConfiguration.Configuration.ConventionPrimitivePropertyConfiguration configuration,
            NonUnicodeAttribute attribute)
        {
            configuration.IsUnicode(false);
        }
    }
}
