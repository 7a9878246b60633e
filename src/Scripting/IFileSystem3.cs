/*
 * COM interface that looks up special folders and deletes files, with each member bound to its
 * dispatch ID. The Force flag on DeleteFile is optional and defaults to false when it is omitted.
 */
namespace Scripting
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("2A0B9D10-4B87-11D3-A97A-00104B365C9F"), TypeIdentifier]
    public interface IFileSystem3 : IFileSystem
    {
        [DispId(10014), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Folder GetSpecialFolder([In] SpecialFolderConst SpecialFolder);
        [DispId(1200), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DeleteFile([In, MarshalAs(UnmanagedType.BStr)] string FileSpec, [In, Optional, DefaultParameterValue(false)] bool Force);
    }
}
