/*
 * Scales this object uniformly so a normalWidth by normalHeight area covers the effective screen,
 * cropping whichever axis overflows.
 */
using UnityEngine;

public class FillScreenRelative : ResolutionAdjustment
{
	public float normalWidth = 1536;
	public float normalHeight = 2048;

	public override void BBAdjustToNewResolution()
	{
		Rect newFilledSize = ResolutionAdjustment.fillScreen(new Rect(0,0,normalWidth,normalHeight),transform);
		transform.localScale = new Vector3(newFilledSize.width/normalWidth,newFilledSize.height/normalHeight,transform.localScale.z);
	}
}
