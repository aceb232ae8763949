// The game's file helper for the data it caches on disk (callers pass full paths under
// Application.persistentDataPath). A missing file reads as "".
using System.IO;

public static class AcuteIO
{
    public static void WriteTextToFile(string path, string text)
    {
        string directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }
        File.WriteAllText(path, text);
    }

    public static string GetTextFromFile(string path)
    {
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }

    public static bool DoesFileExists(string path)
    {
        return File.Exists(path);
    }

    // Deletes everything inside the directory, keeping the directory itself.
    public static void ClearDirectory(string path)
    {
        if (!Directory.Exists(path))
        {
            return;
        }
        foreach (string file in Directory.GetFiles(path))
        {
            File.Delete(file);
        }
        foreach (string directory in Directory.GetDirectories(path))
        {
            Directory.Delete(directory, true);
        }
    }

    public static string[] GetAllFilePathsInFolder(string path)
    {
        return Directory.Exists(path) ? Directory.GetFiles(path) : new string[0];
    }
}
