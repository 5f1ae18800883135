using Desktop.Model.Abstract;

namespace Desktop.Model.Dictionaries;

/// <summary>
/// Seeded kind of customer (DataPresets).
/// </summary>
public class CustomerType : BaseEntity
{
    public string Name { get; set; }

    public int Code { get; set; }
}
