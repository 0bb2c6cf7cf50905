/// <summary>
/// Returns any integer unchanged through its one static method, Identity.
/// </summary>
internal class Module
{
    public static int Identity(int value)
    {
        return value;
    }
}
