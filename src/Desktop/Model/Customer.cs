using Desktop.Model.Abstract;
using Desktop.Model.Dictionaries;
using Newtonsoft.Json;

namespace Desktop.Model;

/// <summary>
/// One who ordered a material; the customers of a material are shown by OrderNumber.
/// </summary>
public class Customer : BaseEntity
{
    public string? Name { get; set; }

    public int OrderNumber { get; set; }

    public string? Address { get; set; }

    public Guid MaterialId { get; set; }

    [JsonIgnore]
    public Material Material { get; set; }

    public Guid? TypeId { get; set; }

    [JsonIgnore]
    public CustomerType? Type { get; set; }

    public Guid? RegionId { get; set; }

    [JsonIgnore]
    public SubjectRF? Region { get; set; }
}
