/*
 * Opens WPF windows and modal dialogs with set placement, and shows folder, open-file and
 * save-file pickers. Dialogs shown with an owner lose their minimize button through the native
 * window style and are pulled back out of the minimized state. Each shown dialog carries an
 * attached flag that IsDialog reads. The pickers share the static LastDirectory: each confirmed
 * choice stores its folder, and the next picker starts there while it still exists, ahead of the
 * caller's default path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.IO; 
using Microsoft.Win32;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    public static class WindowHelpers
    {
        private const int GWL_STYLE = -16;
        private const int WS_MINIMIZEBOX = 0x20000;

        /// <summary>
        /// Attached flag with the bool default, false, until ShowDialog sets it on a window.
        /// </summary>
        static readonly DependencyProperty IsDialogProperty = DependencyProperty.RegisterAttached("IsDialog", typeof (bool), typeof (WindowHelpers));
        public static bool IsDialog(this Window window)
        {
            return (bool) window.GetValue(IsDialogProperty);
        }

        public static void ShowWindowAsChild(Window window, Window owner)
        {
            window.Owner = owner;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Show();
        }

        public static void ShowWindow(this Window window)
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Show();
        }

        public static bool? ShowDialog(this Window window, Window owner)
        {

            // A null owner centers the window on screen and keeps its minimize box.
            window.WindowStartupLocation = owner!=null?WindowStartupLocation.CenterOwner:WindowStartupLocation.CenterScreen;
            window.Owner = owner;

            if(owner!=null)
            {
                // Both handlers are attached before ShowDialog runs, so the style change is hooked
                // to SourceInitialized before the window handle exists.
                HideMinimize(window);
                DisableMinimize(window);
            }
 
            // Set before ShowDialog because that call blocks until the dialog closes, so the flag
            // is visible while it is open.
            window.SetValue(IsDialogProperty, true);
            return window.ShowDialog();
        }

        private static void DisableMinimize(Window window)
        {
            // Any switch to Minimized, for example from the keyboard or taskbar, is undone at once
            // by setting the state back to Normal.
            window.StateChanged += (sender, args) =>
                {
                    var thisWindow = sender as Window;
                    if (thisWindow == null) return;

                    if (thisWindow.WindowState == WindowState.Minimized)
                    {
                        thisWindow.WindowState = WindowState.Normal;
                    }
                };
        }

        private static void HideMinimize(Window window)
        {
            // SourceInitialized is the first point where the window has a native handle, which
            // GetWindowLong and SetWindowLong need.
            window.SourceInitialized += (sender, args) =>
                {
                    var thisWindow = sender as Window;
                    if (thisWindow == null) return;
                    var hwnd = new WindowInteropHelper(thisWindow).Handle;
                    var currentStyle = NativeMethods.GetWindowLong(hwnd, GWL_STYLE);

                    // Clearing only bit 0x20000 keeps every other style bit: a style of 0x16CF0000
                    // becomes 0x16CD0000, which hides the minimize button.
                    NativeMethods.SetWindowLong(hwnd, GWL_STYLE, (currentStyle & ~WS_MINIMIZEBOX));
                };
        }

        public class FileFilter
        {
            public FileFilter(string name,string extensionMask)
            {
                Name = name;
                ExtensionMask = extensionMask;
            }
            
            public string ExtensionMask { get; set; }

            public string Name { get; set; }

            public string ToString()
            {
                // Builds the label-then-pattern pair the file dialogs expect: Name "Text files"
                // with mask "*.txt" gives "Text files (*.txt)|*.txt".
                return string.Format("{0} ({1})|{1}",Name,ExtensionMask);
            }

            public static string ToString(IEnumerable<FileFilter> filters)
            {
                // Entries are joined with the same bar, so two filters give "Text files
                // (*.txt)|*.txt|All files (*.*)|*.*"; an empty sequence gives an empty string.
                return string.Join("|",filters.Select(f=>f.ToString()).ToArray());
            }
        }


        /// <summary>
        /// Shared by all three pickers: written only when the user confirms a choice, and read
        /// first by GetInitialDirectory.
        /// </summary>
        public static string LastDirectory = null;

        public static string ShowFolderSelector(string defaultPath = null)
        {

            var fbd = new System.Windows.Forms.FolderBrowserDialog {SelectedPath = GetInitialDirectory(defaultPath)};
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                LastDirectory = fbd.SelectedPath; 
                return fbd.SelectedPath;
            }

            return null;
        }

        private static string GetInitialDirectory(string defaultPath)
        {
            // The remembered folder wins over defaultPath, and each candidate is used only if it
            // is non-blank and still exists on disk.
            if (!string.IsNullOrWhiteSpace(LastDirectory) && Directory.Exists(LastDirectory))
            {
                return LastDirectory;
            }
            if (!string.IsNullOrWhiteSpace(defaultPath) && Directory.Exists(defaultPath))
            {
                return defaultPath;
            }

            // Fallback when neither folder qualifies: the current user's profile folder.
            return System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }


        public static string ShowOpenFileSelector(string defaultPath, IEnumerable<FileFilter> filters = null, string defaultExtension = null
            , bool checkFileExists = false, string title = null)
        {

            // A null list passes a null string, which the overload below treats as blank and so
            // leaves the filter unset.
            var filterString = filters != null ? FileFilter.ToString(filters) : null;
                
            return ShowOpenFileSelector(defaultPath,filterString, defaultExtension,checkFileExists,title);
        }

        public static string ShowOpenFileSelector(string defaultPath, string filterString, string defaultExtension = null
            , bool checkFileExists = false, string title = null)
        {
 
            var dlg = new OpenFileDialog();
            if (title != null)
            {
                dlg.Title = title;
            }
            if (!string.IsNullOrWhiteSpace(filterString))
            {
                dlg.Filter = filterString;
            }
            if (defaultExtension != null)
            {
                dlg.DefaultExt = defaultExtension; // Default file extension
                dlg.AddExtension = true; 
            }
            dlg.InitialDirectory = GetInitialDirectory(defaultPath);
            dlg.CheckFileExists = checkFileExists; 
            var result = dlg.ShowDialog();

            // ShowDialog here returns bool?, and only true means the user confirmed; false or null
            // makes the method return null.
            if (result.HasValue && result.Value)
            {
                // Stores the chosen file's folder, not the file, so the next picker opens beside
                // it.
                LastDirectory = Path.GetDirectoryName(dlg.FileName);
                return dlg.FileName;
            }

            return null;
        }

        public static string ShowSaveFileSelector(string defaultPath, IEnumerable<FileFilter> filters = null,
            string defaultExtension = null, string defaultFilename = null, string title = null)
        {
            var filterString = filters != null ? FileFilter.ToString(filters) : null;
            return ShowSaveFileSelector(defaultPath, filterString,defaultExtension,defaultFilename, title);

        }
        public static string ShowSaveFileSelector(string defaultPath, string filterString ,string defaultExtension=null
            ,string defaultFilename = null, string title = null)
        {
            var dlg = new SaveFileDialog();
            if (title != null)
            {
                dlg.Title = title;
            }
            if (defaultFilename != null)
            {
                dlg.FileName = defaultFilename;
            }
            if (!string.IsNullOrWhiteSpace(filterString))
            {
                dlg.Filter = filterString;
            }
            if (defaultExtension != null)
            {
                dlg.DefaultExt = defaultExtension; // Default file extension
                dlg.AddExtension = true; 
            }
            dlg.InitialDirectory = GetInitialDirectory(defaultPath);
            // Asks the user to confirm before returning the name of a file that already exists.
            dlg.OverwritePrompt = true;
            var result = dlg.ShowDialog();

            if (result.HasValue && result.Value)
            {
                LastDirectory = Path.GetDirectoryName(dlg.FileName);
                return dlg.FileName;
            }
            return null;
        }

    }
}
