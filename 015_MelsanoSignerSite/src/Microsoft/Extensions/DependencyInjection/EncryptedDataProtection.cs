using Microsoft.AspNetCore.DataProtection;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Empty class used just as a marker that indicates whether data protection keys should be 
    /// encrypted or not.
    /// </summary>
    public class EncryptedDataProtection
    {
    }
}
