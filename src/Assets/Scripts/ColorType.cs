// Which of the mood's colours MoodController.getCurrentColor answers.
public enum ColorType {
	Foreground,
	AlternateForeground,
	AlternateBackground,
	BackgroundBottomLeft,
	BackgroundBottomRight,
	BackgroundTopLeft,
	BackgroundTopRight
}
