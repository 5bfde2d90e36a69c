/*
 * Sets this object's scale to the screen size itself, in pixels divided by ancestor adjuster
 * scales, rather than to a ratio.
 */
using UnityEngine;

public class FillScreenStretch : ResolutionAdjustment
{
	public override void BBAdjustToNewResolution()
	{
		Rect newFilledSize = ResolutionAdjustment.fitToScreen(new Rect(0,0,Screen.width,Screen.height),transform);
		transform.localScale = new Vector3(newFilledSize.width,newFilledSize.height,transform.localScale.z);
	}
}
