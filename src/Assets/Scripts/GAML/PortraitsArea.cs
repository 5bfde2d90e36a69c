/*
 * Runs a scripted scene of dialog and caption boxes, portrait slots, 2D and 3D backgrounds,
 * popups, audio, camera pan/zoom/angle and on-screen buttons. Awake fills a command table that
 * maps each chunk type to a handler taking the chunk dictionary and an inline flag. When inline is
 * false a handler usually calls next() to move the script on, while text, captions, popups, waits
 * and taps hold the script until an animation or a tap completes. Most handlers save their chunk
 * as an extra state on the game character. RestoreSnapshot replays those states with zero times to
 * rebuild the scene, and PrepareSnapshot first saves how far running camera animations have got.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Uses queuedCommands, queuedActions, isRunningQueuedAction, isPaused and next() from the base
/// class to register commands and advance the script.
/// </summary>
public class PortraitsArea : ContentArea
{
	/// <summary>
	/// The handlers for text, captions and popups check their box for null before touching it.
	/// </summary>
	public DialogBox dialog;
	public DialogBox caption;
	public DialogBox popup;

	/// <summary>
	/// Filled in Awake from the dialog's children, which replaces any inspector value, so VFXChange
	/// can pause these modifiers.
	/// </summary>
	public RichTextModifier[] textModifiers;

	public Text popupTitle;
	public Image popupImage;
	/// <summary>
	/// Set to alpha 0 when any popup opens, and to 1 only at the peak of a popupUpdate flash.
	/// </summary>
	public CanvasGroup popupUpdateLabel;

	/// <summary>
	/// Gets the normal sprite when a popup opens and the update sprite at the flash peak of
	/// popupUpdate.
	/// </summary>
	public Image popupBorder;
	public Sprite popupBorderNormal;
	public Sprite popupBorderUpdate;

	/// <summary>
	/// popupTrail plays while the popup image flies to its hint target and stops when the image
	/// arrives.
	/// </summary>
	public ParticleSystem popupTrail, popupBurst;
	/// <summary>
	/// Matched by GameObject name against a chunk's hintTarget. The match is stopped while the
	/// popup image shrinks and played again when the shrink ends.
	/// </summary>
	public ParticleSystem[] popupTargets;

	public ParticleSystem reveal;

	/// <summary>
	/// 3D backdrops, found by comparing their GameObject names case-insensitively with the
	/// background name before its first underscore. When switching, backgroundImage deactivates the
	/// one that was active.
	/// </summary>
	public List<MeshCrossFader> backgrounds3D = new List<MeshCrossFader>();
	/// <summary>
	/// Index 0 is the base image and the last index is the overlay loaded from the image name plus
	/// "_overlay". The indexes between are numbered layers addressed as "n:image", and fade-outs
	/// clear their textures.
	/// </summary>
	public List<SpriteCrossFader> backgrounds = new List<SpriteCrossFader>();
	/// <summary>
	/// Portrait slots. A slot whose texture is null counts as empty: focus, flip and exit skip it,
	/// and setPortrait can fill it.
	/// </summary>
	public List<SpriteCrossFader> portraits = new List<SpriteCrossFader>();

	/// <summary>
	/// Every Resources.Load path starts with this prefix, so chunk image names are relative to it.
	/// </summary>
	private string imagePathPrefix = "GAML/Images/";
	/// <summary>
	/// Lower-cased, comma-separated focus list taken from the last title.
	/// </summary>
	private string currentFocus = string.Empty;

	/// <summary>
	/// Covers the scene while 3D backdrops change: backgroundImage fades it in, swaps or
	/// deactivates backdrops in the completion callback, then fades it out. Its image size also
	/// scales pan targets.
	/// </summary>
	public SpriteCrossFader backgroundScreen;
	/// <summary>
	/// The uniform scale of this object is the zoom, and its local position is the pan offset
	/// multiplied by that zoom.
	/// </summary>
	public GameObject panObject;
	public GameObject angleObject;
	public GameObject angleParallaxObject;
	/// <summary>
	/// Pan offset in unzoomed units, that is panObject's position divided by its scale. Pan and
	/// zoom lerps multiply it back by the scale, so a zoom keeps the same point centred.
	/// </summary>
	private Vector3 currentPos = Vector3.zero;
	/// <summary>
	/// Target of the last zoom command. doPan clamps against it, so a pan issued during a zoom
	/// lands inside the final zoomed edges.
	/// </summary>
	private float toZoom = 1.0f;
	private float toAngle = 0.0f;
	private Vector2 toPan = Vector2.zero;
	/// <summary>
	/// Times at which the last zoom, angle and pan commands started. PrepareSnapshot uses them to
	/// work out how much of each animation remains.
	/// </summary>
	private float startTimeZoom;
	private float startTimeAngle;
	private float startTimePan;

	public CanvasGroup buttons;
	public GameObjectHandler skipButtonHandler;

	/// <summary>
	/// Two pairs of flags. The plain ones are set by script chunks and the Internal ones by code
	/// calls with a null chunk, so an internal show doesn't undo a script hide. The buttons are
	/// interactable only when all four are false.
	/// </summary>
	private bool buttonsHidden;
	private bool buttonsDisabled;
	private bool buttonsHiddenInternal;
	private bool buttonsDisabledInternal;

	/// <summary>
	/// Awake replaces this with backgroundScreen's transform when there is one. While it is null,
	/// LateUpdate skips edge clamping.
	/// </summary>
	public RectTransform backgroundRectTransform;
	private RectTransform rectTransform;

	/// <summary>
	/// Portraits outside the current focus are scaled and dimmed to these values over focusTime
	/// seconds, and focused ones return to 1.
	/// </summary>
	public float unfocusBrightness = 0.5f;
	public float unfocusScale = 0.98f;
	public float focusTime = 0.2f;

	/// <summary>
	/// While autoFocusAngle is on, setTitle turns the 3D view toward the first focused portrait by
	/// up to autoFocusAngleAmount degrees. doAngle slides the parallax object by the angle times
	/// -autoFocusParallaxFactor.
	/// </summary>
	public bool autoFocusAngle = false;
	public float autoFocusAngleAmount = 10.0f;
	public float autoFocusParallaxFactor = 1.0f;

	/// <summary>
	/// Of these, resetImagesOnSection is the flag sectionChange reads to decide whether to clear
	/// every portrait.
	/// </summary>
	public bool resetImagesOnSection = true;
	public bool resetImagesOnPreset = true;
	public bool resetImagesOnParagraph = true;

	private CanvasGroup skipButton;
	/// <summary>
	/// Tag that doSkipToTag jumps to. It is set by enableSkipButton and cleared by a script
	/// disableSkipButton.
	/// </summary>
	private string skipButtonTag;

	/// <summary>
	/// One-shot action that the next accepted tap runs instead of advancing. Tapped clears it
	/// before running it, so the action can install a new one.
	/// </summary>
	private System.Action tapAction;
	/// <summary>
	/// Blocks taps while captions, popups and timed waits play. A pending tapAction still gets
	/// through.
	/// </summary>
	private bool disableTap = false;
	/// <summary>
	/// Set by disableSkip to stop a tap from finishing the current text animation early.
	/// playNextText clears it once the dialog has no text left.
	/// </summary>
	private bool disableSkipText = false;
	/// <summary>
	/// Result of the last dialog.playText call. While it is true, a tap plays more text instead of
	/// advancing.
	/// </summary>
	private bool anyTextLeft = false;
	private bool textIsAnimating = false;
	/// <summary>
	/// Debounce flag: sectionChange does its reset once and ignores repeats for 0.5 seconds.
	/// </summary>
	private bool isSectionChanging;

	private bool _isSkipping = false;

	private RawImage currentImage;
	private GameObjectHandler currentHandler;
	private SpriteCrossFader currentCross;

	private MeshCrossFader current3Dbackground;

	public GameObjectHandler handlerScreenShake;
	public Transform handlerBackgroundShake;
	public Transform handlerTextShake;
	
	/// <summary>
	/// Before a new shake starts, the running one is stopped. The rest position is captured only
	/// when no shake is running, so a shake started mid-shake returns to the true rest position,
	/// not an offset one.
	/// </summary>
	private Coroutine shakeTextCoroutine, shakeBackgroundCoroutine, shakeScreenCoroutine;
	private Vector3 originalPosText, originalPosBackground, originalPosScreen;
	/// <summary>
	/// Kept so a new pan, zoom, angle or button fade can stop the previous one, rather than two
	/// lerps driving the same transform or alpha.
	/// </summary>
	private Coroutine panCoroutine, zoomCoroutine, angleCoroutine, angleParallaxCoroutine;
	private Coroutine buttonVisibleCoroutine, buttonActiveCoroutine;

	/// <summary>
	/// onContentHide hides each handler in handlersToHide whose Default group is on and lists it in
	/// handlersToShowWhenUnhidden, and onContentUnhide shows those again. Boxes hidden on purpose
	/// in between are removed from that list so they stay hidden.
	/// </summary>
	public List<GameObjectHandler> handlersToHide = new List<GameObjectHandler>();
	private List<GameObjectHandler> handlersToShowWhenUnhidden = new List<GameObjectHandler>();

	private Sprite popupDefaultSprite;
	private Vector3 popupDefaultLocation;

	private void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
		if (backgroundScreen != null)
		{
			backgroundRectTransform = backgroundScreen.GetComponent<RectTransform>();
		}

		// The skip button handler must carry a CanvasGroup; the skip commands switch it on and off
		// through this.
		skipButton = skipButtonHandler.GetComponent<CanvasGroup>();

		// Captured before any popup changes them. The sprite is the fallback when a popup image
		// doesn't load, and the position is restored at the start of each popup because the
		// fly-to-hint animation moves the image.
		popupDefaultSprite = popupImage.sprite;
		popupDefaultLocation = popupImage.transform.localPosition;

		// Command table from chunk type to handler. Several entries are aliases (both word orders
		// of the solo and middle portrait commands), and conditionalText, itemQuantity, playerName
		// and playerFullName all go through setText.
		queuedCommands["sfx"] = doSfx;
		queuedCommands["bgm"] = doBgm;
		queuedCommands["bgmFadeOut"] = doBgmFadeOut;
		queuedCommands["amb"] = doAmbience;
		queuedCommands["ambFadeOut"] = doAmbienceFadeOut;
		queuedCommands["showButtons"] = showButtons;
		queuedCommands["hideButtons"] = hideButtons;
		queuedCommands["disableButtons"] = disableButtons;
		queuedCommands["enableButtons"] = enableButtons;
		queuedCommands["disableSkip"] = disableSkip;
		queuedCommands["hideText"] = hideText;
		queuedCommands["text"] = setText;
		queuedCommands["title"] = setTitle;
		queuedCommands["portrait"] = setPortrait;
		queuedCommands["middlePortrait"] = setMiddlePortrait;
		queuedCommands["leftSoloPortrait"] = setSoloLeftPortrait;
		queuedCommands["soloLeftPortrait"] = setSoloLeftPortrait;
		queuedCommands["soloRightPortrait"] = setSoloRightPortrait;
		queuedCommands["rightSoloPortrait"] = setSoloRightPortrait;
		queuedCommands["leftMiddlePortrait"] = setMiddleLeftPortrait;
		queuedCommands["middleLeftPortrait"] = setMiddleLeftPortrait;
		queuedCommands["middleRightPortrait"] = setMiddleRightPortrait;
		queuedCommands["rightMiddlePortrait"] = setMiddleRightPortrait;
		queuedCommands["leftPortrait"] = setLeftPortrait;
		queuedCommands["rightPortrait"] = setRightPortrait;
		queuedCommands["flipPortrait"] = flipPortrait;
		queuedCommands["exitPortrait"] = exitPortrait;
		queuedCommands["hideCaption"] = hideCaption;
		queuedCommands["captionType"] = captionType;
		queuedCommands["captionShake"] = captionShake;
		queuedCommands["popupText"] = popupText;
		queuedCommands["popupUpdate"] = popupUpdate;
		queuedCommands["conditionalText"] = setText;
		queuedCommands["itemQuantity"] = setText;
		queuedCommands["playerName"] = setText;
		queuedCommands["playerFullName"] = setText;
		queuedCommands["waitForTap"] = waitForTap;
		queuedCommands["waitForTime"] = waitForTime;
		queuedCommands["parabreak"] = finishTextBox;
		queuedCommands["preset"] = setPreset;
		queuedCommands["image"] = insertImage;
		queuedCommands["backgroundImage"] = backgroundImage;
		queuedCommands["backgroundChild"] = backgroundChild;
		queuedCommands["backgroundFadeOut"] = backgroundFadeOut;
		queuedCommands["backgroundFadeIn"] = backgroundFadeIn;
		queuedCommands["screenShake"] = screenShake;
		queuedCommands["backgroundShake"] = backgroundShake;
		queuedCommands["textShake"] = textShake;
		queuedCommands["textSpeed"] = textSpeed;
		queuedCommands["enableSkipButton"] = enableSkipButton;
		queuedCommands["disableSkipButton"] = disableSkipButton;
		queuedCommands["enableAutoAngle"] = enableAutoAngle;
		queuedCommands["disableAutoAngle"] = disableAutoAngle;
		queuedCommands["pan"] = doPan;
		queuedCommands["zoom"] = doZoom;
		queuedCommands["angle"] = doAngle;

		// Each observer name matches a public method of this class.
		BBNotificationServer.instance.addObserver(gameObject, "BBSectionDidChange");
		BBNotificationServer.instance.addObserver(gameObject, "BBAdjustToNewResolution");
		BBNotificationServer.instance.addObserver(gameObject, "Tapped");
		BBNotificationServer.instance.addObserver(gameObject, "SectionChangeInterrupt");
		BBNotificationServer.instance.addObserver(gameObject, "SectionSkipToEnd");
		BBNotificationServer.instance.addObserver(gameObject, "CostumeChanged");
		BBNotificationServer.instance.addObserver(gameObject, "ShowButtons");
		BBNotificationServer.instance.addObserver(gameObject, "HideButtons");
		BBNotificationServer.instance.addObserver(gameObject, "DisableButtons");
		BBNotificationServer.instance.addObserver(gameObject, "EnableButtons");
		BBNotificationServer.instance.addObserver(gameObject, "RestoreSnapshot");
		BBNotificationServer.instance.addObserver(gameObject, "PrepareSnapshot");	
		BBNotificationServer.instance.addObserver(gameObject, "VFXChange");	
		BBNotificationServer.instance.addObserver(gameObject, "ResetGame");	
		BBNotificationServer.instance.addObserver(gameObject, "ZoomPanAngleToDefault");

		// Collected before VFXChange runs, so the stored vfx preference reaches these modifiers at
		// startup.
		textModifiers = dialog.GetComponentsInChildren<RichTextModifier>();
		VFXChange();
	}

	/// <summary>
	/// Runs after the frame's updates. It clamps the pan so the view never shows past the
	/// background's edges, then stores the clamped offset back into currentPos divided by the zoom.
	/// </summary>
	private void LateUpdate()
	{
		if (backgroundRectTransform == null)
		{
			return;
		}

		panObject.transform.localPosition = findEdge(panObject.transform.localPosition);
		currentPos = panObject.transform.localPosition / panObject.transform.localScale.x;
	}

	/// <summary>
	/// Clamps a pan offset using the zoom currently held in panObject's scale.
	/// </summary>
	public Vector3 findEdge(Vector3 pos)
	{
		float zoom = panObject.transform.localScale.x;
		return findEdge(pos, zoom);
	}

	/// <summary>
	/// Clamps a zoomed pan offset so the view stays inside the background scaled by zoom, each axis
	/// on its own. If the zoomed background is smaller than the view on an axis, that axis is
	/// centred at 0. Otherwise the limit is half the size difference. Example: view 1000 wide,
	/// background 1200, zoom 1. An x of 150 gives 150+500 &gt; 600, so x becomes 100, and -150
	/// becomes -100. At zoom 0.8 the background is 960 wide, narrower than the view, so x becomes
	/// 0.
	/// </summary>
	public Vector3 findEdge(Vector3 pos, float zoom)
	{
		if (rectTransform.rect.width > (backgroundRectTransform.rect.width * zoom))
		{
			pos.x = 0;
		}
		else if (Mathf.Abs(pos.x) + rectTransform.rect.width/2 > (backgroundRectTransform.rect.width/2 * zoom))
		{
			float clampedX = Mathf.Abs((backgroundRectTransform.rect.width * zoom) - rectTransform.rect.width) /2;
			if (pos.x < 0)
			{
				pos.x = -clampedX;
			}
			else
			{
				pos.x = clampedX;
			}

		}

		if (rectTransform.rect.height > (backgroundRectTransform.rect.height * zoom))
		{
			pos.y = 0;
		}
		else if (Mathf.Abs(pos.y) + rectTransform.rect.height/2 > (backgroundRectTransform.rect.height/2 * zoom))
		{
			float clampedY = Mathf.Abs((backgroundRectTransform.rect.height * zoom) - rectTransform.rect.height) /2;
			if (pos.y < 0)
			{
				pos.y = -clampedY;
			}
			else
			{
				pos.y = clampedY;
			}
		}

		return pos;
	}

	/// <summary>
	/// Plays a one-shot sound named by value. No state is saved, so restores don't replay it.
	/// </summary>
	public void doSfx(Dictionary<string, object> chunk, bool inline)
	{
		BBSoundFX.instance.playSound(chunk["value"] as string);
		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Defaults are a 1 s fade, start at 0 and fadeInTime -1, which is passed on unchanged. Looping
	/// stays on unless the chunk has a loop key that isn't "YES". A malformed number makes
	/// float.Parse throw before anything plays. The whole chunk is saved as the bgm state so
	/// RestoreSnapshot can replay it.
	/// </summary>
	public void doBgm(Dictionary<string, object> chunk, bool inline)
	{
		float fadeTime = 1.0f;
		if (chunk.ContainsKey("fadeTime"))
		{
			fadeTime = float.Parse(chunk["fadeTime"] as string);
		}

		float startTime = 0.0f;
		if (chunk.ContainsKey("startTime"))
		{
			startTime = float.Parse(chunk["startTime"] as string);
		}

		float fadeInTime = -1.0f;
		if (chunk.ContainsKey("fadeInTime"))
		{
			fadeInTime = float.Parse(chunk["fadeInTime"] as string);
		}

		bool loop = true;
		if (chunk.ContainsKey("loop"))
		{
			loop = ((chunk["loop"] as string) == "YES");
		}

		BBSoundFX.instance.musicOverplay(chunk["value"] as string, loop, fadeTime, startTime, fadeInTime);

		BBGameController.instance.character.setExtraState("bgm", chunk);

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Here value holds the fade time, default 1 s. Passing a null track and removing the bgm state
	/// means a restore fades music out rather than replaying it.
	/// </summary>
	public void doBgmFadeOut(Dictionary<string, object> chunk, bool inline)
	{
		float fadeTime = 1.0f;
		if (chunk.ContainsKey("value"))
		{
			fadeTime = float.Parse(chunk["value"] as string);
		}

		BBSoundFX.instance.musicOverplay(null, true, fadeTime, 0.0f, -1);

		BBGameController.instance.character.removeExtraState("bgm");

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Same pattern as doBgm for the ambience track. It takes only the name and a fade time
	/// (default 1 s) and saves the chunk for restore.
	/// </summary>
	public void doAmbience(Dictionary<string, object> chunk, bool inline)
	{
		float fadeTime = 1.0f;
		if (chunk.ContainsKey("fadeTime"))
		{
			fadeTime = float.Parse(chunk["fadeTime"] as string);
		}

		BBSoundFX.instance.musicAmbience(chunk["value"] as string, fadeTime);

		BBGameController.instance.character.setExtraState("ambience", chunk);

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// value is the fade time, default 1 s. Removing the ambience state makes a restore silence
	/// ambience.
	/// </summary>
	public void doAmbienceFadeOut(Dictionary<string, object> chunk, bool inline)
	{
		float fadeTime = 1.0f;
		if (chunk.ContainsKey("value"))
		{
			fadeTime = float.Parse(chunk["value"] as string);
		}
		
		BBSoundFX.instance.musicAmbience(null, fadeTime);

		BBGameController.instance.character.removeExtraState("ambience");

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Sets the backdrop. A value of "n:image" loads the image into 2D layer n and is ignored while
	/// a 3D backdrop is active. For a plain path, a name whose part before the first underscore
	/// matches a 3D backdrop switches to it, with the rest as its variation. Any other plain path
	/// becomes the 2D base with an optional "_overlay" image. It calls next() at the end whatever
	/// inline is.
	/// </summary>
	public void backgroundImage(Dictionary<string, object> chunk, bool inline)
	{
		if (chunk == null)
		{
			return;
		}

		// Carries only the fade time on to backgroundFadeOut, under the value key that method
		// reads. With no time in the chunk, backgroundFadeOut uses its own 2 s default.
		Dictionary<string, object> chunkCopy = new Dictionary<string, object>();
		float time = 0.5f;
		if (chunk.ContainsKey("time"))
		{
			time = float.Parse(chunk["time"] as string);
			chunkCopy["value"] = chunk["time"];
		}

		string imageName = chunk["value"] as string;
		string[] split = imageName.Split(new char[]{ ':' });
		string background = split[0];
		if (split.Length > 1)
		{
			if (current3Dbackground == null)
			{
				// The layer number goes through int.Parse and a list index, so a non-numeric or
				// out-of-range layer throws. Each layer chunk is appended to the backgroundLayer
				// list state so a restore can replay every layer.
				int layerNumber = int.Parse(split[0]);
				background = split[1];
				currentCross = backgrounds[layerNumber];
				BBGameController.instance.character.appendToListExtraState("backgroundLayer", chunk);
				showImage(background, currentCross, false, chunk);
			}
		}
		else
		{
			Sprite sprite = Resources.Load<Sprite>(imagePathPrefix + background);
			// Strips the folder and splits at the first underscore. "Rooms/hall_night" gives the
			// 3D name "hall" and variation "night"; "hall" alone has no variation.
			string justImageName = background.Substring(background.LastIndexOf('/') + 1);
			string variation = null;

			if (justImageName.Contains("_"))
			{
				variation = justImageName.Substring(justImageName.IndexOf('_') + 1);
				justImageName = justImageName.Substring(0, justImageName.IndexOf('_'));
			}
			MeshCrossFader mesh = null;
			MeshCrossFader currentMesh = null;
			// After the loop, mesh is the last backdrop whose name matches and currentMesh is the
			// last one active in the hierarchy, which is what is showing now.
			for (int i = 0; i < backgrounds3D.Count; i++)
			{
				if (backgrounds3D[i].name.ToLower() == justImageName.ToLower())
				{
					mesh = backgrounds3D[i];
				}
				if (backgrounds3D[i].gameObject.activeInHierarchy)
				{
					currentMesh = backgrounds3D[i];
				}
			}

			if (mesh != null)
			{
				current3Dbackground = mesh;
				float rotation = 0;
				if (chunk != null && chunk.ContainsKey("rotation") && float.TryParse(chunk["rotation"] as string, out rotation) == false)
				{
					rotation = 0;
				}

				string[] hideLayers = null;
				if (chunk != null && chunk.ContainsKey("hideLayers"))
				{
					string temp = chunk["hideLayers"] as string;
					if (temp != null)
					{
						hideLayers = temp.Split(new char[]{ ',' });
					}
				}

				// A postfix key in the chunk, when present, replaces the variation taken from the
				// name.
				string postfix = variation;
				if (chunk != null && chunk.ContainsKey("postfix"))
				{
					postfix = chunk["postfix"] as string;
				}

				// Fades the 2D layers out under the 3D backdrop. This also removes the
				// backgroundImage state, which is why the state is set again afterwards below.
				backgroundFadeOut(chunkCopy, true);

				// With a matching 3D backdrop but no loadable sprite, the cover fades in and every
				// 3D backdrop is deactivated instead of the match being shown.
				if (sprite == null)
				{
					backgroundScreen.fadeIn(time, delegate
					{
						for (int i = 0; i < backgrounds3D.Count; i++)
						{
							backgrounds3D[i].gameObject.SetActive(false);
						}
					});
				}
				else
				{
					BBGameController.instance.character.removeExtraState("backgroundLayer");
					BBGameController.instance.character.removeExtraState("backgroundChild");
					
					BBGameController.instance.character.setExtraState("backgroundImage", chunk);

					// Timing of the cover. Switching between two backdrops with time 1 covers in
					// 0.5 s and uncovers in 0.5 s. Re-showing the active backdrop neither covers
					// nor uncovers and only changes variation, rotation and layers over the full
					// time. Starting from no active backdrop covers instantly and uncovers over
					// the full time.
					float backgroundTime = 0;
					float fadeInTime = time;
					if (currentMesh != null && currentMesh != mesh)
					{
						time = time/2;
						backgroundTime = time;
						fadeInTime = time;
					}
					else if (currentMesh != null && currentMesh == mesh)
					{
						backgroundTime = 0;
						fadeInTime = 0;
					}
					backgroundScreen.fadeIn(backgroundTime, delegate
					{
						backgroundScreen.fadeOut(fadeInTime);
						if (currentMesh != null && currentMesh != mesh)
						{
							currentMesh.gameObject.SetActive(false);
						}
						
						// A backdrop that has just been switched on appears at once with rotation
						// 0. Setting time to 0 makes the variation, rotation and hidden layers
						// below apply instantly instead of animating.
						if (mesh.gameObject.activeInHierarchy == false)
						{
							mesh.gameObject.SetActive(true);
							mesh.fadeIn(0.0f);
							mesh.setRotation(0);
							time = 0.0f;
						}
						else
						{
							mesh.fadeIn(time);
						}
						
						mesh.fadeTo(postfix, time);
						
						if (chunk.ContainsKey("rotation"))
						{
							mesh.setRotation(rotation, time);
						}

						// hideLayers is a comma-separated list of child names. Each name is
						// trimmed and faded out over time.
						if (hideLayers != null)
						{
							foreach (string layer in hideLayers)
							{
								mesh.fadeOut(time, null, layer.Trim());
							}
						}
					});
				}
			}
			else
			{
				// 2D path. The cover fades in, and every 3D backdrop is deactivated when that
				// finishes.
				current3Dbackground = null;
				backgroundScreen.fadeIn(time, delegate
				{
					for (int i = 0; i < backgrounds3D.Count; i++)
					{
						backgrounds3D[i].gameObject.SetActive(false);
					}
				});
				
				Sprite overlaySprite = Resources.Load<Sprite>(imagePathPrefix + background + "_overlay");
				if (sprite == null)
				{
					backgroundFadeOut(chunkCopy, true);
				}
				else
				{
					// Nothing to cross-fade from: the base is empty or transparent, or time is 0.
					// Everything is cleared and the new base and overlay are set instantly, and a
					// null overlay clears the overlay layer.
					if (backgrounds[0].image.texture == null || backgrounds[0].image.color.a == 0 || time == 0.0f)
					{
						backgroundFadeOut(chunkCopy, true);
						backgrounds[0].fadeTo(sprite, 0.0f, false, null);
						backgrounds[backgrounds.Count-1].fadeTo(overlaySprite, 0.0f, false, null);
					}
					else
					{
						// Otherwise the middle layers hide and have their textures emptied, and
						// the base and overlay cross-fade over time. With no overlay image, the
						// overlay layer fades out.
						for (int i = 1; i < backgrounds.Count-1; i++)
						{
							SpriteCrossFader cross = backgrounds[i];
							cross.handler.runAnimations("Default", false, delegate {
								cross.image.texture = null;
							}, time);
						}
						
						backgrounds[0].fadeTo(sprite, time);
						if (overlaySprite != null)
						{
							backgrounds[backgrounds.Count-1].fadeTo(overlaySprite, time);
						}
						else
						{
							backgrounds[backgrounds.Count-1].fadeOut(time);
						}
					}

					backgrounds[0].fadeIn(time);
					if (overlaySprite != null)
					{
						backgrounds[backgrounds.Count-1].fadeIn(time);
					}

					// A plain 2D background replaces any saved layers and child settings. Its
					// state is set after the fade-out above, which removes it.
					BBGameController.instance.character.removeExtraState("backgroundLayer");
					BBGameController.instance.character.removeExtraState("backgroundChild");
					BBGameController.instance.character.setExtraState("backgroundImage", chunk);
				}
			}
		}
		next();
	}

	/// <summary>
	/// Animates one named child of the active 3D backdrop, default time 2 s. A position of "x,y"
	/// moves it, and a y that is missing or won't parse stays 0. show "YES" resets it to the empty
	/// variation and fades it in; any other show value fades it out. An oscillate value above 0
	/// starts oscillation. With no active 3D backdrop it only advances, and only the last child
	/// chunk is saved.
	/// </summary>
	public void backgroundChild(Dictionary<string, object> chunk, bool inline)
	{
		if (current3Dbackground != null)
		{
			BBGameController.instance.character.setExtraState("backgroundChild", chunk);
			string name = chunk["value"] as string;
			float time = 2.0f;
			if (chunk.ContainsKey("time"))
			{
				time = float.Parse(chunk["time"] as string);
			}

			float x = 0;
			float y = 0;
			if (chunk != null && chunk.ContainsKey("position"))
			{
				string[] components = (chunk["position"] as string).Split(new char[]{ ',' });
				if (float.TryParse(components[0], out x) == false)
				{
					x = 0;
				}
				if (components.Length > 1 && float.TryParse(components[1], out y) == false)
				{
					y = 0;
				}
				current3Dbackground.moveTo(new Vector3(x, y), time, null, name);
			}

			if (chunk != null && chunk.ContainsKey("show"))
			{
				if ((chunk["show"] as string) == "YES")
				{
					current3Dbackground.fadeTo(string.Empty, 0.0f, false, null, name);
					current3Dbackground.fadeIn(time, null, name);
				}
				else
				{
					current3Dbackground.fadeOut(time, null, name);
				}
			}

			if (chunk != null && chunk.ContainsKey("oscillate"))
			{
				float oscillate = 0;
				if (chunk.ContainsKey("oscillate"))
				{
					oscillate = float.Parse(chunk["oscillate"] as string);
				}

				if (oscillate > 0)
				{
					current3Dbackground.oscillate(oscillate, name);
				}
			}
		}
		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// value holds the fade time, default 2 s, and the fade is instant when the base layer is
	/// already empty or transparent. All three background states are removed so a restore shows
	/// none. A do3D key, whatever its value, also covers the screen and deactivates the 3D
	/// backdrops.
	/// </summary>
	public void backgroundFadeOut(Dictionary<string, object> chunk, bool inline)
	{
		BBGameController.instance.character.removeExtraState("backgroundImage");
		BBGameController.instance.character.removeExtraState("backgroundLayer");
		BBGameController.instance.character.removeExtraState("backgroundChild");

		float time = 2.0f;
		if (chunk.ContainsKey("value"))
		{
			time = float.Parse(chunk["value"] as string);
		}

		if (backgrounds[0].image.texture == null || backgrounds[0].image.color.a == 0.0f)
		{
			time = 0.0f;
		}

		for (int i = 1; i < backgrounds.Count-1; i++)
		{
			SpriteCrossFader cross = backgrounds[i];
			cross.handler.runAnimations("Default", false, delegate {
				cross.image.texture = null;
			}, time);
		}
		backgrounds[0].fadeOut(time);
		backgrounds[backgrounds.Count-1].fadeOut(time);

		if (chunk.ContainsKey("do3D"))
		{
			backgroundScreen.fadeIn(time, delegate
			{
				for (int i = 0; i < backgrounds3D.Count; i++)
				{
					backgrounds3D[i].gameObject.SetActive(false);
				}
			});
		}

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Fades only the base layer back in, over value seconds (default 2). The overlay and the
	/// layers are left alone and no state is saved.
	/// </summary>
	public void backgroundFadeIn(Dictionary<string, object> chunk, bool inline)
	{
		float time = 2.0f;
		if (chunk.ContainsKey("value"))
		{
			time = float.Parse(chunk["value"] as string);
		}
		
		backgrounds[0].fadeIn(time);

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Lasts until the dialog runs out of text, when playNextText clears it.
	/// </summary>
	public void disableSkip(Dictionary<string, object> chunk, bool inline)
	{
		if (dialog != null)
		{
			disableSkipText = true;
		}

		if (!inline)
		{
			next();
		}
	}

	public void hideText(Dictionary<string, object> chunk, bool inline)
	{
		if (dialog != null)
		{
			BBGameController.instance.character.removeExtraState("text");
			
			// Stays -1 unless value gives a time; it is passed straight to runAnimations.
			float fadeTime = -1.0f;
			if (chunk.ContainsKey("value"))
			{
				fadeTime = float.Parse(chunk["value"] as string);
			}
			
			// Removing the dialog from this list keeps onContentUnhide from showing it again.
			if (handlersToShowWhenUnhidden.Contains(dialog.handler))
			{
				handlersToShowWhenUnhidden.Remove(dialog.handler);
			}
			dialog.handler.runAnimations("Default", false, null, fadeTime);
		}

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Doesn't call next itself. playNextText advances once the dialog has no unshown text, so the
	/// script waits on the text. Resetting the speed undoes any earlier textSpeed command for the
	/// new text.
	/// </summary>
	public void setText(Dictionary<string, object> chunk, bool inline)
	{
		if (dialog != null)
		{
			BBGameController.instance.character.setExtraState("text", chunk);
			dialog.textSpeed = dialog.originalTextSpeed;
			dialog.handler.runAnimations("Default", true, true);
			dialog.setText(chunk, false);
			playNextText();
		}
	}

	/// <summary>
	/// Sets the speaker title and spotlights portraits. focus defaults to the title and is a comma
	/// list of texture-name prefixes. A leading "!" brings the match to the front without
	/// brightening it. Every filled slot is first dimmed, shrunk and put back at its list index.
	/// Then each entry brings its first matching slot to the front, and only the first entry can
	/// trigger the auto angle.
	/// </summary>
	public void setTitle(Dictionary<string, object> chunk, bool inline)
	{
		BBGameController.instance.character.setExtraState("title", chunk);
		if (dialog != null)
		{
			dialog.setTitle(chunk["value"] as string);
		}

		bool autoAngle = true;
		if(chunk.ContainsKey("autoAngle"))
		{
			autoAngle = (chunk["autoAngle"] as string == "YES");
		}
		
		string focus = chunk["value"] as string;
		if (chunk.ContainsKey("focus"))
		{
			focus = chunk["focus"] as string;
		}

		currentFocus = focus.ToLower();
		string[] focii = currentFocus.Split(new char[] { ',' });

		for (int i = 0; i < portraits.Count; i++)
		{
			SpriteCrossFader cross = portraits[i];
			if (cross.image.texture == null)
			{
				continue;
			}

			cross.transform.SetSiblingIndex(i);
			cross.scaleTo(unfocusScale, focusTime);
			cross.brightnessTo(unfocusBrightness, focusTime);
		}

		
		for (int i = 0; i < focii.Length; i++)
		{
			string focusName = focii[i].Trim();
			
			bool negate = false;
			if (focusName.StartsWith("!"))
			{
				focusName = focusName.Substring(1);
				negate = true;
			}

			for (int j = 0; j < portraits.Count; j++)
			{
				SpriteCrossFader cross = portraits[j];
				if (cross.image.texture == null)
				{
					continue;
				}
				
				if (cross.image.texture.name.ToLower().StartsWith(focusName))
				{
					cross.transform.SetAsLastSibling();
					if (!negate)
					{
						cross.scaleTo(1.0f, focusTime);
						cross.brightnessTo(1.0f, focusTime);

						if (i == 0 && autoAngle && autoFocusAngle && current3Dbackground != null)
						{
							// Maps the portrait's x to a factor from -1 to 1: x 0.25 gives -1, 0.5
							// gives 0, 0.75 gives 1, and values beyond are clamped. The angle is
							// factor times -autoFocusAngleAmount, so with the default 10 a
							// portrait at 0.75 turns the view to -10 degrees over 1 s.
							float factor = Mathf.Clamp(((cross.getPosition().x-.25f)/.5f - 0.5f)*2, -1.0f, 1.0f);

							Dictionary<string, object> angleChunk = new Dictionary<string, object>();
							angleChunk["value"] = (factor * -autoFocusAngleAmount).ToString();
							angleChunk["time"] = "1";
							// Called inline so it doesn't advance the script; it also saves this
							// angle as state.
							doAngle(angleChunk, true);
						}
					}

					break;			
				}
			}
		}

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Removed from the unhide list before hiding, so content unhide won't bring the caption back.
	/// </summary>
	public void hideCaption(Dictionary<string, object> chunk, bool inline)
	{
		if (caption != null)
		{
			if (handlersToShowWhenUnhidden.Contains(caption.handler))
			{
				handlersToShowWhenUnhidden.Remove(caption.handler);
			}
			caption.handler.runAnimations("Default", false, true);
		}

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// "typeout" types the caption at its original speed, and any other animation uses speed 100.
	/// Taps and layout stay paused until the caption has played; then it advances (when not inline)
	/// and unpauses. With no caption box it neither shows nor advances.
	/// </summary>
	public void captionType(Dictionary<string, object> chunk, bool inline)
	{
		if (caption != null)
		{
			string animation = null;
			if (chunk.ContainsKey("animation"))
			{
				animation = chunk["animation"] as string;
			}

			if (animation == "typeout")
			{
				caption.textSpeed = caption.originalTextSpeed;
			}
			else
			{
				caption.textSpeed = 100;
			}

			BBMasterLayout.instance.pauseLayout();
			disableTap = true;
			caption.setText(string.Empty);
			caption.handler.runAnimations("Default", true, true);

			Dictionary<string, object> bit = new Dictionary<string, object>();
			bit["type"] = "text";
			bit["value"] = chunk["value"];
			caption.addText(bit);
			
			caption.playText(delegate
			{
				disableTap = false;
				if (!inline)
				{
					next();
				}
				BBMasterLayout.instance.unpauseLayout();
			});
		}
	}

	/// <summary>
	/// Opens the popup with a title, text and image, then waits for a tap to dismiss it. An image
	/// that can't be loaded uses the default sprite. The popup state is saved while it is open and
	/// removed on dismissal.
	/// </summary>
	public void popupText(Dictionary<string, object> chunk, bool inline)
	{
		if (popup != null)
		{
			string title = string.Empty;
			if (chunk.ContainsKey("title"))
			{
				title = chunk["title"] as string;
			}

			string imageName = string.Empty;
			if (chunk.ContainsKey("image"))
			{
				imageName = chunk["image"] as string;
			}
			
			string hintTarget = "JournalButton";
			if (chunk.ContainsKey("hintTarget"))
			{
				hintTarget = chunk["hintTarget"] as string;
			}

			// Matched by exact GameObject name. With no match, hint stays null and a tap simply
			// closes the popup.
			ParticleSystem hint = null;
			for (int i = 0; i < popupTargets.Length; i++)
			{
				if (hintTarget == popupTargets[i].name)
				{
					hint = popupTargets[i];
					break;
				}
			}
			
			Sprite sprite = Resources.Load<Sprite>(imagePathPrefix + imageName);
			if (sprite == null)
			{
				sprite = popupDefaultSprite;
			}

			BBGameController.instance.character.setExtraState("popup", chunk);

			BBMasterLayout.instance.pauseLayout();
			disableTap = true;
			popup.setText(string.Empty);

			Dictionary<string, object> bit = new Dictionary<string, object>();
			bit["type"] = "text";
			bit["value"] = chunk["value"];
			popup.addText(bit);
			popup.setTitle(title);

			// The popup is reused, so the label, image, border, position and scale are reset each
			// time. This undoes the previous fly-away.
			popupUpdateLabel.alpha = 0;
			popupImage.sprite = sprite;
			popupBorder.sprite = popupBorderNormal;
			popupImage.transform.localPosition = popupDefaultLocation;
			popupImage.transform.localScale = Vector3.one;

			// Taps stay blocked until the show animation ends. Then the next tap runs this dismiss
			// action.
			popup.handler.runAnimations("Default", true, delegate
			{
				disableTap = false;
				tapAction = delegate
				{
					disableTap = true;

					if (hint != null)
					{
						popupTrail.Play();
						hint.Stop();
						Vector3 startLocation = popupImage.transform.position;
						float startScale = popupImage.transform.localScale.x;
						// The image shrinks from its current scale to 0.2 over 0.2 s, after which
						// the hint particles restart. In parallel it flies to the hint over 0.7 s,
						// with x eased out and y eased in, which bends the path into a curve.
						BBAnimationHelper.lerpMe(this, 0.2f, delegate (float lerp)
						{
							popupImage.transform.localScale = Vector3.one*(startScale + ((0.2f-startScale)*lerp));
						}, delegate
						{
							hint.Play();
						}, BBAnimationHelper.instance.easeInEaseOut);
						BBAnimationHelper.lerpMe(popupImage, 0.7f, delegate (float lerp)
						{
							Vector3 pos = popupImage.transform.position;
							pos.x = startLocation.x + ((hint.transform.position.x-startLocation.x)*BBAnimationHelper.instance.easeOut.Evaluate(lerp));
							pos.y = startLocation.y + ((hint.transform.position.y-startLocation.y)*BBAnimationHelper.instance.easeIn.Evaluate(lerp));
							popupImage.transform.position = pos;
						}, delegate
						{
							// The script advances and the layout unpauses only when the image
							// arrives, so the next chunk waits for the flight.
							BBSoundFX.instance.playSound("penwrite");
							popupTrail.Stop();
							disableTap = false;
							if (!inline)
							{
								next();
							}
							
							BBGameController.instance.character.removeExtraState("popup");
							BBMasterLayout.instance.unpauseLayout();
						});
					}
					else
					{
						disableTap = false;
						if (!inline)
						{
							next();
						}
						BBGameController.instance.character.removeExtraState("popup");
						BBMasterLayout.instance.unpauseLayout();
					}
					// The popup handler hides right after the tap, while the image may still be
					// flying. It is dropped from the unhide list so unhiding won't reopen it.
					if (handlersToShowWhenUnhidden.Contains(popup.handler))
					{
						handlersToShowWhenUnhidden.Remove(popup.handler);
					}
					popup.handler.runAnimations("Default", false, true);
				};
			});
		}
	}

	/// <summary>
	/// Opens a popup, then updates it in place. After autoUpdateTime seconds (default 1), or on a
	/// tap if that is 0 or less, a 1.5 s flash runs. At its peak the sound plays, the update label
	/// and border appear, and the title, text and image switch. After the flash, the next tap
	/// dismisses the popup as popupText does.
	/// </summary>
	public void popupUpdate(Dictionary<string, object> chunk, bool inline)
	{
		if (popup != null)
		{
			string title = string.Empty;
			if (chunk.ContainsKey("title"))
			{
				title = chunk["title"] as string;
			}
			
			string imageName = string.Empty;
			if (chunk.ContainsKey("image"))
			{
				imageName = chunk["image"] as string;
			}
			
			string hintTarget = "JournalButton";
			if (chunk.ContainsKey("hintTarget"))
			{
				hintTarget = chunk["hintTarget"] as string;
			}
			
			ParticleSystem hint = null;
			// An empty hintTarget skips the search, so dismissal has no fly-away.
			if (hintTarget != string.Empty)
			{
				for (int i = 0; i < popupTargets.Length; i++)
				{
					if (hintTarget == popupTargets[i].name)
					{
						hint = popupTargets[i];
						break;
					}
				}
			}

			Sprite sprite = Resources.Load<Sprite>(imagePathPrefix + imageName);
			if (sprite == null)
			{
				sprite = popupDefaultSprite;
			}

			float updateTime = 1.0f;
			if (chunk.ContainsKey("autoUpdateTime"))
			{
				updateTime = float.Parse(chunk["autoUpdateTime"] as string);
			}

			string newTitle = string.Empty;
			if (chunk.ContainsKey("newTitle"))
			{
				newTitle = chunk["newTitle"] as string;
			}

			string newText = string.Empty;
			if (chunk.ContainsKey("newValue"))
			{
				newText = chunk["newValue"] as string;
			}

			string newImage = string.Empty;
			if (chunk.ContainsKey("newImage"))
			{
				newImage = chunk["newImage"] as string;
			}

			string sfx = "snap";
			if (chunk.ContainsKey("sfx"))
			{
				sfx = chunk["sfx"] as string;
			}

			// If newImage can't be loaded, the default popup sprite is used, and the image
			// switches to it at the flash peak.
			Sprite newSprite = Resources.Load<Sprite>(imagePathPrefix + newImage);
			if (newSprite == null)
			{
				newSprite = popupDefaultSprite;
			}

			BBGameController.instance.character.setExtraState("popup", chunk);
			
			BBMasterLayout.instance.pauseLayout();
			disableTap = true;
			popup.setText(string.Empty);
			
			Dictionary<string, object> bit = new Dictionary<string, object>();
			bit["type"] = "text";
			bit["value"] = chunk["value"];
			popup.addText(bit);
			popup.setTitle(title);
			
			popupUpdateLabel.alpha = 0;
			popupImage.sprite = sprite;
			popupBorder.sprite = popupBorderNormal;
			popupImage.transform.localPosition = popupDefaultLocation;
			popupImage.transform.localScale = Vector3.one;
			
			popup.handler.runAnimations("Default", true, delegate
			{
				disableTap = false;
				System.Action doUpdate = delegate
				{
					disableTap = true;

					System.Action doFlash = delegate
					{
						System.Action onFlash = delegate
						{
							// The text bit dictionary is reused to dispatch this sfx chunk and,
							// below, the flash chunk through doChunk.
							bit["type"] = "sfx";
							bit["value"] = sfx;
							bit["inline"] = true;
							MercuryMouseActions.doChunk("sfx", bit);
							popupUpdateLabel.alpha = 1;
							// Title and text change only when the chunk has those keys. An empty
							// newValue still replaces the text, while a missing one leaves it.
							if (chunk.ContainsKey("newTitle"))
							{
								popup.setTitle(newTitle);
							}
							if (chunk.ContainsKey("newValue"))
							{
								popup.setText(newText, true);
							}
							if (newSprite != null)
							{
								popupImage.sprite = newSprite;
							}
							popupBorder.sprite = popupBorderUpdate;
						};

						System.Action onFinish = delegate
						{
							tapAction = delegate
							{
								disableTap = true;
								if (hint != null)
								{	
									popupTrail.Play();
									hint.Stop();
									Vector3 startLocation = popupImage.transform.position;
									float startScale = popupImage.transform.localScale.x;
									BBAnimationHelper.lerpMe(this, 0.2f, delegate (float lerp)
									                         {
										popupImage.transform.localScale = Vector3.one*(startScale + ((0.2f-startScale)*lerp));
									}, delegate
									{
										hint.Play();
									}, BBAnimationHelper.instance.easeInEaseOut);
									BBAnimationHelper.lerpMe(popupImage, 0.7f, delegate (float lerp)
									                         {
										Vector3 pos = popupImage.transform.position;
										pos.x = startLocation.x + ((hint.transform.position.x-startLocation.x)*BBAnimationHelper.instance.easeOut.Evaluate(lerp));
										pos.y = startLocation.y + ((hint.transform.position.y-startLocation.y)*BBAnimationHelper.instance.easeIn.Evaluate(lerp));
										popupImage.transform.position = pos;
									}, delegate
									{
										BBSoundFX.instance.playSound("penwrite");
										popupTrail.Stop();
										disableTap = false;
										if (!inline)
										{
											next();
										}
										
										BBGameController.instance.character.removeExtraState("popup");
										BBMasterLayout.instance.unpauseLayout();
									});
								}
								else
								{
									disableTap = false;
									if (!inline)
									{
										next();
									}
									BBGameController.instance.character.removeExtraState("popup");
									BBMasterLayout.instance.unpauseLayout();
								}
								if (handlersToShowWhenUnhidden.Contains(popup.handler))
								{
									handlersToShowWhenUnhidden.Remove(popup.handler);
								}
								popup.handler.runAnimations("Default", false, true);
							};
						};

						// The flash lasts 1.5 s. onFlash is passed as its onPeak entry and
						// onFinish as its onFinish entry.
						bit["type"] = "flash";
						bit["value"] = string.Empty;
						bit["time"] = "1.5";
						bit["onPeak"] = onFlash;
						bit["onFinish"] = onFinish;
						bit["inline"] = true;
						MercuryMouseActions.doChunk("flash", bit);
					};

					doFlash();
				};

				// With a positive time the update happens by itself. Otherwise taps are
				// re-enabled, the first tap triggers the update and a later tap dismisses.
				if (updateTime > 0)
				{
					BBAnimationHelper.playAfterDelay(popup, updateTime, doUpdate);
				}
				else
				{
					disableTap = false;
					tapAction = doUpdate;
				}
			});
		}
	}

	/// <summary>
	/// When the vfx preference is 0 the caption is skipped and the script just advances. Otherwise
	/// the caption appears and spirals out from its rest position for 0.5×strength seconds (default
	/// strength 2, so 1 s) using the ring curve, offset by lerp×strength×20, then snaps back. An
	/// empty strength keeps the default, and taps and layout wait for the shake.
	/// </summary>
	public void captionShake(Dictionary<string, object> chunk, bool inline)
	{
		if (caption != null)
		{
			if (PlayerPrefs.GetInt("vfx", 1) == 0)
			{
				if (!inline)
				{
					next();
				}
				return;
			}

			BBMasterLayout.instance.pauseLayout();
			disableTap = true;
			caption.setText(string.Empty);
			caption.handler.runAnimations("Default", true, true);
			
			Dictionary<string, object> bit = new Dictionary<string, object>();
			bit["type"] = "text";
			bit["value"] = chunk["value"];
			caption.addText(bit);
			
			float strength = 2.0f;
			if (chunk.ContainsKey("strength") && (chunk["strength"] as string) != string.Empty)
			{
				strength = float.Parse(chunk["strength"] as string);
			}

			Vector3 originalPosition = caption.textLabel.transform.localPosition;
			BBAnimationHelper.lerpMe(this, 0.5f * strength, delegate (float lerp)
			{
				caption.textLabel.transform.localPosition = originalPosition + ((Mathf.Sin(lerp) * Vector3.left + Mathf.Cos(lerp) * Vector3.down) * lerp * strength * 20.0f);
			}, delegate
			{
				caption.textLabel.transform.localPosition = originalPosition;
				disableTap = false;
				if (!inline)
				{
					next();
				}
				BBMasterLayout.instance.unpauseLayout();
			}, BBAnimationHelper.instance.ring);
		}
	}

	/// <summary>
	/// Fixed "x,y" slot positions: middle 0.5, solo 0.3/0.7, middle pair 0.39/0.61, side pair
	/// 0.25/0.75. They overwrite any position in the chunk, and setPortrait saves the overwritten
	/// chunk as state.
	/// </summary>
	public void setMiddlePortrait(Dictionary<string, object> chunk, bool inline)
	{
		chunk["position"] = "0.5,0.5";
		setPortrait(chunk, inline);
	}

	public void setSoloLeftPortrait(Dictionary<string, object> chunk, bool inline)
	{
		chunk["position"] = "0.3,0.5";
		setPortrait(chunk, inline);
	}

	/// <summary>
	/// Right-hand placements invert the flip: with no flag, or anything but "YES", the portrait is
	/// mirrored, and "YES" shows it unmirrored.
	/// </summary>
	public void setSoloRightPortrait(Dictionary<string, object> chunk, bool inline)
	{
		chunk["position"] = "0.7,0.5";
		if (chunk.ContainsKey("flip") && (chunk["flip"] as string) == "YES")
		{
			chunk["flip"] = "NO";
		}
		else
		{
			chunk["flip"] = "YES";
		}
		setPortrait(chunk, inline);
	}

	public void setMiddleLeftPortrait(Dictionary<string, object> chunk, bool inline)
	{
		chunk["position"] = "0.39,0.5";
		setPortrait(chunk, inline);
	}
	
	public void setMiddleRightPortrait(Dictionary<string, object> chunk, bool inline)
	{
		chunk["position"] = "0.61,0.5";
		if (chunk.ContainsKey("flip") && (chunk["flip"] as string) == "YES")
		{
			chunk["flip"] = "NO";
		}
		else
		{
			chunk["flip"] = "YES";
		}
		setPortrait(chunk, inline);
	}
	
	public void setLeftPortrait(Dictionary<string, object> chunk, bool inline)
	{
		chunk["position"] = "0.25,0.5";
		setPortrait(chunk, inline);
	}
	
	public void setRightPortrait(Dictionary<string, object> chunk, bool inline)
	{
		chunk["position"] = "0.75,0.5";
		if (chunk.ContainsKey("flip") && (chunk["flip"] as string) == "YES")
		{
			chunk["flip"] = "NO";
		}
		else
		{
			chunk["flip"] = "YES";
		}
		setPortrait(chunk, inline);
	}

	/// <summary>
	/// Chooses a portrait slot and shows the image in it, then calls next() whatever inline is. The
	/// lower-cased file name up to its first underscore identifies the character in texture names;
	/// "Cast/hero_smile" gives "hero". With "n:image", slot n is used and other slots showing that
	/// character fade out. Otherwise the chunk is saved under "portraits/" plus that character
	/// name.
	/// </summary>
	public void setPortrait(Dictionary<string, object> chunk, bool inline)
	{
		if (chunk == null)
		{
			return;
		}

		string imageName = chunk["value"] as string;
		string[] split = imageName.Split(new char[]{ ':' });

		// The image is the last colon-separated part, so "2:Cast/hero_smile" and "Cast/hero_smile"
		// give the same character.
		string portrait = split[split.Length - 1];
		string workingPortrait = portrait;
		if (portrait.Contains("/"))
		{
			workingPortrait = portrait.Substring(portrait.LastIndexOf('/')+1);
		}
		workingPortrait = workingPortrait.Split(new char[]{ '_' })[0].ToLower();

		if (split.Length > 1)
		{
			int layerNumber = int.Parse(split[0]);
			portrait = split[1];
			currentCross = portraits[layerNumber];
			// In this branch the state key uses the whole lower-cased image part, folder and
			// expression included, not just the character name.
			BBGameController.instance.character.mergeDictExtraState("portraits/" + portrait.ToLower(), chunk);

			float time = 0.5f;
			if (chunk != null && chunk.ContainsKey("time"))
			{
				time = float.Parse(chunk["time"] as string);
			}
			
			for (int i = 0; i < portraits.Count; i++)
			{
				SpriteCrossFader cross = portraits[i];
				if (cross != currentCross && cross.image.texture != null && cross.image.texture.name.ToLower().StartsWith(workingPortrait))
				{
					cross.handler.runAnimations("Default", false, null, time);
				}
			}
		}
		else
		{
			BBGameController.instance.character.mergeDictExtraState("portraits/" + workingPortrait.ToLower(), chunk);

			currentCross = null;
			for (int i = 0; i < portraits.Count; i++)
			{
				// Trace with slots [empty, hero_sad, empty] and character hero: slot 0 is kept as
				// the empty fallback, then slot 1 matches and wins. With no match and no empty
				// slot, currentCross stays null and showImage does nothing.
				SpriteCrossFader cross = portraits[i];
				if (currentCross == null && cross.image.texture == null)
				{
					currentCross = cross;
				}
				else if (cross.image.texture != null && cross.image.texture.name.ToLower().StartsWith(workingPortrait))
				{
					currentCross = cross;
					break;
				}
			}
		}

		showImage(portrait, currentCross, false, chunk);

		next();
	}

	/// <summary>
	/// Only advances; no image is shown.
	/// </summary>
	public void insertImage(Dictionary<string, object> chunk, bool inline)
	{
		string imageName = chunk["value"] as string;
		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// An empty or null name leaves the sprite null, and a null sprite clears the slot.
	/// </summary>
	public void showImage(string imageName, SpriteCrossFader cross, bool flipped = false, Dictionary<string, object> chunk = null)
	{
		if (cross == null || cross.image == null || cross.handler == null)
		{
			return;
		}

		Sprite sprite = null;
		if (imageName != null && imageName != string.Empty)
		{
			sprite = Resources.Load<Sprite>(imagePathPrefix + imageName);
		}

		showImage(sprite, cross, flipped, chunk);
	}

	/// <summary>
	/// Applies a chunk's rotation, scale, position, flip, tint, time (default 0.5 s) and transition
	/// to one slot. Rotation, scale or position values that won't parse fall back to 0, 1 and 0.5.
	/// </summary>
	public void showImage(Sprite sprite, SpriteCrossFader cross, bool flipped = false, Dictionary<string, object> chunk = null)
	{
		if (cross == null || cross.image == null || cross.handler == null)
		{
			return;
		}

		float angle = 0;
		if (chunk != null && chunk.ContainsKey("rotation") && float.TryParse(chunk["rotation"] as string, out angle) == false)
		{
			angle = 0;
		}

		float scale = 1;
		if (chunk != null && chunk.ContainsKey("scale") && float.TryParse(chunk["scale"] as string, out scale) == false)
		{
			scale = 1;
		}

		float x = 0.5f;
		float y = 0.5f;
		if (chunk != null && chunk.ContainsKey("position"))
		{
			string[] components = (chunk["position"] as string).Split(new char[]{ ',' });
			if (float.TryParse(components[0], out x) == false)
			{
				x = 0.5f;
			}
			if (components.Length > 1 && float.TryParse(components[1], out y) == false)
			{
				y = 0.5f;
			}
		}

		// For a slot pivoted at its bottom edge, y is lowered by a half, so the default 0.5
		// becomes 0.
		if (cross.image.rectTransform.pivot.y == 0)
		{
			y -= 0.5f;
		}

		// Flip is the XOR of the chunk's flip and the flipped argument: "YES" with flipped false
		// gives true, and with flipped true gives false. Without a flip key the slot keeps its
		// current flip unless flipped forces it on.
		bool isFlipped = cross.isFlipped();
		if (chunk != null && chunk.ContainsKey("flip"))
		{
			bool flipLocal = (chunk["flip"] as string) == "YES";
			isFlipped = (flipLocal && !flipped || (!flipLocal && flipped));
		}
		else if (flipped)
		{
			isFlipped = true;
		}

		Color color = Color.white;
		if (chunk != null && chunk.ContainsKey("tint"))
		{
			string tint = "#" + chunk["tint"];
			ColorUtility.TryParseHtmlString(tint, out color);
		}

		float time = 0.5f;
		if (chunk != null && chunk.ContainsKey("time"))
		{
			time = float.Parse(chunk["time"] as string);
		}

		string transition = "Default";
		if (chunk != null && chunk.ContainsKey("transition"))
		{
			transition = chunk["transition"] as string;
		}
		
		// With a null sprite, the slot runs its Default hide over time and then clears its sprite
		// with fadeTo(null), which makes it count as empty.
		if (sprite == null)
		{
			cross.handler.runAnimations("Default", false, delegate {
				cross.fadeTo(null, 0.0f, false, delegate {
					
				});
			}, time);
			return;
		}
		
		// An empty slot gets every property set instantly and is revealed by the Default
		// animation, plus the named transition when one is given. An occupied slot cross-fades the
		// sprite over time and animates only the properties the chunk names.
		if (cross.image.texture == null)
		{
			cross.handler.runAnimations("Default", true, delegate{}, time);
			cross.fadeTo(sprite, 0.0f, isFlipped);
			cross.fadeTo(color, 0.0f);
			cross.setWidth(scale, 0.0f);
			cross.setRotation(angle, 0.0f);
			cross.setPosition(x, y, 0.0f);
			
			if (chunk != null && chunk.ContainsKey("transition"))
			{
				cross.handler.runAnimations(transition, true, delegate{}, time);
			}
		}
		else
		{
			cross.handler.runAnimations("Default", true, delegate{}, time);
			cross.fadeTo(sprite, time, isFlipped);
			
			if (chunk != null && chunk.ContainsKey("tint"))
			{
				cross.fadeTo(color, time);
			}
			
			if (chunk != null && chunk.ContainsKey("scale"))
			{
				cross.setWidth(scale, time);
			}
			
			if (chunk != null && chunk.ContainsKey("rotation"))
			{
				cross.setRotation(angle, time);
			}
			
			if (chunk != null && chunk.ContainsKey("position"))
			{
				cross.setPosition(x, y, time);
			}
		}
	}

	/// <summary>
	/// Flips only the first slot whose texture name starts with value. It saves the resulting flip,
	/// the opposite of the current one, into that character's state so a restore matches. A missing
	/// chunk or value returns without advancing.
	/// </summary>
	public void flipPortrait(Dictionary<string, object> chunk, bool inline)
	{
		if (chunk == null || !chunk.ContainsKey("value"))
		{
			return;
		}

		string imageName = chunk["value"] as string;
		
		float time = 0.5f;
		if (chunk.ContainsKey("time"))
		{
			time = float.Parse(chunk["time"] as string);
		}

		for (int i = 0; i < portraits.Count; i++)
		{
			SpriteCrossFader cross = portraits[i];
			if (cross.image.texture == null)
			{
				continue;
			}		

			if (cross.image.texture.name.ToLower().StartsWith(imageName.ToLower()))
			{
				Dictionary<string, object> dict = new Dictionary<string, object>();
				if (cross.isFlipped())
				{
					dict["flip"] = "NO";
				}
				else
				{
					dict["flip"] = "YES";
				}
				BBGameController.instance.character.mergeDictExtraState("portraits/" + imageName.ToLower(), dict);
				cross.flipHorizontal(time);
				break;
			}
		}

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Unlike flipPortrait, this makes every slot whose texture starts with value exit. Each slot
	/// runs the Default hide and then clears its sprite, and a transition key also plays that named
	/// hide. The character's state is removed so a restore won't bring it back.
	/// </summary>
	public void exitPortrait(Dictionary<string, object> chunk, bool inline)
	{
		if (chunk == null || !chunk.ContainsKey("value"))
		{
			return;
		}

		string imageName = (chunk["value"] as string).ToLower();

		BBGameController.instance.character.removeExtraState("portraits/" + imageName);
		
		float time = 0.5f;
		if (chunk.ContainsKey("time"))
		{
			time = float.Parse(chunk["time"] as string);
		}

		string transition = "Default";
		if (chunk != null && chunk.ContainsKey("transition"))
		{
			transition = chunk["transition"] as string;
		}

		for (int i = 0; i < portraits.Count; i++)
		{
			SpriteCrossFader cross = portraits[i];
			if (cross.image.texture == null)
			{
				continue;
			}

			if (cross.image.texture.name.ToLower().StartsWith(imageName))
			{
				cross.handler.runAnimations("Default", false, delegate {
					
					cross.fadeTo(null, 0.0f, false, null);
					
				}, time);

				if (chunk != null && chunk.ContainsKey("transition"))
				{
					cross.handler.runAnimations(transition, false, null, time);
				}
			}
		}
		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Only advances; nothing is applied for a preset here.
	/// </summary>
	public void setPreset(Dictionary<string, object> chunk, bool inline)
	{
		if (!inline)
		{
			next();
		}
	}
	
	/// <summary>
	/// Skipped when the vfx preference is 0. Otherwise it shakes handlerScreenShake's
	/// relativePosition for 0.5×strength seconds (default strength 1) with the ring curve. The
	/// spiral turns at 0.75 times the rate of the other shakes, and its size is lerp×strength/30
	/// instead of ×20.
	/// </summary>
	public void screenShake(Dictionary<string, object> chunk, bool inline)
	{
		if (PlayerPrefs.GetInt("vfx", 1) == 0)
		{
			if (!inline)
			{
				next();
			}
			return;
		}

		float strength = 1.0f;
		if (chunk.ContainsKey("value") && (chunk["value"] as string) != string.Empty)
		{
			strength = float.Parse(chunk["value"] as string);
		}

		if (shakeScreenCoroutine != null)
		{
			StopCoroutine(shakeScreenCoroutine);
		}
		else
		{
			originalPosScreen = handlerScreenShake.relativePosition;
		}

		shakeScreenCoroutine = BBAnimationHelper.lerpMe(this, 0.5f * strength, delegate (float lerp)
	    {
			handlerScreenShake.relativePosition = originalPosScreen + ((Mathf.Sin(lerp * 0.75f) * Vector3.left + Mathf.Cos(lerp * 0.75f) * Vector3.down) * lerp * strength/30.0f);
		}, delegate
		{
			handlerScreenShake.relativePosition = originalPosScreen;
			shakeScreenCoroutine = null;
		}, BBAnimationHelper.instance.ring);
		
		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Like screenShake, but on the background's localPosition, with offset lerp×strength×20 over
	/// 0.5×strength seconds.
	/// </summary>
	public void backgroundShake(Dictionary<string, object> chunk, bool inline)
	{
		if (PlayerPrefs.GetInt("vfx", 1) == 0)
		{
			if (!inline)
			{
				next();
			}
			return;
		}

		float strength = 1.0f;
		if (chunk.ContainsKey("value") && (chunk["value"] as string) != string.Empty)
		{
			strength = float.Parse(chunk["value"] as string);
		}

		if (shakeBackgroundCoroutine != null)
		{
			StopCoroutine(shakeBackgroundCoroutine);
		}
		else
		{
			originalPosBackground = handlerBackgroundShake.localPosition;
		}

		shakeBackgroundCoroutine = BBAnimationHelper.lerpMe(this, 0.5f * strength, delegate (float lerp)
	           {
			handlerBackgroundShake.localPosition = originalPosBackground + ((Mathf.Sin(lerp) * Vector3.left + Mathf.Cos(lerp) * Vector3.down) * lerp * strength * 20.0f);
		}, delegate
		{
			handlerBackgroundShake.localPosition = originalPosBackground;
			shakeBackgroundCoroutine = null;
		}, BBAnimationHelper.instance.ring);
		
		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// value is "strength" or "strength/time", and time defaults to strength×0.5. factor sets how
	/// far the spiral turns: "2" gives time 1 and factor π/2, while "2/3" gives time 3 and factor
	/// (3/1)×π/2 = 1.5π.
	/// </summary>
	public void textShake(Dictionary<string, object> chunk, bool inline)
	{
		if (PlayerPrefs.GetInt("vfx", 1) == 0)
		{
			if (!inline)
			{
				next();
			}
			return;
		}

		float strength = 1.0f;
		if (chunk.ContainsKey("value") && (chunk["value"] as string) != string.Empty)
		{
			strength = float.Parse((chunk["value"] as string).Split(new char[]{ '/' })[0]);
		}

		float time = strength * 0.5f;
		if (chunk.ContainsKey("value") && (chunk["value"] as string) != string.Empty && (chunk["value"] as string).Contains("/"))
		{
			time = float.Parse((chunk["value"] as string).Split(new char[]{ '/' })[1]);
		}

		float factor = (time/(strength * 0.5f)) * Mathf.PI/2;

		if (shakeTextCoroutine != null)
		{
			StopCoroutine(shakeTextCoroutine);
		}
		else
		{
			originalPosText = handlerTextShake.localPosition;
		}

		shakeTextCoroutine = BBAnimationHelper.lerpMe(this, time, delegate (float lerp)
		                                             {
			handlerTextShake.localPosition = originalPosText + ((Mathf.Sin(lerp * factor) * Vector3.left + Mathf.Cos(lerp * factor) * Vector3.down) * lerp * strength * 20.0f);
		}, delegate
		{
			handlerTextShake.localPosition = originalPosText;
			shakeTextCoroutine = null;
		}, BBAnimationHelper.instance.ring);
		
		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Lasts only until the next setText, which resets the speed. An empty value gives 1.
	/// </summary>
	public void textSpeed(Dictionary<string, object> chunk, bool inline)
	{
		float speed = 1.0f;
		if (chunk.ContainsKey("value") && (chunk["value"] as string) != string.Empty)
		{
			speed = float.Parse(chunk["value"] as string);
		}
		
		dialog.textSpeed = speed;

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// value "x,y" is the fraction of the background to centre, with 0.5,0.5 the middle. The target
	/// is (0.5−x, 0.5−y) times the background screen's size, clamped with findEdge at the target
	/// zoom and kept unzoomed. Example: x 0.75 on a 1200-wide background gives −300, which clamps
	/// to −100 with a 1000-wide view at zoom 1.
	/// </summary>
	public void doPan(Dictionary<string, object> chunk, bool inline)
	{
		if (chunk == null || !chunk.ContainsKey("value"))
		{
			return;
		}

		BBGameController.instance.character.setExtraState("pan", chunk);

		float x = 0.5f;
		float y = 0.5f;
		if (chunk != null && chunk.ContainsKey("value"))
		{
			string[] components = (chunk["value"] as string).Split(new char[]{ ',' });
			if (float.TryParse(components[0], out x) == false)
			{
				x = 0.5f;
			}
			if (components.Length > 1 && float.TryParse(components[1], out y) == false)
			{
				y = 0.5f;
			}
		}
		
		float time = 0.5f;
		if (chunk.ContainsKey("time"))
		{
			time = float.Parse(chunk["time"] as string);
		}

		startTimePan = Time.timeSinceLevelLoad;

		// Curve names match case-insensitively, and any other name uses ease-in-ease-out.
		string curve = "EaseInEaseOut";
		if (chunk.ContainsKey("curve"))
		{
			curve = chunk["curve"] as string;
		}
		AnimationCurve animationCurve = BBAnimationHelper.instance.easeInEaseOut;
		if (curve.ToLower() == "linear")
		{
			animationCurve = BBAnimationHelper.instance.linear;
		}
		else if (curve.ToLower() == "easein")
		{
			animationCurve = BBAnimationHelper.instance.easeIn;
		}
		else if (curve.ToLower() == "easeout")
		{
			animationCurve = BBAnimationHelper.instance.easeOut;
		}

		// A fromValue other than "CURRENT" sets the start in the unzoomed units that
		// PrepareSnapshot writes. A part that won't parse keeps the current value.
		Vector3 start = currentPos;
		if (chunk.ContainsKey("fromValue") && (chunk["fromValue"] as string) != "CURRENT")
		{
			float fromX = 0.0f;
			float fromY = 0.0f;
			if (float.TryParse((chunk["fromValue"] as string).Split(new char[]{ ',' })[0], out fromX))
			{
				start.x = fromX;
			}
			if (float.TryParse((chunk["fromValue"] as string).Split(new char[]{ ',' })[1], out fromY))
			{
				start.y = fromY;
			}
		}

		Vector3 end = new Vector3((0.5f-x) * backgroundScreen.image.rectTransform.rect.width, (0.5f-y) * backgroundScreen.image.rectTransform.rect.height);

		float zoom = toZoom;
		if (chunk.ContainsKey("targetZoom"))
		{
			zoom = float.Parse(chunk["targetZoom"] as string);
		}

		// Scaled up to zoomed units for clamping and back down again, because currentPos and the
		// lerp below work in unzoomed units.
		end = findEdge(end * zoom, zoom) / zoom;

		if (panCoroutine != null)
		{
			StopCoroutine(panCoroutine);
		}
		panCoroutine = BBAnimationHelper.lerpMe(this, time, delegate (float lerp)
		{
			currentPos = start + ((end-start)*lerp);
			panObject.transform.localPosition = currentPos * panObject.transform.localScale.x; 
		}, null, animationCurve);

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Animates panObject's scale to value (1 if it won't parse) while keeping currentPos, so the
	/// same point stays centred and LateUpdate re-clamps the edges each frame. toZoom is set before
	/// the animation so pans issued meanwhile clamp against the target.
	/// </summary>
	public void doZoom(Dictionary<string, object> chunk, bool inline)
	{
		if (chunk == null || !chunk.ContainsKey("value"))
		{
			return;
		}
		
		BBGameController.instance.character.setExtraState("zoom", chunk);

		float zoom = 1;
		if (chunk != null && chunk.ContainsKey("value") && float.TryParse(chunk["value"] as string, out zoom) == false)
		{
			zoom = 1;
		}
		toZoom = zoom;
		
		float time = 0.5f;
		if (chunk.ContainsKey("time"))
		{
			time = float.Parse(chunk["time"] as string);
		}

		startTimeZoom = Time.timeSinceLevelLoad;

		string curve = "EaseInEaseOut";
		if (chunk.ContainsKey("curve"))
		{
			curve = chunk["curve"] as string;
		}
		AnimationCurve animationCurve = BBAnimationHelper.instance.easeInEaseOut;
		if (curve.ToLower() == "linear")
		{
			animationCurve = BBAnimationHelper.instance.linear;
		}
		else if (curve.ToLower() == "easein")
		{
			animationCurve = BBAnimationHelper.instance.easeIn;
		}
		else if (curve.ToLower() == "easeout")
		{
			animationCurve = BBAnimationHelper.instance.easeOut;
		}

		float start = panObject.transform.localScale.x;
		if (chunk.ContainsKey("fromValue") && (chunk["fromValue"] as string) != "CURRENT")
		{
			// float.TryParse writes 0 when it fails, so an unparseable fromValue starts the zoom
			// from 0.
			float.TryParse(chunk["fromValue"] as string, out start);
		}

		if (zoomCoroutine != null)
		{
			StopCoroutine(zoomCoroutine);
		}
		zoomCoroutine = BBAnimationHelper.lerpMe(this, time, delegate (float lerp)
		{
			panObject.transform.localScale = Vector3.one*(start + ((zoom-start)*lerp)); 
			panObject.transform.localPosition = currentPos * panObject.transform.localScale.x;
		}, null, animationCurve);

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Turns angleObject's y angle to value (0 if it won't parse) over time, default 2 s. With a
	/// parallax object, that object slides in step.
	/// </summary>
	public void doAngle(Dictionary<string, object> chunk, bool inline)
	{
		if (angleObject == null || chunk == null || !chunk.ContainsKey("value"))
		{
			return;
		}
		
		BBGameController.instance.character.setExtraState("angle", chunk);

		float angle = 0;
		if (chunk != null && chunk.ContainsKey("value") && float.TryParse(chunk["value"] as string, out angle) == false)
		{
			angle = 0;
		}
		toAngle = angle;
		
		float time = 2.0f;
		if (chunk.ContainsKey("time"))
		{
			time = float.Parse(chunk["time"] as string);
		}
		
		startTimeAngle = Time.timeSinceLevelLoad;

		string curve = "EaseInEaseOut";
		if (chunk.ContainsKey("curve"))
		{
			curve = chunk["curve"] as string;
		}
		AnimationCurve animationCurve = BBAnimationHelper.instance.easeInEaseOut;
		if (curve.ToLower() == "linear")
		{
			animationCurve = BBAnimationHelper.instance.linear;
		}
		else if (curve.ToLower() == "easein")
		{
			animationCurve = BBAnimationHelper.instance.easeIn;
		}
		else if (curve.ToLower() == "easeout")
		{
			animationCurve = BBAnimationHelper.instance.easeOut;
		}

		if (angleCoroutine != null)
		{
			StopCoroutine(angleCoroutine);
		}

		Vector3 start = angleObject.transform.localEulerAngles;
		if (chunk.ContainsKey("fromValue") && (chunk["fromValue"] as string) != "CURRENT")
		{
			float fromValue = 0;
			if (float.TryParse(chunk["fromValue"] as string, out fromValue))
			{
				start.y = fromValue;
			}
		}
		// localEulerAngles reports 0 to 360, so a start of 350 becomes −10. A turn to 10 then
		// sweeps 20 degrees instead of 340.
		if (start.y > 180)
		{
			start.y -= 360;
		}
		Vector3 final = angleObject.transform.localEulerAngles;
		final.y = angle;
		
		angleCoroutine = BBAnimationHelper.lerpMe(this, time, delegate (float lerp)
		                                          { 
			angleObject.transform.localEulerAngles = start + ((final-start)*lerp);
		}, null, animationCurve);

		if (angleParallaxObject != null)
		{
			// parallax defaults to the angle, and a parallax key that won't parse makes it 0. The
			// object slides to x = parallax × −autoFocusParallaxFactor with y and z at 0, so angle
			// 10 with factor 1 ends at x −10.
			float parallax = angle;
			if (chunk != null && chunk.ContainsKey("parallax"))
			{
				float.TryParse(chunk["parallax"] as string, out parallax);
			}

			if (angleParallaxCoroutine != null)
			{
				StopCoroutine(angleParallaxCoroutine);
			}
			
			Vector3 startPos = angleParallaxObject.transform.localPosition;
			Vector3 finalPos = Vector3.zero;
			finalPos.x = parallax * -autoFocusParallaxFactor;

			angleParallaxCoroutine = BBAnimationHelper.lerpMe(this, time, delegate (float lerp)
			{ 
				angleParallaxObject.transform.localPosition = startPos + ((finalPos-startPos)*lerp);
			}, null, animationCurve);
		}

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Shows the dialog's text page by page. Buttons are disabled internally first. When no unshown
	/// text remains, it clears disableSkipText, advances and unpauses the layout. Otherwise it
	/// pauses the layout, plays text and runs itself again when the animation completes.
	/// </summary>
	public void playNextText()
	{
		DisableButtons();

		if (dialog == null || !dialog.hasUnshownText())
		{
			disableSkipText = false;
			next();
			
			BBMasterLayout.instance.unpauseLayout();
			
			return;
		}

		BBMasterLayout.instance.pauseLayout();
		
		textIsAnimating = true;
		anyTextLeft = dialog.playText(delegate
		{
			textIsAnimating = false;

			playNextText();
		});
	}

	/// <summary>
	/// Notification entry points. Passing a null chunk makes these change only the Internal flags.
	/// </summary>
	public void ShowButtons()
	{
		showButtons(null, true);
	}

	public void HideButtons()
	{
		hideButtons(null, true);
	}

	public void DisableButtons()
	{
		disableButtons(null, true);
	}
	
	public void EnableButtons()
	{
		enableButtons(null, true);
	}

	/// <summary>
	/// value is the fade time, default 0.1 s, and a value that won't parse makes it 0. Alpha fades
	/// to 1, and interactable is set only when the fade ends and only if none of the four flags
	/// still hides or disables the buttons.
	/// </summary>
	public void showButtons(Dictionary<string, object> chunk = null, bool inline = true)
	{
		float time = 0.1f;

		if (chunk != null && chunk.ContainsKey("value"))
		{
			float.TryParse(chunk["value"] as string, out time);
		}

		if (chunk != null)
		{
			buttonsHidden = false;
		}
		else
		{
			buttonsHiddenInternal = false;
		}

		if (buttonVisibleCoroutine != null)
		{
			StopCoroutine(buttonVisibleCoroutine);
		}
		float start = buttons.alpha;

		buttonVisibleCoroutine = BBAnimationHelper.lerpMe(this, time, delegate (float lerp)
		{
			buttons.alpha = start + ((1.0f-start)*lerp);
		}, delegate
		{
			buttons.interactable = !buttonsHidden && !buttonsDisabled && !buttonsHiddenInternal && !buttonsDisabledInternal;
		}, BBAnimationHelper.instance.easeInEaseOut);

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// interactable drops at once, before the fade, so the buttons can't be pressed while fading.
	/// </summary>
	public void hideButtons(Dictionary<string, object> chunk = null, bool inline = true)
	{
		float time = 0.1f;

		if (chunk != null && chunk.ContainsKey("value"))
		{
			float.TryParse(chunk["value"] as string, out time);
		}

		if (chunk != null)
		{
			buttonsHidden = true;
		}
		else
		{
			buttonsHiddenInternal = true;
		}

		if (buttonVisibleCoroutine != null)
		{
			StopCoroutine(buttonVisibleCoroutine);
		}
		buttons.interactable = false;
		float start = buttons.alpha;
		
		buttonVisibleCoroutine = BBAnimationHelper.lerpMe(this, time, delegate (float lerp)
		{
			buttons.alpha = start * (1.0f-lerp);
		}, null, BBAnimationHelper.instance.easeInEaseOut);

		if (!inline)
		{
			next();
		}
	}

	public void disableButtons(Dictionary<string, object> chunk = null, bool inline = true)
	{
		if (chunk != null)
		{
			buttonsDisabled = true;
		}
		else
		{
			buttonsDisabledInternal = true;
		}

		buttons.interactable = false;

		if (!inline)
		{
			next();
		}
	}
	
	/// <summary>
	/// Clears one flag. The buttons become interactable only if the other three are clear too, so
	/// after a script hideButtons an internal enable leaves them inert.
	/// </summary>
	public void enableButtons(Dictionary<string, object> chunk = null, bool inline = true)
	{
		if (chunk != null)
		{
			buttonsDisabled = false;
		}
		else
		{
			buttonsDisabledInternal = false;
		}
		
		buttons.interactable = !buttonsHidden && !buttonsDisabled && !buttonsHiddenInternal && !buttonsDisabledInternal;

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// With a chunk, the skip tag and any pending tapAction are cleared. The internal null-chunk
	/// call keeps them so the button can be re-armed.
	/// </summary>
	public void disableSkipButton(Dictionary<string, object> chunk = null, bool inline = true)
	{
		skipButtonHandler.StopAllCoroutines();
		skipButton.interactable = false;
		skipButton.blocksRaycasts = false;
		skipButtonHandler.runAnimations("default", false, true);
		if (chunk != null)
		{
			skipButtonTag = null;
			tapAction = null;
		}

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Hides the skip button and drops any pending tap action before jumping to the saved tag.
	/// </summary>
	public void doSkipToTag()
	{
		disableSkipButton(null, true);
		tapAction = null;
		BBMasterLayout.instance.skipToType("tag", skipButtonTag);
	}

	/// <summary>
	/// Shows the skip button. Three seconds after its show animation it hides again and re-arms
	/// tapAction, so the next tap shows it again. This repeats until a script disableSkipButton
	/// clears tapAction.
	/// </summary>
	public void showSkipButton()
	{
		skipButtonHandler.StopAllCoroutines();
		skipButton.interactable = true;
		skipButton.blocksRaycasts = true;
	
		skipButtonHandler.runAnimations("default", true, delegate {
			BBAnimationHelper.playAfterDelay(skipButtonHandler, 3.0f, delegate {
				tapAction = showSkipButton;
				disableSkipButton(null, true);
			});
		});
	}

	/// <summary>
	/// Makes the next tap show the skip button instead of advancing. A missing chunk or value
	/// returns without advancing.
	/// </summary>
	public void enableSkipButton(Dictionary<string, object> chunk, bool inline)
	{
		if (chunk == null || !chunk.ContainsKey("value"))
		{
			return;
		}

		skipButtonTag = chunk["value"] as string;
		tapAction = showSkipButton;

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// The amount is saved along with the flag so RestoreSnapshot can bring both back.
	/// </summary>
	public void enableAutoAngle(Dictionary<string, object> chunk, bool inline)
	{
		autoFocusAngle = true;
		if (chunk != null && chunk.ContainsKey("value"))
		{
			autoFocusAngleAmount = float.Parse(chunk["value"] as string);
		}
		BBGameController.instance.character.setExtraState("autoAngle", true);
		BBGameController.instance.character.setExtraState("autoAngleAmount", autoFocusAngleAmount);

		if (!inline)
		{
			next();
		}
	}

	public void disableAutoAngle(Dictionary<string, object> chunk, bool inline)
	{
		BBGameController.instance.character.setExtraState("autoAngle", false);
		autoFocusAngle = false;

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Doesn't advance; the script waits for Tapped. A local save is requested only when all four
	/// button flags are clear.
	/// </summary>
	public void waitForTap(Dictionary<string, object> chunk, bool inline)
	{
		BBMasterLayout.instance.listenForInterrupts(true);
		BBMasterLayout.instance.waitMode = BBWaitMode.TAP;
		EnableButtons();
		
		if (!buttonsHidden && !buttonsDisabled && !buttonsHiddenInternal && !buttonsDisabledInternal)
		{
			BBNotificationServer.instance.postNotification("BBSaveAllDataLocal");
		}
		BBNotificationServer.instance.postNotification("ManualClickHint");
	}

	/// <summary>
	/// Taps are blocked for value seconds (default 1), then the script advances.
	/// </summary>
	public void waitForTime(Dictionary<string, object> chunk, bool inline)
	{
		float time = 1.0f;

		if (chunk.ContainsKey("value"))
		{
			time = float.Parse(chunk["value"] as string);
		}

		disableTap = true;
		BBAnimationHelper.playAfterDelay(this, time, delegate
		{
			disableTap = false;
			next();
		});
	}

	public void finishTextBox(Dictionary<string, object> chunk, bool inline)
	{
		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Ignores null, empty or unchanged costume ids, compared lower-cased with the configured
	/// costume, which is read before the config tag is applied. It sets every wearing_ item from
	/// the wardrobe list to 0 and gives one of the new costume. Visible portraits whose name starts
	/// with the character prefix and old id get their texture swapped. The swap loads the same name
	/// with the old id replaced; a name that fails to load is left as it was.
	/// </summary>
	public void CostumeChanged(string newCostumeID)
	{
		if (newCostumeID != null)
		{
			newCostumeID = newCostumeID.ToLower();
		}

		string oldCostumeID = BBConfigManager.instance.stringForKey("substitute PhryneCostume").ToLower();
	
		if (newCostumeID == null || newCostumeID == string.Empty || newCostumeID == oldCostumeID)
		{
			return;
		}

		Dictionary<string, object> chunk = new Dictionary<string, object>();
		chunk["type"] = "pickupConfig";
		chunk["configKey"] = "substitute PhryneCostume";
		chunk["configValue"] = newCostumeID;
		BBGameController.instance.character.applyTag(chunk);

		string wardrobe = BBConfigManager.instance.stringForKey("wardrobe full list");
		if (wardrobe != null)
		{
			string[] costumes = BBConfigManager.instance.stringForKey("wardrobe full list").Split(new char[]{ ',' });
			foreach (string costume in costumes)
			{
				if (BBGameController.instance.character.inventoryItemQuantity("wearing_" + costume.ToLower()) > 0)
				{
					BBGameController.instance.character.setItem("wearing_" + costume.ToLower(), 0);
				}
			}
			BBGameController.instance.character.pickupItem("wearing_" + newCostumeID, 1);
		}

		for (int i = 0; i < portraits.Count; i++)
		{
			SpriteCrossFader cross = portraits[i];
			if (cross.image.texture == null || !cross.isVisible() || !cross.image.texture.name.ToLower().StartsWith("phryne_" + oldCostumeID))
			{
				continue;
			}

			Sprite apparel = Resources.Load<Sprite>(imagePathPrefix + "Fisher/Characters/Phryne/" + cross.image.texture.name.Replace(oldCostumeID, newCostumeID));
			if (apparel != null)
			{
				cross.setTexture(apparel.texture);
			}
		}
	}

	/// <summary>
	/// Order of handling: a pending tapAction runs first. Next, a running text animation is
	/// finished early unless disableSkip is set. Next, remaining text is played. Only when no text
	/// is left does the script advance.
	/// </summary>
	public void Tapped()
	{
		// && binds tighter than ||, so the tap is ignored when paused, or when taps are disabled
		// and no tapAction is pending.
		if (disableTap && tapAction == null || isPaused)
		{
			return;
		}

		if (tapAction != null)
		{
			System.Action action = tapAction;
			tapAction = null;
			action();
			return;
		}

		if (dialog != null && textIsAnimating)
		{
			if (!disableSkipText)
			{
				dialog.skipToTheEndOfAnimation();
			}
		}
		else if (dialog != null && anyTextLeft)
		{
			playNextText();
		}
		else
		{
			// Buttons are disabled while script remains, so they can't be pressed during the next
			// chunk.
			if (queuedActions.Count > 0 || BBMasterLayout.instance.hasChunksLeft())
			{
				if (!isPaused)
				{
					DisableButtons();
				}
			}

			next();
			
			// An empty queue after next() posts the scroll tap notification; otherwise the click
			// hint is hidden.
			if (queuedActions.Count == 0)
			{
				BBNotificationServer.instance.postNotification("BBScrollControllerDidRegisterTap");
			}
			else
			{
				BBNotificationServer.instance.postNotification("HideClickHint");
			}
		}
	}

	/// <summary>
	/// Runs as a queued action from BBSectionDidChange. It clears portraits and their states (when
	/// resetImagesOnSection is set), empties and hides the dialog, and clears the skipping flag.
	/// </summary>
	public void sectionChange(Dictionary<string, object> chunk, bool inline)
	{
		// Repeats within 0.5 s skip the reset and only advance.
		if (!isSectionChanging)
		{
			isSectionChanging = true;

			BBAnimationHelper.playAfterDelay(this, 0.5f, delegate {
				isSectionChanging = false;
			});
			
			if (resetImagesOnSection)
			{
				for (int i = 0; i < portraits.Count; i++)
				{
					SpriteCrossFader cross = portraits[i];
					showImage(string.Empty, cross, false, null);
				}

				BBGameController.instance.character.removeAllExtraStates("portraits/");
			}

			if (dialog != null)
			{
				BBGameController.instance.character.removeExtraState("text");
				dialog.setTitle(string.Empty);
				dialog.setText(string.Empty);
				dialog.handler.runAnimations("Default", false, true);
			}
			
			_isSkipping = false;
		}

		if (!inline)
		{
			next();
		}
	}

	/// <summary>
	/// Empties the dialog and drops every queued action, and resets the running flag so the next
	/// action can start.
	/// </summary>
	public void SectionChangeInterrupt()
	{
		if (dialog != null)
		{
			dialog.setText(string.Empty);
		}

		queuedActions.Clear();
		isRunningQueuedAction = false;
	}

	/// <summary>
	/// Finishes the current animation, then plays any remaining text or advances.
	/// </summary>
	public void SectionSkipToEnd()
	{
		_isSkipping = true;

		if (dialog != null)
		{
			dialog.skipToTheEndOfAnimation();
		}

		if (anyTextLeft)
		{
			playNextText();
		}
		else
		{
			next();
		}
	}

	/// <summary>
	/// Queues the section reset behind running actions. When none is running, next() starts it now.
	/// </summary>
	public void BBSectionDidChange()
	{
		QueuedAction newAction = new QueuedAction();
		newAction.chunk = null;
		newAction.action = sectionChange;
		queuedActions.Enqueue(newAction);
		
		if (!isRunningQueuedAction)
		{
			next();
			return;
		}
	}

	/// <summary>
	/// Rebuilds the scene from saved states in this order: audio, zoom, angle, pan, content hide,
	/// auto angle, backgrounds, portraits, title, buttons and text. Audio is replayed or faded out
	/// instantly.
	/// </summary>
	public void RestoreSnapshot()
	{
		BBNotificationServer.instance.postNotification("HideClickHint");

		Dictionary<string, object> bgm = BBGameController.instance.character.getExtraStateDict("bgm");
		if (bgm != null)
		{
			bgm["fadeTime"] = "0";
			doBgm(bgm, true);
		}
		else
		{
			bgm = new Dictionary<string, object>();
			bgm["value"] = "0";
			doBgmFadeOut(bgm, true);
		}

		Dictionary<string, object> amb = BBGameController.instance.character.getExtraStateDict("ambience");
		if (amb != null)
		{
			amb["fadeTime"] = "0";
			doAmbience(amb, true);
		}
		else
		{
			amb = new Dictionary<string, object>();
			amb["value"] = "0";
			doAmbienceFadeOut(amb, true);
		}

		Dictionary<string, object> zoom = BBGameController.instance.character.getExtraStateDict("zoom");
		if (zoom == null)
		{
			zoom = new Dictionary<string, object>();
			zoom["value"] = "1";
		}
		// A saved state with fromValue is an animation that was running at snapshot time. It keeps
		// the remaining time PrepareSnapshot stored so it resumes; other states apply instantly.
		if (!zoom.ContainsKey("fromValue"))
		{
			zoom["time"] = "0";
		}
		doZoom(zoom, true);

		Dictionary<string, object> angle = BBGameController.instance.character.getExtraStateDict("angle");
		if (angle == null)
		{
			angle = new Dictionary<string, object>();
			angle["value"] = "0";
		}
		if (!angle.ContainsKey("fromValue"))
		{
			angle["time"] = "0";
		}
		doAngle(angle, true);

		Dictionary<string, object> pan = BBGameController.instance.character.getExtraStateDict("pan");
		if (pan == null)
		{
			pan = new Dictionary<string, object>();
			pan["value"] = "0.5,0.5";
		}
		if (!pan.ContainsKey("fromValue"))
		{
			pan["time"] = "0";
		}
		doPan(pan, true);

		bool contentHide = BBGameController.instance.character.getExtraStateBool("contentHide");
		if (contentHide)
		{
			onContentHide();
		}
		else
		{
			onContentUnhide();
		}

		autoFocusAngle = BBGameController.instance.character.getExtraStateBool("autoAngle");
		float autoAngle = BBGameController.instance.character.getExtraStateFloat("autoAngleAmount");
		// A saved amount of 0 keeps the current autoFocusAngleAmount.
		if (autoAngle != 0)
		{
			autoFocusAngleAmount = autoAngle;
		}

		Dictionary<string, object> backgroundImageState = BBGameController.instance.character.getExtraStateDict("backgroundImage");
		Dictionary<string, object> backgroundChildState = BBGameController.instance.character.getExtraStateDict("backgroundChild");
		// Child and layer states are read and deep-copied through JSON before the base background
		// is replayed. backgroundImage removes both states and re-appends layer chunks while they
		// are replayed.
		if (backgroundChildState != null)
		{
			backgroundChildState = BBJSONParser.JsonDecode(BBJSONParser.JsonEncode(backgroundChildState)) as Dictionary<string, object>;	
		}
		List<object> backgroundLayer = BBGameController.instance.character.getExtraState("backgroundLayer") as List<object>;
		if (backgroundLayer != null)
		{
			backgroundLayer = BBJSONParser.JsonDecode(BBJSONParser.JsonEncode(backgroundLayer)) as List<object>;
		}
		if (backgroundImageState == null)
		{
			backgroundImageState = new Dictionary<string, object>();
			backgroundImageState["value"] = string.Empty;
		}

		backgroundImageState["time"] = "0";
		backgroundImage(backgroundImageState, true);

		if (backgroundChildState != null)
		{
			backgroundChildState["time"] = "0";
			backgroundChild(backgroundChildState, true);
		}

		if (backgroundLayer != null)
		{
			for (int i = 0; i < backgroundLayer.Count; i++)
			{
				Dictionary<string, object> chunk = backgroundLayer[i] as Dictionary<string, object>;
				if (chunk == null)
				{
					continue;
				}
				chunk["time"] = "0";
				backgroundImage(chunk, true);
			}
		}

		// Every slot is emptied instantly before the saved portraits are replayed, so none from
		// before remain.
		Dictionary<string, object> portraitReset = new Dictionary<string, object>();
		portraitReset["time"] = "0";
		for (int i = 0; i < portraits.Count; i++)
		{
			SpriteCrossFader cross = portraits[i];
			showImage(string.Empty, cross, false, portraitReset);
		}

		List<object> portraitsStates = BBGameController.instance.character.getAllExtraStates<object>("portraits/");
		// Copied because setPortrait writes to these same states while the list is walked.
		portraitsStates = BBJSONParser.JsonDecode(BBJSONParser.JsonEncode(portraitsStates)) as List<object>;
		for (int i = 0; i < portraitsStates.Count; i++)
		{
			Dictionary<string, object> chunk = portraitsStates[i] as Dictionary<string, object>;
			chunk["time"] = "0";
			setPortrait(chunk, true);
		}

		Dictionary<string, object> title = BBGameController.instance.character.getExtraStateDict("title");
		if (title == null)
		{
			title = new Dictionary<string, object>();
			title["value"] = string.Empty;
		}
		
		title["time"] = "0";
		// autoAngle "NO" stops the title from turning the view and overriding the angle just
		// restored.
		title["autoAngle"] = "NO";
		setTitle(title, true);

		buttonsDisabled = false;
		buttonsDisabledInternal = false;
		buttonsHidden = false;
		buttonsHiddenInternal = false;

		// Saved text is replayed, and then the scene waits for a tap. With no saved text, the
		// dialog hides instantly and the buttons are enabled.
		Dictionary<string, object> text = BBGameController.instance.character.getExtraStateDict("text");
		if (text != null)
		{
			dialog.textSpeed = dialog.originalTextSpeed;
			dialog.setText(text["value"] as string, false);
			textIsAnimating = true;
			dialog.playText(delegate
			{
				textIsAnimating = false;

				waitForTap(null, true);
			});
			dialog.handler.runAnimations("Default", true, true);
		}
		else
		{
			text = new Dictionary<string, object>();
			text["value"] = "0";
			hideText(text, true);

			EnableButtons();
		}
	}

	/// <summary>
	/// Before a snapshot, rewrites each camera animation that has a fromValue so a restore resumes
	/// it. fromValue becomes the current value, and time becomes clamp(time − elapsed, 0, time), so
	/// a 2 s zoom started 0.5 s ago is saved with 1.5 s left. The start time is reset to now, so a
	/// later snapshot subtracts only the time since this one.
	/// </summary>
	public void PrepareSnapshot()
	{
		Dictionary<string, object> zoom = BBGameController.instance.character.getExtraStateDict("zoom");
		if (zoom != null && zoom.ContainsKey("fromValue"))
		{
			zoom["fromValue"] = panObject.transform.localScale.x.ToString();
			
			float time = 0.5f;
			if (zoom.ContainsKey("time"))
			{
				float.TryParse(zoom["time"] as string, out time);
			}
			zoom["time"] = Mathf.Clamp(time - (Time.timeSinceLevelLoad - startTimeZoom), 0, time).ToString();
			startTimeZoom = Time.timeSinceLevelLoad;
			
			BBGameController.instance.character.setExtraState("zoom", zoom);
		}

		Dictionary<string, object> angle = BBGameController.instance.character.getExtraStateDict("angle");
		if (angle != null && angle.ContainsKey("fromValue"))
		{
			angle["fromValue"] = angleObject.transform.localEulerAngles.y.ToString();
			
			float time = 0.5f;
			if (angle.ContainsKey("time"))
			{
				float.TryParse(angle["time"] as string, out time);
			}
			angle["time"] = Mathf.Clamp(time - (Time.timeSinceLevelLoad - startTimeAngle), 0, time).ToString();
			startTimeAngle = Time.timeSinceLevelLoad;
			
			BBGameController.instance.character.setExtraState("angle", angle);
		}

		Dictionary<string, object> pan = BBGameController.instance.character.getExtraStateDict("pan");
		if (pan != null && pan.ContainsKey("fromValue"))
		{
			// Pan is saved in unzoomed units, which is what doPan's fromValue expects.
			pan["fromValue"] = currentPos.x + "," + currentPos.y;

			float time = 0.5f;
			if (pan.ContainsKey("time"))
			{
				float.TryParse(pan["time"] as string, out time);
			}
			pan["time"] = Mathf.Clamp(time - (Time.timeSinceLevelLoad - startTimePan), 0, time).ToString();
			startTimePan = Time.timeSinceLevelLoad;
			
			BBGameController.instance.character.setExtraState("pan", pan);
		}
	}

	/// <summary>
	/// Teletype modifiers are skipped so text keeps typing out. Every other rich-text effect pauses
	/// unless the vfx preference is 1.
	/// </summary>
	public void VFXChange()
	{
		bool enable = (PlayerPrefs.GetInt("vfx", 1) == 1);

		foreach (RichTextModifier textModifier in textModifiers)
		{
			RichTextModifierTeletype tele = textModifier as RichTextModifierTeletype;
			if (tele != null)
			{
				continue;
			}

			textModifier.IsPaused = !enable;
		}
	}

	/// <summary>
	/// One chunk dictionary is reused for each call in turn. hideButtons gets a chunk, so this sets
	/// the script-level hidden flag, which only a script showButtons or RestoreSnapshot clears.
	/// </summary>
	public void ResetGame()
	{
		Dictionary<string, object> chunk = new Dictionary<string, object>();
		chunk["type"] = "backgroundImage";
		chunk["value"] = string.Empty;
		chunk["time"] = "0";
		backgroundImage(chunk, true);

		chunk["type"] = "hideText";
		chunk["value"] = "0";
		hideText(chunk, true);

		chunk["type"] = "hideButtons";
		chunk["value"] = "0";
		hideButtons(chunk, true);

		Dictionary<string, object> portraitReset = new Dictionary<string, object>();
		portraitReset["time"] = "0";
		for (int i = 0; i < portraits.Count; i++)
		{
			SpriteCrossFader cross = portraits[i];
			showImage(string.Empty, cross, false, portraitReset);
		}
		
		// Pending tap actions and queued actions are dropped.
		tapAction = null;
		queuedActions.Clear();
	}

	/// <summary>
	/// Zoom runs first so doPan, which reads toZoom, clamps its target against zoom 1. All three
	/// animate over 2 s.
	/// </summary>
	public void ZoomPanAngleToDefault()
	{
		Dictionary<string, object> chunk = new Dictionary<string, object>();
		chunk["type"] = "zoom";
		chunk["value"] = "1";
		chunk["time"] = "2";
		doZoom(chunk, true);
		
		chunk["type"] = "angle";
		chunk["value"] = "0";
		chunk["time"] = "2";
		doAngle(chunk, true);
		
		chunk["type"] = "pan";
		chunk["value"] = "0.5,0.5";
		chunk["time"] = "2";
		doPan(chunk, true);
	}

	#region Content

	public override void onContentPause()
	{}

	public override void onContentUnpause()
	{}

	/// <summary>
	/// Saves the hidden state for restore. The unhide list is rebuilt from handlers whose Default
	/// group is on, and each of those is hidden.
	/// </summary>
	public override void onContentHide()
	{
		BBGameController.instance.character.setExtraState("contentHide", true);
		handlersToShowWhenUnhidden.Clear();
		foreach (GameObjectHandler handler in handlersToHide)
		{
			if (!handler.isGroupToggled("Default"))
			{
				continue;
			}
			handlersToShowWhenUnhidden.Add(handler);
			handler.runAnimations("Default", false, true);
		}
	}

	/// <summary>
	/// Shows the remembered handlers that aren't already showing, then forgets them.
	/// </summary>
	public override void onContentUnhide()
	{
		BBGameController.instance.character.setExtraState("contentHide", false);
		foreach (GameObjectHandler handler in handlersToShowWhenUnhidden)
		{
			if (!handler.isGroupToggled("Default"))
			{
				handler.runAnimations("Default", true, true);
			}
		}
		handlersToShowWhenUnhidden.Clear();
	}

	#endregion
}
