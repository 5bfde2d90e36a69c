// How a SlideObjectAnimator reads slideTarget: an absolute position, or an amount relative to where the object is.
public enum SlideType
{
	ToTargetAbsolute,
	SlideRelativelyByAmount,
	ToHorizontalRelativeVerticalAbsolute,
	ToVerticalRelativeHorizontalAbsolute,
	SlideIntoCurrentRelativelyByAmount
}
