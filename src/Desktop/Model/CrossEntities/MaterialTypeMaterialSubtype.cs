namespace Desktop.Model.CrossEntities;

/// <summary>
/// Link row of a material type and a subtype it offers.
/// </summary>
public class MaterialTypeMaterialSubtype
{
    public Guid MaterialTypeId { get; set; }

    public Guid MaterialSubtypeId { get; set; }
}
