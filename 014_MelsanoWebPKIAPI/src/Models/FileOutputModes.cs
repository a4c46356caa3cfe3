/*
 * Lists output modes numbered 1 to 4, so an unset 0 is no defined mode.
 */
namespace Melsano.WebPKI.API.Models {
    public enum FileOutputModes {
        ShowSaveFileDialog = 1,

        SaveInFolder = 2,

        AutoSave = 3,

        ReturnContent = 4
    }
}
