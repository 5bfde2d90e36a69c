// When a GameObjectAnimator runs for a call to its group (toggleON = the group is called ON or OFF).
public enum AnimateWhenType {
	Always,
	AlwaysWhenGroupIsCalledON,
	AlwaysWhenGroupIsCalledOFF,
	WhenGroupIsToggled,
	WhenGroupIsToggledON,
	WhenGroupIsToggledOFF
}
