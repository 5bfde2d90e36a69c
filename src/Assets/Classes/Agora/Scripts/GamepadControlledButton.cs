/*
 * Lets a gamepad highlight and press a UI button: it registers itself with BBMasterLayout on
 * enable, toggles a highlight sprite with a click sound on selection and tells ancestors, and on
 * press sends OnClick and submits the Button component.
 */
using UnityEngine;

public class GamepadControlledButton : MonoBehaviour {

    public GameObject gamepadSprite;
    
    void OnEnable() {
        BBMasterLayout.registerButton(gameObject);
    }

    public void setGamepadSelected(bool isSelected) {
        // Selection changes are ignored while no gamepad is active, leaving the highlight as it
        // was.
        if ( ! GamepadController.instance.gamepadIsActive) {
            return;
        }

        if (gamepadSprite != null) {
            if (isSelected) {
                BBSoundFX.instance.PlayClickSound();
                gamepadSprite.gameObject.SetActive(true);
                // let the parent know
                SendMessageUpwards("buttonWasSelectedByGamepad", gameObject, SendMessageOptions.DontRequireReceiver);
            }
            else {
                gamepadSprite.gameObject.SetActive(false);
            }
        }
    }

    public void gamepadDidPress() {
        SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        GetComponent<UnityEngine.UI.Button>().OnSubmit(null);
    }

    public void deactivateCollider() {
        gamepadSprite.gameObject.SetActive(false);
    }
}
