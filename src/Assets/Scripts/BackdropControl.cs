/*
 * Draws a four-corner colour gradient on the attached Image through a material built from the
 * "Custom/SpriteQuadGradient" shader. Each frame it can copy the corner colours from
 * MoodController. It then writes the colours and the optional alpha fade settings into the
 * material, touching a shader property only when its value differs. ExecuteInEditMode makes this
 * run in the editor too.
 */
using UnityEngine.UI;
using UnityEngine;

[ExecuteInEditMode]
public class BackdropControl : MonoBehaviour
{
    private static BackdropControl sharedInstance = null;
    public static BackdropControl instance
    {
        get
        {
            if (sharedInstance == null)
            {
                sharedInstance = FindObjectOfType(typeof(BackdropControl)) as BackdropControl;
                if (sharedInstance == null)
                {
                    Debug.Log("Could not locate a BackdropControl object. You have to have exactly one BackdropControl in the scene.");
                    return null;
                }
            }

            return sharedInstance;
        }
    }
    public bool overrideAlphaGradient = false;
    public float fadeStart = 0f;
    public float fadeEnd = 0f;

    public Image image;
    private string imagePathPrefix = "GAML/Images/";

    Material material;

	public Color bottomLeft = Color.white;
	public Color bottomRight = Color.white;
	public Color topLeft = Color.white;
	public Color topRight = Color.white;
    public bool listenForMoodChanges = true;

    void Awake()
    {
        image = GetComponent<Image>();
        
        // Each instance builds its own material, so colours set here affect only this Image.
        material = new Material(Shader.Find("Custom/SpriteQuadGradient"));
        image.material = material;
    }

    void Update()
    {
        if (listenForMoodChanges)
        {
            // While listenForMoodChanges is on, corner colours set in the inspector are
            // overwritten every frame.
            bottomLeft = MoodController.instance.backgroundBottomLeft;
            bottomRight = MoodController.instance.backgroundBottomRight;
            topLeft = MoodController.instance.backgroundTopLeft;
            topRight = MoodController.instance.backgroundTopRight;
        }

        if (bottomLeft != material.GetColor("_BottomLeft"))
        {
            material.SetColor("_BottomLeft", bottomLeft);
        }
        if (bottomRight != material.GetColor("_BottomRight"))
        {
            material.SetColor("_BottomRight", bottomRight);
        }
        if (topLeft != material.GetColor("_TopLeft"))
        {
            material.SetColor("_TopLeft", topLeft);
        }
        if (topRight != material.GetColor("_TopRight"))
        {
            material.SetColor("_TopRight", topRight);
        }

        // The shader flag is a float: above 0 means on, and it is written as 1 or 0.
        if (overrideAlphaGradient != (material.GetFloat("_OverrideAlphaGradient") > 0))
        {
            material.SetFloat("_OverrideAlphaGradient", overrideAlphaGradient ? 1 : 0);
        }

        // Fade values are pushed only while the override is on; values changed while it is off
        // reach the material once it is turned on.
        if (overrideAlphaGradient)
        {
            if (fadeStart != material.GetFloat("_FadeStart"))
            {
                material.SetFloat("_FadeStart", fadeStart);
            }
            if (fadeEnd != material.GetFloat("_FadeEnd"))
            {
                material.SetFloat("_FadeEnd", fadeEnd);
            }
        }
    }
    

}
