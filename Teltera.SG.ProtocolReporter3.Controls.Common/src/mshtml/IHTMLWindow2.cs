/*
 * Declares a COM interop view of an HTML window that exposes only an indexed frame lookup and the
 * window's document, each tied to its COM member by dispatch ID.
 */
namespace mshtml {
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    

    [Guid("332C4427-26CB-11D0-B483-00C04FD90119")]
    [TypeIdentifier()]
    [ComImport()]
    [DefaultMember("item")]
    public interface IHTMLWindow2 : IHTMLFramesCollection2 {
        /// <summary>
        /// pvarIndex and the result are marshaled as VARIANTs, so the index may hold any type the
        /// COM object accepts.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object item([In] [MarshalAs(UnmanagedType.Struct)] ref object pvarIndex);
        
        /// <summary>
        /// The getter returns the window's loaded document as an IHTMLDocument2 interface.
        /// </summary>
        [DispId(1151)]
        IHTMLDocument2 document {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1151)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
