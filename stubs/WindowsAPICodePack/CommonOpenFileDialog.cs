// Stand-in for the Windows API Code Pack (Microsoft.WindowsAPICodePack.Dialogs/.Shell, not served here):
// only the folder picker members 014's Commands.chooseWritableDirectory calls. It shows WPF's own folder
// dialog (Microsoft.Win32.OpenFolderDialog), so it runs on Windows only; the chosen folder is always a
// file-system folder (no shell libraries or links).
using System.Windows;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
	public enum CommonFileDialogResult
	{
		None = 0,
		Ok = 1,
		Cancel = 2
	}

	public class CommonOpenFileDialog
	{
		public bool IsFolderPicker { get; set; }
		public bool AllowNonFileSystemItems { get; set; }
		public string DefaultFileName { get; set; }
		public string Title { get; set; }
		public Shell.ShellObject FileAsShellObject { get; private set; }

		public CommonFileDialogResult ShowDialog(Window owner)
		{
			var dialog = new Microsoft.Win32.OpenFolderDialog { Title = Title };
			if (dialog.ShowDialog(owner) != true)
				return CommonFileDialogResult.Cancel;
			FileAsShellObject = new Shell.ShellObject { IsFileSystemObject = true, ParsingName = dialog.FolderName };
			return CommonFileDialogResult.Ok;
		}
	}
}

namespace Microsoft.WindowsAPICodePack.Shell
{
	public class ShellObject
	{
		public bool IsFileSystemObject { get; internal set; }
		public string ParsingName { get; internal set; }
	}

	public class ShellLibrary : ShellObject
	{
		public string DefaultSaveFolder { get; internal set; }
	}

	public class ShellLink : ShellObject
	{
		public string TargetLocation { get; internal set; }
	}
}
