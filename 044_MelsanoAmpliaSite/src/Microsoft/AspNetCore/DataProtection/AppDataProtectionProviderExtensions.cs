/*
 * Creates data protectors named after a type's full name or a purpose enum member; renaming either
 * changes the purpose and strands data protected before.
 */
using Melsano.Amplia.Site.Classes;

namespace Microsoft.AspNetCore.DataProtection;

public static class AppDataProtectionProviderExtensions
{
    public static IDataProtector CreateProtector<T>(this IDataProtectionProvider dataProtectionProvider)
    {
        return dataProtectionProvider.CreateProtector(typeof(T).FullName!);
    }

    public static IDataProtector CreateProtector(this IDataProtectionProvider dataProtectionProvider, DataProtectionPurposes purpose)
    {
        return dataProtectionProvider.CreateProtector(purpose.ToString());
    }
}
