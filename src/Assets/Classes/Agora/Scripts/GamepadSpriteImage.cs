/*
 * Holds a widget reference and hides that widget whenever the component is enabled; a missing
 * widget is skipped.
 */
using UnityEngine;

public class GamepadSpriteImage : MonoBehaviour {

    public GameObject theWidget;
    public bool alwaysShow;
    public string buttonType = "a";

    public void OnEnable() {
        updateDisplay();
    }

    public void updateDisplay() {
        if (theWidget == null) {
            return;
        }
        theWidget.SetActive(false);
    }

   
}
