/*
 * Declares a COM interop view of the MSHTML document interface that exposes only the frames
 * collection, execCommand and the parent window. Each member is reached through its DispId on the
 * underlying COM object.
 */
namespace mshtml
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  [TypeIdentifier]
  [Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
  [ComImport]
  public interface IHTMLDocument2 : IHTMLDocument
  {
      [DispId(1019)]
      FramesCollection frames
      {
          [MethodImpl(MethodImplOptions.InternalCall), DispId(1019)]
          [return: MarshalAs(UnmanagedType.Interface)]
          get;
      }

      /// <summary>
      /// The command identifier is marshalled as a BSTR, showUI defaults to false, and value
      /// travels as a VARIANT.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1065)]
      bool execCommand([In, MarshalAs(UnmanagedType.BStr)] string cmdID, [In, Optional, DefaultParameterValue(false)] bool showUI, [Optional, MarshalAs(UnmanagedType.Struct), In] object value);

      [DispId(1034)]
      IHTMLWindow2 parentWindow
      {
          [MethodImpl(MethodImplOptions.InternalCall), DispId(1034)]
          [return: MarshalAs(UnmanagedType.Interface)]
          get;
      }
  }
}
