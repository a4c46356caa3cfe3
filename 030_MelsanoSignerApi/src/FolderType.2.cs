/*
 * Folder kinds numbered from 1, so the default value 0 names no member.
 */
namespace Melsano.Signer.Api
{
    public enum FolderType
    {
        Normal = 1,
        WithoutFolder = 2
    }
}
