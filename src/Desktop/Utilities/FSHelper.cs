using System.Diagnostics;
using System.Text;

namespace Desktop.Utilities;

/// <summary>
/// File-system helpers for the stored files and the exported folders.
/// </summary>
public static class FSHelper
{
    /// <summary>
    /// Longest full path Windows accepts (MAX_PATH less the closing null).
    /// </summary>
    public const int MaxPathLength = 259;

    private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars()
        .Concat("\\/:*?\"<>|").Distinct().ToArray();

    private static readonly char[] InvalidPathChars = Path.GetInvalidPathChars()
        .Concat("*?\"<>|").Distinct().ToArray();

    /// <summary>
    /// Whether a file of this name, stored in the deepest file folder of a session, would pass
    /// MaxPathLength.
    /// </summary>
    public static bool IsFileNameTooLong(string fileName)
    {
        var deepestDir = Settings.FileDirs.Values.OrderByDescending(d => d.Length).First();

        return Path.Combine(Settings.RootDir, Guid.Empty.ToString(), deepestDir, fileName ?? string.Empty).Length > MaxPathLength;
    }

    /// <summary>
    /// Replaces the characters of the file name that the target encoding can't hold with '_', so
    /// that the name survives a ZIP entry written in that encoding.
    /// </summary>
    public static string EncodeFileName(Encoding source, Encoding target, string path)
    {
        var strict = Encoding.GetEncoding(target.CodePage, new EncoderReplacementFallback("_"), DecoderFallback.ReplacementFallback);
        var name = Path.GetFileName(path);
        var encoded = strict.GetString(Encoding.Convert(source, strict, source.GetBytes(name)));

        return Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, encoded);
    }

    /// <summary>
    /// Returns the path itself when no file is there, else the first free "name (n).ext" beside it.
    /// </summary>
    public static string GetFileNamePluPlusIfExistsPath(string path)
    {
        var dir = Path.GetDirectoryName(path) ?? string.Empty;
        var name = Path.GetFileNameWithoutExtension(path);
        var extension = Path.GetExtension(path);
        var result = path;

        for (var i = 1; File.Exists(result); i++)
        {
            result = Path.Combine(dir, $"{name} ({i}){extension}");
        }

        return result;
    }

    /// <summary>
    /// Shortens the file name, keeping its extension, until the full path fits MaxPathLength.
    /// </summary>
    public static string TrimFileName(string path)
    {
        var excess = path.Length - MaxPathLength;

        if (excess <= 0) { return path; }

        var name = Path.GetFileNameWithoutExtension(path);
        var extension = Path.GetExtension(path);

        return Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, name.Substring(0, Math.Max(1, name.Length - excess)) + extension);
    }

    /// <summary>
    /// Opens the file with the default application; a missing file gives false.
    /// </summary>
    public static bool ShellExecuteFile(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path)) { return false; }

        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        return true;
    }

    /// <summary>
    /// Replaces the characters a Windows path can't hold with '_'; separators and the drive colon
    /// stay.
    /// </summary>
    public static string GetValidPath(string path) => Replace(path, InvalidPathChars).Trim();

    /// <summary>
    /// Replaces the characters a Windows file name can't hold, separators included, with '_'.
    /// </summary>
    public static string GetValidFileName(string name) => Replace(name, InvalidFileNameChars).Trim();

    private static string Replace(string value, char[] invalid)
    {
        var builder = new StringBuilder(value ?? string.Empty);

        for (var i = 0; i < builder.Length; i++)
        {
            if (Array.IndexOf(invalid, builder[i]) >= 0) { builder[i] = '_'; }
        }

        return builder.ToString();
    }
}
