using Desktop.Model.Abstract;

namespace Desktop.Model.Dictionaries;

/// <summary>
/// Seeded form of a material (DataPresets).
/// </summary>
public class MaterialShape : BaseEntity
{
    public string Name { get; set; }

    public int Code { get; set; }
}
