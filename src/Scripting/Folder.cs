/*
 * COM-imported folder interface exposing only its Path, marshaled as a BSTR.
 */
namespace Scripting
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("C7C3F5A2-88A3-11D0-ABCB-00A0C90FFFC0"), TypeIdentifier]
    public interface Folder
    {
        [DispId(0)]
        string Path { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
