/*
 * Opens or saves a document's attachment from a WPF window, reading its content either from an
 * existing temporary file (when AttachedDataID starts with "PREVIEW") or from the data repository
 * through an AttachmentReader. Opening first checks the file extension with AttachmentValidation.
 * A blocked extension stops with a warning, and some extensions need the user to confirm.
 * Repository content is written to a fresh file in the temp folder and then handed to the shell.
 * Saving asks for a target path, confirms any change of extension, then copies or streams the
 * content there. Failures are logged and shown in message boxes rather than returned to the
 * caller.
 */
using System;
using System.IO;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Teltera.SG.ProtocolReporter3.Controls.Extensions
{
    /// <summary>
    /// Holds no fields, so every call works only from its arguments, DataRepository.Current and the
    /// file system.
    /// </summary>
    public static class AttachmentHelpers
    {
        #region OpenAttachment(parentWindow, document)
        /// <summary>
        /// Retrieves the document attachment and opens it.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="document">The document.</param>
        public static void OpenAttachment(Window parent, PR3Document document)
        {
            // A null document or a blank ID means there is nothing attached, so it returns without
            // showing any message.
            if (document == null || string.IsNullOrWhiteSpace(document.AttachedDataID)) return;

            // The blocked check runs before the confirmation prompt, so a blocked file never
            // reaches the prompt. BlockedFileExtension shows its own warning before returning
            // true.
            if (BlockedFileExtension(document.Filename)) return;

            if (WarnBeforeOpeningFileExtension(document.Filename))
            {
                // Choosing Cancel, or closing the prompt, ends the open here.
                if (!PromptForOpen(parent, document.Filename)) return;
            }

            // "PREVIEW" attachments already sit on disk at AttachmentTempFile, so they skip the
            // repository and the temp-name search.
            if (document.AttachedDataID.StartsWith("PREVIEW"))
            {
                OpenFile(document.AttachmentTempFile);
                return;
            }

            // Each open gets a name not yet used in the temp folder, so earlier copies that may
            // still be open elsewhere are not overwritten.
            var fullPath = GetFullPath(document.Filename);

            // The file is opened only if retrieval finished without one of the caught errors.
            if (RetrieveAttachment(parent, fullPath, document.AttachedDataID))
            {
                OpenFile(fullPath);
            }
        }

        private static bool BlockedFileExtension(string fileName)
        {
            var extension = Path.GetExtension(fileName);

            if (AttachmentValidation.IsExtensionBlocked(extension))
            {
                // Unlike PromptForOpen, this message box is shown without an owner window.
                MessageBox.Show(string.Format(FormLabels.DocumentOpen_BlockedExtension, fileName),
                                FormLabels.OpenAttachedFile, MessageBoxButton.OK, MessageBoxImage.Warning);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Only decides whether a prompt is needed and shows nothing itself.
        /// </summary>
        private static bool WarnBeforeOpeningFileExtension(string fileName)
        {
            var extension = Path.GetExtension(fileName);
            return AttachmentValidation.WarnBeforeOpeningExtension(extension);
        }

        private static bool PromptForOpen(Window parent, string fileName)
        {
            var extension = Path.GetExtension(fileName);

            var result = MessageBox.Show(parent, 
                                          string.Format(FormLabels.DocumentOpen_WarnExtension, extension), 
                                          FormLabels.OpenAttachedFile,
                                          MessageBoxButton.OKCancel,
                                          MessageBoxImage.Question,
                                          MessageBoxStyleHelper.OkToOpen());
           
            // Any result other than OK counts as a refusal.
            return (result == MessageBoxResult.OK);
        }
        
        /// <summary>
        /// Path.GetFileName strips any folder part of the stored name, so the copy always lands
        /// directly in the temp folder. For example, if "report.pdf" exists, it tries
        /// "report-1.pdf", then "report-2.pdf", and so on.
        /// </summary>
        private static string GetFullPath(string fileName)
        {
            //1) Get a temporary file name with the correct extension
            fileName = Path.GetFileName(fileName);
            var fullPath = Path.Combine(Path.GetTempPath(), fileName);

            //2) Check to see if a file with that name exists already, and if so, add a suffix until we find a non existent file name
            var name      = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);
            var suffix    = 0;

            // Stops at the first name with no existing file. The suffix counts up from 1 and keeps
            // the original extension.
            while (File.Exists(fullPath))
            {
                fileName = string.Format("{0}-{1}{2}", name, ++suffix, extension);
                fullPath = Path.Combine(Path.GetTempPath(), fileName);
            }

            return fullPath;
        }
        
        /// <summary>
        /// Returns true only after the reader has finished writing and both the stream and the
        /// reader are disposed.
        /// </summary>
        private static bool RetrieveAttachment(Window parent, string fullPath, string attachedDataID)
        {
            //Retrieve and save the file
            try
            {
                //Get the connection
                using (var reader = new AttachmentReader(DataRepository.Current))
                {
                    //Open/Create the file
                    using (var fs = File.Open(fullPath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        //Get the attachment
                        reader.RetrieveAttachment(attachedDataID, fs);
                    }
                }

                return true;
            }
            catch (InvalidOperationException invalidOperationException)
            {
                // An InvalidOperationException is reported as a failed database connection and,
                // unlike the other cases, is not logged. Without a parent window, the caption
                // falls back to the Database label.
                MessageBox.Show(parent, string.Format(FormLabels.DatabaseConnectFailed, invalidOperationException.Message), 
                                (parent != null) ? parent.Title : FormLabels.Database, 
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (IOException ioException)
            {
                LoggingWrapper.Error("Error retrieving attached file " + fullPath, ioException);

                MessageBox.Show(string.Format(FormLabels.ErrorRetrievingAttachedFile, fullPath, ioException.Message),
                                FormLabels.RetrieveAttachedFile, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (AttachmentException attachmentException)
            {
                LoggingWrapper.Error("Error retrieving attached file " + fullPath, attachmentException);

                MessageBox.Show(string.Format(FormLabels.ErrorRetrievingAttachedFile, fullPath, attachmentException.Message),
                                FormLabels.RetrieveAttachedFile, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Reached only after one of the three caught exceptions. Any other exception type
            // propagates to the caller.
            return false;
        }
        
        private static void OpenFile(string fullPath)
        {
            try
            {
                // UseShellExecute hands the path to the shell, which opens it with whatever
                // program is associated with its extension.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fullPath) { UseShellExecute = true });
            }
            catch (System.ComponentModel.Win32Exception win32Exception)
            {
                // A Win32Exception means the shell could not start the file. It is logged and
                // shown, and not rethrown.
                LoggingWrapper.Error("Error opening attached file " + fullPath, win32Exception);

                MessageBox.Show(string.Format(FormLabels.ErrorOpeningFile, fullPath, win32Exception.Message),
                                FormLabels.OpenAttachedFile, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region SaveAttachment(parentWindow, document)
        /// <summary>
        /// Retrieves and then saves the document attachment to a specified location.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="document">The document.</param>
        public static void SaveAttachment(Window parent, PR3Document document)
        {
            // Same guard as OpenAttachment. Saving has no blocked-extension check, because the
            // file is only written, never run.
            if (document == null || string.IsNullOrWhiteSpace(document.AttachedDataID)) return;

            // The same "PREVIEW" prefix test picks a temp-file copy over streaming from the
            // repository.
            if (document.AttachedDataID.StartsWith("PREVIEW"))
            {
                SavePackageAttachment(parent, document);
            }
            else
            {
                SaveDatabaseAttachment(parent, document);
            }
        }

        private static void SaveDatabaseAttachment(Window parent, PR3Document document)
        {
            //Display a SaveFileDialog and ask the user for the file name
            var filename = WindowHelpers.ShowSaveFileSelector(null, string.Empty, null, document.Filename, null);

            //If there's no filename, then return
            if (filename == null) return;

            //If the user has changed the extension, warn them that this could cause problems when trying to open this file later
            string oldExtension;
            string newExtension;
            if (UserHasChangedExtension(filename, document.FileExtension, out oldExtension, out newExtension))
            {
                // Declining the warning cancels the save before any file is touched.
                if (!PromptForSave(parent, string.Format(FormLabels.AttachmentExtensionWarning, oldExtension, newExtension))) return;
            }

            //Retrieve and save the file
            try
            {
                //Get the connection
                using (var reader = new AttachmentReader(DataRepository.Current))
                {
                    //Create/Overwrite the file
                    using (var fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite))
                    {
                        //Get the attachment
                        reader.RetrieveAttachment(document.AttachedDataID, fs);
                    }
                }
            }
            catch (InvalidOperationException invalidOperationException)
            {
                MessageBox.Show(parent, string.Format(FormLabels.DatabaseConnectFailed, invalidOperationException.Message),
                                (parent != null) ? parent.Title : FormLabels.Database,
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (IOException ioException)
            {
                LoggingWrapper.Error("Error saving attached file " + filename, ioException);

                MessageBox.Show(string.Format(FormLabels.ErrorSavingAttachedFile, filename, ioException.Message),
                                FormLabels.RetrieveAttachedFile, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (AttachmentException attachmentException)
            {
                LoggingWrapper.Error("Error saving attached file " + filename, attachmentException);

                MessageBox.Show(string.Format(FormLabels.ErrorSavingAttachedFile, filename, attachmentException.Message),
                                FormLabels.RetrieveAttachedFile, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Public, and unlike SaveAttachment it has no null check. A direct caller must pass a
        /// document whose AttachmentTempFile exists.
        /// </summary>
        public static void SavePackageAttachment(Window parent, PR3Document document)
        {
            //Display a SaveFileDialog and ask the user for the file name
            var filename = WindowHelpers.ShowSaveFileSelector(null, string.Empty, null, document.Filename, null);

            //If there's no filename, then return
            if (filename == null) return;

            //If the user has changed the extension, warn them that this could cause problems when trying to open this file later
            string oldExtension;
            string newExtension;
            if (UserHasChangedExtension(filename, document.FileExtension, out oldExtension, out newExtension))
            {
                if (!PromptForSave(parent, string.Format(FormLabels.AttachmentExtensionWarning, oldExtension, newExtension))) return;
            }

            //Retrieve and save the file
            try
            {
                // The final true lets the copy overwrite a file at the chosen path.
                File.Copy(document.AttachmentTempFile, filename, true);
            }
            catch (Exception exception)
            {
                LoggingWrapper.Error("Error saving attached file " + filename, exception);

                MessageBox.Show(string.Format(FormLabels.ErrorSavingAttachedFile, filename, exception.Message),
                                FormLabels.RetrieveAttachedFile, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Both extensions are lowercased, so ".PDF" and "out.pdf" count as unchanged.
        /// Path.GetExtension includes the dot, so the two match only if FileExtension is stored
        /// with its dot as well. A blank stored extension becomes empty, so any new extension
        /// counts as a change, while a target with no extension does not.
        /// </summary>
        private static bool UserHasChangedExtension(string filename, string documentFileExtension, out string oldExtension, out string newExtension)
        {
            oldExtension = (!string.IsNullOrWhiteSpace(documentFileExtension)) 
                                ? documentFileExtension.ToLower()
                                : string.Empty;

            newExtension = Path.GetExtension(filename).ToLower();

            return (oldExtension != newExtension);
        }

        /// <summary>
        /// Uses a warning icon with OK/Cancel buttons. Only OK lets the save go ahead.
        /// </summary>
        private static bool PromptForSave(Window parent, string message)
        {
            var result = MessageBox.Show(parent, 
                                          message,
                                          FormLabels.SaveAttachedFile, 
                                          MessageBoxButton.OKCancel, 
                                          MessageBoxImage.Warning,
                                          MessageBoxStyleHelper.OkToSave());
           
            return (result == MessageBoxResult.OK);
        }
        #endregion
    }
}
