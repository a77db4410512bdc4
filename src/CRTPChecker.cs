/// <summary>
/// Checks that a class passes itself as the type argument of its generic base.
/// </summary>
public static class CRTPChecker
{
    public static void Check<T>(object instance)
    {
        if (!(instance is T))
        {
            throw new System.InvalidOperationException(string.Format("{0} must pass itself as the type argument, not {1}", instance.GetType().FullName, typeof(T).FullName));
        }
    }
}
