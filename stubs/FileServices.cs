// Stand-in for the maker's file services library: files are read and written in a local folder.
using System.IO;

namespace DRAVEVIO.Robotics.Paint.IO.FileServices
{
    public abstract class FileServices
    {
        public abstract Stream Get(string name);

        public abstract File CreateFile(string name);
    }

    public class File
    {
        private readonly string m_Path;

        public File(string path)
        {
            m_Path = path;
        }

        /// <summary>
        /// Opens the file for writing; an existing file is replaced.
        /// </summary>
        public Stream GetWriteStream()
        {
            return new FileStream(m_Path, FileMode.Create, FileAccess.Write);
        }
    }
}

namespace DRAVEVIO.Robotics.Paint.IO.FileServices.Local
{
    public class LocalFileServices : FileServices
    {
        private readonly string m_RootFolder;

        public LocalFileServices(string rootFolder)
        {
            m_RootFolder = rootFolder;
        }

        public override Stream Get(string name)
        {
            return new FileStream(Path.Combine(m_RootFolder, name), FileMode.Open, FileAccess.Read);
        }

        public override File CreateFile(string name)
        {
            Directory.CreateDirectory(m_RootFolder);
            return new File(Path.Combine(m_RootFolder, name));
        }
    }
}
