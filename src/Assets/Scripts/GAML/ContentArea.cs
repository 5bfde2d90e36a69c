using System.Collections.Generic;

// A MercuryMouseActions that shows the story's content (text, portraits, choices) in a named area. Panels that
// cover the story (menu, journal, wardrobe...) pause and hide the areas by name ("main") and bring them back.
public class ContentArea : MercuryMouseActions
{
	/// <summary>
	/// Read only at OnEnable; a later change applies from the next enable.
	/// </summary>
	public string areaName = "main";

	// set while the area is paused: subclasses ignore taps
	protected bool isPaused;

	// enabled areas by name (several areas may share one name)
	private static Dictionary<string, List<ContentArea>> areas = new Dictionary<string, List<ContentArea>>();
	/// <summary>
	/// The name used at registration, so OnDisable removes the entry even if areaName changed
	/// meanwhile.
	/// </summary>
	private string registeredName;

	// subclasses have their own private Awake, so the area registers here
	protected new void OnEnable()
	{
		// With new hiding the base method, the base setup runs only through this call.
		base.OnEnable();

		registeredName = areaName;
		if (!areas.ContainsKey(registeredName))
		{
			areas[registeredName] = new List<ContentArea>();
		}
		areas[registeredName].Add(this);
	}

	protected new void OnDisable()
	{
		base.OnDisable();

		areas[registeredName].Remove(this);
	}

	public static void pauseContent(string area)
	{
		foreach (ContentArea content in areasNamed(area))
		{
			// Set before the hook, so the hook already sees the paused state.
			content.isPaused = true;
			content.onContentPause();
		}
	}

	public static void unpauseContent(string area)
	{
		foreach (ContentArea content in areasNamed(area))
		{
			content.isPaused = false;
			content.onContentUnpause();
		}
	}

	public static void hideContent(string area)
	{
		foreach (ContentArea content in areasNamed(area))
		{
			// Hiding leaves isPaused untouched; pause and hide are independent.
			content.onContentHide();
		}
	}

	public static void unhideContent(string area)
	{
		foreach (ContentArea content in areasNamed(area))
		{
			content.onContentUnhide();
		}
	}

	// a copy, so that a hook may enable or disable areas
	private static List<ContentArea> areasNamed(string area)
	{
		if (!areas.ContainsKey(area))
		{
			// Unknown name: empty list, so the call does nothing.
			return new List<ContentArea>();
		}
		return new List<ContentArea>(areas[area]);
	}

	// hooks for the subclasses; an area that has nothing to do for one leaves it as it is

	public virtual void onContentPause()
	{}

	public virtual void onContentUnpause()
	{}

	public virtual void onContentHide()
	{}

	public virtual void onContentUnhide()
	{}

	// a dialog box is about to be shown in this area / is ready to be shown (null: clear the area)
	public virtual void onContentPrepare(DialogBox box)
	{}

	public virtual void onContentShow(DialogBox box)
	{}
}
