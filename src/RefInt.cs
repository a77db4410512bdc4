/// <summary>
/// Holds one int in a class, so holders of one instance share it.
/// </summary>
public class RefInt
{
    public int i;

    public RefInt(int value)
    {
        i = value;
    }
}
