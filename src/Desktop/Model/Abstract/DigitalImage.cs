using Newtonsoft.Json;

namespace Desktop.Model.Abstract;

/// <summary>
/// A file attached to a material; Path is relative to Settings.RootDir.
/// </summary>
public class DigitalImage : BaseEntity
{
    public string Name { get; set; }

    public string Path { get; set; }

    public bool IsBigFile { get; set; }

    public DigitalImageType Type { get; set; }

    public int OrderNumber { get; set; }

    public Guid MaterialId { get; set; }

    [JsonIgnore]
    public Material Material { get; set; }
}
