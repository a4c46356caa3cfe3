/*
 * Registers the FixedLength and NonUnicode attribute conventions on a model builder, either
 * directly or as an extension method; without this call the attributes do not change the model.
 */
using System.Data.Entity;

namespace Melsano.CommonEntityFramework
{
    public static class EntityFrameworkExtensions
    {
        public static void AddCommonConventions(this DbModelBuilder modelBuilder)
        {
            EntityFrameworkUtil.AddCommonConventions(modelBuilder);
        }
    }

    public static class EntityFrameworkUtil
    {
        public static void AddCommonConventions(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Add<FixedLengthAttributeConvention>();
            modelBuilder.Conventions.Add<NonUnicodeAttributeConvention>();
        }
    }
}
