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
		animation.linear = AnimationCurve.Linear(0, 0, 1, 1);
		animation.easeInEaseOut = AnimationCurve.EaseInOut(0, 0, 1, 1);
		animation.easeIn = Curve(0, 0, 0.5f, 0.25f, 1, 1);
		animation.easeOut = Curve(0, 0, 0.5f, 0.75f, 1, 1);
		animation.overshoot = Curve(0, 0, 0.7f, 1.1f, 1, 1);
		animation.massiveOvershoot = Curve(0, 0, 0.6f, 1.4f, 1, 1);
		animation.ring = Curve(0, 0, 0.5f, 1, 1, 0);
		animation.flash = Curve(0, 0, 0.1f, 1, 1, 0);
		BBBootstrapper bootstrapper = control.AddComponent<BBBootstrapper>();
		bootstrapper.buildTimeConfig = buildTimeConfig;

		BBFontController fonts = Child(control, "Fonts").AddComponent<BBFontController>();
		fonts.regularFont = new Font("regular");
		fonts.dyslexicFont = new Font("dyslexic");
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
		sound.musicPlayer = sound.musicSourceOverplay.source;
		sound.ambiencePlayer = sound.musicSourceAmbience.source;
		sound.clickPlayer = Child(sound.gameObject, "Click").AddComponent<AudioSource>();
		sound.swooshInPlayer = Child(sound.gameObject, "SwooshIn").AddComponent<AudioSource>();
		sound.swooshOutPlayer = Child(sound.gameObject, "SwooshOut").AddComponent<AudioSource>();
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
		bootstrapper.preCloudObjects = new GameObject[] { fonts.gameObject, resolution.gameObject, gamepad.gameObject, sound.gameObject, cloud.gameObject, platform };
		bootstrapper.postCloudObjects = new GameObject[] { bookObject, game, layout };

		BuildHub(control, fonts.regularFont, book);
		BuildBulletin(control, fonts.regularFont, bookURL + "news/feed.json");
		BuildOrientation(control);
		BuildSettings(control, fonts.regularFont);

		// the scene's objects wake once the scene is loaded, with their fields set
		GameObject creatorObject = new GameObject("ControllerCreator");
		creatorObject.SetActive(false);
		creatorObject.AddComponent<BBControllerCreator>().sceneControlPrefab = control;
		creatorObject.SetActive(true);
		GameObject stage = BuildStage(fonts.regularFont, illustrated);
		BuildStatistics(stage, fonts.regularFont);
		stage.SetActive(true);
		return creatorObject;
	}

	// The platform and the online services on the controllers: the frame-rate cap, the controllers kept across scene
	// loads, push notifications, the analytics chunk, and the bootstrap object that adds the Steam or the non-Steam
	// prefab (both carry the BBSteamController that the game asks; only the Steam one starts Steam).
	static GameObject BuildPlatform(GameObject control)
	{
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
		return prefabulator.gameObject;
	}

	// The hub's news: the "News" button on the title with its badge (the count of new items), and the panel of
	// items (date, message, "new" badge, link), filled from the feed at feedURL.
	static void BuildBulletin(GameObject control, Font font, string feedURL)
	{
		GameObject hubObject = control.transform.Find("HubScreens").gameObject;
		Button newsButton = PopupButton(control.transform.Find("HubScreens/TitleMenu/Buttons").gameObject, "NewsButton", "News", font);
		GameObject badge = Child(newsButton.gameObject, "Badge");
		badge.AddComponent<Image>();
		Label(badge, "Count", "", font);

		GameObject bulletinObject = Child(hubObject, "Bulletin");
		Size(bulletinObject, 1280, 720);
		CanvasGroup group = bulletinObject.AddComponent<CanvasGroup>();
		group.alpha = 0;
		group.interactable = false;
		group.blocksRaycasts = false;
		Bulletin bulletin = bulletinObject.AddComponent<Bulletin>();
		bulletin.feedUrl = feedURL;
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
		UnityEventTools.AddVoidPersistentListener(PopupButton(bulletin.panelObject, "CloseNewsButton", "Close the news", font).onClick, bulletin.hide);
		UnityEventTools.AddVoidPersistentListener(newsButton.onClick, bulletin.show);
	}

	// Readers' choices: the dial on the story screen, shown and hidden by the chunk "statistics" and set by the chunk
	// "choiceStatistics" (its updateValue, as the scene links it); the analytics summary panel with its templates
	// (text, button, loading, space, dial), shown by the notification TriggerAnalyticsSummaryPanel.
	static Action<Dictionary<string, object>> dialAction;

	static void BuildStatistics(GameObject canvas, Font font)
	{
		GameObject statistics = Child(canvas, "Statistics");
		Size(statistics, 400, 300);
		statistics.AddComponent<CanvasGroup>().alpha = 0;
		Handler(statistics, "statistics");
		Dial dial = MakeDial(statistics, font);
		if (dialAction != null) MercuryMouseActions.removeChunkAction("choiceStatistics", dialAction);
		dialAction = dial.updateValue;
		MercuryMouseActions.addChunkAction("choiceStatistics", dialAction);

		GameObject panelObject = Child(canvas, "AnalyticsSummary");
		Size(panelObject, 1000, 600);
		AnalyticsSummaryPanel panel = panelObject.AddComponent<AnalyticsSummaryPanel>();
		panel.content = Child(panelObject, "Content");
		Size(panel.content, 1000, 600);
		GameObject templates = Child(panelObject, "Templates");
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
		Size(Child(templates, "Space"), 1000, 40);
		GameObject dialObject = Child(templates, "Dial");
		Size(dialObject, 400, 300);
		dialObject.AddComponent<CanvasGroup>().alpha = 0;
		Handler(dialObject, null);
		MakeDial(dialObject, font);
	}

	// a gauge: the ticks, the needle turning from rotationMin (0) to rotationMax (1), and the sentence under it
	static Dial MakeDial(GameObject target, Font font)
	{
		Dial dial = target.AddComponent<Dial>();
		dial.ticks = Picture(target, "Ticks", 300, 150);
		dial.needle = Picture(target, "Needle", 20, 120);
		dial.text = Label(target, "Sentence", "", font);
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
		image.sprite = Sprite.Create(new Texture2D(width, height) { name = name }, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
		return image;
	}

	// The story's screen: the tap catcher, the "main" stage, the turn-to choices, the click hint and the screen fader.
	static GameObject BuildStage(Font font, bool illustrated)
	{
		GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
		canvas.SetActive(false);
		Size(canvas, 1280, 720);
		canvas.AddComponent<Canvas>();

		GameObject tapObject = Child(canvas, "TapArea");
		Size(tapObject, 1280, 720);
		tapObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);
		tapObject.AddComponent<TapInput>().notification = "Tapped";

		GameObject stageObject = Child(canvas, "Stage");
		Size(stageObject, 1280, 720);
		if (illustrated) BuildIllustrations(stageObject, font);
		else BuildPortraits(stageObject, font);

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
		BuildMenus(canvas, font);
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
		stage.handlerBackgroundShake = pan.transform;
		stage.backgrounds.Add(Layer(angle, "Background", true));
		stage.backgrounds.Add(Layer(angle, "BackgroundOverlay", true));
		stage.backgroundScreen = Layer(stageObject, "BackgroundScreen", true);
		foreach (string slot in new string[] { "LeftPortrait", "MiddlePortrait", "RightPortrait" })
		{
			SpriteCrossFader portrait = Layer(stageObject, slot, false);
			portrait.GetComponent<GameObjectHandler>().positionReference = stageObject.GetComponent<RectTransform>();
			stage.portraits.Add(portrait);
		}

		stage.dialog = Box(stageObject, "Dialog", font, true);
		stage.handlerTextShake = stage.dialog.transform;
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
		GameObject skip = Child(buttons, "SkipButton");
		skip.AddComponent<CanvasGroup>();
		stage.skipButtonHandler = Handler(skip, null);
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
		stage.sky.transform.localPosition = new Vector3(0, 720, 0);
		stage.background = Layer(pan, "Background", true);
		string[] slots = { "LeftPortrait", "MiddlePortrait", "RightPortrait" };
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
		optionsObject.AddComponent<GameObjectHandler>().useAbsolutePosition = true;
		GameObject content = Child(optionsObject, "Content");
		scroll.content = Size(content, 1000, 400);
		GameObject templates = Child(optionsObject, "Templates");
		templates.SetActive(false);

		DialogBox plain = Choice(templates, "Plain", font);
		UnityEventTools.AddVoidPersistentListener(plain.button.onClick, plain.doTurnTo);
		DialogBox input = Choice(templates, "Input", font);
		input.inputField = Child(input.gameObject, "Field").AddComponent<InputField>();
		UnityEventTools.AddVoidPersistentListener(input.button.onClick, input.doInputTurnTo);

		GamepadFocus(new DialogBox[] { plain, input }, font);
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
			Size(mark, 40, 40).localPosition = new Vector3(-430, 0, 0);
			Label(mark, "Mark", "< gamepad focus", font);
			Size(mark.transform.GetChild(0).gameObject, 40, 40);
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
		choice.type = DialogBoxType.TurnToBox;
		choice.button = box.AddComponent<Button>();
		choice.textLabel = Label(box, "Label", "", font);
		Size(choice.textLabel.gameObject, 880, 50);
		return choice;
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
		text.fontSize = 24;
		box.textLabel = text;
		textObject.AddComponent<RichTextModifierPulse>();
		textObject.AddComponent<RichTextModifierShake>();
		textObject.AddComponent<RichTextModifierWave>();
		if (typed)
		{
			RichTextModifierTeletype teletype = textObject.AddComponent<RichTextModifierTeletype>();
			typeof(RichTextModifierTeletype).GetField("m_AnimateAlpha", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(teletype, true);
			UnityEventTools.AddVoidPersistentListener(box.startTeletype, teletype.StartTyping);
			UnityEventTools.AddVoidPersistentListener(box.skipTeletype, teletype.FastForward);
			UnityEventTools.AddPersistentListener(box.changeTeletypeSpeed, teletype.SetTimeScale);
			UnityEventTools.AddVoidPersistentListener((UnityEvent)Field(teletype, "m_OnFinish"), box.finishCalled);
			UnityEventTools.AddPersistentListener((UnityEvent<string>)Field(teletype, "m_OnCallback"), box.doCallback);
		}
		return box;
	}

	// an image layer: a RawImage with the crossfade material, faded by its handler, shown by a SpriteCrossFader
	static SpriteCrossFader Layer(GameObject parent, string name, bool background)
	{
		GameObject layer = Child(parent, name);
		Size(layer, background ? 1280 : 400, background ? 720 : 600);
		RawImage image = layer.AddComponent<RawImage>();
		image.material = new Material(Shader.Find("Custom/SpriteCrossFade"));
		if (background) image.color = new Color(1, 1, 1, 0);
		else layer.AddComponent<AspectRatioFitter>();
		layer.AddComponent<Canvas>();
		layer.AddComponent<CanvasGroup>();
		// a background is faded by its image's colour (the stage never runs its handler): it has no fade animators
		GameObjectHandler handler = background ? layer.AddComponent<GameObjectHandler>() : Handler(layer, null);
		handler.useAbsolutePosition = background;
		return layer.AddComponent<SpriteCrossFader>();
	}

	// a GameObjectHandler (answering the chunk commandName when given) that fades its object in and out
	static GameObjectHandler Handler(GameObject target, string commandName)
	{
		GameObjectHandler handler = target.AddComponent<GameObjectHandler>();
		handler.commandName = commandName;
		handler.commandValue = "Default";
		handler.useAbsolutePosition = true;
		handler.setAlphaToOneAtStart = false;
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
		return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
	}

	static RectTransform Size(GameObject target, float width, float height)
	{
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
		BBGameController game = control.GetComponentInChildren<BBGameController>(true);

		GameObject title = Popup(hubObject, "TitleMenu", "Program", font);
		hub.titleCanvasGroup = title.GetComponent<CanvasGroup>();
		hub.buttonParent = Child(title, "Buttons");
		UnityEventTools.AddStringPersistentListener(PopupButton(hub.buttonParent, "PlayButton", "Read the " + book + " book", font).onClick, hub.clickGame, book);

		GameObject episodes = Child(hubObject, "EpisodeSelect");
		hub.episodeCanvasGroup = episodes.AddComponent<CanvasGroup>();
		hub.episodeCanvasGroup.alpha = 0;

		GameObject info = Child(hubObject, "Info");
		hub.guidText = Label(info, "DeviceID", "", font);
		info.SetActive(false);

		GameObject popup = Popup(hubObject, "GenericPopup", null, font);
		hub.popupText = Label(popup, "Message", "", font);
		Button okay = PopupButton(popup, "OkayButton", "", font);
		UnityEventTools.AddVoidPersistentListener(okay.onClick, hub.hideGenericPopup);
		hub.popupButton = okay.GetComponentInChildren<Text>(true);

		UnityEventTools.AddVoidPersistentListener(PopupButton(Popup(hubObject, "NewBookCheck", "Checking for a new edition of the story...", font), "CancelButton", "Cancel", font).onClick, hub.clickCancelBook);
		UnityEventTools.AddVoidPersistentListener(PopupButton(Popup(hubObject, "CloudSaveCheck", "Checking your cloud save...", font), "HideButton", "Continue in the background", font).onClick, hub.clickHideCloudSave);
		GameObject dyslexic = Popup(hubObject, "DyslexicPopup", "Would you like the font for dyslexic readers?", font);
		foreach (int setting in new int[] { 1, 0 })
		{
			Button choice = PopupButton(dyslexic, setting == 1 ? "DyslexicButton" : "RegularButton", setting == 1 ? "Dyslexic font" : "Regular font", font);
			UnityEventTools.AddIntPersistentListener(choice.onClick, hub.clickDyslexic, setting);
			UnityEventTools.AddStringPersistentListener(choice.onClick, hub.hidePopup, "DyslexicPopup");
		}
		GameObject newer = Popup(hubObject, "NewerSaveWarning", "A newer save was found in the cloud.", font);
		UnityEventTools.AddVoidPersistentListener(PopupButton(newer, "CloudSaveButton", "Use the cloud save", font).onClick, game.useCloudSave);
		UnityEventTools.AddVoidPersistentListener(PopupButton(newer, "LocalSaveButton", "Keep this device's save", font).onClick, game.useLocalSave);
		Popup(hubObject, "NoBookWarning", "The story could not be loaded. Check your connection and try again.", font);
	}

	static GameObject Popup(GameObject parent, string name, string message, Font font)
	{
		GameObject popup = Child(parent, name);
		popup.AddComponent<CanvasGroup>().alpha = 0;
		Handler(popup, name);
		if (message != null) Label(popup, "Message", message, font);
		return popup;
	}

	static Button PopupButton(GameObject parent, string name, string label, Font font)
	{
		Button button = Child(parent, name).AddComponent<Button>();
		Label(button.gameObject, "Label", label, font);
		return button;
	}

	// a curve through the points (time, value, time, value, ...)
	static AnimationCurve Curve(params float[] points)
	{
		Keyframe[] keys = new Keyframe[points.Length / 2];
		for (int i = 0; i < keys.Length; i++) keys[i] = new Keyframe(points[2 * i], points[2 * i + 1]);
		return new AnimationCurve(keys);
	}

	// a child object; laid out by a RectTransform, as Unity's UI objects are
	static GameObject Child(GameObject parent, string name)
	{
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
		force.config = "show back button";
		force.value = "YES";

		GameObject bar = Child(control, "LoadingBar");
		bar.AddComponent<CanvasGroup>().alpha = 0;
		GameObject progress = Child(bar, "Loading");
		progress.AddComponent<Slider>();
		progress.AddComponent<LoadingPanel>().panelHandler = Handler(bar, null);
		BBBootstrapper bootstrapper = control.GetComponent<BBBootstrapper>();
		GameObject[] preCloudObjects = bootstrapper.preCloudObjects;
		Array.Resize(ref preCloudObjects, preCloudObjects.Length + 1);
		preCloudObjects[preCloudObjects.Length - 1] = progress;
		bootstrapper.preCloudObjects = preCloudObjects;

		HubControl hub = control.GetComponentInChildren<HubControl>(true);
		Button deviceID = PopupButton(hub.buttonParent, "DeviceIDButton", "Device ID", font);
		UnityEventTools.AddVoidPersistentListener(deviceID.onClick, hub.showInfo);
		GameObject info = hub.guidText.transform.parent.gameObject;
		Label(info, "Caption", "This device's ID:", font).transform.SetAsFirstSibling();
		UnityEventTools.AddVoidPersistentListener(PopupButton(info, "CloseInfoButton", "Close", font).onClick, hub.hideInfo);
	}

	// Over the story: the icon buttons (HudMenu opens the book's menu: MenuArea with the menu section 1100; HudSettings
	// the game's menu: MenuPanel with save info, settings, credits, reset, the section number and a jump to a section),
	// the backdrop painted in the mood's colours (BackdropControl; a gradient quad behind the camera, BBGradientQuad),
	// the touch effect (BBScreenTouchEffect: click sound and particles where the screen is touched), the particle
	// effects (BBParticleController), the event system, and the dyslexic font on the screen's texts (DyslexicFontToggler).
	static void BuildMenus(GameObject canvas, Font font)
	{
		new GameObject("EventSystem").AddComponent<EventSystem>();
		BBSoundFX sound = BBSoundFX.instance;
		sound.clickPlayer.clip = AudioClip.Create("click", 4410, 1, 44100, false);

		GameObject backdrop = Child(canvas, "MoodBackdrop");
		backdrop.transform.SetAsFirstSibling();
		Size(backdrop, 1280, 720);
		backdrop.AddComponent<Image>();
		backdrop.AddComponent<BackdropControl>();

		GameObject cameraObject = new GameObject("Main Camera");
		cameraObject.tag = "MainCamera";
		cameraObject.transform.position = new Vector3(0, 0, -10);
		Camera camera = cameraObject.AddComponent<Camera>();
		GameObject quad = new GameObject("BackdropQuad");
		quad.transform.SetParent(cameraObject.transform);
		quad.transform.localPosition = new Vector3(0, 0, 20);
		quad.transform.localScale = new Vector3(17.8f, 10, 1);
		quad.AddComponent<MeshFilter>();
		quad.AddComponent<MeshRenderer>();
		BBGradientQuad gradient = quad.AddComponent<BBGradientQuad>();
		gradient.colorA = gradient.colorB = new Color(0.1f, 0.1f, 0.2f);
		gradient.colorC = gradient.colorD = new Color(0.5f, 0.4f, 0.6f);
		GameObject touchParticles = new GameObject("TouchParticles");
		touchParticles.transform.SetParent(cameraObject.transform);
		touchParticles.SetActive(false);
		BBScreenTouchEffect touch = cameraObject.AddComponent<BBScreenTouchEffect>();
		touch.system = touchParticles.AddComponent<ParticleSystem>();
		touch.camera = camera;

		BBParticleController effects = new GameObject("Effects").AddComponent<BBParticleController>();
		effects.particleSystems = new GameObject[] { Effect(effects.gameObject, "SparkleBurst"), Effect(effects.gameObject, "SmokePuff") };
		effects.defaultEffect = effects.particleSystems[0];

		GameObject hud = Child(canvas, "Hud");
		AudioSource buttonSound = Child(hud, "ButtonSound").AddComponent<AudioSource>();
		buttonSound.clip = AudioClip.Create("button", 4410, 1, 44100, false);
		buttonSound.playOnAwake = false;
		buttonSound.volume = 0.8f;
		buttonSound.gameObject.AddComponent<BBSoundEffect>();
		Button hudMenu = IconButton(hud, "HudMenu", font);
		Button hudSettings = IconButton(hud, "HudSettings", font);

		MenuArea area = BuildMenuArea(canvas, font);
		UnityEventTools.AddIntPersistentListener(hudMenu.onClick, area.activatePanel, 1100);
		UnityEventTools.AddVoidPersistentListener(hudMenu.onClick, buttonSound.Play);
		MenuPanel menu = BuildMenuPanel(canvas, font, sound);
		UnityEventTools.AddVoidPersistentListener(hudSettings.onClick, menu.activatePanel);
		UnityEventTools.AddVoidPersistentListener(hudSettings.onClick, buttonSound.Play);

		foreach (Text text in canvas.GetComponentsInChildren<Text>(true))
		{
			text.gameObject.AddComponent<DyslexicFontToggler>();
		}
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
		UnityEventTools.AddVoidPersistentListener(jump.onClick, menu.deactivatePanel);

		CanvasGroup save = Panel(panelObject, "Save");
		CanvasGroup settings = Panel(panelObject, "Settings");
		CanvasGroup credits = Panel(panelObject, "Credits");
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
		Slider slider = Child(parent, name).AddComponent<Slider>();
		Label(slider.gameObject, "Caption", caption, font);
		return slider;
	}
}
