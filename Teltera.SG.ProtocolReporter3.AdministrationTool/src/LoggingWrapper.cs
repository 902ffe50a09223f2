/*
 * Static front end over NLog that loads NLog.config once, names each logger after the class that
 * called into it, and scrubs messages before they are written. Each public level method gets a
 * logger through a stack walk, then passes its text through Sanitize, either directly, after
 * string.Format, or with an exception's type name and stack trace appended. Sanitize turns CR and
 * LF into spaces and rewrites each character outside an allowed set as its numeric code in double
 * brackets, so the sanitized text stays on one line.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using NLog;
using NLog.Config;
using NLog.Targets;


namespace Teltera.SG.ProtocolReporter3.AdministrationTool {
  using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using NLog;
using NLog.Config;
using NLog.Targets;

public static class LoggingWrapper {
    /// <summary>
    /// Matches a single CR or LF, and each is replaced on its own, so a CRLF pair becomes two
    /// spaces.
    /// </summary>
    private static Regex NEWLINES = new Regex( @"[\r\n]", RegexOptions.Compiled );
    /// <summary>
    /// Negated character class: it matches any one character that is not printable ASCII, in the
    /// U+00A1 to U+00FF block (soft hyphen included), a space or a tab. No quantifier follows the
    /// class, so each match is exactly one UTF-16 char.
    /// </summary>
    private static Regex WHITELIST = new Regex( @"[^" +
      // WARNING: changes to whitespace within this string can be significant.
      "!\"#$%&'()*+,-\\./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ" +
      "\\[\\\\\\]^_`abcdefghijklmnopqrstuvwxyz{|}~" +
      "¡¢£¤¥¦§¨©ª«¬\u00AD®¯°±²³´µ¶·¸¹º»¼½¾¿" +
      "ÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖ×ØÙÚÛÜÝÞßàáâãäåæçèéêëìíîïðñòóôõö÷øùúûüýþÿ" +
      " \\t]", RegexOptions.Compiled );

    private const string SPACE = " ";
    /// <summary>
    /// Template for one replaced character; {0} receives the char's integer code.
    /// </summary>
    private const string REPLACEMENT = "[[{0}]]";

    /// <summary>
    /// Runs once, before the class is first used. If the config file cannot be loaded, the failure
    /// is reported through this class's own Warn and logging carries on without that file's
    /// settings.
    /// </summary>
    static LoggingWrapper(){
      try {
        LogManager.Configuration = new XmlLoggingConfiguration("NLog.config");
      } catch (Exception ex) {
        Warn("Failed to initialize logger with NLog.config.", ex);
      }
    }

    private static NLog.Logger GetLogger() {
      return LogManager.GetLogger(GetCallingClassName());
    }

    /// <summary>
    /// Frame 0 is this method, 1 is GetLogger and 2 is the public level method, so index 3 is the
    /// code that called the wrapper. A frame whose declaring type lives in mscorlib.dll is skipped
    /// and the next one is tried. A method with no declaring type ends the walk and its bare method
    /// name is used.
    /// </summary>
    private static string GetCallingClassName() {
      // adjust for wrapping
      int i = 3;
      string name;
      while(true) {
        var method = new StackFrame(i).GetMethod();
        var type = method.DeclaringType;
        if( type == null ) {
          name = method.Name;
          break;
        }
        i++;
        // The name is set before the module check, so when the loop stops here it returns the
        // first type outside mscorlib.
        name = type.FullName;
        if( !type.Module.Name.Equals( "mscorlib.dll", StringComparison.OrdinalIgnoreCase ) ) break;
      }

      return name;
    }

    public static void Debug(string message)
    {
      var logger = GetLogger();
      logger.Debug(Sanitize(message));
    }
    public static void Debug(string message, params Object[] args){
      var logger = GetLogger();
      logger.Debug(SanitizeMessageWithFormat(message, args));
    }
    public static void Info(string message){
      var logger = GetLogger();
      logger.Info(Sanitize(message));
    }
    public static void Info(string message, params Object[] args){
      var logger = GetLogger();
      logger.Info(SanitizeMessageWithFormat(message, args));
    }
    public static void Warn(string message){
      var logger = GetLogger();
      logger.Warn(Sanitize(message));
    }
    public static void Warn(string message, params Object[] args){
      var logger = GetLogger();
      logger.Warn(SanitizeMessageWithFormat(message, args));
    }
    public static void Warn(string message, Exception ex) {
      var logger = GetLogger();
      logger.Warn(SanitizeMessageWithException(message, ex));
    }
    public static void Error(string message){
      var logger = GetLogger();
      logger.Error(Sanitize(message));
    }
    public static void Error(string message, params Object[] args){
      var logger = GetLogger();
      logger.Error(SanitizeMessageWithFormat(message, args));
    }
    public static void Error(string message, Exception ex) {
      var logger = GetLogger();
      logger.Error(SanitizeMessageWithException(message, ex));
    }

    /// <summary>
    /// Formats arguments, then replaces CR and LF with spaces and characters outside
    /// the whitelist with their bracketed character code, e.g. "[[8226]]".
    /// </summary>
    /// <param name="message"></param>
    /// <param name="args"></param>
    /// <returns></returns>
    private static string SanitizeMessageWithFormat(string message, params Object[] args){
      // Formatting happens before sanitizing, so characters that come in through args are scrubbed
      // as well.
      return Sanitize( string.Format( message, args ) );
    }

    /// <summary>
    /// Sanitizes the message, then appends the exception type and stack trace.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="ex"></param>
    /// <returns></returns>
    private static string SanitizeMessageWithException(string message, Exception ex) {
      // Only the message is sanitized; the exception type name and stack trace are appended
      // unchanged after a CRLF, so these entries span several lines. A null StackTrace is rendered
      // as empty by Format.
      string template = "{0}: {1}\r\n{2}";
      return string.Format(template, Sanitize( message ), ex.GetType().FullName, ex.StackTrace );
    }

    private static string Sanitize(string text){
      // Newlines are replaced first so they become spaces rather than bracketed codes; "a\r\nb"
      // gives "a  b", while a tab is left as is.
      string trimmed = NEWLINES.Replace( text, SPACE );
      return WHITELIST.Replace( trimmed, ReplaceCharacters );
    }

    /// <summary>
    /// Converts matched characters to a bracketed character code.
    /// </summary>
    /// <param name="m"></param>
    /// <returns></returns>
    private static string ReplaceCharacters( Match m ) {
      // A character outside the BMP arrives as two separate matches, one per surrogate; U+1F600
      // becomes "[[55357]][[56832]]".
      var builder = new StringBuilder();
      foreach( char c in m.Value.ToCharArray() ) {
          builder.Append( string.Format( REPLACEMENT, (int) c ) );
      }

      return builder.ToString();
    }
  }
}
