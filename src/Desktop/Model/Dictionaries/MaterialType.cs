using Desktop.Model.Abstract;

namespace Desktop.Model.Dictionaries;

/// <summary>
/// Seeded kind of material, with the subtypes and producer types it offers (DataPresets).
/// </summary>
public class MaterialType : BaseEntity
{
    public string Name { get; set; }

    public int Code { get; set; }

    public ICollection<MaterialSubtype> MaterialSubtypes { get; set; } = new HashSet<MaterialSubtype>();

    public ICollection<ProducerType> ProducerTypes { get; set; } = new HashSet<ProducerType>();
}
