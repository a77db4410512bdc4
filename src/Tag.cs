/// <summary>
/// Holds only a name, a public field that is null until set.
/// </summary>
public class Tag
{
    public string Name;
}
