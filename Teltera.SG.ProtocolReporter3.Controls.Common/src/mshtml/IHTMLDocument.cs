/*
 * Embedded COM declaration of the MSHTML document interface, matched by GUID.
 */
namespace mshtml
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  [TypeIdentifier]
  [Guid("626FC520-A41E-11CF-A731-00A0C9082637")]
  [ComImport]
  public interface IHTMLDocument
  {
  }
}
