/*
 * Shows a pulsing hint on request or after a delay, and fades it out again. Notifications call
 * ManualClickHint, ScheduleClickHint and HideClickHint. A shown hint repeats pulseOnce every
 * timeBetweenEachPulse seconds until hidden. The lastShown and lastHid times stop a pending or
 * late show after a hide.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// None makes pulseOnce do nothing while the fade still runs.
/// </summary>
public enum ClickHintType
{
    Concentric = 0,
    RightArrow = 1,
    None = 2
}

public class ClickHint : MonoBehaviour
{
    public ClickHintType hintType;
    public Image center;
    public Image[] rings;
    public bool autoSchedule = true;

    public float clickHintDelay = 10;
    public float clickHintFadetime = 1f;

    public float ringExpandTime = 1f;
    public float ringExpandFactor = 1.5f;
    public float timeBetweenEachRing = 0.4f;
    public float timeBetweenEachPulse = 3f;

    public float moveDistance = 10f;
    float lastShown = 0;
    float lastHid = 0;

    CanvasGroup canvasGroup;

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();

        // Only autoSchedule hints answer the delayed-show notification; manual show and hide are
        // always registered.
        if (autoSchedule)
        {
            BBNotificationServer.instance.addObserver(gameObject, "ScheduleClickHint");
        }
        BBNotificationServer.instance.addObserver(gameObject, "ManualClickHint");
        BBNotificationServer.instance.addObserver(gameObject, "HideClickHint");
    }

    public void ManualClickHint()
    {
        lastShown = Time.timeSinceLevelLoad;
        ShowClickHint();
    }
    public void ScheduleClickHint()
    {
        lastShown = Time.timeSinceLevelLoad;
        Invoke("ShowClickHint", clickHintDelay);
    }

    public void ShowClickHint()
    {
        // Scheduled at 5 s and hidden at 8 s gives lastHid 8 over lastShown 5, so the show is
        // ignored; a new request moves lastShown past lastHid again.
        if (lastHid > lastShown)
            return;

        // Cancelling first keeps a repeated show from starting a second pulse loop.
        CancelInvoke("pulseOnce");
        InvokeRepeating("pulseOnce", 0f, timeBetweenEachPulse);

        var start = canvasGroup.alpha;
        BBAnimationHelper.lerpMe(this, clickHintFadetime, (a) =>
        {
            canvasGroup.alpha = start + (1 - start) * a;
        });
    }

    public void HideClickHint()
    {
        // A hint already hidden since the last show request is not faded again.
        if (lastHid > lastShown)
            return;
        lastHid = Time.timeSinceLevelLoad;
        CancelInvoke("ShowClickHint");

        var start = canvasGroup.alpha;
        BBAnimationHelper.lerpMe(this, clickHintFadetime, (a) =>
        {
            canvasGroup.alpha = start * (1 - a);
        }, () =>
        {
            CancelInvoke("pulseOnce");
        });
    }

    public void pulseOnce()
    {
        if (hintType == ClickHintType.Concentric)
        {
            float delay = 0;
            // Rings start in turn: three rings 0.4 s apart start at 0, 0.4 and 0.8 s, each fading
            // out while scaling from 1 to 1 + ringExpandFactor (2.5 at 1.5).
            foreach (var ring in rings)
            {
                BBAnimationHelper.playAfterDelay(this, delay, () =>
                {
                    BBAnimationHelper.lerpMe(this, ringExpandTime, (a) =>
                    {
                        Color tempColor = ring.color;
                        tempColor.a = 1 - a;
                        ring.color = tempColor;
                        Vector3 scale = ring.transform.localScale;
                        scale.x = 1 + a * ringExpandFactor;
                        scale.y = 1 + a * ringExpandFactor;
                        ring.transform.localScale = scale;
                    });
                });

                delay += timeBetweenEachRing;
            }
        }
        else if (hintType == ClickHintType.RightArrow)
        {
            // The arrow moves out by moveDistance and back, each half taking ringExpandTime / 2
            // with ease-in-ease-out.
            BBAnimationHelper.lerpMe(this, ringExpandTime / 2f, (a) =>
            {
                center.transform.localPosition = new Vector3(moveDistance * a, 0);
            }, () =>
            {
                BBAnimationHelper.lerpMe(this, ringExpandTime / 2f, (a) =>
                {
                    center.transform.localPosition = new Vector3(moveDistance * (1 - a), 0);
                }, () =>
                {

                }, BBAnimationHelper.instance.easeInEaseOut);
            }, BBAnimationHelper.instance.easeInEaseOut);
        }
 
    }

}
