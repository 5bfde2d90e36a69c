/// <summary>
/// Holds an integer value together with a length, both as plain public fields.
/// </summary>
internal class BitString
{
	public int len;
	public int val;
}
