/*
 * Stores the remembered email and server address as JSON, and loads defaults when the file is
 * missing or cannot be read.
 */
using System;
using System.IO;
using System.Text.Json;

namespace ZalleVo;

/// <summary>
/// Explicit-consent login convenience. Only the email and server address are stored in
/// %LOCALAPPDATA%\ZalleVo\login.json. Passwords are never saved.
/// </summary>
public class LoginSettings
{
    public string Email { get; set; } = "";
    public string Server { get; set; } = "https://chat.example";
    private static string FileName => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalleVo", "login.json");

    public static LoginSettings Load(string? fileName = null)
    {
        // A read or parse failure, or a JSON null, yields a fresh instance with the default
        // server.
        try { return JsonSerializer.Deserialize<LoginSettings>(File.ReadAllText(fileName ?? FileName)) ?? new(); }
        catch { return new(); }
    }

    public static void Save(string email, string server, bool remember, string? fileName = null)
    {
        var path = fileName ?? FileName;
        // When remember is false, any previously saved file is removed instead of being left
        // behind.
        if (!remember)
        {
            if (File.Exists(path)) File.Delete(path);
            return;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Only the email is trimmed; the server address is stored exactly as given.
        File.WriteAllText(path, JsonSerializer.Serialize(new LoginSettings { Email = email.Trim(), Server = server }));
    }
}
