using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// Content area that runs script commands for the illustration view: background and sky images,
/// portrait slots, pan and zoom, sound, dialog text and captions. Each handler gets the command
/// chunk and an inline flag. When not inline, the handler must call next() to advance the command
/// queue; otherwise the queue waits.
/// </summary>
public class IllustrationsArea : ContentArea
{
	public DialogBox dialog;

	public DialogBox caption;

	public SpriteCrossFader background;

	public SpriteCrossFader sky;

	public RawImage[] images;

	public GameObject panObject;

	public RectTransform backgroundRectTransform;

	private string imagePathPrefix = "GAML/Images/";

	private Action tapAction;

	private bool disableTap = false;

	private bool anyTextLeft = false;

	private bool textIsAnimating = false;

	private bool _isSkipping = false;

	private Vector3 currentPos = Vector3.zero;

	private RawImage currentImage;
	
	private GameObjectHandler currentHandler;
	
	private SpriteCrossFader currentCross;
	
	private List<GameObjectHandler> handlers = new List<GameObjectHandler>();
	
	private List<SpriteCrossFader> crossFaders = new List<SpriteCrossFader>();
	
	private RectTransform rectTransform;

	private void Awake()
	{
		this.rectTransform = GetComponent<RectTransform>();

		if (this.background != null)
		{
			this.backgroundRectTransform = this.background.GetComponent<RectTransform>();
		}

		// handlers and crossFaders stay parallel to images by index, because setPortrait picks a
		// slot by one index across these lists.
		foreach (RawImage ri in this.images)
		{
			this.handlers.Add(ri.GetComponent<GameObjectHandler>());
			this.crossFaders.Add(ri.GetComponent<SpriteCrossFader>());
		}

		// The first image slot is the default target for portrait commands without a slot number.
		if (this.images.Length > 0)
		{
			this.currentImage = this.images[0];
			this.currentHandler = this.handlers[0];
			this.currentCross = this.crossFaders[0];
		}

		this.queuedCommands["sfx"] = this.doSfx;
		this.queuedCommands["bgm"] = this.doBgm;
		this.queuedCommands["bgmFadeOut"] = this.doBgmFadeOut;
		this.queuedCommands["amb"] = this.doAmbience;
		this.queuedCommands["ambFadeOut"] = this.doAmbienceFadeOut;
		this.queuedCommands["hideText"] = this.hideText;
		this.queuedCommands["text"] = this.setText;
		this.queuedCommands["title"] = this.setTitle;		
		this.queuedCommands["portrait"] = this.setPortrait;
		this.queuedCommands["flipPortrait"] = this.flipPortrait;

		this.queuedCommands["hideCaption"] = this.hideCaption;
		this.queuedCommands["captionType"] = this.captionType;
		this.queuedCommands["captionShake"] = this.captionShake;
		
		// These text variants all go through setText; the dialog's addText gets the whole chunk
		// and works out what it shows.
		this.queuedCommands["conditionalText"] = this.setText;
		this.queuedCommands["itemQuantity"] = this.setText;
		this.queuedCommands["playerName"] = this.setText;
		this.queuedCommands["playerFullName"] = this.setText;
		this.queuedCommands["waitForTap"] = this.waitForTap;
		this.queuedCommands["waitForTime"] = this.waitForTime;
		this.queuedCommands["parabreak"] = this.finishTextBox;
		this.queuedCommands["preset"] = this.setPreset;

		this.queuedCommands["backgroundImage"] = this.backgroundImage;
		this.queuedCommands["backgroundFadeOut"] = this.backgroundFadeOut;
		this.queuedCommands["backgroundFadeIn"] = this.backgroundFadeIn;
		this.queuedCommands["skyImage"] = this.skyImage;
		this.queuedCommands["skyFadeOut"] = this.skyFadeOut;
		this.queuedCommands["skyFadeIn"] = this.skyFadeIn;


		this.queuedCommands["pan"] = this.doPan;
		this.queuedCommands["zoom"] = this.doZoom;
		this.queuedCommands["textSpeed"] = this.textSpeed;

		// Notifications are delivered to methods with the same name, such as Tapped and
		// SectionSkipToEnd below.
		BBNotificationServer.instance.addObserver(this.gameObject, "BBSectionDidChange");
		BBNotificationServer.instance.addObserver(this.gameObject, "BBAdjustToNewResolution");
		BBNotificationServer.instance.addObserver(this.gameObject, "Tapped");
		BBNotificationServer.instance.addObserver(this.gameObject, "SectionChangeInterrupt");
		BBNotificationServer.instance.addObserver(this.gameObject, "SectionSkipToEnd");
		
	}

	// Keep panned and zoomed illustrations inside the view
	private void LateUpdate()
	{
		// Stop if we don't have a background
		if (this.backgroundRectTransform == null)
		{
			return;
		}

		float zoom = this.panObject.transform.localScale.x;
		Vector3 pos = this.panObject.transform.localPosition;

		// Length of the white pattern > Length of image = Strip all positions
		if (this.rectTransform.rect.width > this.backgroundRectTransform.rect.width * zoom)
		{
			pos.x = 0f;
		}
		// Length of the white pattern <= Length of image = Clamp Positions
		else if (Mathf.Abs(pos.x) + this.rectTransform.rect.width / 2f > (this.backgroundRectTransform.rect.width / 2f) * zoom)
		{
			// With view width 1000, background width 800 and zoom 1.5, the image is 1200 wide and
			// limit = (1200 - 1000) / 2 = 100, so pos.x = 150 becomes 100.
			float limit = Mathf.Abs(((this.backgroundRectTransform.rect.width * zoom) - this.rectTransform.rect.width) / 2f);

			if (pos.x < 0)
			{
				pos.x = -limit;
			}
			else
			{
				pos.x = limit;
			}
		}

		// Image w/o Sky
		if (this.sky == null)
		{
			// Length of the white pattern > Length of image = Strip all positions
			if (this.rectTransform.rect.height > this.backgroundRectTransform.rect.height * zoom)
			{
				pos.y = 0f;
			}
			// Length of the white pattern <= Length of image = Clamp Positions
			else if (Mathf.Abs(pos.y) + this.rectTransform.rect.height / 2f > (this.backgroundRectTransform.rect.height / 2f) * zoom)
			{
				float limit = Mathf.Abs(((this.backgroundRectTransform.rect.height * zoom) - this.rectTransform.rect.height) / 2f);
				
				if (pos.y < 0)
				{
					pos.y = -limit;
				}
				else
				{
					pos.y = limit;
				}
			}
		}
		// Image w/ Sky
		else
		{
			// Length of the white pattern > Length of image = Clamp Y to Bottom
			if (this.rectTransform.rect.height > this.backgroundRectTransform.rect.height * zoom * 2)
			{
				pos.y = -(this.backgroundRectTransform.rect.height / 2f);
			}
			// Length of the white pattern <= Length of image = Clamp Positions
			else
			{
				// Top edge
				if (pos.y + this.rectTransform.rect.height / 2f > (this.backgroundRectTransform.rect.height / 2f) * zoom)
				{
					pos.y = (this.backgroundRectTransform.rect.height / 2f) * zoom - this.rectTransform.rect.height / 2f;
				}
				// Bottom edge
				else if (pos.y - this.rectTransform.rect.height / 2f < -(this.backgroundRectTransform.rect.height * 3f / 2f) * zoom)
				{
					pos.y = this.rectTransform.rect.height / 2f - ((this.backgroundRectTransform.rect.height * 3f / 2f) * zoom);
				}
			}
		}	
		
		this.panObject.transform.localPosition = pos;

	}

	
	public void doSfx(Dictionary<string, object> chunk, bool inline)
	{
		BBSoundFX.instance.playSound(chunk["value"] as string);
		
		if (!inline)
		{
			this.next();
		}
	}
	
	public void doBgm(Dictionary<string, object> chunk, bool inline)
	{
		// Music commands read their fade from "fadeTime", but fade-out commands read it from
		// "value". Both default to 1.
		float fadeTime = 1;
		if (chunk.ContainsKey("fadeTime"))
		{
			fadeTime = float.Parse(chunk["fadeTime"] as string);
		}
		
		BBSoundFX.instance.musicOverplay(chunk["value"] as string, true, fadeTime);
		
		if (!inline)
		{
			this.next();
		}
	}
	
	public void doBgmFadeOut(Dictionary<string, object> chunk, bool inline)
	{		
		float fadeTime = 1;
		if (chunk.ContainsKey("value"))
		{
			fadeTime = float.Parse(chunk["value"] as string);
		}

		// A null track name fades the current music out.
		BBSoundFX.instance.musicOverplay(null, true, fadeTime);
		
		if (!inline)
		{
			this.next();
		}
	}
	
	public void doAmbience(Dictionary<string, object> chunk, bool inline)
	{
		float fadeTime = 1;
		if (chunk.ContainsKey("fadeTime"))
		{
			fadeTime = float.Parse(chunk["fadeTime"] as string);
		}
		
		BBSoundFX.instance.musicAmbience(chunk["value"] as string, fadeTime);
			
		if (!inline)
		{
			this.next();
		}
	}

	public void doAmbienceFadeOut(Dictionary<string, object> chunk, bool inline)
	{
		float fadeTime = 1;
		if (chunk.ContainsKey("value"))
		{
			fadeTime = float.Parse(chunk["value"] as string);
		}
		
		BBSoundFX.instance.musicAmbience(null, fadeTime);

		if (!inline)
		{
			this.next();
		}		
	}

	public void backgroundImage(Dictionary<string, object> chunk, bool inline)
	{
		if (chunk == null)
		{
			return;
		}

		string imageName = chunk["value"] as string;

		Sprite sprite = Resources.Load<Sprite>(this.imagePathPrefix + imageName);

		float time = 1f;
		if (chunk.ContainsKey("time"))
		{
			time = float.Parse(chunk["time"] as string);
		}

		// A name with no loadable sprite fades the background out.
		if (sprite == null)
		{
			this.background.fadeOut(time);
		}
		else
		{
			// If nothing is visible yet, or the time is zero, the sprite is swapped at once so the
			// cross-fade never blends from an empty or transparent image.
			if (this.background.image.texture == null || this.background.image.color.a == 0f || time == 0f)
			{
				this.background.fadeTo(sprite, 0f, false);
			}
			else
			{
				this.background.fadeTo(sprite, time, false);
			}
			
			this.background.fadeIn(time);
		}

		// Advances straight away; the fade keeps running behind the following commands.
		if (!inline) this.next();
	}

	public void backgroundFadeOut(Dictionary<string, object> chunk, bool inline)
	{
		float time = 2f;
		if (chunk.ContainsKey("value"))
		{
			time = float.Parse(chunk["value"] as string);
		}

		// Unlike backgroundImage, this waits for the fade to finish before advancing. The default
		// time is 2.
		this.background.fadeOut(time, () => {
			
			if (!inline)
			{
				this.next();
			}
		});
	}

	public void backgroundFadeIn(Dictionary<string, object> chunk, bool inline)
	{
		float time = 2f;
		if (chunk.ContainsKey("value"))
		{
			time = float.Parse(chunk["value"] as string);
		}
		
		this.background.fadeIn(time, () => {
			
			if (!inline)
			{
				this.next();
			}
		});
	}

	public void skyImage(Dictionary<string, object> chunk, bool inline)
	{
		if (chunk == null)
		{
			return;
		}
		
		string imageName = chunk["value"] as string;
		
		Sprite sprite = Resources.Load<Sprite>(this.imagePathPrefix + imageName);
		
		float time = 1f;
		if (chunk.ContainsKey("time"))
		{
			time = float.Parse(chunk["time"] as string);
		}
		
		// Same rules as backgroundImage, applied to the sky layer.
		if (sprite == null)
		{
			this.sky.fadeOut(time);
		}
		else
		{
			if (this.sky.image.texture == null || this.sky.image.color.a == 0f || time == 0f)
			{
				this.sky.fadeTo(sprite, 0f, false);
			}
			else
			{
				this.sky.fadeTo(sprite, time, false);
			}
			
			this.sky.fadeIn(time);
		}
		
		if (!inline) this.next();
	}
	
	public void skyFadeOut(Dictionary<string, object> chunk, bool inline)
	{
		float time = 2f;
		if (chunk.ContainsKey("value"))
		{
			time = float.Parse(chunk["value"] as string);
		}
		
		this.sky.fadeOut(time, () => {
			
			if (!inline)
			{
				this.next();
			}
		});
	}
	
	public void skyFadeIn(Dictionary<string, object> chunk, bool inline)
	{
		float time = 2f;
		if (chunk.ContainsKey("value"))
		{
			time = float.Parse(chunk["value"] as string);
		}
		
		this.sky.fadeIn(time, () => {
			
			if (!inline)
			{
				this.next();
			}
		});
	}

	public void hideText(Dictionary<string, object> chunk, bool inline)
	{
		if (this.dialog != null)
		{
			this.dialog.handler.runAnimations("Default", false, () => {
			});
		}	
		
		if (!inline)
		{
			this.next();
		}
	}
	
	/// <summary>
	/// Does not call next() itself, whatever inline is. playNextText advances once the dialog has
	/// no unshown text left.
	/// </summary>
	public void setText(Dictionary<string, object> chunk, bool inline)
	{
		if (this.dialog != null)
		{
			this.dialog.setText(string.Empty);
			// Restores the original speed, so a textSpeed command only lasts until the next text
			// box.
			this.dialog.textSpeed = this.dialog.originalTextSpeed;
			
			this.dialog.handler.runAnimations("Default", true, true);
			this.dialog.addText(chunk, false);

			playNextText();
		}
	}

	public void setTitle(Dictionary<string, object> chunk, bool inline)
	{
		if (this.dialog != null)
		{
			this.dialog.setTitle(chunk["value"] as string);
		}	
		
		if (!inline)
		{
			this.next();
		}
	}

	public void hideCaption(Dictionary<string, object> chunk, bool inline)
	{
		// The queue advances only when a caption exists.
		if (this.caption != null)
		{
			this.caption.handler.runAnimations("Default", false, true);

			if (!inline)
			{
				this.next();
			}
		}
	}

	public void captionType(Dictionary<string, object> chunk, bool inline)
	{
		if (this.caption != null)
		{
			// Taps are ignored until the caption has finished typing.
			this.disableTap = true;

			this.caption.setText(string.Empty);
			this.caption.textSpeed = this.caption.originalTextSpeed;
			
			this.caption.handler.runAnimations("Default", true, true);

			// Only the text value is passed on, wrapped as a plain text chunk.
			Dictionary<string, object> textChunk = new Dictionary<string, object>();
			textChunk["type"] = "text";
			textChunk["value"] = chunk["value"];
			this.caption.addText(textChunk);

			this.caption.playText(() => {

				this.disableTap = false;

				if (!inline)
				{
					this.next();
				}
			});
		}
	}

	public void captionShake(Dictionary<string, object> chunk, bool inline)
	{
		if (this.caption != null)
		{
			this.disableTap = true;
			
			this.caption.setText(string.Empty);
			this.caption.handler.runAnimations("Default", true, true);
			
			Dictionary<string, object> textChunk = new Dictionary<string, object>();
			textChunk["type"] = "text";
			textChunk["value"] = chunk["value"];
			this.caption.addText(textChunk);

			// A missing or empty strength keeps the default of 2. The shake lasts 0.5 * strength,
			// so 1 with the default.
			float strength = 2f;
			if (chunk.ContainsKey("strength") && (chunk["strength"] as string) != string.Empty)
			{
				strength = float.Parse(chunk["strength"] as string);
			}

			Vector3 originalPosition = this.caption.textLabel.transform.localPosition;
			// The label spirals along (-sin a, -cos a) with a radius of a * strength * 20; with a
			// at 1 and strength 2 the offset is 40. On completion the label goes back to its start
			// position and taps are re-enabled.
			BBAnimationHelper.lerpMe(this, 0.5f * strength, (float a) => { this.caption.textLabel.transform.localPosition = originalPosition + (Vector3.left * Mathf.Sin(a) + Vector3.down * Mathf.Cos(a)) * a * strength * 20f; }, () => { this.caption.textLabel.transform.localPosition = originalPosition; this.disableTap = false; if (!inline) { this.next(); } }, BBAnimationHelper.instance.ring);
		}
	}

	public void setPortrait(Dictionary<string, object> chunk, bool inline)
	{
		// The value is either "name" or "slot:name", where slot is 1-based: "2:hero" uses
		// images[1]. The chosen slot stays current for later commands without a slot.
		string text = chunk["value"] as string;
		string[] texts = text.Split(':');
		string image = texts[0];

		if (texts.Length > 1)
		{
			int index = int.Parse(texts[0]) - 1;
			image = texts[1];
			this.currentImage = this.images[index];
			this.currentCross = this.crossFaders[index];
		}
		
		if (this.currentImage != null && texts.Length > 0)
		{
			this.showImage(image, this.currentCross, false, chunk);
		}
		
		if (!inline)
		{
			this.next();
		}
	}

	public void showImage(string imageName, SpriteCrossFader cross, bool flipped = false, Dictionary<string, object> chunk = null)
	{
		if (cross == null || cross.image == null || cross.handler == null)
		{
			return;
		}
		
		Sprite sprite = Resources.Load<Sprite>(this.imagePathPrefix + imageName);

		// float.TryParse writes 0 on failure, so each default is assigned again when parsing
		// fails.
		float width = 1f;
		if (chunk != null && chunk.ContainsKey("width") && !float.TryParse(chunk["width"] as string, out width))	
		{
			width = 1f;
		}

		float rotation = 0f;
		if (chunk != null && chunk.ContainsKey("rotation") && !float.TryParse(chunk["rotation"] as string, out rotation))	
		{
			rotation = 0f;
		}

		float scale = 1f;
		if (chunk != null && chunk.ContainsKey("scale") && !float.TryParse(chunk["scale"] as string, out scale))	
		{
			scale = 1f;
		}
		
		// Position is "x,y"; a missing or bad part keeps the centre, 0.5.
		float x = 0.5f;
		float y = 0.5f;
		if (chunk != null && chunk.ContainsKey("position"))	
		{
			string[] posString = (chunk["position"] as string).Split(',');
			if (!float.TryParse(posString[0], out x))
			{
				x = 0.5f;
			}
			if (posString.Length > 1 && !float.TryParse(posString[1], out y))
			{
				y = 0.5f;
			}
		}

		if (chunk != null && chunk.ContainsKey("flip"))	
		{
			// "YES" toggles the flip requested by the caller rather than forcing it on.
			bool flip = chunk["flip"] as string == "YES";
			if (flip)
			{
				flipped = !flipped;
			}
		}
		
		Color color = Color.white;
		if (chunk != null && chunk.ContainsKey("tint"))
		{
			// The tint is given as a hex colour without the leading '#'.
			string colorString = "#" + chunk["tint"];
			ColorUtility.TryParseHtmlString(colorString, out color);
		}

		float time = 0f;
		if (chunk != null && chunk.ContainsKey("time"))
		{
			time = float.Parse(chunk["time"] as string);
		}
		
		// Stops any running Default animation first, so an earlier hide does not keep running
		// against the new show.
		cross.handler.stopAnimations("Default");
		
		if (sprite == null)
		{
			// No sprite means hide the slot; its texture is cleared only after the hide animation
			// ends.
			cross.handler.runAnimations("Default", false, () => {
				
				cross.image.texture = null;
			});
		}
		else if (cross.image.texture == null)
		{
			cross.fadeTo(sprite, 0f, flipped);
			cross.fadeTo(color, 0f);
			cross.setWidth(width, 0f);
			cross.setRotation(rotation, 0f);
			cross.setScale(scale, 0f);
			cross.setPosition(x, y, 0f);
			
			cross.handler.runAnimations("Default", true);
		}
		else
		{
			cross.fadeTo(sprite, time, flipped);
			cross.fadeTo(color, time);
			cross.setWidth(width, time);
			cross.setRotation(rotation, time);
			cross.setScale(scale, time);
			cross.setPosition(x, y, time);
			
			cross.handler.runAnimations("Default", true);
		}
	}
	
	public void flipPortrait(Dictionary<string, object> chunk, bool inline)
	{
		if (chunk == null || !chunk.ContainsKey("value"))
		{
			return;
		}
		
		string spriteName = chunk["value"] as string;

		float time = 0.5f;
		
		if (chunk.ContainsKey("time"))
		{
			time = float.Parse(chunk["time"] as string);
		}
		
		foreach (SpriteCrossFader cross in this.crossFaders)
		{
			if (cross.image.texture == null)
			{
				continue;
			}
			
			// This is a substring match on the texture name, so every slot whose image name
			// contains the value flips; "hero" also matches "hero_sad".
			if (cross.image.texture.name.Contains(spriteName))
			{
				cross.flipHorizontal(time);
			}
		}
		
		if (!inline)
		{
			this.next();
		}
	}

	public void doPan(Dictionary<string, object> chunk, bool inline)
	{
		if (chunk == null || !chunk.ContainsKey("value"))		
		{
			return;
		}

		float x = 0.5f;
		float y = 0.5f;
		if (chunk != null && chunk.ContainsKey("value"))	
		{
			string[] posString = (chunk["value"] as string).Split(',');
			if (!float.TryParse(posString[0], out x))
			{
				x = 0.5f;
			}
			if (posString.Length > 1 && !float.TryParse(posString[1], out y))
			{
				y = 0.5f;
			}
		}

		float time = 0.5f;
		
		if (chunk.ContainsKey("time"))
		{
			time = float.Parse(chunk["time"] as string);
		}

		Vector3 start = this.currentPos;
		// x and y are normalised points on the background, where 0.5,0.5 is the centre. With a
		// width of 1000, x = 0.75 gives end.x = -250, which moves the image left to show its right
		// part.
		Vector3 end = new Vector3((0.5f - x) * this.background.image.rectTransform.rect.width, (0.5f - y) * this.background.image.rectTransform.rect.height);

		// currentPos is kept unscaled and multiplied by the zoom each frame, so a later zoom keeps
		// the same point centred. LateUpdate then clamps the result.
		BBAnimationHelper.lerpMe(this, time, (float a) => { this.currentPos = start + (end - start) * a; this.panObject.transform.localPosition = this.currentPos * this.panObject.transform.localScale.x; }, null, BBAnimationHelper.instance.easeInEaseOut);
		
		if (!inline)
		{
			this.next();
		}
	}

	public void doZoom(Dictionary<string, object> chunk, bool inline)
	{
		if (chunk == null || !chunk.ContainsKey("value"))		
		{
			return;
		}
		
		float zoom = 1f;
		if (chunk != null && chunk.ContainsKey("value") && !float.TryParse(chunk["value"] as string, out zoom))	
		{
			zoom = 1f;
		}
		
		float time = 0.5f;
		
		if (chunk.ContainsKey("time"))
		{
			time = float.Parse(chunk["time"] as string);
		}
		
		float start = this.panObject.transform.localScale.x;
		
		// The scale changes uniformly from its current value, and the position is rescaled each
		// frame so the panned point stays centred.
		BBAnimationHelper.lerpMe(this, time, (float a) => { this.panObject.transform.localScale = Vector3.one * (start + (zoom - start) * a); this.panObject.transform.localPosition = this.currentPos * this.panObject.transform.localScale.x; }, null, BBAnimationHelper.instance.easeInEaseOut);
		
		if (!inline)
		{
			this.next();
		}
	}

	public void setPreset(Dictionary<string, object> chunk, bool inline)
	{
		if (!inline)
		{
			this.next();
		}		
	}

	public void textSpeed(Dictionary<string, object> chunk, bool inline)
	{
		float textSpeed = 1f;
		if (chunk.ContainsKey("value") && (chunk["value"] as string) != string.Empty)
		{
			textSpeed = float.Parse(chunk["value"] as string);
		}
	
		// The new speed holds only until setText restores originalTextSpeed.
		this.dialog.textSpeed = textSpeed;

		if (!inline)
		{
			this.next();
		}
	}

	/// <summary>
	/// Plays the dialog one page at a time and chains itself from the completion callback. When no
	/// unshown text is left, the queue advances.
	/// </summary>
	public void playNextText()
	{
		if (this.dialog == null || !this.dialog.hasUnshownText())
		{
			this.next();
			
			return;
		}
		
		this.textIsAnimating = true;
		
		// playText reports whether more text remains after this page; Tapped uses that to show the
		// next page.
		this.anyTextLeft = this.dialog.playText(() => {
			
			this.textIsAnimating = false;
			playNextText();
		});
	}
	
	public void waitForTap(Dictionary<string, object> chunk, bool inline)
	{
		// Does not advance. The queue resumes when Tapped reaches next().
		BBNotificationServer.instance.postNotification("ManualClickHint");
	}
	
	public void waitForTime(Dictionary<string, object> chunk, bool inline)
	{		
		float time = 1f;
		if (chunk.ContainsKey("value"))
		{
			time = float.Parse(chunk["value"] as string);
		}
		
		// Taps are blocked during the wait, and it always advances afterwards, even when inline.
		this.disableTap = true;
		BBAnimationHelper.playAfterDelay(this, time, () => {

			this.disableTap = false;
			this.next();
		});
	}

	public void finishTextBox(Dictionary<string, object> chunk, bool inline)
	{
		if (!inline)
		{
			this.next();
		}
	}
	
	/// <summary>
	/// A tap is handled in this order: ignore it while disabled or paused, run a one-shot
	/// tapAction, finish the text animation, show the next page, and otherwise advance the queue.
	/// </summary>
	public void Tapped()
	{
		if (this.disableTap || this.isPaused)
		{
			return;
		}
		
		if (this.tapAction != null)
		{
			this.tapAction();
			
			this.tapAction = null;
			
			return;
		}
		
		if (this.dialog != null && this.textIsAnimating)
		{
			this.dialog.skipToTheEndOfAnimation();
		}
		else if (this.dialog != null && this.anyTextLeft)
		{
			this.playNextText();
		}
		else
		{
			this.next();
			
			// The count is checked after next() to tell whether the queue has now run empty.
			if (this.queuedActions.Count == 0)
			{
				BBNotificationServer.instance.postNotification("BBScrollControllerDidRegisterTap");
			}
			else
			{
				BBNotificationServer.instance.postNotification("HideClickHint");					
			}
		}
	}

	public void sectionChange(Dictionary<string, object> chunk, bool inline)
	{
		if (this.dialog != null)
		{
			this.dialog.setTitle(string.Empty);

			this.dialog.setText(string.Empty);
			this.dialog.handler.runAnimations("Default", false, true);
		}
		
		// A section change ends any skip started by SectionSkipToEnd.
		this._isSkipping = false;
		
		if (!inline)
		{
			this.next();		
		}
	}

	public void SectionChangeInterrupt()
	{
		if (this.dialog != null)
		{
			this.dialog.setText(string.Empty);
		}
		
		// Drops pending commands and clears the running flag, so the next BBSectionDidChange
		// starts the queue at once.
		this.queuedActions.Clear();
		this.isRunningQueuedAction = false;
	}
	
	public void SectionSkipToEnd()
	{		
		this._isSkipping = true;

		if (this.dialog != null)
		{
			this.dialog.skipToTheEndOfAnimation();
		}
		
		if (this.anyTextLeft)
		{
			this.playNextText();
		}
		else
		{
			this.next();
		}		
	}

	public void BBSectionDidChange()
	{
		// sectionChange runs after any commands already queued. The queue is started only when it
		// is idle.
		QueuedAction newAction = new QueuedAction();
		newAction.chunk = null;
		newAction.action = this.sectionChange;
		this.queuedActions.Enqueue(newAction);
		
		if (!this.isRunningQueuedAction)
		{
			this.next();
		}
	}

	public override void onContentPause() {}
	public override void onContentUnpause() {}
	public override void onContentHide() {}
	public override void onContentUnhide() {}
}
