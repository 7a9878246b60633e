// Stand-in for the Scripting runtime's FileSystemObject (scrrun.dll), which this machine lacks:
// the special folders and file deletion that PfxHelper calls, done through System.IO.
namespace Scripting
{
    using System;
    using System.IO;

    public class FileSystemObject : IFileSystem3
    {
        public Folder GetSpecialFolder(SpecialFolderConst SpecialFolder)
        {
            switch (SpecialFolder)
            {
                case SpecialFolderConst.TemporaryFolder:
                    return new LocalFolder(Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar));
                case SpecialFolderConst.SystemFolder:
                    return new LocalFolder(Environment.SystemDirectory);
                default:
                    return new LocalFolder(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            }
        }

        public void DeleteFile(string FileSpec, bool Force = false)
        {
            string path = FileSpec.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found", FileSpec);
            }
            if (Force)
            {
                File.SetAttributes(path, FileAttributes.Normal);
            }
            File.Delete(path);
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
