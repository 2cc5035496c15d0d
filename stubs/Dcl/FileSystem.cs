// Stand-in for the controller client library: the controller's file system, on this machine's
// paths; relative paths are taken from CurrentDirectory.
using System;
using System.IO;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl
{
    public class FileSystem : IDisposable
    {
        public FileSystem()
        {
            CurrentDirectory = DclBase.ControllerUrl;
        }

        public string CurrentDirectory { get; set; }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(Full(path));
        }

        public bool FileExists(string path)
        {
            return File.Exists(Full(path));
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(Full(path));
        }

        public void RemoveFile(string path)
        {
            if (!FileExists(path))
            {
                throw new GeneralException(ReturnCodeRobAPI.rrNotExist, "No file " + path);
            }
            File.Delete(Full(path));
        }

        public void GetFileUsingPath(string source, string destination)
        {
            File.Copy(Full(source), destination, true);
        }

        public void GetFiles(string path, out DclFileInfo[] files)
        {
            string folder = Full(path);
            if (!Directory.Exists(folder))
            {
                throw new GeneralException(ReturnCodeRobAPI.rrNotExist, "No folder " + folder);
            }
            files = new[] { ".", ".." }
                .Concat(Directory.GetFileSystemEntries(folder).Select(Path.GetFileName))
                .Select(name => new DclFileInfo { Name = name })
                .ToArray();
        }

        string Full(string path)
        {
            return Path.Combine(CurrentDirectory, path);
        }

        public void Dispose()
        {
        }
    }
}
