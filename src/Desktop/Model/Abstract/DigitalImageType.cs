namespace Desktop.Model.Abstract;

/// <summary>
/// Kind of a stored file; Settings.FileDirs gives the session subfolder of each kind.
/// </summary>
public enum DigitalImageType
{
    Small,
    Big,
    Media,
    BigMedia,
    Payment,
    Agreement
}
