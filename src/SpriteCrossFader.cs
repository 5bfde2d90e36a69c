/*
 * Drives a RawImage through its own copy of its shader material. It cross-fades between two
 * texture slots (_TexA is shown, _TexB is incoming) by tweening _Blend, and it also animates size,
 * position, rotation, scale, tint, brightness and alpha. Each animated setter reads its start
 * value from the current state and hands BBAnimationHelper.lerpMe a step callback that maps
 * progress a onto start + (target - start) * a. Most setters keep the returned coroutine in a
 * field for that property, so a new call stops the old tween first. Sprite fades and flips share
 * one coroutine, and when they complete they move the result into _TexA and reset _Blend to 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteCrossFader : MonoBehaviour
{
	public RawImage image;
	public Canvas canvas;
	public GameObjectHandler handler;

	private Material material;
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

	public bool autoAspectRatio = true;

	void Awake()
	{
		// These lookups replace any references set in the Inspector, so the RawImage and the other
		// components must sit on this GameObject. The fitter and the handler are null-checked
		// where they are used.
		this.image = this.GetComponent<RawImage>();
		this.canvas = this.GetComponent<Canvas>();
		this.fitter = this.GetComponent<AspectRatioFitter>();
		this.handler = this.GetComponent<GameObjectHandler>();

		// A fresh Material built from the same shader gives this instance its own property values,
		// so changes to _Blend or _TexA stay on this image and do not reach others that share the
		// source material.
		var shaderName = this.image.material.shader.name;
		this.material = new Material(Shader.Find(shaderName));
		this.image.material = this.material;

		// Puts any texture already on the image into the shown slot, so the first cross-fade
		// starts from it.
		if (this.image.texture != null)
		{
			this.material.SetTexture("_TexA", this.image.texture);
		}
	}

	void OnDestroy()
	{
		// The material is created in Awake and owned by this component, so it is destroyed along
		// with it.
		Destroy(this.material);
	}

	void Start()
	{
		// Reference size for the normalized position and width calls. It is captured once, so
		// later setWidth calls do not change it.
		this.originalImageWidth = this.image.rectTransform.rect.width;
		this.originalImageHeight = this.image.rectTransform.rect.height;
	}

	/// <summary>
	/// Tweens the width from its current value to factor times the reference width. For example, a
	/// reference of 400 and a factor of 0.5 give a target of 200, whatever the width is now.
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
	/// Returns a normalized position with 0.5 at the centre. With a relative handler it adds 0.5 to
	/// the stored relativePosition; otherwise it divides localPosition by the reference size. For
	/// example, x 100 with a reference width of 400 gives 100 / 400 + 0.5 = 0.75.
	/// </summary>
	public Vector3 getPosition()
	{
		if (this.handler != null && !this.handler.useAbsolutePosition)
		{
			return new Vector3(this.handler.relativePosition.x + 0.5f, this.handler.relativePosition.y + 0.5f);
		}

		return new Vector3(this.image.rectTransform.localPosition.x / this.originalImageWidth + 0.5f, this.image.rectTransform.localPosition.y / this.originalImageHeight + 0.5f);
	}

	/// <summary>
	/// The inverse of getPosition: x and y are normalized with 0.5 at the centre. For example, x
	/// 0.75 with a reference width of 400 targets localPosition x (0.75 - 0.5) * 400 = 100, or
	/// relativePosition x 0.25 when a relative handler is present.
	/// </summary>
	public void setPosition(float x, float y, float time = 0f)
	{
		if (this.positionCoroutine != null)
		{
			this.StopCoroutine(this.positionCoroutine);
		}

		var originalPosition = this.image.rectTransform.localPosition;
		// The handler mode is checked here and again on every step, so the start value and the
		// target come from the same space while useAbsolutePosition is unchanged.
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

	/// <summary>
	/// Sets the position at once from pixel values. With a relative handler it stores x / width
	/// without the 0.5 offset: x 100 with a width of 400 stores 0.25, which getPosition then
	/// reports as 0.75.
	/// </summary>
	public void setPositionAbsolute(float x, float y)
	{
		if (this.handler != null && !this.handler.useAbsolutePosition)
		{
			this.handler.relativePosition = new Vector3(x / this.originalImageWidth, y / this.originalImageHeight);
		}
		else
		{
			this.image.rectTransform.localPosition = new Vector3(x, y);
		}
	}

	public void setRotation(float rotation, float time = 0f)
	{
		if (this.rotateCoroutine != null)
		{
			this.StopCoroutine(this.rotateCoroutine);
		}

		// Unity reports localEulerAngles.z in the range 0 to 360 and the blend is linear, so going
		// from 350 to 10 turns back through 340 degrees.
		var zRotation = this.image.rectTransform.localEulerAngles.z;
		this.rotateCoroutine = BBAnimationHelper.lerpMe(this, time, (float a) =>
		{
			this.image.rectTransform.localEulerAngles = new Vector3(0f, 0f, zRotation + (rotation - zRotation) * a);

		}, null, BBAnimationHelper.instance.easeInEaseOut);
	}

	public void setScale(float scale, float time = 0f)
	{
		if (this.scaleCoroutine != null)
		{
			this.StopCoroutine(this.scaleCoroutine);
		}

		// The start factor comes from the x component only, and every step writes the same factor
		// to all three axes.
		float size = this.image.rectTransform.localScale.x;
		this.scaleCoroutine = BBAnimationHelper.lerpMe(this, time, (float a) =>
		{
			this.image.rectTransform.localScale = Vector3.one * (size + (scale - size) * a);

		}, null, BBAnimationHelper.instance.easeInEaseOut);
	}

	public void flipHorizontal(float time = 1f, System.Action callback = null)
	{
		if (this.spriteCoroutine != null)
		{
			this.StopCoroutine(this.spriteCoroutine);
		}

		// The incoming slot gets the current image texture with the opposite flip, so the blend
		// shows the image turning over. For example, _FlipTexA 0 puts 1 into _FlipTexB, and
		// completion commits 1 to _FlipTexA.
		var flip = this.material.GetFloat("_FlipTexA");
		var flipBool = flip > 0f;

		this.material.SetTexture("_TexB", this.image.texture);
		this.material.SetFloat("_FlipTexB", !flipBool ? 1f : 0f);

		// Starting from the current _Blend lets a call that interrupts a partial cross-fade
		// continue from that blend instead of jumping back to 0.
		var start = this.material.GetFloat("_Blend");
		this.spriteCoroutine = BBAnimationHelper.lerpMe(this, time, (float a) =>
		{
			this.material.SetFloat("_Blend", start + (1f - start) * a);

		}, () =>
		{
			// Completion moves the flipped image into the shown slot and resets _Blend to 0, so
			// the output looks the same and _TexB is free for the next transition.
			this.material.SetTexture("_TexA", this.image.texture);
			this.material.SetFloat("_FlipTexA", !flipBool ? 1f : 0f);
			this.material.SetFloat("_Blend", 0f);

			if (callback != null)
			{
				callback();
			}
		}, BBAnimationHelper.instance.easeInEaseOut);
	}

	public void setFlip(bool flip, System.Action callback = null)
	{
		this.material.SetFloat("_FlipTexA", (flip ? 1f : 0f));

		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Cross-fades to a sprite's texture; a null sprite fades to no texture. The image's own
	/// texture changes at once, while the material still shows _TexA, so the texture check in
	/// fadeIn sees the new texture before the blend ends.
	/// </summary>
	public void fadeTo(Sprite sprite, float time = 1f, bool isFlipped = false, System.Action callback = null)
	{
		if (this.spriteCoroutine != null)
		{
			this.StopCoroutine(this.spriteCoroutine);
		}

		Texture tex = null;
		if (sprite != null)
		{
			tex = sprite.texture;
		}

		if (this.autoAspectRatio && sprite != null && this.fitter != null)
		{
			// The aspect ratio comes from the sprite rect, not from the whole texture. For
			// example, a 1920 by 1080 rect sets about 1.78.
			this.fitter.aspectRatio = sprite.rect.width / sprite.rect.height;
		}

		this.image.texture = tex;
		this.material.SetTexture("_TexB", tex);
		this.material.SetFloat("_FlipTexB", isFlipped ? 1f : 0f);

		var start = this.material.GetFloat("_Blend");
		this.spriteCoroutine = BBAnimationHelper.lerpMe(this, time, (float a) =>
		{
			this.material.SetFloat("_Blend", start + (1f - start) * a);

		}, () =>
		{
			// Completion moves the new texture into _TexA, clears _TexB and resets _Blend, so the
			// next fade starts from a single shown texture.
			this.material.SetTexture("_TexA", tex);
			this.material.SetTexture("_TexB", null);
			this.material.SetFloat("_FlipTexA", isFlipped ? 1f : 0f);
			this.material.SetFloat("_Blend", 0f);

			if (callback != null)
			{
				callback();
			}
		}, BBAnimationHelper.instance.easeInEaseOut);
	}

	/// <summary>
	/// Tweens RGB only. Each step re-reads the current alpha and writes it back, so an alpha tween
	/// on its own coroutine can run at the same time.
	/// </summary>
	public void fadeTo(Color color, float time = 1f, System.Action callback = null)
	{
		if (this.colorCoroutine != null)
		{
			this.StopCoroutine(this.colorCoroutine);
		}

		var startColor = this.image.color;

		this.colorCoroutine = BBAnimationHelper.lerpMe(this, time, (float a) =>
		{
			Color col = this.image.color;

			var startA = col.a;

			col = startColor + ((color - startColor) * a);
			col.a = startA;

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
	/// Tweens the shader's _Brightness value, starting from its current value.
	/// </summary>
	public void brightnessTo(float brightness, float time = 1f, System.Action callback = null)
	{
		if (this.brightnessCoroutine != null)
		{
			this.StopCoroutine(this.brightnessCoroutine);
		}

		var startBrightness = this.material.GetFloat("_Brightness");
		this.brightnessCoroutine = BBAnimationHelper.lerpMe(this, time, (float a) =>
		{
			this.material.SetFloat("_Brightness", startBrightness + (brightness - startBrightness) * a);

		}, () =>
		{
			if (callback != null)
			{
				callback();
			}
		}, BBAnimationHelper.instance.easeInEaseOut);
	}

	public void fadeOut(float time = 1f, System.Action callback = null)
	{
		if (this.alphaCoroutine != null)
		{
			this.StopCoroutine(this.alphaCoroutine);
		}

		// Scales alpha from its current value down to 0. For example, a start of 0.8 at a = 0.5
		// gives 0.4.
		var start = this.image.color.a;
		this.alphaCoroutine = BBAnimationHelper.lerpMe (this, time, (float a) =>
		{
			Color col = this.image.color;
			col.a = start * (1f - a);
			this.image.color = col;
		}, () =>
		{
			// Once the image is hidden, the texture is cleared from both the image and the shown
			// slot. A later fadeIn without doEvenWithoutTexture then returns at once.
			this.image.texture = null;
			this.material.SetTexture("_TexA", null);

			if (callback != null)
			{
				callback();
			}
		}, BBAnimationHelper.instance.easeInEaseOut);
	}

	public void fadeIn(float time = 1f, System.Action callback = null, bool doEvenWithoutTexture = false)
	{
		// With no texture the fade is skipped unless forced, but the callback still runs, so
		// chained sequences continue.
		if (image == null || image.texture == null)
		{
			if (!doEvenWithoutTexture)
			{
				if (callback != null)
				{
					callback ();
				}
				return;
			}
		}

		if (this.alphaCoroutine != null)
		{
			this.StopCoroutine(this.alphaCoroutine);
		}

		var start = this.image.color.a;
		this.alphaCoroutine = BBAnimationHelper.lerpMe (this, time, (float a) =>
		{
			Color col = this.image.color;
			// Rises from the current alpha to 1. For example, a start of 0.4 at a = 0.5 gives 0.7.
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

	public void scaleTo(float scale, float time = 1f, System.Action callback = null)
	{
		if (this.scaleCoroutine != null)
		{
			this.StopCoroutine(this.scaleCoroutine);
		}

		// The image sits on this object, so this transform is the same one setScale writes. The
		// two calls share scaleCoroutine, so either one cancels the other.
		Vector3 startScale = this.transform.localScale;
		Vector3 diff = Vector3.one * scale - startScale;
		scaleCoroutine = BBAnimationHelper.lerpMe (this, time, (float a) =>
		{
			this.transform.localScale = startScale + (diff * a);
		}, () =>
		{
			if (callback != null)
			{
				callback();
			}
		}, BBAnimationHelper.instance.easeInEaseOut);
	}

	/// <summary>
	/// Replaces the texture at once in both the image and the shown slot; _Blend and _TexB are left
	/// as they are.
	/// </summary>
	public void setTexture(Texture2D tex)
	{
		this.image.texture = tex;
		this.material.SetTexture("_TexA", tex);
	}

	/// <summary>
	/// Visibility depends on alpha alone; the texture is not checked.
	/// </summary>
	public bool isVisible()
	{
		return this.image.color.a > 0f;
	}

	public bool isFlipped()
	{
		return this.material.GetFloat("_FlipTexA") > 0f;
	}
}
