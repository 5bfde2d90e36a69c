/*
 * Fades the handler's alpha to fadeAlphaTarget, either instantly or over the inherited time and
 * curve. The fade starts from fadeAlphaFrom or, with FromCurrentToTarget, from the current alpha.
 */
using UnityEngine;

public class FadeObjectAnimator : GameObjectAnimator {

	public FadeType fadeType;
	public float fadeAlphaFrom;
	public float fadeAlphaTarget = 1f;

	public override void setInstantly() {
		handler.setAlpha(fadeAlphaTarget);
	}

	public override void animate(System.Action completion) {
		float startA = fadeAlphaFrom;
		if (fadeType == FadeType.FromCurrentToTarget) {
			startA = handler.getAlpha();
		}
		
		BBAnimationHelper.lerpMe(this, time, delegate(float a) {
			handler.setAlpha(startA + (fadeAlphaTarget - startA) * a);
		}, completion, curve);
	}
}
