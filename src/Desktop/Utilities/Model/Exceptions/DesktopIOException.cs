namespace Desktop.Utilities.Model.Exceptions;

/// <summary>
/// A file-system failure of the program's own work, such as an export folder it can't create.
/// </summary>
public class DesktopIOException : IOException
{
    public DesktopIOException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
