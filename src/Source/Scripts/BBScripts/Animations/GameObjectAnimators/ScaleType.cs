// Where a ScaleObjectAnimator starts: at scaleFrom, or at the scale the object has now.
public enum ScaleType
{
	ScaleInFromAndChangeScaleTo,
	ScaleInCurrentAndChangeScaleTo
}
