/*
 * Immutable left and top coordinates of a window, compared by value.
 */
namespace ZalleVo;

public record WindowPosition(double Left, double Top);
