namespace Desktop.Model.Abstract;

/// <summary>
/// Common key and dates of every stored row; StorageContext stamps Created and Modified on save.
/// </summary>
public abstract class BaseEntity
{
    public Guid Id { get; set; }

    public DateTime Created { get; set; }

    public DateTime Modified { get; set; }
}
