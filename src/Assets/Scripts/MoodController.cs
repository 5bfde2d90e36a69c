/*
 * Holds the colours, font and font size for a named "mood" read from configuration, and fades
 * between colour sets when the mood changes. Start registers for config updates, loads the mood's
 * colours with the inspector values as fallbacks, and copies them into the target fields. When a
 * config update names a different mood, setMood stops this component's coroutines, reloads the
 * font settings and calls setColor. setColor fetches new targets and lerps every public colour
 * from its current value to its target over the configured "mood change time". Other code reads
 * the colours through instance and getCurrentColor.
 */
using UnityEngine;

public class MoodController : MonoBehaviour
{
    /// <summary>
    /// Cache for the instance getter, filled on the first successful lookup.
    /// </summary>
    private static MoodController sharedInstance = null;
    public static MoodController instance { 
        get {
            if (sharedInstance == null) {
                // The scene is searched lazily on first access. If no object is found, the getter
                // logs a message and returns null, so callers must handle null; the next access
                // searches again.
                sharedInstance = FindObjectOfType(typeof(MoodController)) as MoodController;
                if (sharedInstance == null) {
                    Debug.Log("Could not locate a MoodController object. You have to have exactly " +
                        "one MoodController in the scene.");
                    return null;
                }
            }
            return sharedInstance;
        }
    }

    public Font font;

    public Color foreground    = Color.black;
    public Color alternateForeground = Color.white;

    public Color alternateBackground = Color.black;
    public Color backgroundBottomLeft = Color.gray;
    public Color backgroundBottomRight = Color.gray;
    public Color backgroundTopLeft = Color.white;
    public Color backgroundTopRight = Color.white;

	/// <summary>
	/// -1 means the mood sets no font size; setFont resets it to -1 whenever the mood lacks a "font
	/// size" key.
	/// </summary>
	public int fontSize = -1;

    /// <summary>
    /// Destination colours of the current transition. setColor also uses them as fallbacks, so a
    /// mood that lacks a key keeps the previous target for that colour.
    /// </summary>
    Color targetForeground;
    Color targetAlternateForeground;
    Color targetAlternateBackground;
    Color targetBackgroundBottomLeft;
    Color targetBackgroundBottomRight;
    Color targetBackgroundTopLeft;
    Color targetBackgroundTopRight;
    /// <summary>
    /// Stays null until configuration supplies a non-empty mood; all mood keys are built from it.
    /// </summary>
    string mood;

    // Use this for initialization
    void Start()
    {

        BBNotificationServer.instance.addObserver (gameObject, "BBConfigDidUpdate");

        string tempMood = BBConfigManager.instance.stringForKey("mood");
        // Only a non-empty mood is adopted. Otherwise the inspector font is kept, and the colour
        // lookups below run with mood still null.
        if (tempMood != null && tempMood != string.Empty)
        {
            mood = tempMood;
            setFont();
        }
        // Each lookup falls back to the colour set in the inspector when the mood has no entry for
        // that name.
        foreground = getMoodColor("foreground",foreground);
        alternateForeground = getMoodColor("alt foreground",alternateForeground);
        alternateBackground = getMoodColor("alt background",alternateBackground);
        backgroundBottomLeft = getMoodColor("gradient A",backgroundBottomLeft);
        backgroundBottomRight = getMoodColor("gradient B",backgroundBottomRight);
        backgroundTopLeft = getMoodColor("gradient C",backgroundTopLeft);
        backgroundTopRight = getMoodColor("gradient D", backgroundTopRight);

        // Targets start equal to the current colours, so no transition runs at startup, and the
        // first setColor has sensible fallbacks.
        targetForeground = foreground;
        targetAlternateForeground = alternateForeground;
        targetAlternateBackground = alternateBackground;
        targetBackgroundBottomLeft = backgroundBottomLeft;
        targetBackgroundBottomRight = backgroundBottomRight;
        targetBackgroundTopLeft = backgroundTopLeft;
        targetBackgroundTopRight = backgroundTopRight;

    }
    /// <summary>
    /// During a transition this returns the in-between value, not the target. Any unlisted enum
    /// value falls back to foreground.
    /// </summary>
    public Color getCurrentColor(ColorType colorType)
    {
        switch (colorType)
        {
            case ColorType.Foreground:
                return foreground;
            case ColorType.AlternateForeground:
                return alternateForeground;
            case ColorType.AlternateBackground:
                return alternateBackground;
            case ColorType.BackgroundBottomLeft:
                return backgroundBottomLeft;
            case ColorType.BackgroundBottomRight:
                return backgroundBottomRight;
            case ColorType.BackgroundTopLeft:
                return backgroundTopLeft;
            case ColorType.BackgroundTopRight:
                return backgroundTopRight;
            default:
                return foreground;
        }
    }

    public Color getMoodColor(string name, Color defaultColor)
    {
        // A key counts as present when stringForKey returns non-null; only then is it read as a
        // colour. For example, a mood without "gradient A" returns defaultColor unchanged.
        string configname = BBConfigManager.configKeyWithPreset(mood, "mood", name);
        if (BBConfigManager.instance.stringForKey(configname) != null)
            return BBConfigManager.instance.colorForKey(configname);
        else
            return defaultColor;
    }

    public void BBConfigDidUpdate()
    {
        // setMood ignores empty and unchanged values, so repeated config updates with the same
        // mood do nothing.
        setMood(BBConfigManager.instance.stringForKey("mood"));
    }

    public void setMood(string newMood)
    {
        if (newMood == null || newMood == string.Empty)
            return;
        // Without this guard, every config update would restart the fade from its current point.
        if (mood == newMood)
            return;
        // Stops a fade that may still be running before starting the next. mood is assigned before
        // setFont and setColor because both build their keys from it.
        StopAllCoroutines();
        mood = newMood;
        setFont();
        setColor();
    }

	public void setFont(){
		// Cleared first, so a mood without a "font" key leaves font null instead of keeping the
		// previous mood's font.
		font = null;
		string configname = BBConfigManager.configKeyWithPreset(mood, "mood", "font");
		if (BBConfigManager.instance.stringForKey(configname) != null){
			font = BBFontController.instance.fontWithName(BBConfigManager.instance.stringForKey(configname));
		}
        fontSize = -1;
        configname = BBConfigManager.configKeyWithPreset(mood, "mood", "font size");
		if (BBConfigManager.instance.stringForKey(configname) != null){
            fontSize = BBConfigManager.instance.intForKey(configname);
		}
	}

    public void setColor()
    {
        // Read on every change, so the fade duration follows the current config.
        float time = BBConfigManager.instance.floatForKey("mood change time");
        // Each target falls back to the previous target. A mood that defines only "foreground"
        // keeps the other six colours at their old targets.
        targetForeground = getMoodColor("foreground",targetForeground);
        targetAlternateForeground = getMoodColor("alt foreground",targetAlternateForeground);
        targetAlternateBackground = getMoodColor("alt background",targetAlternateBackground);
        targetBackgroundBottomLeft = getMoodColor("gradient A",targetBackgroundBottomLeft);
        targetBackgroundBottomRight = getMoodColor("gradient B",targetBackgroundBottomRight);
        targetBackgroundTopLeft = getMoodColor("gradient C",targetBackgroundTopLeft);
        targetBackgroundTopRight = getMoodColor("gradient D",targetBackgroundTopRight);

        // Current values, possibly part-way through an interrupted fade, are captured as start
        // points. The closures below then continue from what is on screen rather than jumping.
        Color oldForeground = foreground;
        Color oldAlternateForeground = alternateForeground;
        Color oldAlternateBackground = alternateBackground;
        Color oldBackgroundBottomLeft = backgroundBottomLeft;
        Color oldBackgroundBottomRight = backgroundBottomRight;
        Color oldBackgroundTopLeft = backgroundTopLeft;
        Color oldBackgroundTopRight = backgroundTopRight;

        BBAnimationHelper.playAfterDelay(this, 0, delegate()
        {
            BBAnimationHelper.lerpMe(
                this, time,
                delegate(float lerpValue)
                {
                    // Color.Lerp clamps lerpValue to 0..1. At 0.5, fading from black to white
                    // gives (0.5, 0.5, 0.5, 1).
                    foreground = Color.Lerp(oldForeground, targetForeground, lerpValue);
                    alternateForeground = Color.Lerp(oldAlternateForeground, targetAlternateForeground, lerpValue);
                    alternateBackground = Color.Lerp(oldAlternateBackground, targetAlternateBackground, lerpValue);
                    backgroundBottomLeft = Color.Lerp(oldBackgroundBottomLeft, targetBackgroundBottomLeft, lerpValue);
                    backgroundBottomRight = Color.Lerp(oldBackgroundBottomRight, targetBackgroundBottomRight, lerpValue);
                    backgroundTopLeft = Color.Lerp(oldBackgroundTopLeft, targetBackgroundTopLeft, lerpValue);
                    backgroundTopRight = Color.Lerp(oldBackgroundTopRight, targetBackgroundTopRight, lerpValue);
                },
                delegate()
                {
                    // The completion sets the exact targets, so the fade ends precisely on the
                    // mood's colours.
                    foreground = targetForeground;
                    alternateForeground = targetAlternateForeground;
                    alternateBackground = targetAlternateBackground;
                    backgroundBottomLeft = targetBackgroundBottomLeft;
                    backgroundBottomRight = targetBackgroundBottomRight;
                    backgroundTopLeft = targetBackgroundTopLeft;
                    backgroundTopRight = targetBackgroundTopRight;
                }
            );
        });

    }
}
