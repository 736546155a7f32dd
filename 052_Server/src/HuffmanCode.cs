/// <summary>
/// Holds one prefix code: its bit pattern and how many bits it uses.
/// </summary>
internal struct HuffmanCode
{
	public int Code;
	public int Length;
}
