using UnityEngine;

// Guards a click that changes the section (a turn-to, going back) against a second click while the first is handled.
public class BBActionGoBack
{
    // a click is being handled; BBMasterLayout clears it when the game restarts or the character is reset
    public static bool _clicked = false;

    // seconds after which a self-clearing click stops blocking (as BBMasterLayout.autoUntap)
    private const float clickDelay = 0.3f;

    private static float clickTime;
    private static bool clickClearsItself;

    // true: busy, the caller drops this click; false: the click is taken (and, with autoUnclick, clears itself after clickDelay)
    public static bool ClickIfNotBusy(bool autoUnclick)
    {
        // A click without autoUnclick stays busy until _clicked is reset elsewhere.
        if (_clicked && !clickHasCleared())
        {
            return true;
        }

        _clicked = true;
        clickClearsItself = autoUnclick;
        // Time.time stops while timeScale is 0, so a self-clearing click keeps blocking during a
        // pause. Example: taken at 10.0 s, busy at 10.2, taken again at 10.3.
        clickTime = Time.time;
        return false;
    }

    private static bool clickHasCleared()
    {
        if (!clickClearsItself)
        {
            return false;
        }
        float elapsed = Time.time - clickTime;
        // elapsed < 0: the clock has been restarted since the click
        return elapsed >= clickDelay || elapsed < 0f;
    }
}
