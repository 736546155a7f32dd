/// <summary>
/// Holds a code and its bit count; BitWriter writes the lowest BitLength bits of Code reversed.
/// </summary>
internal struct HuffmanCode
{
  public int Code;
  public int BitLength;
}
