// Where a FadeObjectAnimator starts: at fadeAlphaFrom, or at the alpha the object has now.
public enum FadeType {
	/// <summary>
	/// Unity stores enum fields as integers, so append new members rather than reorder these.
	/// </summary>
	FromStartToTarget,
	FromCurrentToTarget
}
