/*
 * Sets the object's uniform local scale to scaleTarget at once, or animates it there from
 * scaleFrom along the curve; ScaleInCurrentAndChangeScaleTo starts from the current local scale
 * instead, so scaleFrom is ignored.
 */
using UnityEngine;

public class ScaleObjectAnimator : GameObjectAnimator
{
	public ScaleType scaleType;
	public float scaleFrom;
	public float scaleTarget = 1.0f;

	public override void setInstantly()
	{
		transform.localScale = Vector3.one * scaleTarget;
	}

	public override void animate(System.Action completion)
	{
		Vector3 start = Vector3.one * scaleFrom;
		Vector3 end = Vector3.one * scaleTarget;

		if (scaleType == ScaleType.ScaleInCurrentAndChangeScaleTo)
		{
			start = transform.localScale;
		}

		BBAnimationHelper.lerpMe(this, time, delegate(float a)
		                         {
			transform.localScale = start + (end - start) * a;
		}, completion, curve);
	}
}
