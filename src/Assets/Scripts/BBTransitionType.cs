/// <summary>
/// Seven transition types, whose underlying values run from 0 (fromBottom) to 6 (none).
/// </summary>
public enum BBTransitionType {
	fromBottom,
	fromLeft,
	fromTop,
	fromRight,
	fadeIn,
	pop,
	none
}
