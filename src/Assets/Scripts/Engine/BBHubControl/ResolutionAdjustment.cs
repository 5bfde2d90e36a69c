/*
 * Base component for resolution-driven rescaling: subclasses override BBAdjustToNewResolution,
 * which runs at Start when adjustAtStart is set and is registered by name with the notification
 * server. The static helpers compute the screen size as seen beneath ancestors carrying this
 * component, then scale a design rectangle to fit inside or fill that screen at its own aspect
 * ratio; subclasses divide the result by the design size to get a localScale.
 */
using UnityEngine;

public class ResolutionAdjustment : MonoBehaviour
{
	public bool adjustAtStart = false;
	
	// Use this for initialization
	void Start ()
	{
		if (adjustAtStart)
		{
			BBAdjustToNewResolution();
		}

		// Registration is skipped when no notification server exists, leaving only the Start-time
		// adjustment.
		if (BBNotificationServer.instance != null)
		{
			BBNotificationServer.instance.addObserver(this.gameObject,"BBAdjustToNewResolution");
		}
	
	}
	
	/// <summary>
	/// Does nothing here, so a plain ResolutionAdjustment only marks its object as a scaled
	/// ancestor for resolutionScale.
	/// </summary>
	public virtual void BBAdjustToNewResolution()
	{
	}

	// In order to facilitate the autoscaling of bb" nested sprite situation, we may have to attack this from the other side.
	// the root object has the proper scaling and some items at sub-levels may have explicit overrides. 
	public static float effectiveScreenHeight(Transform theTransform)
	{
		Vector3 scale = ResolutionAdjustment.resolutionScale(theTransform);		
		return (float)Screen.height / scale.y;
	}

	public static float effectiveScreenWidth(Transform theTransform)
	{
		Vector3 scale = ResolutionAdjustment.resolutionScale(theTransform);		
		return (float)Screen.width / scale.x;
	}
	
	/// <summary>
	/// Multiplies the localScale of every ancestor that has a ResolutionAdjustment, skipping
	/// ancestors without one and never including the object itself; returns one on each axis when
	/// there are none.
	/// </summary>
	public static Vector3 resolutionScale(Transform theTransform)
	{	
		Transform parentTransform = theTransform.parent;
		
		Vector3 resultingScale = Vector3.one;
		while (parentTransform != null)
		{
			
			ResolutionAdjustment parentAdjuster = parentTransform.gameObject.GetComponent<ResolutionAdjustment>();						
			if (parentAdjuster != null)
			{
				resultingScale.x *= parentTransform.localScale.x;
				resultingScale.y *= parentTransform.localScale.y;
				resultingScale.z *= parentTransform.localScale.z;
			}
			parentTransform = parentTransform.parent;
		}
		return resultingScale;
	}
	
	
	public static Rect fitToScreen(Rect source, Transform theTransform)
	{
		Vector3 scale = ResolutionAdjustment.resolutionScale(theTransform);		
		return fitToScreen (source,(float)Screen.width / scale.x, (float)Screen.height / scale.y);		
	}
	
	/// <summary>
	/// Scales to the screen height first and keeps that if the width fits; otherwise scales to the
	/// width. E.g. 768x1024 on a 600x1024 screen gives 768 wide, too wide, so ratio 600/768 yields
	/// 600x800. Position is copied from source unchanged.
	/// </summary>
	public static Rect fitToScreen(Rect source, float screenWidth, float screenHeight)
	{	
		Rect destinationRect = source;		
		
		float viewportWidth = screenWidth;
		float viewportHeight = screenHeight;
		
		// fit virtual screen to physical screen				
		// vertical fill (to width)
		float scaleRatio = viewportHeight / source.height;
		destinationRect.width = source.width * scaleRatio;
		destinationRect.height = source.height * scaleRatio;		
		if (destinationRect.width <= viewportWidth)
		{
			return destinationRect;			
		}

		// horizontal fill (to height)
		scaleRatio = viewportWidth / source.width;
		destinationRect.width = source.width * scaleRatio;
		destinationRect.height = source.height * scaleRatio;		

		return destinationRect;

	}
	
	public static Rect fitToScreen(Rect source)
	{	
		return fitToScreen (source,(float)Screen.width, (float)Screen.height);
	}
	
	
	public static Rect fillScreen(Rect source, Transform theTransform)
	{
		Vector3 scale = ResolutionAdjustment.resolutionScale(theTransform);		
		return fillScreen (source,(float)Screen.width / scale.x, (float)Screen.height / scale.y);	
	}
	

	public static Rect fillScreen(Rect source)
	{	
		return fillScreen (source,(float)Screen.width, (float)Screen.height);
	}
	
	
	/// <summary>
	/// Mirror of fitToScreen: keeps the height-based scale only if it covers the width, else scales
	/// to width so the height overflows. E.g. 768x1024 on 1024x768 gives 576 wide, so ratio
	/// 1024/768 yields 1024x1365.3.
	/// </summary>
	public static Rect fillScreen(Rect source, float screenWidth, float screenHeight)
	{	
		Rect destinationRect = source;		
		
		float viewportWidth = screenWidth;
		float viewportHeight = screenHeight;
		
		// fit virtual screen to physical screen				
		// vertical fill (to width)
		float scaleRatio = viewportHeight / source.height;
		destinationRect.width = source.width * scaleRatio;
		destinationRect.height = source.height * scaleRatio;		
		if (destinationRect.width >= viewportWidth)
		{
			return destinationRect;			
		}
		
		// horizontal fill (to height)
		scaleRatio = viewportWidth / source.width;
		destinationRect.width = source.width * scaleRatio;
		destinationRect.height = source.height * scaleRatio;		
		
		return destinationRect;
		
	}
	
}
