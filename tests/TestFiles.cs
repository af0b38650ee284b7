/*
 * Locates the photo and clip in a data folder beside the test assembly. Each instance gets its own
 * randomly named folder under the system temp path, which Dispose deletes with all its contents.
 */
using System;
using System.IO;
using System.Reflection;

namespace com.mivenia.metadata.tests
{
    /// <summary>
    /// the files under data/ and a temporary folder for copies of them
    /// </summary>
    public sealed class TestFiles : IDisposable
    {
        private static readonly string DataFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "data");

        public static readonly string Photo = Path.Combine(DataFolder, "photo.jpg");
        public static readonly string Clip = Path.Combine(DataFolder, "clip.mp4");

        public string Folder { get; private set; }

        public TestFiles()
        {
            Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Folder);
        }

        public string Copy(string source, string relativePath)
        {
            var path = Path.Combine(Folder, relativePath);
            // Creating the parent first lets relative paths such as keep/a.jpg land in subfolders;
            // File.Copy throws if the target already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(source, path);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
