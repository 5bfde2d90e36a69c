/*
 * Scales this object uniformly so a normalWidth by normalHeight area fits entirely inside the
 * effective screen, leaving spare space on one axis.
 */
using UnityEngine;

public class FitScreenFEARHack : ResolutionAdjustment
{
	public float normalWidth = 768;
	public float normalHeight = 1024;
	
	public override void BBAdjustToNewResolution()
	{
		// Portrait and landscape run the same fit; a square screen matches neither branch, so the
		// scale is left as it was.
		if (Screen.height > Screen.width)
		{
			Rect newFilledSize = ResolutionAdjustment.fitToScreen(new Rect(0,0,normalWidth,normalHeight),transform);
			transform.localScale = new Vector3(newFilledSize.width/normalWidth,newFilledSize.height/normalHeight,transform.localScale.z);
		} else if (Screen.height < Screen.width)
		{
			Rect newFilledSize = ResolutionAdjustment.fitToScreen(new Rect(0,0,normalWidth,normalHeight),transform);
			transform.localScale = new Vector3(newFilledSize.width/normalWidth,newFilledSize.height/normalHeight,transform.localScale.z);
		}
	}
}
