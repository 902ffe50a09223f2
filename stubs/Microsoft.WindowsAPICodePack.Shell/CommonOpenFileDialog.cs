// Stand-in for the Windows API Code Pack dialogs (not served by any registry): only the members Protocol Reporter 3 uses, handing on to WPF's Microsoft.Win32 dialogs.
using System;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public abstract class CommonFileDialog : IDisposable
    {
        /// <summary>The stand-in holds no native handles, so there is nothing to release.</summary>
        public void Dispose() { }

        /// <summary>The dialogs need Windows Vista or later.</summary>
        public static bool IsPlatformSupported => OperatingSystem.IsWindowsVersionAtLeast(6);
    }

    /// <summary>Picks a file (OpenFileDialog) or, with IsFolderPicker, a folder (OpenFolderDialog).</summary>
    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool EnsureReadOnly { get; set; }
        public bool IsFolderPicker { get; set; }
        /// <summary>Kept for the callers; both dialogs show file-system items only.</summary>
        public bool AllowNonFileSystemItems { get; set; }
        public bool Multiselect { get; set; }
        public string InitialDirectory { get; set; }
        public string Title { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            CommonItemDialog dialog = IsFolderPicker
                ? new OpenFolderDialog { Multiselect = Multiselect }
                : new OpenFileDialog { Multiselect = Multiselect, ReadOnlyChecked = EnsureReadOnly };
            dialog.InitialDirectory = InitialDirectory;
            dialog.Title = Title;
            if (dialog.ShowDialog() != true)
            {
                return CommonFileDialogResult.Cancel;
            }
            FileName = dialog is OpenFolderDialog folderDialog ? folderDialog.FolderName : ((OpenFileDialog)dialog).FileName;
            return CommonFileDialogResult.Ok;
        }
    }
}
