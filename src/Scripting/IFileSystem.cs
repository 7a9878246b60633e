/*
 * COM-imported file system interface type, declared with no members.
 */
namespace Scripting
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("0AB5A3D0-E5B6-11D0-ABF5-00A0C90FFFC0"), TypeIdentifier]
    public interface IFileSystem
    {
    }
}
