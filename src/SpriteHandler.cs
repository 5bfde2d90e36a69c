/*
 * Animates a RawImage without a custom material. A sprite change fades alpha out, swaps the
 * texture and fades back in, and a horizontal flip negates the x scale. Tint and brightness are
 * kept in fields and multiplied together into image.color. Each animated setter reads its start
 * from the current state and passes BBAnimationHelper.lerpMe a step callback that blends toward
 * the target by progress a. Most setters keep the coroutine in a field for that property so the
 * next call stops it. baseScale carries the flip sign, which setScale applies again.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteHandler : MonoBehaviour
{
	public RawImage image;
	public GameObjectHandler handler;

	private AspectRatioFitter fitter;

	private Coroutine spriteCoroutine;
	private Coroutine colorCoroutine;
	private Coroutine brightnessCoroutine;
	private Coroutine alphaCoroutine;
	private Coroutine scaleCoroutine;
	private Coroutine widthCoroutine;
	private Coroutine positionCoroutine;
	private Coroutine rotateCoroutine;

	private float originalImageWidth;
	private float originalImageHeight;

	/// <summary>
	/// flipHorizontal negates x here once a flip finishes, so a later setScale keeps the mirror.
	/// For example, baseScale (-1, 1, 1) and scale 2 give (-2, 2, 2).
	/// </summary>
	private Vector3 baseScale = Vector3.one;
	private float brightness = 1f;
	/// <summary>
	/// Tint before brightness is applied; image.color shows this colour times brightness, with the
	/// image's own alpha.
	/// </summary>
	private Color color = Color.white;

	public bool autoAspectRatio = true;

	void Awake()
	{
		this.image = this.GetComponent<RawImage> ();
		this.fitter = this.GetComponent<AspectRatioFitter> ();
		this.handler = this.GetComponent<GameObjectHandler> ();

		// Reference size, captured in Awake before any of these methods change the layout;
		// setWidth and setPosition scale by it.
		this.originalImageWidth = this.image.rectTransform.rect.width;
		this.originalImageHeight = this.image.rectTransform.rect.height;
	}

	/// <summary>
	/// The target width is factor times the reference width, reached from the current width. For
	/// example, 400 and 1.5 give 600.
	/// </summary>
	public void setWidth(float factor, float time = 0f)
	{
		if (this.widthCoroutine != null)
		{
			this.StopCoroutine(this.widthCoroutine);
		}

		var originalWidth = this.image.rectTransform.rect.width;
		this.widthCoroutine = BBAnimationHelper.lerpMe(this, time, (float a) =>
			{
				this.image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, originalWidth + (this.originalImageWidth * factor - originalWidth) * a);

			}, null, BBAnimationHelper.instance.easeInEaseOut);
	}

	public void setHeightAbsolute(float height, float time = 0f)
	{
		float originalHeight = this.image.rectTransform.rect.height;
		BBAnimationHelper.lerpMe(this, time, (float a) =>
			{
				this.image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, originalHeight + (height - originalHeight) * a);

			}, null, BBAnimationHelper.instance.easeInEaseOut);
	}

	/// <summary>
	/// Uses normalized coordinates with 0.5 at the centre. For example, x 0.25 with a reference
	/// width of 400 gives localPosition x -100, or relativePosition x -0.25 with a relative
	/// handler.
	/// </summary>
	public void setPosition(float x, float y, float time = 0f)
	{
		if (this.positionCoroutine != null)
		{
			this.StopCoroutine(this.positionCoroutine);
		}

		var originalPosition = this.image.rectTransform.localPosition;
		if (this.handler != null && !this.handler.useAbsolutePosition)
		{
			originalPosition = this.handler.relativePosition;
		}

		this.positionCoroutine = BBAnimationHelper.lerpMe(this, time, (float a) =>
			{
				if (this.handler != null && !this.handler.useAbsolutePosition)
				{
					this.handler.relativePosition = originalPosition + (new Vector3(x - 0.5f, y - 0.5f) - originalPosition) * a;
				}
				else
				{
					this.image.rectTransform.localPosition = originalPosition + (new Vector3((x - 0.5f) * this.originalImageWidth, (y - 0.5f) * this.originalImageHeight) - originalPosition) * a;
				}
			}, null, BBAnimationHelper.instance.easeInEaseOut);
	}

	public void setRotation(float rotation, float time = 0f)
	{
		if (this.rotateCoroutine != null)
		{
			this.StopCoroutine(this.rotateCoroutine);
		}

		// Because Unity reports z from 0 to 360 and the blend is linear, the turn can go the long
		// way round, such as 340 degrees back from 350 to 10.
		var zRotation = this.image.rectTransform.localEulerAngles.z;
		this.rotateCoroutine = BBAnimationHelper.lerpMe(this, time, (float a) =>
			{
				this.image.rectTransform.localEulerAngles = new Vector3(0f, 0f, zRotation + (rotation - zRotation) * a);

			}, null, BBAnimationHelper.instance.easeInEaseOut);
	}

	public void setScale(float scale, float time = 0f, AnimationCurve curve = null)
	{
		if (this.scaleCoroutine != null)
		{
			this.StopCoroutine(this.scaleCoroutine);
		}

		if (curve==null)
		{
			curve=BBAnimationHelper.instance.easeInEaseOut;
		}

		// flipHorizontal leaves the z component alone, so z gives the unsigned factor while
		// baseScale supplies the sign of x.
		float start = this.image.rectTransform.localScale.z;
		this.scaleCoroutine = BBAnimationHelper.lerpMe(this, time, (float a) =>
			{
				this.image.rectTransform.localScale = baseScale * (start + (scale - start) * a);

			}, null, curve);
	}

	/// <summary>
	/// Mirrors the image by tweening x scale to its negation, passing through 0 halfway. The new
	/// sign is written to baseScale only on completion.
	/// </summary>
	public void flipHorizontal(float time = 1f, System.Action callback = null)
	{
		var startScale = this.image.rectTransform.localScale;
		var targetScale = startScale;
		targetScale.x = -startScale.x;
		this.spriteCoroutine = BBAnimationHelper.lerpMe(this, time, (float a) =>
			{
				this.image.rectTransform.localScale = startScale + (targetScale - startScale) * a;

			}, () =>
			{
				this.baseScale.x= -this.baseScale.x;

				if (callback != null)
				{
					callback();
				}
			}, BBAnimationHelper.instance.easeInEaseOut);
	}

	/// <summary>
	/// Runs two half-length tweens on the same curve. Alpha falls from its current value to 0 over
	/// time / 2, the texture is swapped, then alpha rises from 0 to 1, so a one-second call spends
	/// 0.5 seconds on each half.
	/// </summary>
	public void fadeTo(Sprite sprite, float time = 1f, bool isFlipped = false, System.Action callback = null, AnimationCurve curve=null)
	{
		if (this.spriteCoroutine != null)
		{
			this.StopCoroutine(this.spriteCoroutine);
		}

		if (curve==null)
		{
			curve=BBAnimationHelper.instance.easeInEaseOut;
		}

		Texture tex = null;
		if (sprite != null)
		{
			tex = sprite.texture;
		}

		if (this.autoAspectRatio && sprite != null && this.fitter != null)
		{
			// The aspect ratio comes from the sprite rect, not from the whole texture.
			this.fitter.aspectRatio = sprite.rect.width / sprite.rect.height;
		}

		var startAlpha = this.image.color.a;
		this.spriteCoroutine = BBAnimationHelper.lerpMe(this, time / 2f, (float a) =>
			{
				Color col = this.image.color;
				col.a = startAlpha * (1f - a);
				this.image.color = col;

			}, () =>
			{
				// fade in
				this.image.texture = tex;

				// The second tween replaces spriteCoroutine, so a new fadeTo can stop it. It
				// writes a directly as alpha, so it ends at 1 whatever the alpha was at the start.
				this.spriteCoroutine = BBAnimationHelper.lerpMe(this, time / 2f, (float a) =>
					{
						Color col = this.image.color;
						col.a = a;
						this.image.color = col;

					}, () =>
					{
						if (callback != null)
						{
							callback();
						}
					}, curve);
			}, curve);
	}

	public void fadeTo(Color targetColor, float time = 1f, System.Action callback = null, AnimationCurve curve=null)
	{
		if (this.colorCoroutine != null)
		{
			this.StopCoroutine(this.colorCoroutine);
		}

		if (curve==null)
		{
			curve=BBAnimationHelper.instance.easeInEaseOut;
		}

		// Blends the stored tint rather than image.color, so brightness is applied once and never
		// compounds. For example, a tint of (1, 0.5, 0.5) at brightness 0.5 displays (0.5, 0.25,
		// 0.25).
		Color start = this.color;
		this.colorCoroutine = BBAnimationHelper.lerpMe(this, time, (float a) =>
			{
				// Alpha is read on each step and put back, so a concurrent alpha tween is not
				// overridden.
				var startA = this.image.color.a;

				this.color = start + ((targetColor - start) * a);
				var col = this.color;
				col.r *= brightness;
				col.g *= brightness;
				col.b *= brightness;

				col.a = startA;

				this.image.color = col;

			}, () =>
			{
				if (callback != null)
				{
					callback();
				}
			}, curve);
	}

	public void brightnessTo(float targetBrightness, float time = 1f, System.Action callback = null, AnimationCurve curve=null)
	{
		if (curve==null)
		{
			curve=BBAnimationHelper.instance.easeInEaseOut;
		}

		if (this.brightnessCoroutine != null)
		{
			this.StopCoroutine(this.brightnessCoroutine);
		}

		// Starts from the stored multiplier and rebuilds the displayed colour from the tint on
		// each step. For example, a white tint at 0.8 displays (0.8, 0.8, 0.8).
		var startBrightness = this.brightness;
		this.brightnessCoroutine = BBAnimationHelper.lerpMe(this, time, (float a) =>
			{
				this.brightness = startBrightness + (targetBrightness - startBrightness) * a;

				var startA = this.image.color.a;
				Color col = this.color * this.brightness;
				// Multiplying a Color by a float scales alpha too, so the current alpha is put
				// back.
				col.a = startA;

				this.image.color = col;

			}, () =>
			{
				if (callback != null)
				{
					callback();
				}
			}, curve);
	}

	/// <summary>
	/// Only alpha changes and the texture is kept, so fadeIn can run again afterwards.
	/// </summary>
	public void fadeOut(float time = 1f, System.Action callback = null)
	{
		if (this.alphaCoroutine != null)
		{
			this.StopCoroutine(this.alphaCoroutine);
		}

		var start = this.image.color.a;
		this.alphaCoroutine = BBAnimationHelper.lerpMe(this, time, (float a) =>
			{
				Color col = this.image.color;
				col.a = start * (1f - a);
				this.image.color = col;
			}, () =>
			{
				if (callback != null)
				{
					callback();
				}
			}, BBAnimationHelper.instance.easeInEaseOut);
	}

	public void fadeIn(float time = 1f, System.Action callback = null)
	{
		// With no image or texture the fade is skipped, but the callback still runs so chained
		// sequences continue.
		if (this.image == null || this.image.texture == null)
		{
			if (callback != null)
			{
				callback();
			}
			return;
		}

		if (this.alphaCoroutine != null)
		{
			this.StopCoroutine(this.alphaCoroutine);
		}

		var start = this.image.color.a;
		this.alphaCoroutine = BBAnimationHelper.lerpMe(this, time, (float a) =>
			{
				Color col = this.image.color;
				col.a = start + (1f - start) * a;
				this.image.color = col;
			}, () =>
			{
				if (callback != null)
				{
					callback();
				}
			}, BBAnimationHelper.instance.easeInEaseOut);
	}

	/// <summary>
	/// Tweens alpha from its current value to any target. For example, 0.2 toward 0.6 at a = 0.5
	/// gives 0.4. With no texture it skips the tween and still calls back.
	/// </summary>
	public void alphaTo(float alpha, float time = 1f, System.Action callback = null, AnimationCurve curve=null)
	{
		if (this.image == null || this.image.texture == null)
		{
			if (callback != null)
			{
				callback();
			}
			return;
		}

		if (this.alphaCoroutine != null)
		{
			this.StopCoroutine(this.alphaCoroutine);
		}

		if (curve==null)
		{
			curve=BBAnimationHelper.instance.easeInEaseOut;
		}

		var start = this.image.color.a;
		this.alphaCoroutine = BBAnimationHelper.lerpMe(this, time, (float a) =>
			{
				Color col = this.image.color;
				col.a = start + (alpha - start) * a;
				this.image.color = col;
			}, () =>
			{
				if (callback != null)
				{
					callback();
				}
			}, curve);
	}

	public void scaleTo(float scale, float time = 1f, System.Action callback = null)
	{
		if (this.scaleCoroutine != null)
		{
			this.StopCoroutine(this.scaleCoroutine);
		}

		// The target is Vector3.one * scale with no baseScale, so after the tween the sign of x
		// follows scale alone. This shares scaleCoroutine with setScale.
		var startScale = this.transform.localScale;
		var diff = Vector3.one * scale - startScale;
		scaleCoroutine = BBAnimationHelper.lerpMe(this, time, (float a) =>
			{
				this.transform.localScale = startScale + diff * a;
			}, () =>
			{
				if (callback != null)
				{
					callback();
				}
			}, BBAnimationHelper.instance.easeInEaseOut);
	}

	/// <summary>
	/// Replaces the texture at once; alpha and aspect ratio stay unchanged.
	/// </summary>
	public void setTexture(Texture2D tex)
	{
		this.image.texture = tex;
	}

	public bool isVisible()
	{
		return this.image.color.a > 0f;
	}
}
