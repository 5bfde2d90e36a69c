/*
 * Moves handler.relativePosition, either at once or over time, with slideType deciding per axis
 * whether slideTarget is an absolute destination or an offset to add. doFromX and doFromY first
 * snap that axis to slideFrom. Relative axes advance by the change in the eased fraction each
 * frame, so other movement made during the slide is kept.
 */
using UnityEngine;

public class SlideObjectAnimator : GameObjectAnimator
{
	public bool doFromX;
	public bool doFromY;
	public Vector3 slideFrom;

	public SlideType slideType;
	public Vector3 slideTarget;

	public override void setInstantly()
	{
		if (doFromX)
		{
			if (slideType == SlideType.SlideRelativelyByAmount ||
				slideType == SlideType.ToHorizontalRelativeVerticalAbsolute)
			{
				handler.relativePosition = new Vector3(slideFrom.x, handler.relativePosition.y, handler.relativePosition.z);
			}
		}

		if (doFromY)
		{
			if (slideType == SlideType.SlideRelativelyByAmount ||
				slideType == SlideType.ToVerticalRelativeHorizontalAbsolute)
			{
				handler.relativePosition = new Vector3(handler.relativePosition.x, slideFrom.y, handler.relativePosition.z);
			}
		}


		if (slideType == SlideType.SlideRelativelyByAmount)
		{
			handler.relativePosition += slideTarget;
		}
		else if (slideType == SlideType.ToHorizontalRelativeVerticalAbsolute)
		{
			handler.relativePosition = new Vector3(handler.relativePosition.x + slideTarget.x, slideTarget.y, slideTarget.z);
		}
		else if (slideType == SlideType.ToVerticalRelativeHorizontalAbsolute)
		{
			handler.relativePosition = new Vector3(slideTarget.x, handler.relativePosition.y + slideTarget.y, slideTarget.z);
		}
		else if (slideType != SlideType.SlideIntoCurrentRelativelyByAmount)
		{
			handler.relativePosition = slideTarget;
		}
	}

	public override void animate(System.Action completion)
	{
		if (doFromX)
		{
			handler.relativePosition = new Vector3(slideFrom.x, handler.relativePosition.y, handler.relativePosition.z);
		}

		if (doFromY)
		{
			handler.relativePosition = new Vector3(handler.relativePosition.x, slideFrom.y, handler.relativePosition.z);
		}

		Vector3 start = handler.relativePosition;
		Vector3 diff = slideTarget;

		// diff is the travel per axis: absolute axes subtract the start, and relative axes keep
		// slideTarget as the offset. For example, ToHorizontalRelativeVerticalAbsolute with start
		// (2,5) and slideTarget (3,1) gives diff (3,-4).
		if (slideType != SlideType.SlideRelativelyByAmount &&
		    slideType != SlideType.ToHorizontalRelativeVerticalAbsolute)
		{
			diff.x -= start.x;
		}
		
		if (slideType != SlideType.SlideRelativelyByAmount &&
		    slideType != SlideType.ToVerticalRelativeHorizontalAbsolute)
		{
			diff.y -= start.y;
		}

		if (slideType == SlideType.ToTargetAbsolute)
		{
			BBAnimationHelper.lerpMe(this, time, delegate(float a)
			                         {
				handler.relativePosition = start + diff * a;
			}, completion, curve);
		}
		else if (slideType == SlideType.SlideRelativelyByAmount)
		{
			// sum holds the last fraction applied. Adding diff*(a - sum) each step makes the total
			// added equal diff once a reaches 1, while any other change to the position during the
			// slide is kept.
			float sum = 0;

			BBAnimationHelper.lerpMe(this, time, delegate(float a)
			                         {
				handler.relativePosition = handler.relativePosition + diff * (a - sum);
				sum = a;
			}, completion, curve);
		}
		else if (slideType == SlideType.ToHorizontalRelativeVerticalAbsolute)
		{
			float sum = 0;

			BBAnimationHelper.lerpMe(this, time, delegate(float a)
			                         {
				Vector3 vec = handler.relativePosition; 
				vec.x = vec.x + diff.x * (a - sum);
				vec.y = start.y + diff.y * a;
				handler.relativePosition = vec;
				sum = a;
			}, completion, curve);
		}
		else if (slideType == SlideType.ToVerticalRelativeHorizontalAbsolute)
		{
			float sum = 0;

			BBAnimationHelper.lerpMe(this, time, delegate(float a)
			                         {
				Vector3 vec = handler.relativePosition; 
				vec.x = start.x + diff.x * a;
				vec.y = vec.y + diff.y * (a - sum);
				handler.relativePosition = vec;
				sum = a;
			}, completion, curve);
		}
		else if (slideType == SlideType.SlideIntoCurrentRelativelyByAmount)
		{
			BBAnimationHelper.lerpMe(this, time, delegate(float a)
			                         {
				// The object starts offset by -slideTarget from its start and ends exactly there;
				// with slideTarget (0,10) it rises from y-10 back to its original y.
				handler.relativePosition = start - slideTarget * (1-a);
			}, completion, curve);
		}
		else
		{
			// Any other slideType does not move and calls completion straight away.
			completion();
		}
	}
}
