namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Indicates how the output file(s) should be produced.
    /// </summary>
    public enum FileOutputModes
    {
        /// <summary>
        /// Show a save file dialog box and wait for the user to make a choice. On Android devices, show a native Share dialog. 
        /// </summary>
        ShowSaveFileDialog = 1,
        /// <summary>
        /// Saves the file to the Maui.Platform.AppContext.StorageDirectory folder automatically.
        /// </summary>
        SaveInFolder = 2,
        /// <summary>
        /// Saves the file to the specified <c>folder</c> automatically if defined. If not defined, same as <b>SaveInFolder</b>.
        /// </summary>
        AutoSave = 3,
        /// <summary>
        /// The operation will not produce any output file, and it will return it's content (base-64 encoded) to the WebPKI component.
        /// </summary>
        ReturnContent = 4
    }
}
