using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// What the game's scene holds, built in code as Unity would load it from the scene file: an active object with
// BBControllerCreator, whose prefab "_SCENE_CONTROL" carries the engine's controllers, wired as the inspector
// would wire them, with their settings. The scene's "main" stage is PortraitsArea (the sample book), or
// IllustrationsArea (the illustrated book) when the scene "illustrated" is asked for.
public static class Scene
{
	public const string bookID = "sample";
	public const string illustratedBookID = "illustrated";

	public static GameObject Build(string bookURL, string scene = null)
	{
		// The same names Program checks; null means the portraits stage.
		if (scene != null && scene != "portraits" && scene != "illustrated") throw new ArgumentException("no scene named " + scene + " (portraits, illustrated)");
		bool illustrated = scene == "illustrated";
		string book = illustrated ? illustratedBookID : bookID;

		GameObject buildTimeConfig = EngineHost.MakePrefab(new GameObject("BuildTimeConfig"));
		buildTimeConfig.AddComponent<BuildTimeConfig>().flags = new string[] { "-gamepadActive" };

		GameObject control = EngineHost.MakePrefab(new GameObject("_SCENE_CONTROL"));
		control.AddComponent<BBNotificationServer>();
		// a desktop build: its config says Steam may be there (SteamPrefabulator then adds the Steam prefab)
		control.AddComponent<BBConfigManager>();
		control.AddComponent<IdleWorkQueue>();
		control.AddComponent<CloudSave>();
		BBAnimationHelper animation = control.AddComponent<BBAnimationHelper>();
		// The curves rise or fall from time 0 to 1. easeIn passes (0.5, 0.25) and lags behind
		// linear; easeOut passes (0.5, 0.75) and leads it.
		animation.linear = AnimationCurve.Linear(0, 0, 1, 1);
		animation.easeInEaseOut = AnimationCurve.EaseInOut(0, 0, 1, 1);
		animation.easeIn = Curve(0, 0, 0.5f, 0.25f, 1, 1);
		animation.easeOut = Curve(0, 0, 0.5f, 0.75f, 1, 1);
		// The overshoots peak past 1 (1.1 at 0.7, 1.4 at 0.6) and settle at 1. ring and flash come
		// back to 0 at time 1, flash peaking early, at 0.1.
		animation.overshoot = Curve(0, 0, 0.7f, 1.1f, 1, 1);
		animation.massiveOvershoot = Curve(0, 0, 0.6f, 1.4f, 1, 1);
		animation.ring = Curve(0, 0, 0.5f, 1, 1, 0);
		animation.flash = Curve(0, 0, 0.1f, 1, 1, 0);
		BBBootstrapper bootstrapper = control.AddComponent<BBBootstrapper>();
		bootstrapper.buildTimeConfig = buildTimeConfig;

		BBFontController fonts = Child(control, "Fonts").AddComponent<BBFontController>();
		fonts.regularFont = new Font("regular");
		fonts.dyslexicFont = new Font("dyslexic");
		// The regular font is the default; the dyslexic one is the alternative.
		fonts.defaultFont = fonts.regularFont;
		ResolutionController resolution = Child(control, "Resolution").AddComponent<ResolutionController>();
		GamepadController gamepad = Child(control, "Gamepad").AddComponent<GamepadController>();
		BBSoundFX sound = Child(control, "Sound").AddComponent<BBSoundFX>();
		sound.musicSourceBackground = Fader(sound, "MusicBackground");
		sound.musicSourceCombat = Fader(sound, "MusicCombat");
		sound.musicSourceIntro = Fader(sound, "MusicIntro");
		sound.musicSourceResults = Fader(sound, "MusicResults");
		sound.musicSourceOverplay = Fader(sound, "MusicOverplay");
		sound.musicSourceAmbience = Fader(sound, "MusicAmbience");
		// The music and ambience players reuse the Overplay and Ambience faders' sources; they are
		// not separate audio sources.
		sound.musicPlayer = sound.musicSourceOverplay.source;
		sound.ambiencePlayer = sound.musicSourceAmbience.source;
		sound.clickPlayer = Child(sound.gameObject, "Click").AddComponent<AudioSource>();
		sound.swooshInPlayer = Child(sound.gameObject, "SwooshIn").AddComponent<AudioSource>();
		sound.swooshOutPlayer = Child(sound.gameObject, "SwooshOut").AddComponent<AudioSource>();
		// Three effect players, Effect1 to Effect3.
		for (int i = 1; i <= 3; i++)
		{
			sound.effectPlayers.Add(Child(sound.gameObject, "Effect" + i).AddComponent<AudioSource>());
		}
		CloudController cloud = Child(control, "Cloud").AddComponent<CloudController>();
		cloud.apiKey = "example-api-key";
		cloud.secretKey = "example-secret-key";
		cloud.storageService = true;
		cloud.userService = true;
		cloud.loggingService = true;

		GameObject bookObject = Child(control, "Book");
		BBCloudDownload download = bookObject.AddComponent<BBCloudDownload>();
		download.bookURL = bookURL;
		download.usesFlattenedFiles = true;
		// Exactly one book, at base version 0. Its id follows the chosen scene.
		download.bookConfigSets = new CloudConfigSet[] { new CloudConfigSet { bookID = book, baseVersion = 0 } };
		download.progressObject = Child(bookObject, "Progress");
		download.progressBar = Child(download.progressObject, "ProgressBar");
		download.bigBlackThing = Child(download.progressObject, "Backdrop");
		BBBookController books = bookObject.AddComponent<BBBookController>();
		books.cloudDownloader = download;
		GameObject game = Child(control, "Game");
		game.AddComponent<BBGameController>();
		GameObject layout = Child(control, "Layout");
		layout.AddComponent<BBMasterLayout>();

		GameObject platform = BuildPlatform(control);
		// The bootstrapper brings these up before the cloud step and the next list after it.
		// BuildSettings later appends the progress bar to this array, so it must run after this
		// line.
		bootstrapper.preCloudObjects = new GameObject[] { fonts.gameObject, resolution.gameObject, gamepad.gameObject, sound.gameObject, cloud.gameObject, platform };
		bootstrapper.postCloudObjects = new GameObject[] { bookObject, game, layout };

		// Order matters here. BuildHub needs the game controller and the master layout added
		// above. BuildBulletin, BuildSettings and BuildEpisodes then look up the hub's objects.
		BuildHub(control, fonts.regularFont, book);
		BuildBulletin(control, fonts.regularFont, bookURL + "news/feed.json");
		BuildOrientation(control);
		BuildSettings(control, fonts.regularFont);
		BuildEpisodes(control, fonts.regularFont);

		// the scene's objects wake once the scene is loaded, with their fields set
		GameObject creatorObject = new GameObject("ControllerCreator");
		// Kept inactive while its field is set: adding a component to an active object runs its
		// Awake at once, before sceneControlPrefab is assigned.
		creatorObject.SetActive(false);
		creatorObject.AddComponent<BBControllerCreator>().sceneControlPrefab = control;
		// Awake runs here, with the prefab already set.
		creatorObject.SetActive(true);
		// Built only after the creator is active. BuildMenus reads BBSoundFX.instance,
		// BBMasterLayout.instance and BBGameController.instance.
		GameObject stage = BuildStage(fonts.regularFont, illustrated);
		// Added before the font togglers, so the statistics' texts get one too.
		BuildStatistics(stage, fonts.regularFont);
		// the dyslexic font on all the screen's texts (the menus, the detective panels, the statistics)
		foreach (Text text in stage.GetComponentsInChildren<Text>(true))
		{
			// The true argument includes inactive objects, so the kept-inactive templates get a
			// toggler as well.
			text.gameObject.AddComponent<DyslexicFontToggler>();
		}
		// Activated last, so every component on the stage wakes with its fields wired.
		stage.SetActive(true);
		// The creator object is returned, not the stage.
		return creatorObject;
	}

	// The platform and the online services on the controllers: the frame-rate cap, the controllers kept across scene
	// loads, push notifications, the analytics chunk, and the bootstrap object that adds the Steam or the non-Steam
	// prefab (both carry the BBSteamController that the game asks; only the Steam one starts Steam).
	static GameObject BuildPlatform(GameObject control)
	{
		// Frames are capped at 30 per second.
		control.AddComponent<FPSCap>().frameRate = 30;
		control.AddComponent<BBDontDestroyRecursively>();

		PushNotifications push = Child(control, "PushNotifications").AddComponent<PushNotifications>();
		push.oneSignalAppID = "example-onesignal-app";
		push.askOnStart = true;

		Child(control, "Analytics").AddComponent<MercuryAnalytics>().commandName = "analytics";

		GameObject steam = EngineHost.MakePrefab(new GameObject("Steam"));
		steam.AddComponent<SteamManager>();
		steam.AddComponent<BBSteamController>();
		GameObject noSteam = EngineHost.MakePrefab(new GameObject("NoSteam"));
		noSteam.AddComponent<BBSteamController>();
		SteamPrefabulator prefabulator = Child(control, "Platform").AddComponent<SteamPrefabulator>();
		prefabulator.steamPrefab = steam;
		prefabulator.nosteamPrefab = noSteam;
		// The Platform object is returned; Build puts it in the pre-cloud list.
		return prefabulator.gameObject;
	}

	// The hub's news: the "News" button on the title with its badge (the count of new items), and the panel of
	// items (date, message, "new" badge, link), filled from the feed at feedURL.
	static void BuildBulletin(GameObject control, Font font, string feedURL)
	{
		// Needs BuildHub to have run, for HubScreens and TitleMenu/Buttons.
		GameObject hubObject = control.transform.Find("HubScreens").gameObject;
		Button newsButton = PopupButton(control.transform.Find("HubScreens/TitleMenu/Buttons").gameObject, "NewsButton", "News", font);
		GameObject badge = Child(newsButton.gameObject, "NewsBadge");
		badge.AddComponent<Image>();
		// The count is left empty for the bulletin to fill.
		Label(badge, "Count", "", font);

		GameObject bulletinObject = Child(hubObject, "Bulletin");
		Size(bulletinObject, 1280, 720);
		// Starts hidden, taking neither clicks nor raycasts, until show fades it in.
		CanvasGroup group = bulletinObject.AddComponent<CanvasGroup>();
		group.alpha = 0;
		group.interactable = false;
		group.blocksRaycasts = false;
		Bulletin bulletin = bulletinObject.AddComponent<Bulletin>();
		bulletin.feedUrl = feedURL;
		// The feed's items are filtered by this group name.
		bulletin.groupName = "desktop";
		bulletin.moveCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		bulletin.bulletinBadge = badge;
		bulletin.panelObject = Child(bulletinObject, "Panel");
		Size(bulletin.panelObject, 900, 600);
		Label(bulletin.panelObject, "Heading", "News", font);
		GameObject scrollObject = Child(bulletin.panelObject, "Scroll");
		ScrollRect scroll = scrollObject.AddComponent<ScrollRect>();
		GameObject content = Child(scrollObject, "Content");
		scroll.content = Size(content, 880, 560);
		GameObject item = Child(content, "Item");
		Label(item, "Date", "", font);
		Label(item, "Message", "", font);
		Label(item, "NewBadge", "new", font);
		PopupButton(item, "Link", "Read more", font);
		bulletin.templateObject = item;
		// Close calls hide; the News button on the title calls show.
		UnityEventTools.AddVoidPersistentListener(PopupButton(bulletin.panelObject, "CloseNewsButton", "Close the news", font).onClick, bulletin.hide);
		UnityEventTools.AddVoidPersistentListener(newsButton.onClick, bulletin.show);
	}

	// Readers' choices: the dial on the story screen, shown and hidden by the chunk "statistics" and set by the chunk
	// "choiceStatistics" (its updateValue, as the scene links it); the analytics summary panel with its templates
	// (text, button, loading, space, dial), shown by the notification TriggerAnalyticsSummaryPanel and hidden by its Close.
	static Action<Dictionary<string, object>> dialAction;

	static void BuildStatistics(GameObject canvas, Font font)
	{
		GameObject statistics = Child(canvas, "Statistics");
		Size(statistics, 400, 300);
		statistics.AddComponent<CanvasGroup>().alpha = 0;
		Handler(statistics, "statistics");
		Dial dial = MakeDial(statistics, font);
		// A static field, so the dial from a previous Build is unhooked first. Each Build makes a
		// new dial, and only the newest one receives "choiceStatistics".
		if (dialAction != null) MercuryMouseActions.removeChunkAction("choiceStatistics", dialAction);
		dialAction = dial.updateValue;
		MercuryMouseActions.addChunkAction("choiceStatistics", dialAction);

		GameObject panelObject = Child(canvas, "AnalyticsSummary");
		Size(panelObject, 1000, 600);
		panelObject.AddComponent<CanvasGroup>().alpha = 0;
		// No command name, so only the summary panel's own code shows and hides it.
		Handler(panelObject, null);
		AnalyticsSummaryPanel panel = panelObject.AddComponent<AnalyticsSummaryPanel>();
		panel.content = Child(panelObject, "Content");
		Size(panel.content, 1000, 600);
		GameObject templates = Child(panelObject, "Templates");
		// Kept inactive; the panel copies these templates into its content.
		templates.SetActive(false);
		panel.templates = templates;
		GameObject text = Label(templates, "Text", "", font).gameObject;
		text.AddComponent<CanvasGroup>().alpha = 0;
		Handler(text, null);
		Button button = PopupButton(templates, "Button", "", font);
		button.gameObject.AddComponent<CanvasGroup>().alpha = 0;
		Handler(button.gameObject, null);
		GameObject loading = Child(templates, "Loading");
		loading.AddComponent<Image>();
		loading.AddComponent<CanvasGroup>().alpha = 0;
		Handler(loading, null);
		GameObject space = Child(templates, "Space");
		Size(space, 1000, 40);
		Handler(space, null);
		GameObject dialObject = Child(templates, "Dial");
		Size(dialObject, 400, 300);
		dialObject.AddComponent<CanvasGroup>().alpha = 0;
		Handler(dialObject, null);
		// The template dial is never registered for "choiceStatistics"; only the story screen's
		// dial is.
		MakeDial(dialObject, font);
	}

	// a gauge: the ticks, the needle turning from rotationMin (0) to rotationMax (1), and the sentence under it
	static Dial MakeDial(GameObject target, Font font)
	{
		Dial dial = target.AddComponent<Dial>();
		dial.ticks = Picture(target, "Ticks", 300, 150);
		dial.needle = Picture(target, "Needle", 20, 120);
		dial.text = Label(target, "Sentence", "", font);
		// Needle angles in degrees: 0 puts it at 90, 1 at -90, 0.5 straight up at 0.
		dial.rotationMin = 90;
		dial.rotationMax = -90;
		dial.animationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		return dial;
	}

	static Image Picture(GameObject parent, string name, int width, int height)
	{
		GameObject picture = Child(parent, name);
		Size(picture, width, height);
		Image image = picture.AddComponent<Image>();
		// The sprite covers the whole blank texture, pivot at its centre.
		image.sprite = Sprite.Create(new Texture2D(width, height) { name = name }, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
		return image;
	}

	// The story's screen: the tap catcher, the "main" stage, the turn-to choices, the click hint and the screen fader.
	static GameObject BuildStage(Font font, bool illustrated)
	{
		GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
		// Inactive until the end of Build, so components added on the way do not wake before they
		// are wired.
		canvas.SetActive(false);
		Size(canvas, 1280, 720);
		canvas.AddComponent<Canvas>();

		// The first child, so it lies behind every later sibling and gets only the taps that
		// nothing in front takes.
		GameObject tapObject = Child(canvas, "TapArea");
		Size(tapObject, 1280, 720);
		// Fully transparent, yet the image still catches raycasts.
		tapObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);
		tapObject.AddComponent<TapInput>().notification = "Tapped";

		GameObject stageObject = Child(canvas, "Stage");
		Size(stageObject, 1280, 720);
		if (illustrated) BuildIllustrations(stageObject, font);
		else BuildPortraits(stageObject, font);

		// Must follow the stage's build: FitStage looks up "Pan/Angle" on the portraits stage.
		FitStage(stageObject, illustrated);
		BuildOptions(canvas, font);
		BuildRotateHint(canvas, font);

		GameObject hint = Child(canvas, "ClickHint");
		hint.AddComponent<CanvasGroup>().alpha = 0;
		ClickHint clickHint = hint.AddComponent<ClickHint>();
		clickHint.center = Child(hint, "Center").AddComponent<Image>();
		clickHint.rings = new Image[] { Child(hint, "Ring1").AddComponent<Image>(), Child(hint, "Ring2").AddComponent<Image>() };

		GameObject faderObject = Child(canvas, "ScreenFader");
		Size(faderObject, 1280, 720);
		ScreenFader fader = faderObject.AddComponent<ScreenFader>();
		fader.fadeImage = faderObject.AddComponent<Image>();
		fader.fadeImage.color = new Color(0, 0, 0, 0);
		// Adds the event system and the main camera, and sends the mood backdrop to the back.
		BuildMenus(canvas, font);
		// Must follow BuildMenus, which creates the Camera.main it reads.
		if (!illustrated) BuildDetective(canvas, font);
		return canvas;
	}

	// the portraits stage: backgrounds, portraits, the dialog, caption and popup boxes, HUD buttons
	static void BuildPortraits(GameObject stageObject, Font font)
	{
		PortraitsArea stage = stageObject.AddComponent<PortraitsArea>();
		GameObject pan = Child(stageObject, "Pan");
		Size(pan, 1280, 720);
		GameObject angle = Child(pan, "Angle");
		Size(angle, 1280, 720);
		stage.panObject = pan;
		stage.angleObject = angle;
		// Background shake moves the Pan object, carrying Angle and both backgrounds.
		stage.handlerBackgroundShake = pan.transform;
		// Backgrounds sit under Angle, which FitStage scales to fill the screen.
		stage.backgrounds.Add(Layer(angle, "Background", true));
		stage.backgrounds.Add(Layer(angle, "BackgroundOverlay", true));
		stage.backgroundScreen = Layer(stageObject, "BackgroundScreen", true);
		// a 3D background (blank placeholder art), shown for the book's backgrounds "village_<variation>"
		GameObject village = Child(angle, "Village");
		// Inactive until a book background calls for it.
		village.SetActive(false);
		MeshCrossFader village3D = village.AddComponent<MeshCrossFader>();
		village3D.imagePrefix = "GAML/Images/";
		GameObject villageMesh = Child(village, "Village");
		villageMesh.AddComponent<MeshFilter>();
		villageMesh.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Custom/SpriteCrossFade")) { name = "village" };
		stage.backgrounds3D.Add(village3D);
		foreach (string slot in new string[] { "LeftPortrait", "MiddlePortrait", "RightPortrait" })
		{
			SpriteCrossFader portrait = Layer(stageObject, slot, false);
			// Portraits are positioned relative to the stage's rectangle.
			portrait.GetComponent<GameObjectHandler>().positionReference = stageObject.GetComponent<RectTransform>();
			stage.portraits.Add(portrait);
		}

		stage.dialog = Box(stageObject, "Dialog", font, true);
		stage.handlerTextShake = stage.dialog.transform;
		// The dialog is the only handler listed to hide.
		stage.handlersToHide.Add(stage.dialog.GetComponent<GameObjectHandler>());
		stage.caption = Box(stageObject, "Caption", font, true);
		stage.popup = Box(stageObject, "Popup", font, false);
		stage.popupTitle = stage.popup.titleLabel;
		stage.popupImage = Child(stage.popup.gameObject, "Image").AddComponent<Image>();
		stage.popupBorder = Child(stage.popup.gameObject, "Border").AddComponent<Image>();
		stage.popupUpdateLabel = Child(stage.popup.gameObject, "Updated").AddComponent<CanvasGroup>();
		Label(stage.popupUpdateLabel.gameObject, "Label", "Updated", font);
		stage.popupUpdateLabel.alpha = 0;

		GameObject buttons = Child(stageObject, "Buttons");
		stage.buttons = buttons.AddComponent<CanvasGroup>();
		Button skip = PopupButton(stageObject, "SkipButton", "Skip", font);
		UnityEventTools.AddVoidPersistentListener(skip.onClick, stage.doSkipToTag);
		// The skip button starts hidden; its handler fades it in.
		skip.gameObject.AddComponent<CanvasGroup>().alpha = 0;
		stage.skipButtonHandler = Handler(skip.gameObject, null);
		stage.handlerScreenShake = Handler(Child(stageObject, "Shake"), null);
	}

	// the illustrated stage: the sky (above) and the background on the pan/zoom object, three portrait slots, the
	// dialog and caption boxes
	static void BuildIllustrations(GameObject stageObject, Font font)
	{
		IllustrationsArea stage = stageObject.AddComponent<IllustrationsArea>();
		GameObject pan = Child(stageObject, "Pan");
		Size(pan, 1280, 720);
		stage.panObject = pan;
		stage.sky = Layer(pan, "Sky", true);
		// The sky sits one stage height (720) above the background on the pan object.
		stage.sky.transform.localPosition = new Vector3(0, 720, 0);
		stage.background = Layer(pan, "Background", true);
		string[] slots = { "LeftPortrait", "MiddlePortrait", "RightPortrait" };
		// images[i] is the RawImage of portrait slot i, left to right.
		stage.images = new RawImage[slots.Length];
		for (int i = 0; i < slots.Length; i++)
		{
			SpriteCrossFader portrait = Layer(stageObject, slots[i], false);
			portrait.GetComponent<GameObjectHandler>().positionReference = stageObject.GetComponent<RectTransform>();
			stage.images[i] = portrait.GetComponent<RawImage>();
		}

		stage.dialog = Box(stageObject, "Dialog", font, true);
		stage.caption = Box(stageObject, "Caption", font, true);
	}

	// the choices: an OptionsArea on a scroll view; its turn-to templates ("Plain", and "Input" for sectioninput) kept inactive
	static void BuildOptions(GameObject canvas, Font font)
	{
		GameObject optionsObject = Child(canvas, "Options");
		Size(optionsObject, 1000, 400);
		ScrollRect scroll = optionsObject.AddComponent<ScrollRect>();
		optionsObject.AddComponent<CanvasGroup>();
		// Positioned absolutely, unlike the portrait layers.
		optionsObject.AddComponent<GameObjectHandler>().useAbsolutePosition = true;
		GameObject content = Child(optionsObject, "Content");
		scroll.content = Size(content, 1000, 400);
		GameObject templates = Child(optionsObject, "Templates");
		// Inactive, so the templates never show; OptionsArea copies them.
		templates.SetActive(false);

		DialogBox plain = Choice(templates, "Plain", font);
		UnityEventTools.AddVoidPersistentListener(plain.button.onClick, plain.doTurnTo);
		DialogBox input = Choice(templates, "Input", font);
		input.inputField = Child(input.gameObject, "Field").AddComponent<InputField>();
		UnityEventTools.AddVoidPersistentListener(input.button.onClick, input.doInputTurnTo);

		GamepadFocus(new DialogBox[] { plain, input }, font);
		// Added after the templates are complete; the command "turnto" drives it.
		OptionsArea options = optionsObject.AddComponent<OptionsArea>();
		options.commandName = "turnto";
		options.turnToTemplatesObject = templates;
	}

	// the gamepad's focus on the choices: each choice registers with the layout's input responder when it shows; the
	// focused one shows its focus mark, and A (Return) presses it
	static void GamepadFocus(DialogBox[] choices, Font font)
	{
		foreach (DialogBox choice in choices)
		{
			GameObject mark = Child(choice.gameObject, "GamepadFocus");
			// The mark sits 430 left of the choice's centre. A choice is 900 wide, so its left
			// edge is at -450, and the 40-wide mark spans -450 to -410, inside the edge.
			Size(mark, 40, 40).localPosition = new Vector3(-430, 0, 0);
			Label(mark, "Mark", "< gamepad focus", font);
			// The label's own rectangle is sized to the mark's 40x40.
			Size(mark.transform.GetChild(0).gameObject, 40, 40);
			// Shown only while its choice has the gamepad's focus.
			mark.SetActive(false);
			choice.gameObject.AddComponent<GamepadControlledButton>().gamepadSprite = mark;
		}
	}

	// the orientation controller: tells the scene's orientation activators when the screen turns
	static void BuildOrientation(GameObject control)
	{
		Child(control, "Orientation").AddComponent<BBOrientationController>();
	}

	// screen fitting: the stage (made for 1280x720) is scaled to fit the screen; the portraits stage's backgrounds
	// are scaled to fill it
	static void FitStage(GameObject stageObject, bool illustrated)
	{
		FitScreenRelative fit = stageObject.AddComponent<FitScreenRelative>();
		fit.normalWidth = 1280;
		fit.normalHeight = 720;
		fit.adjustAtStart = true;
		// The illustrated stage is only fitted; its backgrounds get no fill.
		if (illustrated) return;
		FillScreenRelative fill = stageObject.transform.Find("Pan/Angle").gameObject.AddComponent<FillScreenRelative>();
		fill.normalWidth = 1280;
		fill.normalHeight = 720;
		fill.adjustAtStart = true;
	}

	// a note shown only on a portrait screen (an orientation activator)
	static void BuildRotateHint(GameObject canvas, Font font)
	{
		GameObject hint = Child(canvas, "RotateHint");
		Label(hint, "Label", "Turn the screen sideways for the whole picture.", font);
		BBOrientationActivator activator = hint.AddComponent<BBOrientationActivator>();
		activator.activeInPortrait = true;
		activator.activeInNonTabletPortrait = true;
		activator.activeInLandscape = false;
		// Shown in both portrait kinds, hidden in both landscape kinds.
		activator.activeInWideLandscape = false;
	}

	static DialogBox Choice(GameObject templates, string name, Font font)
	{
		GameObject box = Child(templates, name);
		Size(box, 900, 60);
		box.AddComponent<CanvasGroup>();
		Handler(box, null);
		box.AddComponent<RelativeSizeFitter>();
		DialogBox choice = box.AddComponent<DialogBox>();
		// Every choice template is a turn-to box.
		choice.type = DialogBoxType.TurnToBox;
		choice.button = box.AddComponent<Button>();
		choice.textLabel = Label(box, "Label", "", font);
		Size(choice.textLabel.gameObject, 880, 50);
		return choice;
	}

	// ---- the detective panels ----

	// The detective's screens over the story, as the game's scene holds them: on the main camera, the image effects
	// that MissFisherContent drives; the action menu (Move, Talk, Examine, Deduce, Journal) and its panels, the
	// hidden-object game, the wardrobe, the Miss Fisher overlays (masks, ink, captions, custom objects, particles, the
	// plane, the credits) and the rate prompt. Each panel starts hidden (alpha 0, no clicks) and is faded in and out by
	// its handler. The camera sees one world unit a screen pixel, the canvas's centre at the screen's centre, so
	// positions on the canvas are world positions.
	static void BuildDetective(GameObject canvas, Font font)
	{
		GameObject cameraObject = Camera.main.gameObject;
		// The image effects start disabled; MissFisherContent turns them on.
		cameraObject.AddComponent<UnityStandardAssets.ImageEffects.NoiseAndScratches>().enabled = false;
		cameraObject.AddComponent<UnityStandardAssets.CinematicEffects.LensAberrations>().enabled = false;
		cameraObject.AddComponent<UnityStandardAssets.CinematicEffects.TonemappingColorGrading>().enabled = false;

		ActionPanel action = Panel(canvas, "ActionPanel", 1200, 100).AddComponent<ActionPanel>();
		// Near the bottom: 300 below the centre of a 720-high canvas, whose edge is at -360.
		action.transform.localPosition = new Vector3(0, -300, 0);
		// Five buttons 240 apart, from -480 to 480; the Journal button takes 480.
		action.moveButton = PanelButton(action.gameObject, "MoveButton", "Move", font, new Vector3(-480, 0, 0), action.clickMove);
		action.talkButton = PanelButton(action.gameObject, "TalkButton", "Talk", font, new Vector3(-240, 0, 0), action.clickTalk);
		action.examineButton = PanelButton(action.gameObject, "ExamineButton", "Examine", font, new Vector3(0, 0, 0), action.clickExamine);
		action.deduceButton = PanelButton(action.gameObject, "DeduceButton", "Deduce", font, new Vector3(240, 0, 0), action.clickDeduce);
		// The panels are built before the Journal button, which needs journalPanel's method.
		action.movePanel = BuildMove(canvas, font, action);
		action.talkPanel = BuildTalk(canvas, font, action);
		action.examinePanel = BuildExamine(canvas, font, action);
		action.deducePanel = BuildDeduce(canvas, font, action);
		action.journalPanel = BuildJournal(canvas, font);
		PanelButton(action.gameObject, "JournalButton", "Journal", font, new Vector3(480, 0, 0), action.journalPanel.activateJournalPanel);
		BuildHiddenObjects(canvas, font);
		BuildWardrobe(canvas, font);
		BuildFisher(canvas, font);
	}

	// travel: a map card for each location (new, current or unavailable)
	static MovePanel BuildMove(GameObject canvas, Font font, ActionPanel action)
	{
		GameObject panel = Panel(canvas, "MovePanel", 1280, 400);
		MovePanel move = panel.AddComponent<MovePanel>();
		move.buttons = new PhotoButton[4];
		// Four cards 300 apart, at -450, -150, 150 and 450, each with a badge.
		for (int i = 0; i < move.buttons.Length; i++) move.buttons[i] = Photo(panel, "Location" + (i + 1), font, new Vector3(-450 + 300 * i, 0, 0), true, true);
		move.newLabelColor = new Color(0.95f, 0.75f, 0.2f);
		move.currentLabelColor = new Color(0.3f, 0.6f, 0.9f);
		move.disableLabelColor = new Color(0.5f, 0.5f, 0.5f);
		move.newLocationImage = Sprite.Create(new Texture2D(100, 100) { name = "map_unknown" }, new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
		BackButton(panel, "MoveBackButton", font, move.deactivateMovePanel, action);
		return move;
	}

	// talk: a portrait card for each character
	static TalkPanel BuildTalk(GameObject canvas, Font font, ActionPanel action)
	{
		GameObject panel = Panel(canvas, "TalkPanel", 1280, 400);
		TalkPanel talk = panel.AddComponent<TalkPanel>();
		talk.buttons = new PhotoButton[3];
		// Three cards, at -300, 0 and 300.
		for (int i = 0; i < talk.buttons.Length; i++) talk.buttons[i] = Photo(panel, "Person" + (i + 1), font, new Vector3(-300 + 300 * i, 0, 0), true);
		BackButton(panel, "TalkBackButton", font, talk.deactivateTalkPanel, action);
		return talk;
	}

	// examine: the scene's hotspots (2D colliders named by the book's links) under a full-screen area that takes taps
	// and drags for the magnifier pointer; the pointer's label names the hotspot it rests on
	static ExaminePanel BuildExamine(GameObject canvas, Font font, ActionPanel action)
	{
		GameObject panel = Panel(canvas, "ExaminePanel", 1280, 720);
		ExaminePanel examine = panel.AddComponent<ExaminePanel>();
		GameObject area = Child(panel, "ExamineArea");
		Size(area, 1280, 720);
		// A transparent image, so the area takes taps and drags over the whole screen.
		area.AddComponent<Image>().color = new Color(0, 0, 0, 0);
		GameObject hotspots = Child(area, "Hotspots");
		Size(hotspots, 1280, 720);
		// Hotspot names are the names the book's links use.
		Hotspot(hotspots, "Desk", new Vector3(-350, -120, 0), new Vector2(260, 160));
		Hotspot(hotspots, "Window", new Vector3(380, 150, 0), new Vector2(220, 260));
		examine.colliderObject = hotspots;
		ExaminePointer pointer = Pointer(area, "ExaminePointer", hotspots, false);
		examine.examinePointer = pointer;
		GameObject label = Child(panel, "ExamineLabel");
		label.transform.localPosition = new Vector3(0, 300, 0);
		examine.examineLabel = label.AddComponent<CanvasGroup>();
		examine.examineLabelText = Label(label, "Text", "", font);
		// Entering a hotspot shows its label and highlights the pointer; leaving undoes both.
		UnityEventTools.AddVoidPersistentListener(pointer.triggerEnter2DEvent, examine.showLabelText);
		UnityEventTools.AddVoidPersistentListener(pointer.triggerEnter2DEvent, pointer.highlight);
		UnityEventTools.AddVoidPersistentListener(pointer.triggerExit2DEvent, examine.hideLabelText);
		UnityEventTools.AddVoidPersistentListener(pointer.triggerExit2DEvent, pointer.unhighlight);
		UnityEngine.EventSystems.EventTrigger trigger = area.AddComponent<UnityEngine.EventSystems.EventTrigger>();
		// A click on the area calls activateColliderCallback with true.
		UnityEventTools.AddBoolPersistentListener(Trigger(trigger, UnityEngine.EventSystems.EventTriggerType.PointerClick), examine.activateColliderCallback, true);
		PointerDrags(trigger, pointer);
		BackButton(panel, "ExamineBackButton", font, examine.deactivateExaminePanel, action);
		return examine;
	}

	static void Hotspot(GameObject parent, string name, Vector3 position, Vector2 size)
	{
		GameObject spot = Child(parent, name);
		// The rectangle and the trigger box share the same size.
		Size(spot, size.x, size.y);
		spot.transform.localPosition = position;
		BoxCollider2D box = spot.AddComponent<BoxCollider2D>();
		box.size = size;
		box.isTrigger = true;
	}

	// the magnifier: a trigger box on the area, which the area's taps and drags move about (or, in hidden-object mode,
	// that drags the scene under it); a tap on it is the area's
	static ExaminePointer Pointer(GameObject parent, string name, GameObject panObject, bool hiddenObjectMode)
	{
		GameObject pointerObject = Child(parent, name);
		Size(pointerObject, 60, 60);
		BoxCollider2D box = pointerObject.AddComponent<BoxCollider2D>();
		// The trigger box, 40x40, is smaller than the 60x60 pointer it sits on.
		box.size = new Vector2(40, 40);
		box.isTrigger = true;
		ExaminePointer pointer = pointerObject.AddComponent<ExaminePointer>();
		pointer.hiddenObjectMode = hiddenObjectMode;
		pointer.imageObject = Child(pointerObject, "Magnifier");
		pointer.imageObject.AddComponent<Image>();
		// The object the pointer drags in hidden-object mode.
		pointer.panObject = panObject;
		pointer.highlightColor = new Color(1, 0.85f, 0.3f);
		pointer.highlightAltColor = new Color(1, 1, 0.8f);
		pointer.highlightCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		return pointer;
	}

	static void PointerDrags(UnityEngine.EventSystems.EventTrigger trigger, ExaminePointer pointer)
	{
		UnityEventTools.AddVoidPersistentListener(Trigger(trigger, UnityEngine.EventSystems.EventTriggerType.BeginDrag), pointer.dragEnter);
		UnityEventTools.AddVoidPersistentListener(Trigger(trigger, UnityEngine.EventSystems.EventTriggerType.Drag), pointer.drag);
		UnityEventTools.AddVoidPersistentListener(Trigger(trigger, UnityEngine.EventSystems.EventTriggerType.EndDrag), pointer.dragExit);
	}

	static UnityEngine.EventSystems.EventTrigger.TriggerEvent Trigger(UnityEngine.EventSystems.EventTrigger trigger, UnityEngine.EventSystems.EventTriggerType type)
	{
		UnityEngine.EventSystems.EventTrigger.Entry entry = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = type };
		// The entry is added before its callback is handed back, so listeners wired to that
		// callback fire for the event.
		trigger.triggers.Add(entry);
		return entry.callback;
	}

	// deduce: the location's clues in a list, two slots (A, B) filled by a click on a selected clue or by dragging it
	// there, the button that makes the deduction; a wrong pair gets the reply box
	static DeducePanel BuildDeduce(GameObject canvas, Font font, ActionPanel action)
	{
		GameObject panel = Panel(canvas, "DeducePanel", 1280, 720);
		DeducePanel deduce = panel.AddComponent<DeducePanel>();
		deduce.listTitle = Label(panel, "ListTitle", "", font);
		// The title sits at -110, above the list at -230.
		deduce.listTitle.transform.localPosition = new Vector3(0, -110, 0);
		deduce.listObject = List(panel, "ClueList", new Vector3(0, -230, 0), out deduce.scroll);
		for (int i = 0; i < 5; i++)
		{
			// Five cards 200 apart, from -400 to 400, across the 1000-wide list's content.
			PhotoButton clue = Photo(deduce.scroll.content.gameObject, "Clue" + (i + 1), font, new Vector3(-400 + 200 * i, 0, 0), false);
			UnityEngine.EventSystems.EventTrigger trigger = clue.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
			UnityEventTools.AddVoidPersistentListener(Trigger(trigger, UnityEngine.EventSystems.EventTriggerType.PointerDown), clue.assignTrigger);
			// The pass methods take the event data, through dynamic listeners. The do methods get
			// a fixed "list", telling the panel the drag began in the list.
			UnityEventTools.AddPersistentListener(Trigger(trigger, UnityEngine.EventSystems.EventTriggerType.BeginDrag), deduce.passBeginDrag);
			UnityEngine.EventSystems.EventTrigger.TriggerEvent drag = Trigger(trigger, UnityEngine.EventSystems.EventTriggerType.Drag);
			UnityEventTools.AddPersistentListener(drag, deduce.passDrag);
			// Two listeners on the same Drag entry run in the order added: passDrag, then doDrag.
			UnityEventTools.AddStringPersistentListener(drag, deduce.doDrag, "list");
			UnityEngine.EventSystems.EventTrigger.TriggerEvent end = Trigger(trigger, UnityEngine.EventSystems.EventTriggerType.EndDrag);
			UnityEventTools.AddPersistentListener(end, deduce.passEndDrag);
			UnityEventTools.AddStringPersistentListener(end, deduce.doEndDrag, "list");
			deduce.listButtons.Add(clue);
		}
		deduce.infoObject = Info(panel, "ClueInfo", font, out deduce.infoTitle, out deduce.infoDetail, out deduce.infoImage);
		deduce.infoObject2 = Info(panel, "ClueInfo2", font, out deduce.infoTitle2, out deduce.infoDetail2, out deduce.infoImage2);
		deduce.deduceItemA = Slot(panel, "SlotA", font, new Vector3(200, 120, 0), deduce);
		// Slot A at x 200 and slot B at 450; the deduction button between them is at 325, their
		// midpoint.
		deduce.deduceItemB = Slot(panel, "SlotB", font, new Vector3(450, 120, 0), deduce);
		deduce.deduceButton = PanelButton(panel, "MakeDeductionButton", "Make the deduction", font, new Vector3(325, -20, 0), deduce.clickDeduce);
		deduce.emptyClueSprite = Sprite.Create(new Texture2D(100, 100) { name = "clue_empty" }, new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
		deduce.particleImage = Child(panel, "DraggedClue").AddComponent<Image>();
		// Transparent until a clue is dragged.
		deduce.particleImage.color = Color.clear;
		deduce.particleTrail = Child(panel, "ClueTrail").AddComponent<ParticleSystem>();
		deduce.selectGlow = Child(panel, "SelectGlow").AddComponent<Image>();
		BackButton(panel, "DeduceBackButton", font, deduce.deactivateDeducePanel, action);

		// A child of the canvas, not of the panel, so the reply does not fade with the deduce
		// panel's group.
		GameObject replyObject = Child(canvas, "DeduceReply");
		Size(replyObject, 1000, 200);
		replyObject.AddComponent<CanvasGroup>().alpha = 0;
		Handler(replyObject, null);
		deduce.dialog = replyObject.AddComponent<DialogBox>();
		deduce.dialog.titleLabel = Label(replyObject, "Title", "", font);
		deduce.dialog.textLabel = Label(replyObject, "Text", "", font);
		return deduce;
	}

	static PhotoButton Slot(GameObject panel, string name, Font font, Vector3 position, DeducePanel deduce)
	{
		PhotoButton slot = Photo(panel, name, font, position, false);
		UnityEngine.EventSystems.EventTrigger trigger = slot.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
		UnityEventTools.AddVoidPersistentListener(Trigger(trigger, UnityEngine.EventSystems.EventTriggerType.PointerDown), slot.assignTrigger);
		// Like the list's cards, but passing "slot", so drags from a slot are told apart from
		// drags from the list.
		UnityEventTools.AddStringPersistentListener(Trigger(trigger, UnityEngine.EventSystems.EventTriggerType.BeginDrag), deduce.doBeginDrag, "slot");
		UnityEventTools.AddStringPersistentListener(Trigger(trigger, UnityEngine.EventSystems.EventTriggerType.Drag), deduce.doDrag, "slot");
		UnityEventTools.AddStringPersistentListener(Trigger(trigger, UnityEngine.EventSystems.EventTriggerType.EndDrag), deduce.doEndDrag, "slot");
		return slot;
	}

	// the journal: a tab for each kind of entry (the tab's name less "Tab": Location, Clue, People), the location's entries
	// of that kind in a list, the chosen one's title, details and photo
	static JournalPanel BuildJournal(GameObject canvas, Font font)
	{
		GameObject panel = Panel(canvas, "JournalPanel", 1280, 720);
		JournalPanel journal = panel.AddComponent<JournalPanel>();
		// tabs give the button names and the argument to clickPage; labels are only the captions
		// shown.
		string[] tabs = { "Location", "Clue", "People" };
		string[] labels = { "Locations", "Clues", "People" };
		journal.tabButtons = new Button[tabs.Length];
		for (int i = 0; i < tabs.Length; i++)
		{
			journal.tabButtons[i] = PopupButton(panel, tabs[i] + "Tab", labels[i], font);
			Size(journal.tabButtons[i].gameObject, 200, 60);
			// Tabs 300 apart, at -300, 0 and 300, on the line y = 300.
			journal.tabButtons[i].transform.localPosition = new Vector3(-300 + 300 * i, 300, 0);
			UnityEventTools.AddStringPersistentListener(journal.tabButtons[i].onClick, journal.clickPage, tabs[i]);
		}
		journal.listTitle = Label(panel, "ListTitle", "", font);
		journal.listTitle.transform.localPosition = new Vector3(0, -110, 0);
		journal.listObject = List(panel, "EntryList", new Vector3(0, -230, 0), out journal.scroll);
		for (int i = 0; i < 5; i++) journal.listButtons.Add(Photo(journal.scroll.content.gameObject, "Entry" + (i + 1), font, new Vector3(-400 + 200 * i, 0, 0), false));
		journal.infoObject = Info(panel, "EntryInfo", font, out journal.infoTitle, out journal.infoDetail, out journal.infoImage);
		journal.infoObject2 = Info(panel, "EntryInfo2", font, out journal.infoTitle2, out journal.infoDetail2, out journal.infoImage2);
		journal.selectGlow = Child(panel, "SelectGlow").AddComponent<Image>();
		PanelButton(panel, "ClosePagesButton", "Close", font, new Vector3(500, 300, 0), journal.deactivateJournalPanel);
		return journal;
	}

	// a horizontal list (ScrollRect) of cards
	static GameObject List(GameObject panel, string name, Vector3 position, out ScrollRect scroll)
	{
		GameObject list = Child(panel, name);
		Size(list, 1000, 200);
		list.transform.localPosition = position;
		scroll = list.AddComponent<ScrollRect>();
		// The content starts the same size as the list.
		scroll.content = Size(Child(list, "Content"), 1000, 200);
		return list;
	}

	// an entry's page (title, details, photo), turned by its handler (fade)
	static GameObjectHandler Info(GameObject panel, string name, Font font, out Text title, out Text detail, out Image photo)
	{
		GameObject info = Child(panel, name);
		Size(info, 500, 300);
		// Both info pages sit at the same place, (-300, 120), and start at alpha 0.
		info.transform.localPosition = new Vector3(-300, 120, 0);
		info.AddComponent<CanvasGroup>().alpha = 0;
		GameObjectHandler handler = Handler(info, null);
		title = Label(info, "Title", "", font);
		detail = Label(info, "Details", "", font);
		photo = Child(info, "Photo").AddComponent<Image>();
		return handler;
	}

	// the hidden-object game: the items' pictures and their 2D colliders (same names) on a scene that the pointer drags
	// about, under an area that takes the taps; the list of items to find, the instructions (Start), the give-up
	// question, and the "found" popup
	static void BuildHiddenObjects(GameObject canvas, Font font)
	{
		GameObject panel = Panel(canvas, "HiddenObjectsPanel", 1280, 720);
		HiddenObjectsPanel hidden = panel.AddComponent<HiddenObjectsPanel>();
		GameObject area = Child(panel, "HiddenArea");
		Size(area, 1280, 720);
		area.AddComponent<Image>().color = new Color(0, 0, 0, 0);
		GameObject scene = Child(area, "HiddenScene");
		Size(scene, 1280, 720);
		hidden.hiddenObject = Child(scene, "HiddenItems");
		hidden.colliderObject = Child(scene, "HiddenColliders");
		// items and places are parallel arrays. Each item's picture and its collider share its
		// name and place.
		string[] items = { "Gloves_1", "Gloves_2", "Key_1", "Locket_1" };
		Vector3[] places = { new Vector3(-420, 200, 0), new Vector3(300, -60, 0), new Vector3(120, 220, 0), new Vector3(-200, 100, 0) };
		for (int i = 0; i < items.Length; i++)
		{
			GameObject picture = Child(hidden.hiddenObject, items[i]);
			Size(picture, 80, 80);
			picture.transform.localPosition = places[i];
			picture.AddComponent<Image>();
			Hotspot(hidden.colliderObject, items[i], places[i], new Vector2(80, 80));
		}
		// In hidden-object mode the pointer drags the whole scene, so pictures and colliders move
		// together.
		hidden.examinePointer = Pointer(area, "HiddenPointer", scene, true);
		UnityEngine.EventSystems.EventTrigger trigger = area.AddComponent<UnityEngine.EventSystems.EventTrigger>();
		UnityEventTools.AddBoolPersistentListener(Trigger(trigger, UnityEngine.EventSystems.EventTriggerType.PointerClick), hidden.activateColliderCallback, true);
		PointerDrags(trigger, hidden.examinePointer);

		hidden.titleLabel = Label(panel, "HiddenTitle", "", font);
		hidden.titleLabel.transform.localPosition = new Vector3(0, 320, 0);
		GameObject list = Child(panel, "ItemsToFind");
		list.transform.localPosition = new Vector3(560, 0, 0);
		// Three list slots, 150 apart, from y 150 down to -150.
		hidden.itemImages = new Image[3];
		hidden.itemLabels = new Text[3];
		for (int i = 0; i < 3; i++)
		{
			hidden.itemImages[i] = Child(list, "Item" + (i + 1)).AddComponent<Image>();
			hidden.itemImages[i].transform.localPosition = new Vector3(0, 150 - 150 * i, 0);
			hidden.itemLabels[i] = Label(hidden.itemImages[i].gameObject, "Label", "", font);
		}
		hidden.normalColor = Color.white;
		hidden.completedColor = new Color(0.4f, 0.9f, 0.4f);
		hidden.hint = Child(list, "Hint").AddComponent<ParticleSystem>();

		GameObject info = Child(panel, "HiddenInfo");
		hidden.infoCanvasGroup = info.AddComponent<CanvasGroup>();
		hidden.infoCanvasGroup.alpha = 0;
		Label(info, "Instructions", "Find the hidden objects: tap each one you spot.", font);
		// The two buttons sit at -150 and 150.
		PanelButton(info, "StartSearchButton", "Start searching", font, new Vector3(-150, -100, 0), hidden.hideInfo);
		PanelButton(info, "GiveUpButton", "Give up", font, new Vector3(150, -100, 0), hidden.showSkip);
		hidden.infoButton = PanelButton(panel, "HiddenInfoButton", "Instructions", font, new Vector3(-520, 320, 0), hidden.showInfo);
		GameObject skip = Child(panel, "HiddenSkip");
		hidden.skipCanvasGroup = skip.AddComponent<CanvasGroup>();
		hidden.skipCanvasGroup.alpha = 0;
		Label(skip, "Question", "Stop searching?", font);
		// Stop searching closes the panel first, then hides the question.
		UnityEventTools.AddVoidPersistentListener(PanelButton(skip, "StopSearchingButton", "Stop searching", font, new Vector3(-150, -100, 0), hidden.deactivateHiddenObjectsPanel).onClick, hidden.hideSkip);
		PanelButton(skip, "KeepLookingButton", "Keep looking", font, new Vector3(150, -100, 0), hidden.hideSkip);

		GameObject popup = Child(panel, "FoundPopup");
		hidden.popupCanvasGroup = popup.AddComponent<CanvasGroup>();
		hidden.popupImage = Child(popup, "Found").AddComponent<Image>();
		hidden.popupTextFound = Label(popup, "FoundText", "Found!", font);
		hidden.popupTextLeft = Label(popup, "LeftText", "", font);
		hidden.popupTextCompleted = Label(popup, "CompletedText", "All found!", font);
		hidden.popupTrail = Child(popup, "Trail").AddComponent<ParticleSystem>();
	}

	// the wardrobe: a card for each outfit (its lock showing the pieces collected or the store price, a "Wearing" mark), the
	// chosen outfit's page with Wear; the store's buttons for outfits that are bought (not shown: only their price is)
	static void BuildWardrobe(GameObject canvas, Font font)
	{
		GameObject panel = Panel(canvas, "WardrobePanel", 1280, 720);
		WardrobePanel wardrobe = panel.AddComponent<WardrobePanel>();
		GameObject list = Child(panel, "OutfitList");
		Size(list, 1200, 400);
		wardrobe.listObject = list.AddComponent<CanvasGroup>();
		list.AddComponent<ScrollRect>().content = Size(Child(list, "Content"), 1200, 400);
		wardrobe.buttons = new PhotoButton[4];
		wardrobe.locks = new GameObject[4];
		wardrobe.wearing = new GameObject[4];
		for (int i = 0; i < 4; i++)
		{
			// GetChild(0) is the Content made on the line above; the cards go there.
			wardrobe.buttons[i] = Photo(list.transform.GetChild(0).gameObject, "Outfit" + (i + 1), font, new Vector3(-450 + 300 * i, 0, 0), true);
			wardrobe.locks[i] = Child(wardrobe.buttons[i].gameObject, "Lock");
			Label(wardrobe.locks[i], "Text", "", font);
			wardrobe.wearing[i] = Child(wardrobe.buttons[i].gameObject, "Wearing");
			Label(wardrobe.wearing[i], "Text", "Wearing", font);
		}
		GameObject detail = Child(panel, "OutfitDetail");
		Size(detail, 1200, 600);
		wardrobe.detailObject = detail.AddComponent<CanvasGroup>();
		wardrobe.detailImage = Child(detail, "Image").AddComponent<Image>();
		wardrobe.detailTitle = Label(detail, "Title", "", font);
		wardrobe.detailLock = Child(detail, "Lock");
		Label(wardrobe.detailLock, "Text", "", font);
		wardrobe.detailDescription = Label(detail, "Description", "", font);
		wardrobe.detailWear = PanelButton(detail, "WearButton", "Wear this", font, new Vector3(0, -250, 0), wardrobe.clickWear);
		PanelButton(panel, "WardrobeBackButton", "Back", font, new Vector3(500, 300, 0), wardrobe.clickExit);
		wardrobe.disableColor = new Color(0.4f, 0.4f, 0.4f);
		GameObject store = Child(panel, "Store");
		// The store starts at alpha 0; only its price label shows.
		store.AddComponent<CanvasGroup>().alpha = 0;
		UnityEngine.Purchasing.IAPButton gown = Child(store, "GownPurchase").AddComponent<UnityEngine.Purchasing.IAPButton>();
		gown.productId = "gown";
		gown.priceText = Label(gown.gameObject, "Price", "$0.99", font);
		wardrobe.iaps = new UnityEngine.Purchasing.IAPButton[] { gown };
	}

	// Miss Fisher's overlays over the story: the masked overlay and its camera, ink-blot masks, ink splats, the overlay
	// caption, custom objects, particles, the plane (shown by the chunk "plane"), the credits (tap for Skip), and the rate prompt (RateBox), whose
	// dismissal goes back to MissFisherContent
	static void BuildFisher(GameObject canvas, Font font)
	{
		GameObject effects = Child(canvas, "Effects");
		Size(effects, 1280, 720);
		MissFisherContent fisher = effects.AddComponent<MissFisherContent>();
		GameObject maskCamera = Child(effects, "MaskCamera");
		fisher.maskCamera = maskCamera.AddComponent<Camera>();
		// The mask camera stays inactive until MissFisherContent uses it.
		maskCamera.SetActive(false);
		fisher.maskedOverlay = Overlay(effects, "MaskedOverlay", false);
		// The masks start active; the masked overlay and the ink splats start inactive.
		fisher.masks = new SpriteHandler[] { Overlay(effects, "Mask1", true), Overlay(effects, "Mask2", true) };
		fisher.overlayImages = new SpriteHandler[] { Overlay(effects, "InkSplat1", false), Overlay(effects, "InkSplat2", false) };
		fisher.overlayText = Label(effects, "OverlayCaption", "", font);
		fisher.overlayTextOutline = fisher.overlayText.gameObject.AddComponent<Outline>();
		// The caption starts inactive, with its outline already attached.
		fisher.overlayText.gameObject.SetActive(false);
		fisher.referenceRectTransform = effects.GetComponent<RectTransform>();
		GameObject newspaper = Child(effects, "Newspaper");
		newspaper.AddComponent<CanvasGroup>().alpha = 0;
		Label(newspaper, "Headline", "THE MELBOURNE HERALD: PEER FOUND DEAD IN HIS STUDY", font);
		// Inactive and at alpha 0, so it takes two steps to show.
		newspaper.SetActive(false);
		fisher.customObjects = new CanvasGroup[] { newspaper.GetComponent<CanvasGroup>() };
		fisher.particleSystems = new ParticleSystem[] { Particles(effects, "Rain"), Particles(effects, "Snow") };
		fisher.plane = Layer(effects, "Plane", false);
		GameObjectHandler planeHandler = fisher.plane.GetComponent<GameObjectHandler>();
		// The plane answers the chunk "plane" and is placed absolutely.
		planeHandler.useAbsolutePosition = true;
		planeHandler.commandName = "plane";
		fisher.inkCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		fisher.inkCurve2 = Curve(0, 0, 0.5f, 0.75f, 1, 1);

		GameObject credits = Child(effects, "Credits");
		Size(credits, 1280, 720);
		credits.AddComponent<CanvasGroup>();
		// 90% black over the story.
		credits.AddComponent<Image>().color = new Color(0, 0, 0, 0.9f);
		credits.AddComponent<TapInput>().notification = "CreditsTap";
		fisher.creditsObject = credits;
		fisher.creditsScroll = credits.AddComponent<ScrollRect>();
		fisher.creditsContent = Child(credits, "CreditsContent");
		fisher.creditsScroll.content = Size(fisher.creditsContent, 1000, 2000);
		fisher.skipButton = PanelButton(credits, "SkipCreditsButton", "Skip the credits", font, new Vector3(500, -300, 0), fisher.skipCredits);
		fisher.skipButton.gameObject.AddComponent<CanvasGroup>();
		// The skip button starts inactive.
		fisher.skipButton.gameObject.SetActive(false);

		PaperPlaneTools.RateBox rateBox = Child(canvas, "RateBox").AddComponent<PaperPlaneTools.RateBox>();
		rateBox.prompt = Child(rateBox.gameObject, "RatePrompt");
		rateBox.titleText = Label(rateBox.prompt, "Title", "", font);
		rateBox.messageText = Label(rateBox.prompt, "Message", "", font);
		// true is needed here: the whole canvas is inactive while Build runs, and a plain lookup
		// would skip inactive children.
		rateBox.rateText = PanelButton(rateBox.prompt, "RateButton", "", font, new Vector3(-250, -100, 0), rateBox.Rate).GetComponentInChildren<Text>(true);
		rateBox.postponeText = PanelButton(rateBox.prompt, "LaterButton", "", font, new Vector3(0, -100, 0), rateBox.Postpone).GetComponentInChildren<Text>(true);
		rateBox.rejectText = PanelButton(rateBox.prompt, "NeverButton", "", font, new Vector3(250, -100, 0), rateBox.Reject).GetComponentInChildren<Text>(true);
		rateBox.rateUrl = "https://example.com/program/rate";
		// Closing the rate prompt in any way is passed on to MissFisherContent.
		UnityEventTools.AddVoidPersistentListener(rateBox.onDismiss, fisher.rateDismissed);
		// Hidden only after its buttons are wired.
		rateBox.prompt.SetActive(false);
	}

	static SpriteHandler Overlay(GameObject parent, string name, bool active)
	{
		GameObject overlay = Child(parent, name);
		Size(overlay, 600, 600);
		overlay.AddComponent<RawImage>();
		SpriteHandler handler = overlay.AddComponent<SpriteHandler>();
		// Activated or not only after its components are added.
		overlay.SetActive(active);
		return handler;
	}

	static ParticleSystem Particles(GameObject parent, string name)
	{
		GameObject particles = Child(parent, name);
		// Inactive before the particle system is added, so the system starts stopped.
		particles.SetActive(false);
		return particles.AddComponent<ParticleSystem>();
	}

	// a hidden panel: its CanvasGroup at alpha 0 (no clicks), faded in and out by its handler
	static GameObject Panel(GameObject parent, string name, float width, float height)
	{
		GameObject panel = Child(parent, name);
		Size(panel, width, height);
		CanvasGroup group = panel.AddComponent<CanvasGroup>();
		group.alpha = 0;
		// Neither interactable nor a raycast target while hidden, so it lets clicks through to
		// what lies under it.
		group.interactable = group.blocksRaycasts = false;
		Handler(panel, null);
		return panel;
	}

	static Button PanelButton(GameObject parent, string name, string label, Font font, Vector3 position, UnityAction click)
	{
		Button button = PopupButton(parent, name, label, font);
		// All panel buttons are 220x60.
		Size(button.gameObject, 220, 60);
		button.transform.localPosition = position;
		UnityEventTools.AddVoidPersistentListener(button.onClick, click);
		return button;
	}

	// a panel's Back: closes it and brings the action menu back
	static void BackButton(GameObject panel, string name, Font font, UnityAction close, ActionPanel action)
	{
		Button back = PanelButton(panel, name, "Back", font, new Vector3(500, 300, 0), close);
		// Back closes its own panel first, then brings the action menu back.
		UnityEventTools.AddVoidPersistentListener(back.onClick, action.activateActionPanel);
	}

	// a photo card (PhotoButton): its picture, a caption (the card's text when labelled, else left empty), a badge
	// (sub-label) when asked; a click runs its callback
	static PhotoButton Photo(GameObject parent, string name, Font font, Vector3 position, bool labelled, bool badge = false)
	{
		GameObject card = Child(parent, name);
		Size(card, 180, 180);
		card.transform.localPosition = position;
		PhotoButton photo = card.AddComponent<PhotoButton>();
		photo.image = card.AddComponent<Image>();
		photo.button = card.AddComponent<Button>();
		UnityEventTools.AddVoidPersistentListener(photo.button.onClick, photo.doCallback);
		Text caption = Label(card, "Caption", "", font);
		// A caption is always made; only labelled cards are handed it to fill.
		if (labelled) photo.text = caption;
		if (badge)
		{
			photo.subLabelImage = Child(card, "Badge").AddComponent<Image>();
			photo.subLabelText = Label(photo.subLabelImage.gameObject, "Text", "", font);
		}
		return photo;
	}

	// a story box: its text typed out by the teletype (rich text effects: pulse, shake, wave), and a title
	static DialogBox Box(GameObject stage, string name, Font font, bool typed)
	{
		GameObject boxObject = Child(stage, name);
		Size(boxObject, 1000, 200);
		boxObject.AddComponent<CanvasGroup>();
		Handler(boxObject, null);
		DialogBox box = boxObject.AddComponent<DialogBox>();
		box.titleLabel = Label(boxObject, "Title", "", font);
		GameObject textObject = Child(boxObject, "Text");
		Size(textObject, 1000, 150);
		RichTextComponent text = textObject.AddComponent<RichTextComponent>();
		text.font = font;
		// Story text is 24 points, the same as every label.
		text.fontSize = 24;
		box.textLabel = text;
		textObject.AddComponent<RichTextModifierPulse>();
		textObject.AddComponent<RichTextModifierShake>();
		textObject.AddComponent<RichTextModifierWave>();
		if (typed)
		{
			RichTextModifierTeletype teletype = textObject.AddComponent<RichTextModifierTeletype>();
			// m_AnimateAlpha is a private field, set by reflection. If the field is absent,
			// GetField returns null and the call throws.
			typeof(RichTextModifierTeletype).GetField("m_AnimateAlpha", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(teletype, true);
			UnityEventTools.AddVoidPersistentListener(box.startTeletype, teletype.StartTyping);
			UnityEventTools.AddVoidPersistentListener(box.skipTeletype, teletype.FastForward);
			UnityEventTools.AddPersistentListener(box.changeTeletypeSpeed, teletype.SetTimeScale);
			// The teletype's finish and callback events are private fields too, read the same way.
			UnityEventTools.AddVoidPersistentListener((UnityEvent)Field(teletype, "m_OnFinish"), box.finishCalled);
			UnityEventTools.AddPersistentListener((UnityEvent<string>)Field(teletype, "m_OnCallback"), box.doCallback);
		}
		return box;
	}

	// an image layer: a RawImage with the crossfade material, faded by its handler, shown by a SpriteCrossFader
	static SpriteCrossFader Layer(GameObject parent, string name, bool background)
	{
		GameObject layer = Child(parent, name);
		// Backgrounds fill 1280x720; portraits are 400x600.
		Size(layer, background ? 1280 : 400, background ? 720 : 600);
		RawImage image = layer.AddComponent<RawImage>();
		image.material = new Material(Shader.Find("Custom/SpriteCrossFade"));
		// A background starts fully transparent. A portrait keeps its aspect ratio instead.
		if (background) image.color = new Color(1, 1, 1, 0);
		else layer.AddComponent<AspectRatioFitter>();
		// Each layer gets its own Canvas.
		layer.AddComponent<Canvas>();
		layer.AddComponent<CanvasGroup>();
		// a background is faded by its image's colour (the stage never runs its handler): it has no fade animators
		GameObjectHandler handler = background ? layer.AddComponent<GameObjectHandler>() : Handler(layer, null);
		// This overrides the true that Handler sets, so portraits end up positioned relative to
		// the stage.
		handler.useAbsolutePosition = background;
		return layer.AddComponent<SpriteCrossFader>();
	}

	// a GameObjectHandler (answering the chunk commandName when given) that fades its object in and out
	static GameObjectHandler Handler(GameObject target, string commandName)
	{
		GameObjectHandler handler = target.AddComponent<GameObjectHandler>();
		handler.commandName = commandName;
		// Each handler answers with the value "Default".
		handler.commandValue = "Default";
		handler.useAbsolutePosition = true;
		// Alpha is not forced to 1 at start, so the alpha the builder set (often 0) holds until a
		// fade.
		handler.setAlphaToOneAtStart = false;
		// Two animators, each fading from the current alpha in 0.3 s: one to 1 when the group is
		// called on, one to 0 when it is called off.
		foreach (bool on in new bool[] { true, false })
		{
			FadeObjectAnimator fade = target.AddComponent<FadeObjectAnimator>();
			fade.animateWhen = on ? AnimateWhenType.AlwaysWhenGroupIsCalledON : AnimateWhenType.AlwaysWhenGroupIsCalledOFF;
			fade.fadeType = FadeType.FromCurrentToTarget;
			fade.fadeAlphaTarget = on ? 1 : 0;
			fade.time = 0.3f;
		}
		return handler;
	}

	static object Field(object target, string name)
	{
		// Throws if the type has no such private instance field.
		return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
	}

	static RectTransform Size(GameObject target, float width, float height)
	{
		// The target must have a RectTransform, as every object made by Child has; for others
		// GetComponent gives null.
		RectTransform rect = target.GetComponent<RectTransform>();
		rect.sizeDelta = new Vector2(width, height);
		return rect;
	}

	// The title screen and the hub's popups, each shown and hidden by the chunk of its name (GameObjectHandler):
	// the book's button, the episode panel, the device-id info, the message popup and the checks on start.
	static void BuildHub(GameObject control, Font font, string book)
	{
		// the screens come before the hub, so that they have started when it first shows them
		GameObject hubObject = Child(control, "HubScreens");
		HubControl hub = Child(control, "Hub").AddComponent<HubControl>();
		hub.curve = AnimationCurve.Linear(0, 0, 1, 1);
		// Needs BBGameController added to the prefab before BuildHub runs.
		BBGameController game = control.GetComponentInChildren<BBGameController>(true);

		GameObject title = Popup(hubObject, "TitleMenu", "Program", font);
		hub.titleCanvasGroup = title.GetComponent<CanvasGroup>();
		hub.buttonParent = Child(title, "Buttons");
		// The button passes the book id, not its caption, to clickGame.
		UnityEventTools.AddStringPersistentListener(PopupButton(hub.buttonParent, "PlayButton", "Read the " + book + " book", font).onClick, hub.clickGame, book);

		GameObject episodes = Child(hubObject, "EpisodeSelect");
		hub.episodeCanvasGroup = episodes.AddComponent<CanvasGroup>();
		hub.episodeCanvasGroup.alpha = 0;

		GameObject info = Child(hubObject, "Info");
		hub.guidText = Label(info, "DeviceID", "", font);
		// Hidden until the Device ID button shows it.
		info.SetActive(false);

		// No message argument, so Popup adds no label; the label on the next line is filled in by
		// the hub.
		GameObject popup = Popup(hubObject, "GenericPopup", null, font);
		hub.popupText = Label(popup, "Message", "", font);
		Button okay = PopupButton(popup, "OkayButton", "", font);
		UnityEventTools.AddVoidPersistentListener(okay.onClick, hub.hideGenericPopup);
		hub.popupButton = okay.GetComponentInChildren<Text>(true);

		UnityEventTools.AddVoidPersistentListener(PopupButton(Popup(hubObject, "NewBookCheck", "Checking for a new edition of the story...", font), "CancelButton", "Cancel", font).onClick, hub.clickCancelBook);
		UnityEventTools.AddVoidPersistentListener(PopupButton(Popup(hubObject, "CloudSaveCheck", "Checking your cloud save...", font), "HideButton", "Continue in the background", font).onClick, hub.clickHideCloudSave);
		GameObject dyslexic = Popup(hubObject, "DyslexicPopup", "Would you like the font for dyslexic readers?", font);
		// 1 asks for the dyslexic font and 0 for the regular one; either choice also hides the
		// popup.
		foreach (int setting in new int[] { 1, 0 })
		{
			Button choice = PopupButton(dyslexic, setting == 1 ? "DyslexicButton" : "RegularButton", setting == 1 ? "Dyslexic font" : "Regular font", font);
			UnityEventTools.AddIntPersistentListener(choice.onClick, hub.clickDyslexic, setting);
			UnityEventTools.AddStringPersistentListener(choice.onClick, hub.hidePopup, "DyslexicPopup");
		}
		GameObject newer = Popup(hubObject, "NewerSaveWarning", "A newer save was found in the cloud.", font);
		UnityEventTools.AddVoidPersistentListener(PopupButton(newer, "CloudSaveButton", "Use the cloud save", font).onClick, game.useCloudSave);
		UnityEventTools.AddVoidPersistentListener(PopupButton(newer, "LocalSaveButton", "Keep this device's save", font).onClick, game.useLocalSave);
		Button retry = PopupButton(Popup(hubObject, "NoBookWarning", "The story could not be loaded. Check your connection and try again.", font), "TryAgainButton", "Try again", font);
		// Hide the warning first, then reload the book.
		UnityEventTools.AddStringPersistentListener(retry.onClick, hub.hidePopup, "NoBookWarning");
		UnityEventTools.AddVoidPersistentListener(retry.onClick, control.GetComponentInChildren<BBMasterLayout>(true).reloadBook);
	}

	// The episode select (HubControl's episode panel, opened by the title's Episodes button): the second episode's
	// cover, its lock and its store button (IAPButton, with CheckPurchase keeping lock and tint as bought or not)
	static void BuildEpisodes(GameObject control, Font font)
	{
		// Needs BuildHub to have run: this takes HubControl's buttonParent and episode panel.
		HubControl hub = control.GetComponentInChildren<HubControl>(true);
		UnityEventTools.AddVoidPersistentListener(PopupButton(hub.buttonParent, "EpisodesButton", "Episodes", font).onClick, hub.showEpisodeSelect);
		GameObject episodes = hub.episodeCanvasGroup.gameObject;
		GameObject episode = Child(episodes, "Episode2");
		Label(episode, "Name", "Episode 2: The Bell Tower Affair", font);
		Image cover = Child(episode, "Cover").AddComponent<Image>();
		GameObject lockObject = Child(episode, "Lock");
		Label(lockObject, "Text", "Locked", font);
		Button buy = PopupButton(episode, "BuyEpisode2", "Buy episode 2", font);
		UnityEngine.Purchasing.IAPButton iap = buy.gameObject.AddComponent<UnityEngine.Purchasing.IAPButton>();
		iap.productId = "episode2";
		CheckPurchase check = buy.gameObject.AddComponent<CheckPurchase>();
		check.targetImage = cover;
		check.tintColor = new Color(0.4f, 0.4f, 0.4f);
		check.targetLock = lockObject;
		check.iapButton = iap;
		// A click starts the purchase; the IAP button reports success or failure back to
		// CheckPurchase.
		UnityEventTools.AddVoidPersistentListener(buy.onClick, check.startPurchasing);
		UnityEventTools.AddPersistentListener(iap.onPurchaseComplete, check.onPurchaseSuccessful);
		UnityEventTools.AddPersistentListener(iap.onPurchaseFailed, check.onPurchaseFailed);
		UnityEventTools.AddVoidPersistentListener(PopupButton(episodes, "EpisodesBackButton", "Back to the title", font).onClick, hub.hideEpisodeSelect);
	}

	static GameObject Popup(GameObject parent, string name, string message, Font font)
	{
		GameObject popup = Child(parent, name);
		popup.AddComponent<CanvasGroup>().alpha = 0;
		// The handler's command is the popup's own name, so the chunk of that name shows or hides
		// it.
		Handler(popup, name);
		// A null message adds no label.
		if (message != null) Label(popup, "Message", message, font);
		return popup;
	}

	static Button PopupButton(GameObject parent, string name, string label, Font font)
	{
		Button button = Child(parent, name).AddComponent<Button>();
		// Program's click matches this child label's text, as well as the button's name.
		Label(button.gameObject, "Label", label, font);
		return button;
	}

	// a curve through the points (time, value, time, value, ...)
	static AnimationCurve Curve(params float[] points)
	{
		// Points come in time, value pairs; an odd last number is dropped. For example, Curve(0,
		// 0, 0.5f, 0.25f, 1, 1) gives three keys.
		Keyframe[] keys = new Keyframe[points.Length / 2];
		for (int i = 0; i < keys.Length; i++) keys[i] = new Keyframe(points[2 * i], points[2 * i + 1]);
		return new AnimationCurve(keys);
	}

	// a child object; laid out by a RectTransform, as Unity's UI objects are
	static GameObject Child(GameObject parent, string name)
	{
		// Created with a RectTransform, so Size works on it.
		GameObject child = new GameObject(name, typeof(RectTransform));
		child.transform.SetParent(parent.transform);
		return child;
	}

	static BBSoundFader Fader(BBSoundFX sound, string name)
	{
		GameObject player = Child(sound.gameObject, name);
		BBSoundFader fader = player.AddComponent<BBSoundFader>();
		fader.source = player.AddComponent<AudioSource>();
		return fader;
	}

	static Text Label(GameObject parent, string name, string text, Font font)
	{
		Text label = Child(parent, name).AddComponent<Text>();
		label.font = font;
		label.fontSize = 24;
		label.text = text;
		return label;
	}

	// ---- The loading scene; the game's config, mood, progress bar and forced settings; the menus and the look ----

	// The game's first scene: a loading screen whose LoadScene loads the main scene by name ("mainScene", what Build
	// builds: the host registers it in EngineHost.scenes) and fades the screen out when the hub asks for it.
	public static GameObject BuildLoading()
	{
		Font font = new Font("regular");
		GameObject screen = new GameObject("LoadScreen", typeof(RectTransform));
		// Inactive while LoadScene gets its level name, so its Awake sees "mainScene".
		screen.SetActive(false);
		Size(screen, 1280, 720);
		screen.AddComponent<Canvas>();
		screen.AddComponent<CanvasGroup>();
		Label(screen, "Title", "Program", font);
		Label(screen, "Message", "Loading...", font);
		screen.AddComponent<LoadScene>().levelName = "mainScene";
		screen.SetActive(true);
		return screen;
	}

	// In the scene-control prefab: the game config (the moods' colours: "mood <preset> <colour>", the emphasis the
	// credits use), the mood (MoodController), the back button forced on (ForceConfig: the keys' back and menu, Backspace
	// and Escape, work in every section, whatever the book says), the progress bar shown while the book is fetched
	// (LoadingPanel, bootstrapped with the pre-cloud objects) and the title's Device ID button with its info's caption
	// and close button.
	static void BuildSettings(GameObject control, Font font)
	{
		control.GetComponent<BBConfigManager>().initialConfig = new string[] {
			"[steamworksIsAvailable] YES",
			"[substitute emph] <b>__VALUE__</b>",
			"[mood change time] 1",
			"[mood foreground] 1A1A1A", "[mood alt foreground] FFFFFF", "[mood alt background] 1A1A1A",
			"[mood gradient A] 808080", "[mood gradient B] 808080", "[mood gradient C] FFFFFF", "[mood gradient D] FFFFFF",
			"[mood dusk foreground] 2B1D0E", "[mood dusk gradient A] 3B2C4A", "[mood dusk gradient B] 5A3B52", "[mood dusk gradient C] D9825B", "[mood dusk gradient D] F2B872",
			"[mood night foreground] E6E6F0", "[mood night alt foreground] 0B1026", "[mood night alt background] E6E6F0", "[mood night font size] 26",
			"[mood night gradient A] 05070F", "[mood night gradient B] 0B1026", "[mood night gradient C] 1B2550", "[mood night gradient D] 2A3570",
			"[mood lamplight gradient A] 2A1A08", "[mood lamplight gradient B] 3A2410", "[mood lamplight gradient C] F2C14E", "[mood lamplight gradient D] FFE08A"
		};
		Child(control, "Mood").AddComponent<MoodController>();
		ForceConfig force = Child(control, "ForceConfig").AddComponent<ForceConfig>();
		// The back button is forced on, whatever the book says.
		force.config = "show back button";
		force.value = "YES";

		GameObject bar = Child(control, "LoadingBar");
		bar.AddComponent<CanvasGroup>().alpha = 0;
		GameObject progress = Child(bar, "Loading");
		progress.AddComponent<Slider>();
		progress.AddComponent<LoadingPanel>().panelHandler = Handler(bar, null);
		BBBootstrapper bootstrapper = control.GetComponent<BBBootstrapper>();
		GameObject[] preCloudObjects = bootstrapper.preCloudObjects;
		// Array.Resize puts a new, longer array in the local variable. The bootstrapper keeps the
		// old one until the reassignment below.
		Array.Resize(ref preCloudObjects, preCloudObjects.Length + 1);
		preCloudObjects[preCloudObjects.Length - 1] = progress;
		bootstrapper.preCloudObjects = preCloudObjects;

		HubControl hub = control.GetComponentInChildren<HubControl>(true);
		Button deviceID = PopupButton(hub.buttonParent, "DeviceIDButton", "Device ID", font);
		UnityEventTools.AddVoidPersistentListener(deviceID.onClick, hub.showInfo);
		// The Info object made in BuildHub, found through the device-id label's parent.
		GameObject info = hub.guidText.transform.parent.gameObject;
		// First sibling, so the caption comes before the ID.
		Label(info, "Caption", "This device's ID:", font).transform.SetAsFirstSibling();
		UnityEventTools.AddVoidPersistentListener(PopupButton(info, "CloseInfoButton", "Close", font).onClick, hub.hideInfo);
	}

	// Over the story: the icon buttons (HudMenu opens the book's menu: MenuArea with the menu section 1100; HudSettings
	// the game's menu: MenuPanel with save info, settings, credits, reset, the section number and a jump to a section),
	// the backdrop painted in the mood's colours (BackdropControl; a gradient quad behind the camera, BBGradientQuad),
	// the touch effect (BBScreenTouchEffect: click sound and particles where the screen is touched), the particle
	// effects (BBParticleController) and the event system.
	static void BuildMenus(GameObject canvas, Font font)
	{
		// Program's focus and text-field handling go through EventSystem.current, set by this
		// object.
		new GameObject("EventSystem").AddComponent<EventSystem>();
		BBSoundFX sound = BBSoundFX.instance;
		// 4410 samples of mono at 44100 Hz is a 0.1 s clip.
		sound.clickPlayer.clip = AudioClip.Create("click", 4410, 1, 44100, false);

		GameObject backdrop = Child(canvas, "MoodBackdrop");
		// First sibling, behind the tap catcher and everything else on the canvas.
		backdrop.transform.SetAsFirstSibling();
		Size(backdrop, 1280, 720);
		backdrop.AddComponent<Image>();
		backdrop.AddComponent<BackdropControl>();

		GameObject cameraObject = new GameObject("Main Camera");
		cameraObject.tag = "MainCamera";
		cameraObject.transform.position = new Vector3(0, 0, -10);
		Camera camera = cameraObject.AddComponent<Camera>();
		camera.orthographic = true;
		// Half of 720, so a 720-high screen shows one world unit per pixel, as the detective
		// panels expect.
		camera.orthographicSize = 360;
		GameObject quad = new GameObject("BackdropQuad");
		quad.transform.SetParent(cameraObject.transform);
		quad.transform.localPosition = new Vector3(0, 0, 20);
		// 1280x720 units, which fill the camera's view.
		quad.transform.localScale = new Vector3(1280, 720, 1);
		quad.AddComponent<MeshFilter>();
		quad.AddComponent<MeshRenderer>();
		BBGradientQuad gradient = quad.AddComponent<BBGradientQuad>();
		gradient.colorA = gradient.colorB = new Color(0.1f, 0.1f, 0.2f);
		gradient.colorC = gradient.colorD = new Color(0.5f, 0.4f, 0.6f);
		GameObject touchParticles = new GameObject("TouchParticles");
		touchParticles.transform.SetParent(cameraObject.transform);
		// Inactive until a touch plays it.
		touchParticles.SetActive(false);
		BBScreenTouchEffect touch = cameraObject.AddComponent<BBScreenTouchEffect>();
		touch.system = touchParticles.AddComponent<ParticleSystem>();
		touch.camera = camera;

		BBParticleController effects = new GameObject("Effects").AddComponent<BBParticleController>();
		effects.particleSystems = new GameObject[] { Effect(effects.gameObject, "SparkleBurst"), Effect(effects.gameObject, "SmokePuff") };
		// The first effect, SparkleBurst, is the default.
		effects.defaultEffect = effects.particleSystems[0];

		GameObject hud = Child(canvas, "Hud");
		AudioSource buttonSound = Child(hud, "ButtonSound").AddComponent<AudioSource>();
		buttonSound.clip = AudioClip.Create("button", 4410, 1, 44100, false);
		buttonSound.playOnAwake = false;
		buttonSound.volume = 0.8f;
		buttonSound.gameObject.AddComponent<BBSoundEffect>();
		Button hudMenu = IconButton(hud, "HudMenu", font);
		Button hudSettings = IconButton(hud, "HudSettings", font);
		// BBMasterLayout.instance must already exist; Build creates the stage only after the
		// controllers are woken.
		UnityEventTools.AddVoidPersistentListener(IconButton(hud, "HudHistory", font).onClick, BBMasterLayout.instance.historyBack);

		MenuArea area = BuildMenuArea(canvas, font);
		// The book's menu opens at section 1100.
		UnityEventTools.AddIntPersistentListener(hudMenu.onClick, area.activatePanel, 1100);
		UnityEventTools.AddVoidPersistentListener(hudMenu.onClick, buttonSound.Play);
		MenuPanel menu = BuildMenuPanel(canvas, font, sound);
		UnityEventTools.AddVoidPersistentListener(hudSettings.onClick, menu.activatePanel);
		UnityEventTools.AddVoidPersistentListener(hudSettings.onClick, buttonSound.Play);
	}

	// a button showing an icon (its label left empty)
	static Button IconButton(GameObject parent, string name, Font font)
	{
		Button button = PopupButton(parent, name, "", font);
		button.gameObject.AddComponent<Image>();
		return button;
	}

	// a particle effect kept inactive, as a prefab: its particles and its sound (muted when sound effects are off)
	static GameObject Effect(GameObject parent, string name)
	{
		GameObject effect = new GameObject(name);
		effect.transform.SetParent(parent.transform);
		effect.SetActive(false);
		effect.AddComponent<ParticleSystem>();
		// 22050 samples at 44100 Hz gives each effect a 0.5 s clip.
		effect.AddComponent<AudioSource>().clip = AudioClip.Create(name, 22050, 1, 44100, false);
		effect.AddComponent<BBSoundEffect>();
		return effect;
	}

	// the book's menu: a scroll view of boxes (MenuArea), its templates kept inactive: "Plain" text boxes, "Plain" choices
	// (MenuArea gives their button the page to load) and "Input" (a section number typed in)
	static MenuArea BuildMenuArea(GameObject canvas, Font font)
	{
		GameObject areaObject = Child(canvas, "MenuArea");
		Size(areaObject, 1000, 600);
		areaObject.AddComponent<CanvasGroup>().alpha = 0;
		ScrollRect scroll = areaObject.AddComponent<ScrollRect>();
		scroll.content = Size(Child(areaObject, "Content"), 1000, 600);
		GameObjectHandler handler = Handler(areaObject, null);
		GameObject templates = Child(areaObject, "Templates");
		templates.SetActive(false);
		GameObject text = Child(templates, "Plain");
		Size(text, 900, 60);
		text.AddComponent<CanvasGroup>();
		Handler(text, null);
		text.AddComponent<RelativeSizeFitter>();
		text.AddComponent<DialogBox>().textLabel = Size(Label(text, "Label", "", font).gameObject, 880, 50).GetComponent<Text>();
		// A second "Plain" template: this one has a button, unlike the text box above.
		Choice(templates, "Plain", font);
		DialogBox input = Choice(templates, "Input", font);
		input.inputField = Child(input.gameObject, "Field").AddComponent<InputField>();
		UnityEventTools.AddVoidPersistentListener(input.button.onClick, input.doInputTurnTo);

		MenuArea area = areaObject.AddComponent<MenuArea>();
		area.handler = handler;
		area.turnToTemplatesObject = templates;
		return area;
	}

	// the game's menu (MenuPanel): its main panel (the current section, a section to jump to, and the buttons for the
	// sub-panels), the sub-panels "Save", "Settings" and "Credits", the text templates for the credits, and a yes/no popup
	static MenuPanel BuildMenuPanel(GameObject canvas, Font font, BBSoundFX sound)
	{
		GameObject panelObject = Child(canvas, "MenuPanel");
		Size(panelObject, 1280, 720);
		panelObject.AddComponent<CanvasGroup>().alpha = 0;
		Handler(panelObject, null);
		MenuPanel menu = panelObject.AddComponent<MenuPanel>();
		menu.curve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		// Both state sprites share one 8x8 texture; only their names differ.
		Texture2D texture = new Texture2D(8, 8);
		menu.offState = Sprite.Create(texture, new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
		menu.offState.name = "Off";
		menu.onState = Sprite.Create(texture, new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
		menu.onState.name = "On";

		GameObject header = Child(panelObject, "Header");
		Size(header, 600, 60);
		RichTextComponent headerText = header.AddComponent<RichTextComponent>();
		headerText.font = font;
		headerText.fontSize = 32;
		headerText.text = "Menu";
		header.AddComponent<RichTextModifierWave>();
		menu.headerText = headerText;
		// Collected after the wave modifier is added, so it is included.
		menu.textModifiers = header.GetComponents<RichTextModifier>();

		menu.mainPanel = Child(panelObject, "Main").AddComponent<CanvasGroup>();
		GameObject main = menu.mainPanel.gameObject;
		Label(main, "SectionLabel", "Section", font);
		Text sectionNumber = Label(main, "SectionNumber", "", font);
		sectionNumber.gameObject.AddComponent<UpdateSectionNumber>().text = sectionNumber;
		JumpToInput jumper = main.AddComponent<JumpToInput>();
		jumper.inputField = Child(main, "JumpField").AddComponent<InputField>();
		Button jump = PopupButton(main, "JumpButton", "Jump to section", font);
		UnityEventTools.AddVoidPersistentListener(jump.onClick, jumper.jump);
		// Jump first, then close the menu.
		UnityEventTools.AddVoidPersistentListener(jump.onClick, menu.deactivatePanel);

		// This Panel takes no size or font: it makes an inactive sub-panel with no handler, unlike
		// the faded detective panels.
		CanvasGroup save = Panel(panelObject, "Save");
		CanvasGroup settings = Panel(panelObject, "Settings");
		CanvasGroup credits = Panel(panelObject, "Credits");
		// showPanel is given one of these names: "Save", "Settings" or "Credits".
		menu.panels = new CanvasGroup[] { save, settings, credits };
		Button saveButton = PopupButton(main, "SaveMenuButton", "Save and load", font);
		UnityEventTools.AddStringPersistentListener(saveButton.onClick, menu.showPanel, "Save");
		UnityEventTools.AddVoidPersistentListener(saveButton.onClick, menu.updateSaveText);
		Button settingsButton = PopupButton(main, "SettingsMenuButton", "Settings", font);
		UnityEventTools.AddStringPersistentListener(settingsButton.onClick, menu.showPanel, "Settings");
		UnityEventTools.AddVoidPersistentListener(settingsButton.onClick, menu.updateSettings);
		Button creditsButton = PopupButton(main, "CreditsMenuButton", "Credits", font);
		UnityEventTools.AddStringPersistentListener(creditsButton.onClick, menu.showPanel, "Credits");
		UnityEventTools.AddVoidPersistentListener(creditsButton.onClick, menu.updateCredits);
		UnityEventTools.AddVoidPersistentListener(PopupButton(main, "ResetMenuButton", "Reset game", font).onClick, menu.resetGame);
		UnityEventTools.AddVoidPersistentListener(PopupButton(main, "CloseMenuButton", "Close menu", font).onClick, menu.deactivatePanel);

		BBGameController game = BBGameController.instance;
		menu.saveAutoText = Label(save.gameObject, "AutoSave", "", font);
		menu.saveManualText = Label(save.gameObject, "ManualSave", "", font);
		Button saveHere = PopupButton(save.gameObject, "SaveHereButton", "Save here", font);
		// Saving and loading use the same slot name, ".slot1".
		UnityEventTools.AddStringPersistentListener(saveHere.onClick, game.saveSnapshot, ".slot1");
		UnityEventTools.AddVoidPersistentListener(saveHere.onClick, menu.updateSaveText);
		menu.saveLoadButton = PopupButton(save.gameObject, "LoadSaveButton", "Load the save", font);
		UnityEventTools.AddStringPersistentListener(menu.saveLoadButton.onClick, game.loadSnapshot, ".slot1");
		UnityEventTools.AddVoidPersistentListener(menu.saveLoadButton.onClick, menu.deactivatePanel);

		menu.dyslexicButton = Switch(settings.gameObject, "DyslexicSwitch", "Dyslexic font", font, out menu.dyslexicText);
		UnityEventTools.AddVoidPersistentListener(menu.dyslexicButton.onClick, menu.toggleDyslexic);
		menu.vfxButton = Switch(settings.gameObject, "VFXSwitch", "Text effects", font, out menu.vfxText);
		UnityEventTools.AddVoidPersistentListener(menu.vfxButton.onClick, menu.toggleVFX);
		menu.musicSlider = Volume(settings.gameObject, "MusicSlider", "Music", font);
		UnityEventTools.AddPersistentListener(menu.musicSlider.onValueChanged, menu.changeMusicVolume);
		// Each slider feeds both the menu and the sound controller, in that order.
		UnityEventTools.AddPersistentListener(menu.musicSlider.onValueChanged, sound.OnSliderChangeMusic);
		menu.sfxSlider = Volume(settings.gameObject, "SFXSlider", "Sound effects", font);
		UnityEventTools.AddPersistentListener(menu.sfxSlider.onValueChanged, menu.changeSFXVolume);
		UnityEventTools.AddPersistentListener(menu.sfxSlider.onValueChanged, sound.OnSliderChangeSound);

		menu.creditsObject = Child(credits.gameObject, "Lines");
		foreach (CanvasGroup panel in menu.panels)
		{
			UnityEventTools.AddVoidPersistentListener(PopupButton(panel.gameObject, "BackButton", "Back", font).onClick, menu.hidePanel);
		}

		GameObject templates = Child(panelObject, "TextTemplates");
		templates.SetActive(false);
		Label(templates, "Text", "", font);
		Label(templates, "Title", "", font).fontStyle = FontStyle.Bold;
		menu.templatesObject = templates;

		menu.popup = Child(panelObject, "Popup").AddComponent<CanvasGroup>();
		// The yes/no popup starts inactive.
		menu.popup.gameObject.SetActive(false);
		menu.popupText = Label(menu.popup.gameObject, "Message", "", font);
		Button yes = PopupButton(menu.popup.gameObject, "YesButton", "", font);
		menu.yesText = yes.GetComponentInChildren<Text>(true);
		UnityEventTools.AddVoidPersistentListener(yes.onClick, menu.popupYesClicked);
		Button no = PopupButton(menu.popup.gameObject, "NoButton", "", font);
		menu.noText = no.GetComponentInChildren<Text>(true);
		UnityEventTools.AddVoidPersistentListener(no.onClick, menu.popupNoClicked);
		return menu;
	}

	// a sub-panel of the menu, hidden until shown
	static CanvasGroup Panel(GameObject parent, string name)
	{
		CanvasGroup panel = Child(parent, name).AddComponent<CanvasGroup>();
		panel.gameObject.SetActive(false);
		return panel;
	}

	// an on/off setting: a button with its caption and its state ("ON"/"OFF", set by the menu)
	static Button Switch(GameObject parent, string name, string caption, Font font, out Text state)
	{
		Button button = PopupButton(parent, name, caption, font);
		button.gameObject.AddComponent<Image>();
		state = Label(button.gameObject, "State", "", font);
		return button;
	}

	// a volume slider (0 to 1) with its caption
	static Slider Volume(GameObject parent, string name, string caption, Font font)
	{
		// A new slider runs from 0 to 1; Program's "slide" also matches it by the caption below.
		Slider slider = Child(parent, name).AddComponent<Slider>();
		Label(slider.gameObject, "Caption", caption, font);
		return slider;
	}
}
