/*
 * Runs scripted visual effects for story content. Named commands registered in Awake receive chunk
 * dictionaries of string values. They turn them into camera post-effect transitions, mask and
 * ink-splat sprites, captions, custom canvas objects, particles, a bobbing plane, a rating prompt
 * and a scrolling credits roll. The screen effect, particle and plane commands save their chunk
 * into the character's extra state, and RestoreSnapshot replays those saved chunks to rebuild the
 * scene. Sprite slots are pooled: a mask is free while its texture is null, and an overlay image
 * is free while it is inactive. BBAnimationHelper coroutines run the animations, and the object
 * hosting each coroutine decides which StopAllCoroutines call cancels it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using PaperPlaneTools;
using UnityStandardAssets.ImageEffects;
using UnityStandardAssets.CinematicEffects;

public class MissFisherContent : MercuryMouseActions {
	public Camera maskCamera;
	public SpriteHandler maskedOverlay;
	public SpriteHandler[] masks;
	public SpriteHandler[] overlayImages;
	public Text overlayText;
	public Outline overlayTextOutline;
	public AnimationCurve inkCurve;
	public AnimationCurve inkCurve2;
	public RectTransform referenceRectTransform;
	public CanvasGroup[] customObjects;
	public ParticleSystem[] particleSystems;
	public GameObject creditsObject;
	public GameObject creditsContent;
	public ScrollRect creditsScroll;
	public Button skipButton;
	public SpriteCrossFader plane;
	private CanvasGroup skipButtonCanvas;

	private UnityStandardAssets.ImageEffects.NoiseAndScratches noiseAndScratches;
	private UnityStandardAssets.CinematicEffects.LensAberrations lensAberrations;
	private UnityStandardAssets.CinematicEffects.TonemappingColorGrading toneMapper;

	private CanvasGroup creditsCanvasGroup;

	/// <summary>
	/// Remembers the current fade coroutine for each custom object, so a new show or hide on the
	/// same object can stop the earlier fade before starting its own.
	/// </summary>
	private Dictionary<CanvasGroup, Coroutine> customObjectsCoroutines = new Dictionary<CanvasGroup, Coroutine>();
	/// <summary>
	/// Prefix added to a chunk's value to form the Resources path of the sprite to load.
	/// </summary>
	private string imagePathPrefix = "GAML/Images/";
	/// <summary>
	/// Read by bobAction each time a swing ends: when set, the plane stops bobbing and flies off
	/// instead of starting another swing.
	/// </summary>
	private bool crashPlaneFlag = false;

	/// <summary>
	/// Caches the post-effect components on the main camera, maps command names to handlers in the
	/// inherited extraCommands table, and subscribes to notifications named the same as the public
	/// methods RestoreSnapshot, VFXChange and CreditsTap. It then hides the credits panel fully
	/// (transparent, non-interactive, not blocking raycasts, inactive), because credits() expects
	/// to start from that state.
	/// </summary>
	void Awake() {
		noiseAndScratches = Camera.main.GetComponent<NoiseAndScratches>();
		lensAberrations = Camera.main.GetComponent<LensAberrations>();
		toneMapper = Camera.main.GetComponent<TonemappingColorGrading>();

		skipButtonCanvas = skipButton.gameObject.GetComponent<CanvasGroup>();

		extraCommands["credits"] = credits;
		extraCommands["rate"] = rate;
		extraCommands["returnToTitle"] = returnToTitle;
		extraCommands["screenEffect"] = screenEffect;
		extraCommands["particle"] = particle;
		extraCommands["stopParticles"] = stopParticles;
		extraCommands["animatePlane"] = animatePlane;
		extraCommands["crashPlane"] = crashPlane;
		extraCommands["showMaskBase"] = showMaskBase;
		extraCommands["hideMaskBase"] = hideMaskBase;
		extraCommands["inkBlotMask"] = inkBlotMask;
		extraCommands["hideMasks"] = hideMasks;
		extraCommands["inkSplat"] = inkSplat;
		extraCommands["hideOverlayImages"] = hideOverlayImages;
		extraCommands["overlayCaption"] = overlayCaption;
		extraCommands["hideOverlayCaption"] = hideOverlayCaption;
		extraCommands["showCustomObject"] = showCustomObject;
		extraCommands["hideCustomObject"] = hideCustomObject;
		extraCommands["hideAllCustomObjects"] = hideAllCustomObjects;
		
		BBNotificationServer.instance.addObserver(this.gameObject, "RestoreSnapshot");
		BBNotificationServer.instance.addObserver(this.gameObject, "VFXChange");
		BBNotificationServer.instance.addObserver(this.gameObject, "CreditsTap");
		
		creditsCanvasGroup = creditsObject.GetComponent<CanvasGroup>();
		creditsCanvasGroup.interactable = false;
		creditsCanvasGroup.alpha = 0;
		creditsCanvasGroup.blocksRaycasts = false;
		creditsObject.SetActive (false);
	}
	
	/// <summary>
	/// Rebuilds the effect state after a snapshot load from the chunks that screenEffect, particle
	/// and animatePlane stored. A missing screen-effect chunk becomes an empty one, which resolves
	/// to the "default" look.
	/// </summary>
	public void RestoreSnapshot() {
		Dictionary<string, object> chunk = BBGameController.instance.character.getExtraStateDict ("screenEffect");

		if (chunk == null) {
			chunk = new Dictionary<string, object>();
		}
		// A boxed float, not a string, so the "as string" cast in screenEffect gives null.
		// TryParse then fails and sets time to 0, which makes the restored look apply at once
		// instead of fading in.
		chunk["time"] = 0f;

		screenEffect (chunk);
		chunk = BBGameController.instance.character.getExtraStateDict ("particle");
		// A null particle chunk makes particle() stop every system, so nothing from before the
		// restore keeps playing.
		particle (chunk);

		chunk = BBGameController.instance.character.getExtraStateDict ("animatePlane");
		// The plane restart is deferred by one frame. A null chunk (no saved plane state, or one
		// removed by crashPlane) hides the plane.
		BBAnimationHelper.playOnNextFrame (this, () => {
			animatePlane(chunk);
		});
	}
	
	/// <summary>
	/// Reapplies the saved screen effect after the vfx preference changes. When vfx is off
	/// (PlayerPrefs "vfx" == 0), it forces a half-second fade back to "default".
	/// </summary>
	public void VFXChange() {
		
		Dictionary<string, object> state = BBGameController.instance.character.getExtraStateDict ("screenEffect");
		Dictionary<string, object> chunk = state;
		if (chunk != null) {
			// A JSON encode/decode round trip gives a separate copy, so writing "value" and "time"
			// below does not change the dictionary held in the saved state.
			chunk = BBJSONParser.JsonDecode(BBJSONParser.JsonEncode(chunk)) as Dictionary<string, object>;
		} else {
			chunk = new Dictionary<string, object>();
		}
		
		if (PlayerPrefs.GetInt ("vfx", 1) == 0) {
			chunk ["value"] = "default";
			chunk ["time"] = "0.5";
		}
		
		screenEffect (chunk);
		if (state != null) {
			// screenEffect stores whatever chunk it is given, which here may be the overridden
			// copy. Putting the original back keeps the author's chosen effect saved while it is
			// not shown, so turning vfx on later restores it.
			BBGameController.instance.character.setExtraState ("screenEffect", state);
		}
	}

	/// <summary>
	/// Moves the camera post-effects from their current settings to the preset named by "value"
	/// over "time" seconds (default 1). "default" zeroes everything, "lightblur" uses half LUT and
	/// 0.3 vignette blur, "blur" uses full vignette blur, and "blink" uses a strong vignette with
	/// chroma 3. "flashback" or any unknown name keeps the initial values (grain 0.05–0.15,
	/// scratches 0.05–0.25, full LUT, vignette intensity 1, blur 0.15).
	/// </summary>
	public void screenEffect(Dictionary<string, object> chunk) {
		if (chunk == null) { 
			return;
		}

		string value = "default";
		if (chunk.ContainsKey ("value")) {
			// A missing "value" key means "default", but a key whose value is not a string gives
			// null here.
			value = chunk ["value"] as string;
		}
		value = value.ToLower ();

		// The requested chunk is saved before the vfx preference can override it, so the author's
		// choice survives while effects are switched off.
		BBGameController.instance.character.setExtraState ("screenEffect", chunk);

		if (PlayerPrefs.GetInt ("vfx", 1) == 0) {
			value = "default";
		}
		
		float time = 1f;

		if (chunk.ContainsKey ("time")) {
			// If "time" is present but does not parse, TryParse sets time to 0 and the change is
			// instant, not the 1-second default.
			float.TryParse (chunk ["time"] as string, out time);
		}
		float grainMin = 0.05f;
		float grainMax = 0.15f;
		float scratchMin = 0.05f;
		float scratchMax = 0.25f;
		float lutColorContribution = 1f;
		float vigIntensity = 1f;
		float vigBlur = 0.15f;
		float vigChroma = 1.2f;
		
		if (value == "default") {
			grainMin = 0;
			grainMax = 0;
			scratchMin = 0;
			scratchMax = 0;
			lutColorContribution = 0;
			vigIntensity = 0;
			vigBlur = 0;
		} else if (value == "lightblur") {
			grainMin = 0;
			grainMax = 0;
			scratchMin = 0;
			scratchMax = 0;
			lutColorContribution = 0.5f;
			vigIntensity = 0;
			vigBlur = 0.3f;
		} else if (value == "blur") {
			grainMin = 0;
			grainMax = 0;
			scratchMin = 0;
			scratchMax = 0;
			lutColorContribution = 0;
			vigIntensity = 0;
			vigBlur = 1f;

		} else if (value == "blink") {
			grainMin = 0;
			grainMax = 0;
			scratchMin = 0;
			scratchMax = 0;
			lutColorContribution = 0;
			vigIntensity = 3;
			vigBlur = 0;
			vigChroma = 3;

		} else if (value == "flashback") {
		}

		// Effects are switched on before the transition so a fade-in is visible. Switching off
		// waits for the completion callback, so a fade-out plays fully before the component is
		// disabled.
		if (grainMin != 0 || grainMax != 0 || scratchMin != 0 || scratchMin != 0) {
			noiseAndScratches.enabled = true;
		}

		if (lutColorContribution != 0) {
			toneMapper.enabled = true;
		}

		if (vigIntensity != 0 || vigBlur != 0) {
			lensAberrations.enabled = true;
		}

		// Start values come from the live components, so a new transition picks up from wherever
		// an interrupted one left off.
		float grainMinStart = noiseAndScratches.grainIntensityMin;
		float grainMaxStart = noiseAndScratches.grainIntensityMax;
		float scratchMinStart = noiseAndScratches.scratchIntensityMin;
		float scratchMaxStart = noiseAndScratches.scratchIntensityMax;
		float lutColorContributionStart = toneMapper.lut.contribution;
		float vigIntensityStart = lensAberrations.vignette.intensity;
		float vigBlurStart = lensAberrations.vignette.blur;

		// The transition coroutine below is hosted on lensAberrations, so stopping its coroutines
		// cancels any earlier screen-effect transition still running.
		lensAberrations.StopAllCoroutines ();

		// Each parameter is start + (target − start) × i. For example, LUT contribution going from
		// 0 to 0.5 is 0.25 at i = 0.5.
		BBAnimationHelper.lerpMe(lensAberrations, time, (float i) => {
			noiseAndScratches.grainIntensityMin = grainMinStart + (grainMin - grainMinStart) * i;
			noiseAndScratches.grainIntensityMax = grainMaxStart + (grainMax - grainMaxStart) * i;
			noiseAndScratches.scratchIntensityMin = scratchMinStart + (scratchMin - scratchMinStart) * i;
			noiseAndScratches.scratchIntensityMax = scratchMaxStart + (scratchMax - scratchMaxStart) * i;
			// The LUT settings and the vignette are read, changed and written back as a whole
			// instead of being set field by field.
			var lut = toneMapper.lut;
			lut.contribution = lutColorContributionStart + (lutColorContribution - lutColorContributionStart) * i;
			toneMapper.lut = lut;
			var vig = lensAberrations.vignette;
			vig.intensity = vigIntensityStart + (vigIntensity - vigIntensityStart) * i;
			vig.blur = vigBlurStart + (vigBlur - vigBlurStart) * i;
			lensAberrations.vignette = vig;
		}, () => {
			if (grainMin == 0 && grainMax == 0 && scratchMin == 0 && scratchMin == 0) {
				noiseAndScratches.enabled = false;
			}

			if (lutColorContribution == 0) {
				toneMapper.enabled = false;
			}

			if (vigIntensity == 0 && vigBlur == 0) {
				lensAberrations.enabled = false;
			}
		}, BBAnimationHelper.instance.easeInEaseOut);
	}

	/// <summary>
	/// Shows a full-screen sprite on the masked overlay: the mask camera is enabled, the image and
	/// tint are set instantly, and the overlay fades in from zero over "time" (default 0.3 s). The
	/// "tint" value is hex without the leading '#', and an unparsable tint leaves the colour from
	/// TryParseHtmlString.
	/// </summary>
	public void showMaskBase(Dictionary<string, object> chunk) {
		if (chunk == null) { 
			return;
		} 
		string value = null;

		if (chunk.ContainsKey ("value")) {
			value = chunk ["value"] as string;
		}

		float time = 0.3f;
		
		if (chunk.ContainsKey ("time")) {
			float.TryParse (chunk ["time"] as string, out time);
		}
		
		Color tint = Color.white;
		
		if (chunk.ContainsKey ("tint")) {
			string colourString = "#" + chunk ["tint"];
			ColorUtility.TryParseHtmlString(colourString, out tint);
		}

		// The sprite is not null-checked here, so a missing or bad "value" still shows the overlay
		// with whatever fadeTo does with a null sprite.
		Sprite image = Resources.Load<Sprite> (imagePathPrefix + value);

		maskCamera.gameObject.SetActive (true);

		// Cancels a running hide, whose callback would otherwise deactivate the overlay after this
		// show started.
		maskedOverlay.StopAllCoroutines ();
		
		maskedOverlay.gameObject.SetActive (true);
		
		maskedOverlay.fadeTo (image, 0, false);
		maskedOverlay.fadeTo(tint, 0);

		maskedOverlay.fadeOut (0);
		maskedOverlay.fadeIn (time);
	}
	
	/// <summary>
	/// Fades the masked overlay out over "value" seconds (default 0.3), then deactivates both the
	/// overlay and the mask camera. It does nothing if the overlay is already hidden.
	/// </summary>
	public void hideMaskBase(Dictionary<string, object> chunk) {
		if (chunk == null) { 
			return;
		} 
		if (!maskedOverlay.isActiveAndEnabled) {
			return;
		}

		float time = 0.3f;

		if (chunk.ContainsKey ("value")) {
			float.TryParse (chunk ["value"] as string, out time);
		}

		maskedOverlay.fadeOut (time, () => {
			maskedOverlay.gameObject.SetActive (false);
			maskCamera.gameObject.SetActive (false);
		});
	}

	/// <summary>
	/// Plays an ink-blot reveal in the first free mask slot, meaning one whose texture is null.
	/// When all slots are busy, the command is dropped. The blot starts at scale 0.1 and full
	/// brightness, then grows to scale 2 along inkCurve while brightness falls to 0 along
	/// inkCurve2, both over time × 10 seconds. The default 0.3 gives 3 seconds.
	/// </summary>
	public void inkBlotMask(Dictionary<string, object> chunk) {
		if (chunk == null) {
			return;
		} 
		
		SpriteHandler overlay = null;
		
		for (int i=0; i<masks.Length; ++i) {
			if (masks [i].image.texture == null) {
				overlay = masks [i];
				break;
			}
		}
		
		if (overlay == null) {
			return;
		}

		string value = null;

		if (chunk.ContainsKey ("value")) {
			value = chunk ["value"] as string;
		}

		float time = 0.3f;

		
		if (chunk.ContainsKey ("time")) {
			float.TryParse (chunk ["time"] as string, out time);
		}

		
		Color tint = Color.white;
		
		if (chunk.ContainsKey ("tint")) {
			string colourString = "#" + chunk ["tint"];
			ColorUtility.TryParseHtmlString(colourString, out tint);
		}

		float rotation = 0;
		
		// Unlike "time", a bad rotation or scale falls back to its default instead of the 0 that
		// TryParse leaves.
		if (chunk != null && chunk.ContainsKey("rotation") && !float.TryParse( chunk["rotation"] as string, out rotation)) {
			rotation = 0;
		}
		
		float width = 1;
		
		if (chunk != null && chunk.ContainsKey ("scale") &&!float.TryParse(chunk ["scale"] as string, out width)) {
			width = 1;
		}
		
		float posX = 0.5f;
		float posY = 0.5f;
		
		// "position" is normalized "x,y" text. For example, "0.2,0.8" gives posX 0.2 and posY 0.8,
		// and "0.2" alone keeps posY at 0.5. An unparsable part falls back to 0.5.
		if (chunk != null && chunk.ContainsKey ("position")) {
			string[] bits = (chunk ["position"] as string).Split (new char[]{ ',' });
			if (!float.TryParse (bits [0], out posX)) {
				posX = 0.5f;
			}
			if (bits.Length > 1 && !float.TryParse (bits [1], out posY)) {
				posY = 0.5f;
			}
		}

		Sprite image = Resources.Load<Sprite>(imagePathPrefix + value);
		// Checked before any slot state changes, so a bad image name leaves the chosen slot free.
		if (image == null) {
			return;
		}

		overlay.StopAllCoroutines ();

		overlay.fadeTo (image, 0, false);
		overlay.setWidth (width, 0);
		overlay.setRotation (rotation, 0);
		overlay.setPosition (posX, posY, 0);
		overlay.fadeTo(Color.white, 0);
		overlay.setScale (0.1f, 0, null);
		overlay.brightnessTo (1, 0, null);
		overlay.fadeIn (0);
		overlay.brightnessTo (0, time * 10f, null, inkCurve2);
		overlay.setScale (2, time*10, inkCurve);


	}

	/// <summary>
	/// Releases every busy mask slot. Brightness returns to 1 and the texture is cleared, which
	/// marks the slot free for inkBlotMask. With "value" 0 (the default) this happens at once.
	/// Otherwise the clear waits for the brightness animation to end, so the slot stays taken until
	/// then.
	/// </summary>
	public void hideMasks(Dictionary<string, object> chunk) {
		if (chunk == null) { 
			return;
		} 
		float time = 0;
		if (chunk.ContainsKey ("value")) {
			float.TryParse (chunk ["value"] as string, out time);
		}

		for (int j = 0; j < masks.Length; ++j) {
			if (masks [j].image.texture != null) {
				SpriteHandler fader = masks[j];
				if (time == 0) {
					fader.brightnessTo(1, time, null);
					fader.image.texture = null;
				} else {
					fader.brightnessTo(1, time, () => {
						fader.image.texture = null;
					}, null);
				}

			}
		}
	}

	/// <summary>
	/// Places an ink splat in the first inactive overlay image. The image, scale, size, rotation,
	/// position and tint are set instantly, then alpha rises from 0 to the tint's alpha along
	/// inkCurve2 over time × 10 seconds. When every overlay is active, the command is dropped.
	/// </summary>
	public void inkSplat(Dictionary<string, object> chunk) {
		if (chunk == null) { 
			return;
		} 
		
		SpriteHandler overlay = null;
		
		for (int i=0; i<overlayImages.Length; ++i) {
			if (!overlayImages[i].isActiveAndEnabled) {
				overlay = overlayImages[i];
				break;
			}
		}
		
		if (overlay == null) {
			return;
		}

		string value = null;
		
		if (chunk.ContainsKey ("value")) {
			value = chunk ["value"] as string;
		}

		
		float time = 0.3f;
		
		
		if (chunk.ContainsKey ("time")) {
			float.TryParse (chunk ["time"] as string, out time);
		}
		
		Color tint = Color.white;
		
		if (chunk.ContainsKey ("tint")) {
			string colourString = "#" + chunk ["tint"];
			ColorUtility.TryParseHtmlString(colourString, out tint);
		}
		// Kept before fadeTo so the fade-in target is the alpha given in "tint" (for example, hex
		// with a trailing 80 gives about 0.5). Plain white gives 1.
		float alpha = tint.a;
		
		float rotation = 0;
		
		if (chunk != null && chunk.ContainsKey("rotation") && !float.TryParse( chunk["rotation"] as string, out rotation)) {
			rotation = 0;
		}
		
		float width = 1;
		
		if (chunk != null && chunk.ContainsKey ("scale") &&!float.TryParse(chunk ["scale"] as string, out width)) {
			width = 1;
		}
		
		float posX = 0.5f;
		float posY = 0.5f;
		
		if (chunk != null && chunk.ContainsKey ("position")) {
			string[] bits = (chunk ["position"] as string).Split (new char[]{ ',' });
			if (!float.TryParse (bits [0], out posX)) {
				posX = 0.5f;
			}
			if (bits.Length > 1 && !float.TryParse (bits [1], out posY)) {
				posY = 0.5f;
			}
		}
		
		Sprite image = Resources.Load<Sprite>(imagePathPrefix + value);
		if (image == null) {
			return;
		}

		// Activation comes first because this object's isActiveAndEnabled state is what marks the
		// slot as taken.
		overlay.gameObject.SetActive (true);
		overlay.StopAllCoroutines ();
		overlay.fadeTo (image, 0, false);
		overlay.setScale (1, 0, null);
		overlay.brightnessTo (1, 0, null);
		overlay.setWidth (width, 0);
		overlay.setRotation (rotation, 0);
		overlay.setPosition (posX, posY, 0);
		overlay.fadeTo(tint, 0);
		overlay.alphaTo (0, 0, null);
		overlay.alphaTo (alpha, time * 10f, null, inkCurve2);


	}

	/// <summary>
	/// Fades out every active overlay image over "value" seconds (default 0) and deactivates each
	/// one when its fade ends. Deactivating returns it to the pool inkSplat draws from.
	/// </summary>
	public void hideOverlayImages(Dictionary<string, object> chunk) {
		if (chunk == null) { 
			return;
		} 

		float time = 0;
		if (chunk.ContainsKey ("value")) {
			float.TryParse (chunk ["value"] as string, out time);
		}
		
		for (int j = 0; j < overlayImages.Length; ++j) {
			if (overlayImages[j].isActiveAndEnabled) {
				SpriteHandler fader = overlayImages[j];
				fader.fadeOut(time, () => {
					fader.gameObject.SetActive(false);
				});
			}
		}
	}

	/// <summary>
	/// Shows "value" as a caption, positioned, rotated and scaled like the sprite commands. It
	/// fades from transparent to "tint" (default black) over "time" seconds. "outline" must be
	/// exactly "YES" to keep the outline, and a missing key also keeps it. Without "value", nothing
	/// is shown.
	/// </summary>
	public void overlayCaption(Dictionary<string, object> chunk) {
		string value = null;
		
		if (chunk.ContainsKey ("value")) {
			value = chunk ["value"] as string;
		}
		
		float time = 0.3f;
		
		
		if (chunk.ContainsKey ("time")) {
			float.TryParse (chunk ["time"] as string, out time);
		}

		bool outline = true;
		
		if (chunk.ContainsKey ("outline")) {
			outline = (chunk ["outline"] as string) == "YES";
		}
		
		
		Color color = Color.black;
		
		if (chunk.ContainsKey ("tint")) {
			string colourString = "#" + chunk ["tint"];
			ColorUtility.TryParseHtmlString(colourString, out color);
		}
		
		Color fadedColor = color;
		fadedColor.a = 0;
		
		float rotation = 0;
		
		if (chunk != null && chunk.ContainsKey("rotation") && !float.TryParse( chunk["rotation"] as string, out rotation)) {
			rotation = 0;
		}
		
		float width = 1;
		
		if (chunk != null && chunk.ContainsKey ("scale") &&!float.TryParse(chunk ["scale"] as string, out width)) {
			width = 1;
		}
		
		float posX = 0.5f;
		float posY = 0.5f;
		
		if (chunk != null && chunk.ContainsKey ("position")) {
			string[] bits = (chunk ["position"] as string).Split (new char[]{ ',' });
			if (!float.TryParse (bits [0], out posX)) {
				posX = 0.5f;
			}
			if (bits.Length > 1 && !float.TryParse (bits [1], out posY)) {
				posY = 0.5f;
			}
		}
		
		if (value == null) {
			return;
		}

		overlayText.gameObject.SetActive (true);
		overlayTextOutline.enabled = outline;
		overlayText.text = value;
		
		overlayText.color = fadedColor;
		overlayText.transform.localEulerAngles = new Vector3(0, 0, rotation);
		// Normalized position becomes a local offset from the reference rect's centre. For
		// example, posX 0.8 on a 1000-wide rect gives x = 300.
		overlayText.transform.localPosition = new Vector3((posX - 0.5f) * referenceRectTransform.rect.width, (posY - 0.5f) * referenceRectTransform.rect.height);
		overlayText.transform.localScale = Vector3.one * width;

		// The fade coroutines are hosted on the caption itself, so this cancels a pending hide
		// whose callback would deactivate the new caption.
		overlayText.StopAllCoroutines ();

		BBAnimationHelper.lerpMe(overlayText, time, (float i) => {
			overlayText.color = fadedColor + (color - fadedColor) * i;
		}, null, BBAnimationHelper.instance.easeInEaseOut);
	}

	/// <summary>
	/// Fades the caption from its current colour to the same colour at zero alpha over "value"
	/// seconds (default 0), then deactivates it. Starting from the current colour lets a hide
	/// interrupt a half-finished show smoothly.
	/// </summary>
	public void hideOverlayCaption(Dictionary<string, object> chunk) {
		if (!overlayText.isActiveAndEnabled) {
			return;
		}

		float time = 0;
		if (chunk.ContainsKey ("value")) {
			float.TryParse (chunk ["value"] as string, out time);
		}
		Color start = overlayText.color;
		Color end = start;
		end.a = 0;
		
		overlayText.StopAllCoroutines ();
		
		BBAnimationHelper.lerpMe(overlayText, time, (float i) => {
			overlayText.color = start + (end - start) * i;
		}, () => {
			overlayText.gameObject.SetActive(false);	
		}, BBAnimationHelper.instance.easeInEaseOut);
	}

	/// <summary>
	/// Finds the custom canvas object whose GameObject name equals "value" and fades its alpha from
	/// its current level to 1 over "time" seconds (default 0). With animation "zoom", it also
	/// scales linearly from 1 to "zoomFactor" (default 3) over "zoomTime" seconds (default 10).
	/// Only the alpha fade is recorded in customObjectsCoroutines.
	/// </summary>
	public void showCustomObject(Dictionary<string, object> chunk) {
		string value = null;
		
		if (chunk.ContainsKey ("value")) {
			value = chunk ["value"] as string;
		}

		
		string animation = null;
		
		if (chunk.ContainsKey ("animation")) {
			animation = chunk ["animation"] as string;
		}

		CanvasGroup custom = null;

		for (int i=0; i<customObjects.Length; ++i) {
			if (customObjects [i].name == value) {
				custom = customObjects [i];
				break;
			}
		}

		if (custom == null) {
			return;
		}

		float time = 0;
		
		if (chunk.ContainsKey ("time")) {
			float.TryParse (chunk ["time"] as string, out time);
		}


		custom.gameObject.SetActive (true);

		// Starting from the current alpha lets a show that interrupts a hide resume from the
		// partly faded value.
		float start = custom.alpha;
		Coroutine running;

		if (customObjectsCoroutines.TryGetValue (custom, out running) && running != null) {
			StopCoroutine (running);
		}
		
		customObjectsCoroutines [custom] = BBAnimationHelper.lerpMe(this, time, (float i) => {
			custom.alpha = start + (1 - start) * i;
		}, null, BBAnimationHelper.instance.easeInEaseOut);

		// Scale is reset on every show, so a previous zoom does not carry over.
		custom.transform.localScale = Vector3.one;

		if (animation == "zoom") {
			float zoomTime = 10;
		
			if (chunk.ContainsKey ("zoomTime")) {
				float.TryParse (chunk ["zoomTime"] as string, out zoomTime);
			}

			float zoomFactor = 3;
		
			if (chunk.ContainsKey ("zoomFactor")) {
				float.TryParse (chunk ["zoomFactor"] as string, out zoomFactor);
			}

			BBAnimationHelper.lerpMe(this, zoomTime, (float i) => {
				custom.transform.localScale = Vector3.one * (1 + (zoomFactor - 1) * i);
			}, null, BBAnimationHelper.instance.linear);
		}
	}

	/// <summary>
	/// Moves the plane vertically toward y = 20 or y = −20 over 2 seconds, choosing the side
	/// opposite its start. For example, a start at y = 5 goes to −20, and the next swing goes back
	/// to 20. Only y is changed, so the x in up and down is never applied. When a swing ends, it
	/// either starts the next swing (while the plane is still visible) or, once crashPlaneFlag is
	/// set, flies the plane to (600, −450) over 3 seconds with an ease-in.
	/// </summary>
	public void bobAction(Vector3 start) {
		Vector3 up = new Vector3 (start.x, 20);
		Vector3 down = new Vector3 (start.x, -20);
		Vector3 dest = up;
		if (start.y > 0) {
			dest = down;
		}

		BBAnimationHelper.lerpMe(plane, 2f, (float i) => {
			Vector3 loc = plane.transform.localPosition;
			loc.y = start.y + (dest.y - start.y) * i;
			plane.transform.localPosition = loc;
		}, () => {
			if (crashPlaneFlag) {
				Vector3 crashStart = plane.transform.localPosition;
				// The crash starts from the end of the finished swing, not from a mid-swing value.
				crashStart.y = dest.y;
				Vector3 crashDest = new Vector3(600, -450);
				BBAnimationHelper.lerpMe(plane, 3f, (float i) => {
					plane.transform.localPosition = crashStart + (crashDest - crashStart) * i;
				}, null, BBAnimationHelper.instance.easeIn);
			} else {
				if (plane.handler.getAlpha() > 0) {
					bobAction(dest);
				}
			}
		}, BBAnimationHelper.instance.easeInEaseOut);
	}

	/// <summary>
	/// Restarts the bobbing from the plane's current position and saves the chunk, so a snapshot
	/// restore resumes the motion. A null chunk, as RestoreSnapshot passes when nothing is saved,
	/// hides the plane and clears the crash flag.
	/// </summary>
	public void animatePlane(Dictionary<string, object> chunk) {
		// The bob coroutines are hosted on the plane, so this stops any swing or crash already
		// running before a new one begins.
		plane.StopAllCoroutines ();

		if (chunk == null) {
			crashPlaneFlag = false;
			plane.handler.setAlpha(0);
			return;
		}

		BBGameController.instance.character.setExtraState ("animatePlane", chunk);

		Vector3 start = plane.transform.localPosition;

		crashPlaneFlag = false;
		
		bobAction(start);
	}
	
	/// <summary>
	/// Takes effect when the current swing finishes. Removing the saved state means a later restore
	/// hides the plane instead of bringing it back to bob.
	/// </summary>
	public void crashPlane(Dictionary<string, object> chunk) {
		crashPlaneFlag = true;
		BBGameController.instance.character.removeExtraState ("animatePlane");
	}

	/// <summary>
	/// Saves the chunk for restore, then activates and plays the particle system whose GameObject
	/// name equals "value". An unknown name does nothing beyond saving. A null chunk stops all
	/// particles and clears the saved state.
	/// </summary>
	public void particle(Dictionary<string, object> chunk) {
		if (chunk == null) {
			stopParticles();
			return;
		}
		
		BBGameController.instance.character.setExtraState ("particle", chunk);

		string value = null;
		
		if (chunk.ContainsKey ("value")) {
			value = chunk ["value"] as string;
		}

		
		string animation = null;
		
		if (chunk.ContainsKey ("animation")) {
			animation = chunk ["animation"] as string;
		}

		ParticleSystem particleSystem = null;
		
		for (int i=0; i<particleSystems.Length; ++i) {
			if (particleSystems [i].name == value) {
				particleSystem = particleSystems [i];
				break;
			}
		}
		
		if (particleSystem == null) {
			return;
		}
		
		float time = 0;
		
		if (chunk.ContainsKey ("time")) {
			float.TryParse (chunk ["time"] as string, out time);
		}
		

		particleSystem.gameObject.SetActive (true);
		particleSystem.Play ();
	}
	
	/// <summary>
	/// Clears the saved particle state and stops and deactivates every particle system that is
	/// active. Null entries and inactive systems are skipped.
	/// </summary>
	public void stopParticles(Dictionary<string, object> chunk = null) {
		BBGameController.instance.character.removeExtraState ("particle");

		ParticleSystem particleSystem = null;
		
		for (int i=0; i<particleSystems.Length; ++i) {
			particleSystem = particleSystems [i];
			if (particleSystem == null || !particleSystem.gameObject.activeInHierarchy) {
				continue;
			}
			particleSystem.Stop ();
			particleSystem.gameObject.SetActive (false);
		}
	}
	
	/// <summary>
	/// Fades the named custom object from its current alpha to 0 over "time" seconds (default 0),
	/// then deactivates it. An unknown name or an inactive object is ignored. Any fade already
	/// recorded for the object is stopped first, so a pending show cannot push alpha back up.
	/// </summary>
	public void hideCustomObject(Dictionary<string, object> chunk) {
		string value = null;
		
		if (chunk.ContainsKey ("value")) {
			value = chunk ["value"] as string;
		}

		CanvasGroup custom = null;

		for (int i=0; i<customObjects.Length; ++i) {
			if (customObjects [i].name == value) {
				custom = customObjects [i];
				break;
			}
		}

		if (custom == null || !custom.gameObject.activeInHierarchy) {
			return;
		}

		float time = 0;
		if (chunk.ContainsKey ("time")) {
			float.TryParse (chunk ["time"] as string, out time);
		}

		float start = custom.alpha;
		Coroutine running;

		if (customObjectsCoroutines.TryGetValue (custom, out running) && running != null) {
			StopCoroutine (running);
		}
		
		customObjectsCoroutines [custom] = BBAnimationHelper.lerpMe(this, time, (float i) => {
			custom.alpha = start * (1 - i);
		}, () => {
			custom.gameObject.SetActive(false);	
		}, BBAnimationHelper.instance.easeInEaseOut);
	}

	/// <summary>
	/// Does the same as hideCustomObject for every active custom object, using "value" as the fade
	/// time (default 0). Each object gets its own fade and its own entry in
	/// customObjectsCoroutines.
	/// </summary>
	public void hideAllCustomObjects(Dictionary<string, object> chunk) {
		
		float time = 0;
		if (chunk.ContainsKey ("value")) {
			float.TryParse (chunk ["value"] as string, out time);
		}

		CanvasGroup custom = null;
		
		for (int i=0; i<customObjects.Length; ++i) {
			custom = customObjects [i];
			if (custom == null || !custom.gameObject.activeInHierarchy) {
				continue;
			}
			
			// Declared inside the loop so each fade lambda captures its own start alpha.
			float start = custom.alpha;
			Coroutine running;

			if (customObjectsCoroutines.TryGetValue (custom, out running) && running != null) {
				StopCoroutine (running);
			}
			
			customObjectsCoroutines [custom] = BBAnimationHelper.lerpMe(this, time, (float t) => {
				custom.alpha = start * (1 - t);
			}, () => {
				custom.gameObject.SetActive(false);	
			}, BBAnimationHelper.instance.easeInEaseOut);
		}

	}

	/// <summary>
	/// Pauses the main content and shows the rating prompt. Custom text is used only when value,
	/// title, yes and no are all non-blank. Otherwise the prompt is shown with no arguments, and
	/// any partial text is ignored. A blank "never" becomes null, and "force" set to "YES" selects
	/// ForceShow over Show.
	/// </summary>
	public void rate(Dictionary<string, object> chunk) {
		ContentArea.pauseContent ("main");

		string value = null;
		string title = null;
		string yes = null;
		string no = null;
		string never = null;
		bool force = false;
		if (chunk.ContainsKey ("value")) {
			value = chunk ["value"] as string;
		}

		if (chunk.ContainsKey ("title")) {
			title = chunk ["title"] as string;
		}
		if (chunk.ContainsKey ("yes")) {
			yes = chunk ["yes"] as string;
		}
		if (chunk.ContainsKey ("no")) {
			no = chunk ["no"] as string;
		}
		if (chunk.ContainsKey ("never")) {
			never = chunk ["never"] as string;
		}
		if (chunk.ContainsKey ("force")) {
			force = chunk ["force"] as string == "YES";
		}

		if (value == null || value.Trim () == string.Empty || title == null || title.Trim() == string.Empty || yes == null || yes.Trim() == string.Empty || no == null || no.Trim() == string.Empty) {
			value = null;
		}
		
		if (never != null && never.Trim () == string.Empty) {
			never = null;
		}

		if (force && value != null) {
			RateBox.Instance.ForceShow (title, value, yes, no, never); 
		} else if (force && value == null) {
			RateBox.Instance.ForceShow (); 
		} else if  (!force && value != null) {
			RateBox.Instance.Show (title, value, yes, no, never); 
		} else if (!force && value == null) {
			RateBox.Instance.Show (); 
		}
	}
	
	/// <summary>
	/// Resumes the main content that rate paused.
	/// </summary>
	public void rateDismissed() {
		ContentArea.unpauseContent ("main");
	}

	public void credits() {
		credits (null);
	}

	/// <summary>
	/// Pauses the main content, clears old credit lines and builds new ones from the text chunks of
	/// book section 0. It then fades the panel in and scrolls it from top to bottom. The build
	/// waits 0.1 s, possibly so the Destroy calls above have taken effect first. The display starts
	/// at 0.2 s, after the lines exist.
	/// </summary>
	public void credits(Dictionary<string, object> a) {
		ContentArea.pauseContent ("main");
		foreach (Transform child in creditsContent.transform) {
			GameObject.Destroy(child.gameObject);
		}

		BBAnimationHelper.playAfterDelay (this, 0.1f, () => {

			BBSection section = BBBookController.instance.book.sectionWithID (0);

			// Six empty lines above and six below let the first and last credits scroll fully on
			// and off the screen.
			for (int i=0; i<6; ++i) {
				GameObject line = Instantiate (MenuPanel.template["Text"].gameObject);
				line.SetActive (true);
				line.GetComponent<Text>().text = string.Empty;
				line.transform.SetParent (creditsContent.transform);
				line.transform.localPosition = Vector3.zero;
				line.transform.localEulerAngles = Vector3.zero;
				line.transform.localScale = Vector3.one;
			}

			for (int chunkId = 0; chunkId < section.contentChunks.Count; ++chunkId) {
				
				Dictionary<string, object> chunk = section.contentChunks [chunkId] as Dictionary<string, object>;
				
				string type = chunk ["type"] as string;
				if (type != "text") {
					continue;
				}
				string text = chunk ["value"] as string;

				Text template;

				// A chunk starting with "{{emph:" is shown with the Title template and gets an
				// extra blank line before it as a spacer.
				if (text.StartsWith ("{{emph:")) {
					GameObject line = Instantiate (MenuPanel.template["Text"].gameObject);
					line.SetActive (true);
					line.GetComponent<Text>().text = string.Empty;
					line.transform.SetParent(creditsContent.transform);
					line.transform.localPosition = Vector3.zero;
					line.transform.localEulerAngles = Vector3.zero;
					line.transform.localScale = Vector3.one;

					text = text.Substring (7, text.Length - 7 - 2);
					template = MenuPanel.template["Title"];
				} else {
					template = MenuPanel.template["Text"];
				}

				

				// Each line is built from the chunk after substitution, with bold tags removed.
				text = MercuryMouseActions.doSubstitutions(chunk)["value"] as string;
				text = text.Replace("<b>", string.Empty);
				text = text.Replace("</b>", string.Empty);

				GameObject go = Instantiate (template.gameObject);
				go.SetActive (true);
				Text newText = go.GetComponent<Text>();

				newText.text = text;

				newText.transform.SetParent (creditsContent.transform);

				newText.transform.localPosition = Vector3.zero;
				newText.transform.localEulerAngles = Vector3.zero;
				newText.transform.localScale = Vector3.one;
			}


			for (int i=0; i<6; ++i) {
				GameObject line = Instantiate (MenuPanel.template["Text"].gameObject);
				line.SetActive (true);
				line.GetComponent<Text>().text = string.Empty;
				line.transform.SetParent (creditsContent.transform);
				line.transform.localPosition = Vector3.zero;
				line.transform.localEulerAngles = Vector3.zero;
				line.transform.localScale = Vector3.one;
			}
		});

		BBAnimationHelper.playAfterDelay (this, 0.2f, () => {
			creditsCanvasGroup.alpha = 0;
			creditsCanvasGroup.blocksRaycasts = true;
			creditsCanvasGroup.interactable = true;
			creditsObject.SetActive (true);
			
			// The panel fades in over 0.5 s. Separately, the scroll goes from 1 (top) to 0
			// (bottom) over 90 s, so halfway (45 s) is position 0.5.
			BBAnimationHelper.lerpMe(this, 0.5f, (float s) => {
				creditsCanvasGroup.alpha = s;
			});
			
			creditsScroll.verticalNormalizedPosition = 1;
			BBAnimationHelper.lerpMe(this, 90f, (float t) => {
				creditsScroll.verticalNormalizedPosition = 1 - t;
			});
			// At 93 s, about 3 s after the scroll ends, the content resumes and the panel fades
			// out over 0.5 s. Then the panel and skip button are deactivated.
			BBAnimationHelper.playAfterDelay (this, 93f, () => {
				
				ContentArea.unpauseContent("main");
				
				creditsCanvasGroup.interactable = false;
				
				BBAnimationHelper.lerpMe(this, 0.5f, (float u) => {
					creditsCanvasGroup.alpha = 1 - u;
				}, () => {
					creditsCanvasGroup.alpha = 0;
					creditsCanvasGroup.blocksRaycasts = true;
					creditsObject.SetActive (false);
					skipButton.gameObject.SetActive(false);
				});
				
			});
		});
	}

	public void returnToTitle(Dictionary<string, object> chunk ) {
		HubControl.instance.showTitle ();
	}

	/// <summary>
	/// Shows the skip button for about 3 seconds after a tap on the credits. It fades in over 0.5 s
	/// and accepts input only when the fade-in ends. After 3 s it fades out and is deactivated.
	/// Taps while it is visible are ignored, so the timers do not stack.
	/// </summary>
	public void CreditsTap() {
		if (skipButton.isActiveAndEnabled) {
			return;
		}
		skipButton.gameObject.SetActive (true);
		skipButtonCanvas.alpha = 0;
		skipButtonCanvas.interactable = false;
		skipButtonCanvas.blocksRaycasts = false;

		BBAnimationHelper.lerpMe(this, 0.5f, (float t) => {
			skipButtonCanvas.alpha = t;
		}, () => {
			skipButtonCanvas.interactable = true;
			skipButtonCanvas.blocksRaycasts = true;
		}, BBAnimationHelper.instance.easeInEaseOut);
		BBAnimationHelper.playAfterDelay(this, 3f, () => {
			BBAnimationHelper.lerpMe(this, 0.5f, (float u) => {
				skipButtonCanvas.alpha = 1 - u;
			}, () => {
				skipButton.gameObject.SetActive(false);
			}, BBAnimationHelper.instance.easeInEaseOut);
		});
	}

	/// <summary>
	/// Ends the credits early. StopAllCoroutines on this object cancels the scroll and the pending
	/// 93-second step, along with any other coroutine hosted here, such as custom-object fades. The
	/// button and panel then fade out together over 0.5 s. Because the pending step that would
	/// resume the main content was cancelled, this method resumes it itself.
	/// </summary>
	public void skipCredits() {
		this.StopAllCoroutines ();
		skipButtonCanvas.interactable = false;
		creditsCanvasGroup.interactable = false;

		BBAnimationHelper.lerpMe(this, 0.5f, (float u) => {
			skipButtonCanvas.alpha = 1 - u;
			creditsCanvasGroup.alpha = 1 - u;
		}, () => {
			skipButton.gameObject.SetActive(false);
			creditsCanvasGroup.alpha = 0;
			creditsCanvasGroup.blocksRaycasts = true;
			creditsObject.SetActive (false);
			ContentArea.unpauseContent ("main");
		}, BBAnimationHelper.instance.easeInEaseOut);
	}

}
