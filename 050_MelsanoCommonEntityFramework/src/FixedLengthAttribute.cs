/*
 * Marks a property as fixed-length with a given maximum length. The convention applies this when
 * the model is built, once it is registered through AddCommonConventions.
 */
using System;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Melsano.CommonEntityFramework
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class FixedLengthAttribute : Attribute
    {
        public int Length { get; private set; }

        public FixedLengthAttribute(int length)
        {
            Length = length;
        }
    }

    internal class FixedLengthAttributeConvention : PrimitivePropertyAttributeConfigurationConvention<FixedLengthAttribute>
    {
        public override void Apply(
            System.Data.Entity.ModelConfiguration.Configuration.ConventionPrimitivePropertyConfiguration configuration,
            FixedLengthAttribute attribute)
        {
            // Both calls are needed: FixedLength(3), for example, maps to a fixed three-character
            // column, such as char(3) or nchar(3) on SQL Server.
            configuration.IsFixedLength();
            configuration.HasMaxLength(attribute.Length);
        }
    }
}
