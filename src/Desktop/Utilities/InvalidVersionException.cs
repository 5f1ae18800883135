namespace Desktop.Utilities;

/// <summary>
/// A notice exported by a program version this one can't read.
/// </summary>
public class InvalidVersionException : Exception
{
    public InvalidVersionException(string message) : base(message)
    {
    }
}
