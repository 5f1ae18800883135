/*
 * Four edge offsets clamped to ±1000, with NaN or infinity read as 0; Width and Height add them to
 * a basis, floored at 0.
 */
namespace ZalleVo;

public record CharacterExposure(double Top = 0, double Bottom = 0, double Left = 0, double Right = 0)
{
    public static double Limit(double value) => double.IsFinite(value) ? Math.Clamp(value, -1000, 1000) : 0;
    public CharacterExposure Clamped() => new(Limit(Top), Limit(Bottom), Limit(Left), Limit(Right));
    public double Width(double basis) => Math.Max(0, basis + Limit(Left) + Limit(Right));
    public double Height(double basis) => Math.Max(0, basis + Limit(Top) + Limit(Bottom));
}
