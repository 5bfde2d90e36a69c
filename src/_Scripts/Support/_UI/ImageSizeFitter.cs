/*
 * Each frame, when resizeVertical is set, sets this rect's height from its width and the sprite's
 * aspect ratio, optionally capped at a fraction of the outermost canvas height; OnEnable caches
 * the references Update uses.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageSizeFitter : MonoBehaviour {

	public bool resizeVertical;
	public bool capAtScreenHeight;
	public float relativeHeightCap = 1;

	private Image image;
	
	private RectTransform rectTranform;

	private RectTransform canvasRectTranform;
	
	void OnEnable()
	{
		this.image = this.GetComponent<Image>();

		this.rectTranform = this.GetComponent<RectTransform>();
		// The last parent Canvas found is the topmost, so the cap follows the root canvas.
		this.canvasRectTranform = this.GetComponentsInParent<Canvas>()[this.GetComponentsInParent<Canvas>().Length - 1].GetComponent<RectTransform>();
	}
		
	void Update()
	{
		if (this.image == null || this.image.sprite == null)
		{
			return;
		}

		if (this.resizeVertical)
		{
			float aspect = this.image.sprite.rect.width / this.image.sprite.rect.height;

			float height = this.rectTranform.rect.width / aspect;

			// Example: canvas height 1000 with relativeHeightCap 0.8 caps heights above 800.
			if (this.capAtScreenHeight && height > this.canvasRectTranform.rect.height * relativeHeightCap)
			{
				this.rectTranform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.canvasRectTranform.rect.height * relativeHeightCap);
			}
			else
			{
				this.rectTranform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
			}
		}
	}
}
