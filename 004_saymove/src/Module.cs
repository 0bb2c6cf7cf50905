/// <summary>
/// A class whose one static method returns its integer argument unchanged.
/// </summary>
internal class Module
{
    public static int Identity(int value)
    {
        return value;
    }
}
