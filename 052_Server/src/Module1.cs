/// <summary>
/// Returns its integer argument unchanged; Identity has no other effect.
/// </summary>
internal class Module1
{
    public static int Identity(int value)
    {
        return value;
    }
}
