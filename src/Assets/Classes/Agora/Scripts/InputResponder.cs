using System;
using System.Collections.Generic;
using UnityEngine;

// What the gamepad drives on one screen (GamepadController sends its input to the top responder):
// the four face-button actions, and a focus moving among the registered radio buttons.
// A focused button hears setGamepadSelected(bool) and, when A is pressed, gamepadDidPress()
// (GamepadControlledButton); with no button focused A runs actionOne.
public class InputResponder {

    public Action actionOne;
    public Action actionTwo;
    public Action actionThree;
    public Action actionFour;

    private List<GameObject> radioButtons = new List<GameObject>();
    private GameObject selectedButton;

    public void action1() {
        if (selectedButton != null) {
            selectedButton.SendMessage("gamepadDidPress", SendMessageOptions.DontRequireReceiver);
            return;
        }
        if (actionOne != null) {
            actionOne();
        }
    }

    public void action2() {
        if (actionTwo != null) {
            actionTwo();
        }
    }

    public void action3() {
        if (actionThree != null) {
            actionThree();
        }
    }

    public void action4() {
        if (actionFour != null) {
            actionFour();
        }
    }

    public void registerRadioButton(GameObject button) {
        if ( ! radioButtons.Contains(button)) {
            radioButtons.Add(button);
        }
    }

    public void deregisterRadioButton(GameObject button) {
        radioButtons.Remove(button);
        if (button == selectedButton) {
            setSelected(selectedButton, false);
            selectedButton = null;
        }
    }

    public void deregisterAll() {
        setSelected(selectedButton, false);
        selectedButton = null;
        radioButtons.Clear();
    }

    public int radioButtonCount() {
        return liveButtons().Count;
    }

    // down/right = next button, up/left = previous one, wrapping round; with none focused, down starts at the first, up at the last
    public void moveSelectionUp() {
        moveSelection(-1);
    }

    public void moveSelectionDown() {
        moveSelection(1);
    }

    public void moveSelectionLeft() {
        moveSelection(-1);
    }

    public void moveSelectionRight() {
        moveSelection(1);
    }

    // the gamepad has just been picked up: show the focus (the first button if none had it yet)
    public void gamepadBecameActive() {
        List<GameObject> buttons = liveButtons();
        if (buttons.Count == 0) {
            return;
        }
        select(selectedButton != null ? selectedButton : buttons[0]);
    }

    private void moveSelection(int step) {
        List<GameObject> buttons = liveButtons();
        if (buttons.Count == 0) {
            return;
        }
        int index = (selectedButton != null) ? buttons.IndexOf(selectedButton) : -1;
        if (index < 0) {
            index = (step > 0) ? 0 : buttons.Count - 1;
        }
        else {
            index = (index + step + buttons.Count) % buttons.Count;
        }
        select(buttons[index]);
    }

    private void select(GameObject button) {
        if (selectedButton != null && selectedButton != button) {
            setSelected(selectedButton, false);
        }
        selectedButton = button;
        setSelected(selectedButton, true);
    }

    private void setSelected(GameObject button, bool isSelected) {
        if (button != null) {
            button.SendMessage("setGamepadSelected", isSelected, SendMessageOptions.DontRequireReceiver);
        }
    }

    // the registered buttons that are on screen (destroyed ones dropped, hidden ones passed over)
    private List<GameObject> liveButtons() {
        radioButtons.RemoveAll(button => button == null);
        return radioButtons.FindAll(button => button.activeInHierarchy);
    }
}
