/*
 * Holds the objects gamepad navigation moves to in each direction.
 */
using UnityEngine;

public class GamepadSelectionDirection : MonoBehaviour {

    public GameObject rightSelection;
    public GameObject leftSelection;
    public GameObject upSelection;
    public GameObject downSelection;
}
