/*
 * Hides the system pointer and moves one of three cursor objects to the mouse every frame. Start
 * turns all three off, then shows the arrow on desktop or the macOS editor and disables the whole
 * object anywhere else. The change methods swap which object is shown.
 */
using UnityEngine;

public class MouseFollower : MonoBehaviour {
    public GameObject rightFlipCursor;
    public GameObject leftFlipCursor;
    public GameObject arrowCursor;
    public Camera camera; 

    /// <summary>
    /// The cursor object that Update moves. It must be assigned before Start, because changeCursor
    /// deactivates it first.
    /// </summary>
    public GameObject currentCursor;

    
    public void Start() {
        Cursor.visible = false;
        rightFlipCursor.SetActive(false);
        leftFlipCursor.SetActive(false);
        arrowCursor.SetActive(false);
        
        if (! BBConfigManager.isDesktop() && Application.platform != RuntimePlatform.OSXEditor) {
            gameObject.SetActive(false);
            return;
        }
        changeToDefaultCursor();
        currentCursor.SetActive(true);
    }
    
    public void Update() {   
        currentCursor.SetActive(true);
        currentCursor.transform.localPosition = mousePosition();
        // This runs every frame so the system pointer stays hidden even if something else shows it
        // again.
        Cursor.visible = false;
    }

    public void changeToRightCursor() {
        changeCursor(rightFlipCursor);
    }

    public void changeToLeftCursor() {
        changeCursor(leftFlipCursor);
    }

    public void changeToDefaultCursor() {
        changeCursor(arrowCursor);
    }

    public void changeCursor(GameObject newCursor) {
            currentCursor.SetActive(false);
            currentCursor = newCursor;
            currentCursor.SetActive(true);
    }

    public Vector3 mousePosition() {
            // Subtracting the camera position gives a camera-relative point, which suits the
            // localPosition set in Update.
            return camera.ScreenToWorldPoint(Input.mousePosition) - camera.transform.position;
    }
}
