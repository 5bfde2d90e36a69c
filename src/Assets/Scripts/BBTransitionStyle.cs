/// <summary>
/// Four transition styles, whose underlying values run from 0 to 3 in declared order.
/// </summary>
public enum BBTransitionStyle {
	moveIn,
	moveInMoveOut,
	moveInMoveOutOnTap,
	moveInMoveOutTapOverride
}
