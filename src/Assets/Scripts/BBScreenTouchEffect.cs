/*
 * Plays a click sound and a particle burst where a mouse click or the first touch is released.
 * Update reads the release point each frame and passes it to playEffect, which moves the particle
 * system there and plays it.
 */
using UnityEngine;

public class BBScreenTouchEffect : MonoBehaviour
{
    private static BBScreenTouchEffect sharedInstance = null;
    /// <summary>
    /// Finds and caches the scene's instance on first use; logs and returns null when there is
    /// none.
    /// </summary>
    public static BBScreenTouchEffect instance
    {
        get
        {
            if (sharedInstance == null)
            {
                sharedInstance = FindObjectOfType(typeof(BBScreenTouchEffect)) as BBScreenTouchEffect;
                if (sharedInstance == null)
                {
                    Debug.Log("Could not locate a BBScreenTouchEffect object. You have to have exactly one BBScreenTouchEffect in the scene.");
                    return null;
                }
            }
            
            return sharedInstance;
        }
    }

    public ParticleSystem system;
    public Camera camera;
    Vector3 touchPosition = Vector3.zero;
    Vector2 touchPoint = Vector3.zero;

    void Update()
    {
        // Touches are checked only in the else branch, so one Update plays the effect at most
        // once.
        if (Input.GetMouseButtonUp(0))
        {
            touchPosition.x = Input.mousePosition.x;
            touchPosition.y = Input.mousePosition.y;

            playEffect(touchPosition);
        }
        else if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                touchPoint = Input.GetTouch(0).position;
                touchPosition.x = touchPoint.x;
                touchPosition.y = touchPoint.y;

                playEffect(touchPosition);
            }
        }
    }

    public void playEffect(Vector3 position)
    {
        BBSoundFX.instance.PlayClickSound();
        
        // The screen point, with z left at 0, becomes a world point made relative to the camera,
        // then the system's local position.
        system.transform.localPosition = (camera.ScreenToWorldPoint(position) - camera.transform.position);

        system.gameObject.SetActive(true);
        system.Play(true);
    }
}
