/*
 * Folders that GetSpecialFolder can look up; the members take the values 0, 1 and 2 in order.
 */
namespace Scripting
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("420b2830-e718-11cf-893d-00a0c9054228", "Scripting.SpecialFolderConst")]
    public enum SpecialFolderConst
    {
        WindowsFolder,
        SystemFolder,
        TemporaryFolder
    }
}
