/*
 * Thin wrappers over File that read or write a whole text file in one call.
 */
using System.IO;

namespace ZaldaNo.Utils
{
    class FileUtil
    {
        public static string ReadTextFile(string path)
        {
            return File.ReadAllText(path);
        }

        // Replaces whatever the file held.
        public static void WriteTextFile(string path, string text)
        {
            File.WriteAllText(path, text);
        }
    }
}
