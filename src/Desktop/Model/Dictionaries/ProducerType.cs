using Desktop.Model.Abstract;

namespace Desktop.Model.Dictionaries;

/// <summary>
/// Seeded kind of producer, offered under the material types it is linked to (DataPresets).
/// </summary>
public class ProducerType : BaseEntity
{
    public string Name { get; set; }

    public int Code { get; set; }

    public ICollection<MaterialType> MaterialTypes { get; set; } = new HashSet<MaterialType>();
}
