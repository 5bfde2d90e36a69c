/*
 * Scales this object uniformly so a normalWidth by normalHeight area fits inside the screen,
 * measured either after dividing out ancestor adjuster scales or as raw pixels.
 */
using UnityEngine;

public class FitScreenRelative : ResolutionAdjustment
{
	public bool useEffectiveScale = false;
	public float normalWidth = 768;
	public float normalHeight = 1024;

	public override void BBAdjustToNewResolution()
	{
		if (useEffectiveScale)
		{
			Rect newFilledSize = ResolutionAdjustment.fitToScreen(new Rect(0,0,normalWidth,normalHeight),transform);
			transform.localScale = new Vector3(newFilledSize.width/normalWidth,newFilledSize.height/normalHeight,transform.localScale.z);
		} else
		{	
			// Raw Screen size is used here, so any scale already applied by parent adjusters is
			// compounded with this one.
			Rect newFilledSize = ResolutionAdjustment.fitToScreen(	new Rect(0,0,normalWidth,normalHeight),
			                                              			Screen.width,Screen.height
			                                              		);
			transform.localScale = new Vector3(newFilledSize.width/normalWidth,newFilledSize.height/normalHeight,transform.localScale.z);
		}
	
	}
}
