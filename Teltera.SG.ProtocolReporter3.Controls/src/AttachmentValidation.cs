using System;
using System.Collections.Generic;
using System.IO;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Which attached files may be attached and opened: program and script files are blocked, files that
    /// can carry macros or active content are opened only after a warning. Extensions are given with
    /// their leading dot (as Path.GetExtension returns them) and compared without regard to case.
    /// </summary>
    public static class AttachmentValidation
    {
        private static readonly HashSet<string> BlockedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".exe", ".com", ".bat", ".cmd", ".scr", ".pif", ".msi", ".msp", ".cpl", ".dll", ".sys", ".lnk", ".reg",
            ".vb", ".vbs", ".vbe", ".js", ".jse", ".ws", ".wsf", ".wsh", ".wsc", ".ps1", ".psm1", ".hta", ".jar", ".application"
        };

        private static readonly HashSet<string> WarnExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".htm", ".html", ".mht", ".mhtml", ".xml", ".svg", ".url", ".docm", ".dotm", ".xlsm", ".xltm", ".xlam", ".pptm", ".potm", ".ppam",
            ".zip", ".7z", ".rar", ".cab", ".iso"
        };

        public static bool IsExtensionBlocked(string extension)
        {
            return !String.IsNullOrWhiteSpace(extension) && BlockedExtensions.Contains(extension.Trim());
        }

        public static bool IsFilenameBlocked(string filename)
        {
            return !String.IsNullOrWhiteSpace(filename) && IsExtensionBlocked(Path.GetExtension(filename));
        }

        public static bool WarnBeforeOpeningExtension(string extension)
        {
            return !String.IsNullOrWhiteSpace(extension) && WarnExtensions.Contains(extension.Trim());
        }
    }
}
