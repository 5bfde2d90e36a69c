/*
 * Drives a tilted UI photo button: on start it rotates itself by a random angle within a range,
 * alternating the sign between successive buttons, and offers helpers to show or hide a sub-label,
 * run an assigned callback, or record itself as the last triggered button.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PhotoButton : MonoBehaviour {
    public Image image;
    public Text text;
    public Image subLabelImage;
    public Text subLabelText;
    public float rotationMin;
    public float rotationMax;
    /// <summary>
    /// Shared by all instances, so each tilted button leans the opposite way from the one started
    /// before it.
    /// </summary>
    private static bool flipped = false;
    public Action callback;
    public Button button;

    public static PhotoButton triggered;

    void Start()
    {
        if (button == null)
            button = GetComponent<Button>();
        // Both bounds at zero means no tilt, and the shared flip state is left unchanged.
        if (rotationMax == 0 && rotationMin == 0)
            return;
        float angle = UnityEngine.Random.Range(rotationMin, rotationMax);
        if (flipped)
            angle = -angle;
        // For example, draws of 3 then 4 give angles 3 then -4.
        flipped = !flipped;
        transform.localEulerAngles = new Vector3(0, 0, angle);
    }
    public void noLabel()
    {
        if(subLabelText != null)
            subLabelText.gameObject.SetActive(false);
        if(subLabelImage != null)
            subLabelImage.gameObject.SetActive(false);
    }

    public void subLabel(string text)
    {
        if (subLabelText != null)
        {
            subLabelText.gameObject.SetActive(true);
            subLabelText.text = text;
        }
    }
    /// <summary>
    /// Unlike the single-argument overload, this also shows the sub-label image and tints it.
    /// </summary>
    public void subLabel(string text,Color color)
    {
        if (subLabelText != null)
        {
            subLabelText.gameObject.SetActive(true);
            subLabelText.text= text;
        }
        if (subLabelImage != null)
        {
            subLabelImage.gameObject.SetActive(true);
            subLabelImage.color = color;
        }
    }

    public void doCallback()
    {
        if (callback != null)
        {
            callback();
        }
    }

    public void assignTrigger()
    {
        // Static, so only the most recently assigned button is kept.
        triggered = this;
    }
}
