using System.IO;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Teltera.SG.ProtocolReporter3.Controls.Extensions
{
    /// <summary>
    /// This object is an attempt to allow Microsoft Code to detect when a file path
    /// is flawed on a disconnected network drive.
    /// </summary>
    public static class FileSystemObject
    {
        /// <summary>
        /// Gets the legacy data folder.
        /// </summary>
        /// <param name="initialDirectory">The initial directory.</param>
        /// <returns>System.String.</returns>
        public static string GetLegacyDataFolder(string initialDirectory)
        {
            if (!CommonFileDialog.IsPlatformSupported)
            {
                return null;
            }

            if (!Directory.Exists(initialDirectory))
            {
                initialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }

            using (var folderDialog = new CommonOpenFileDialog
            {
                EnsureReadOnly = true,
                IsFolderPicker = true,
                AllowNonFileSystemItems = false,
                Multiselect = false,
                InitialDirectory = initialDirectory,
                Title = "Choose the PR1/PR2 Files Folder"
            })
            {
                if (folderDialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    return folderDialog.FileName;
                }
                return null;
            }
        }
    }
}
