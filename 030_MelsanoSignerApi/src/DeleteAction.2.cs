namespace Melsano.Signer.Api
{
    /// <summary>
    /// Defines what to do with its contents when removing a folder.
    /// </summary>
    public enum DeleteAction
    {
        /// <summary>
        /// Move the folder contents to the parent folder
        /// </summary>
        MoveContent,
        /// <summary>
        /// Deletes the folder and its contents
        /// </summary>
        DeleteContent
    }
}
