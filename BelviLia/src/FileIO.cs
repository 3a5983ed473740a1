/*
 * Reads a whole text file into one string, or writes a string to a file, through System.IO.File.
 */
namespace BelviLia
{
    using System.IO;

    public static class FileIO
    {
        public static string ReadFromTextFile(string path)
        {
            return File.ReadAllText(path);
        }

        // the file is overwritten
        public static void WriteToTextFile(string path, string text)
        {
            File.WriteAllText(path, text);
        }
    }
}
