/// <summary>
/// Negatives become 0, others stay: -3 gives 0, 5 gives 5.
/// </summary>
public static class MathfExt
{
    public static int ClampToZero(int value)
    {
        return value < 0 ? 0 : value;
    }
}
