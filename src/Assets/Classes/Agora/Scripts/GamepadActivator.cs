/*
 * Shows or hides a list of objects depending on whether the gamepad's active state matches
 * activeWithGamepad, rechecked each time the component is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class GamepadActivator: MonoBehaviour {
    public bool activeWithGamepad;
    public List<GameObject> activateList;

    public void OnEnable() {
        updateDisplay();
    }

    public void updateDisplay() {
        if (activateList == null || activateList.Count == 0) {
            return;
        }

        // Active exactly when both flags agree, e.g. no gamepad and activeWithGamepad false shows
        // the list.
        bool active = false;
        if (GamepadController.instance.gamepadIsActive && activeWithGamepad) {
            active = true;
        }
        else if ( ! GamepadController.instance.gamepadIsActive && ! activeWithGamepad) {
            active = true;
        }
        foreach (GameObject go in activateList) {
            go.SetActive(active);
        }
    }

}
