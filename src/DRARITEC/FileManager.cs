/*
 * Thin static wrappers over System.IO file calls.
 */
using System.IO;

namespace DRARITEC
{
    // Whole-file text access for editor tools.
    public static class FileManager
    {
        public static bool GetFileExists(string path) => File.Exists(path);

        public static void CreateFile(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // CreateDirectory first makes any missing folders. The stream from File.Create is
            // closed at once, so later calls can open the empty file.
            File.Create(path).Close();
        }

        public static void AppendFileContents(string path, string text) => File.AppendAllText(path, text);

        public static string GetFileContents(string path) => File.ReadAllText(path);

        public static void SetFileContents(string path, string text) => File.WriteAllText(path, text);
    }
}
