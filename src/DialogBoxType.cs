// What a DialogBox shows: story text, or a turn-to choice (a button that loads a section).
public enum DialogBoxType
{
	/// <summary>
	/// Unity stores enum fields as their integer value, so add new kinds after these two.
	/// </summary>
	TextBox,
	TurnToBox
}
