// The axis along which a ScrollContentFitter stacks its children.
public enum ScrollContentFitterType
{
	VERTICAL,
	HORIZONTAL
}
