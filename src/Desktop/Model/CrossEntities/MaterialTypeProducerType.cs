namespace Desktop.Model.CrossEntities;

/// <summary>
/// Link row of a material type and a producer type it offers.
/// </summary>
public class MaterialTypeProducerType
{
    public Guid MaterialTypeId { get; set; }

    public Guid ProducerTypeId { get; set; }
}
