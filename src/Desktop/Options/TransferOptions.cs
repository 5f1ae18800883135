namespace Desktop.Options;

/// <summary>
/// The "Transfer" section of the settings.
/// </summary>
public class TransferOptions
{
    /// <summary>
    /// Store the exported ZIP entries without compression.
    /// </summary>
    public bool NoCompressZipEntries { get; set; }
}
