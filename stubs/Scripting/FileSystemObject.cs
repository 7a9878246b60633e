// Stand-in for the Scripting runtime's FileSystemObject (scrrun.dll), which this machine lacks:
// the temporary folder (the only special folder PfxHelper asks for) and file deletion, through
// System.IO.
namespace Scripting
{
    using System.IO;

    public class FileSystemObject : IFileSystem3
    {
        public Folder GetSpecialFolder(SpecialFolderConst SpecialFolder)
        {
            return new LocalFolder(Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar));
        }

        public void DeleteFile(string FileSpec, bool Force = false)
        {
            if (!File.Exists(FileSpec))
            {
                throw new FileNotFoundException("File not found", FileSpec);
            }
            if (Force)
            {
                File.SetAttributes(FileSpec, FileAttributes.Normal);
            }
            File.Delete(FileSpec);
        }

        private class LocalFolder : Folder
        {
            private readonly string _path;

            public LocalFolder(string path)
            {
                _path = path;
            }

            public string Path
            {
                get { return _path; }
            }
        }
    }
}
