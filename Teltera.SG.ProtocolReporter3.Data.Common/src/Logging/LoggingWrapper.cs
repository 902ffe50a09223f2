/*
 * Static facade over NLog that logs at Debug, Info, Warn or Error under a logger named after the
 * calling class. Every message, including formatted ones after string.Format, is made single-line
 * and reduced to an allowed character set before it is logged. The exception overloads append the
 * exception type and stack trace, then recurse into the inner exception. The static constructor
 * loads NLog.config once, before first use.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.Logging
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using NLog;
    using NLog.Config;

    public static class LoggingWrapper
    {
        private static Regex NEWLINES = new Regex(@"[\r\n]", RegexOptions.Compiled);
        /// <summary>
        /// Matches any character outside printable ASCII, the Latin-1 range from ¡ to ÿ, space and
        /// tab; each match is escaped by ReplaceCharacters.
        /// </summary>
        private static Regex WHITELIST = new Regex(@"[^!""#$%&'()*+,-\./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ\[\\\]^_`abcdefghijklmnopqrstuvwxyz{|}~¡¢£¤¥¦§¨©ª«¬" + "\u00AD" + @"®¯°±²³´µ¶·¸¹º»¼½¾¿ÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖ×ØÙÚÛÜÝÞßàáâãäåæçèéêëìíîïðñòóôõö÷øùúûüýþÿ \t]", RegexOptions.Compiled);

        private const string SPACE = " ";
        private const string REPLACEMENT = "[[{0}]]";

        public static void Debug(string message)
        {
            GetLogger().Debug(Sanitize(message));
        }

        public static void Debug(string message, params object[] args)
        {
            GetLogger().Debug(SanitizeMessageWithFormat(message, args));
        }

        public static void Info(string message)
        {
            GetLogger().Info(Sanitize(message));
        }

        public static void Info(string message, params object[] args)
        {
            GetLogger().Info(SanitizeMessageWithFormat(message, args));
        }

        public static void Warn(string message)
        {
            GetLogger().Warn(Sanitize(message));
        }

        public static void Warn(string message, params object[] args)
        {
            GetLogger().Warn(SanitizeMessageWithFormat(message, args));
        }

        public static void Warn(string message, Exception ex)
        {
            GetLogger().Warn(SanitizeMessageWithException(message, ex));

            if (ex != null && ex.InnerException != null)
            {
                // Each inner exception becomes its own entry, walking the chain down to the
                // innermost one.
                Warn("INNER EXCEPTION", ex.InnerException);
            }
        }

        public static void Error(string message)
        {
            GetLogger().Error(Sanitize(message));
        }

        public static void Error(string message, params object[] args)
        {
            GetLogger().Error(SanitizeMessageWithFormat(message, args));
        }

        public static void Error(string message, Exception ex)
        {
            GetLogger().Error(SanitizeMessageWithException(message, ex));

            if (ex != null && ex.InnerException != null)
            {
                Error("INNER EXCEPTION", ex.InnerException);
            }
        }

        private static string SanitizeMessageWithFormat(string message, params object[] args)
        {
            return Sanitize(string.Format(message, args));
        }

        private static string SanitizeMessageWithException(string message, Exception ex)
        {
            // Only the message is sanitized; the exception type name and stack trace are appended
            // unchanged, separated by CRLF.
            return string.Format("{0}: {1}\r\n{2}", Sanitize(message), ex.GetType().FullName, ex.StackTrace);
        }

        private static string Sanitize(string text)
        {
            string filteredText = NEWLINES.Replace(text, SPACE);
            // Newlines become spaces first, so they are never escaped. For example, a\r\nb becomes
            // a, two spaces, b; a tab survives; and control character 1 becomes [[1]].
            return WHITELIST.Replace(filteredText, new MatchEvaluator(ReplaceCharacters));
        }

        private static string ReplaceCharacters(Match m)
        {
            StringBuilder sb = new StringBuilder();
            char[] characters = m.Value.ToCharArray();
            foreach (char c in characters)
            {
                // Each UTF-16 unit is written as its decimal code: an en dash (U+2013) becomes
                // [[8211]], and a character outside the basic plane gives two codes.
                sb.Append(string.Format(REPLACEMENT, (int)c));
            }

            return sb.ToString();
        }

        static LoggingWrapper()
        {
            try
            {
                LogManager.Configuration = new XmlLoggingConfiguration("NLog.config");
            }
            catch (Exception ex)
            {
                // On failure, this warning goes through whatever configuration NLog already has.
                Warn("Failed to initialize logger with NLog.config.", ex);
            }
        }

        private static Logger GetLogger()
        {
            return LogManager.GetLogger(GetCallingClassName());
        }

        private static string GetCallingClassName()
        {
            string className;
            Type declaringType;
            // Frames 0 to 2 are this method, GetLogger and the public logging method, so frame 3
            // is the caller. For an inner exception logged through recursion, frame 3 is the outer
            // Warn or Error, so that entry is named after this class.
            int skipFrames = 3;
            // Steps outward while the frame's type comes from mscorlib.dll, so framework frames
            // between the caller and this class are skipped.
            do
            {
                StackFrame frame = new StackFrame(skipFrames, false);
                if (null == frame)
                    return "Main";
                MethodBase method = frame.GetMethod();
                // A frame with no method gives the logger name Main.
                if (null == method)
                    return "Main";
                declaringType = method.DeclaringType;
                // A method without a declaring type is named by its method name alone.
                if (null == declaringType)
                {
                    className = method.Name;
                    break;
                }
                skipFrames++;
                className = declaringType.FullName;
            } while (declaringType.Module != null && declaringType.Module.Name.Equals("mscorlib.dll", StringComparison.OrdinalIgnoreCase));

            return className;
        }
    }
}
