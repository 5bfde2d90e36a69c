/*
 * Each frame, resizes one axis of the attached Image's rect from the other so it matches the
 * sprite's aspect ratio, with fitterType choosing which axis; the Image is fetched once in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageFitter : MonoBehaviour {

	public ImageFitterType fitterType;

	private Image image;

	void Awake()
	{
		this.image = this.GetComponent<Image>();
	}

	void Update()
	{
		if (this.image == null || this.image.sprite == null)
		{
			return;
		}

		// Example: a 200x100 sprite gives aspect 2, so a 300-wide rect becomes 150 high.
		float aspect = this.image.sprite.rect.width / this.image.sprite.rect.height;

		if (this.fitterType == ImageFitterType.ResizeHeightFromWidth)
		{
			float height = this.image.rectTransform.rect.width / aspect;

			this.image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
		}
		else if (this.fitterType == ImageFitterType.ResizeWidthFromHeight)
		{
			float width = this.image.rectTransform.rect.height * aspect;
			
			this.image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
		}
	}
}
