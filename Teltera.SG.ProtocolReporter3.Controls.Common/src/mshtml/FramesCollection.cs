/*
 * Embedded COM declaration of the MSHTML frames collection, matched by its GUID.
 */
namespace mshtml
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  [TypeIdentifier]
  [Guid("332C4426-26CB-11D0-B483-00C04FD90119")]
  [ComImport]
  public interface FramesCollection : IHTMLFramesCollection2
  {
  }
}
