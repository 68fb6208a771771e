/*
 * Returns the trimmed text of setting_<name>.txt from the working directory.
 */
using System.IO;

public static class SettingsReader 
{
    public static string ReadSetting(string name)
    {
        return File.ReadAllText(Path.Combine(Path.GetFullPath("."), $"setting_{name}.txt")).Trim();
    } 
} 
