using Desktop.Model.Abstract;

namespace Desktop.Model.Dictionaries;

/// <summary>
/// Seeded subtype of material, offered under the material types it is linked to (DataPresets).
/// </summary>
public class MaterialSubtype : BaseEntity
{
    public string Name { get; set; }

    public int Code { get; set; }

    public ICollection<MaterialType> MaterialTypes { get; set; } = new HashSet<MaterialType>();
}
