using Desktop.Model.Abstract;
using System.Text;

namespace Desktop;

/// <summary>
/// Where the sessions' files are kept and how ZIP entry names are encoded.
/// </summary>
public static class Settings
{
    /// <summary>
    /// Folder of the session folders, beside Data.db in the working directory. It ends with a
    /// separator, so that removing it from a full path leaves a relative path.
    /// </summary>
    public static readonly string RootDir = Path.Combine(Directory.GetCurrentDirectory(), "UserSessions") + Path.DirectorySeparatorChar;

    /// <summary>
    /// Subfolder of a session folder for each kind of file, as ImportNotice lays them out.
    /// </summary>
    public static readonly IReadOnlyDictionary<DigitalImageType, string> FileDirs = new Dictionary<DigitalImageType, string>
    {
        { DigitalImageType.Small, "Files" },
        { DigitalImageType.Media, "Files" },
        { DigitalImageType.Big, "BigFiles" },
        { DigitalImageType.BigMedia, "BigFiles" },
        { DigitalImageType.Payment, "PaymentFiles" },
        { DigitalImageType.Agreement, "AgreementFiles" },
    };

    /// <summary>
    /// DOS Cyrillic code page of the ZIP entry names; the code-pages provider is registered at
    /// start.
    /// </summary>
    public static Encoding ZipEncoding => Encoding.GetEncoding(866);
}
