using System;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

// What the game's scene holds, built in code as Unity would load it from the scene file: an active object with
// BBControllerCreator, whose prefab "_SCENE_CONTROL" carries the engine's controllers, wired as the inspector
// would wire them, with their settings.
public static class Scene
{
	public const string bookID = "sample";

	public static GameObject Build(string bookURL)
	{
		GameObject buildTimeConfig = EngineHost.MakePrefab(new GameObject("BuildTimeConfig"));
		buildTimeConfig.AddComponent<BuildTimeConfig>().flags = new string[] { "-gamepadActive" };

		GameObject control = EngineHost.MakePrefab(new GameObject("_SCENE_CONTROL"));
		control.AddComponent<BBNotificationServer>();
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
		download.bookConfigSets = new CloudConfigSet[] { new CloudConfigSet { bookID = bookID, baseVersion = 0 } };
		download.progressObject = Child(bookObject, "Progress");
		download.progressBar = Child(download.progressObject, "ProgressBar");
		download.bigBlackThing = Child(download.progressObject, "Backdrop");
		BBBookController books = bookObject.AddComponent<BBBookController>();
		books.cloudDownloader = download;
		GameObject game = Child(control, "Game");
		game.AddComponent<BBGameController>();
		GameObject layout = Child(control, "Layout");
		layout.AddComponent<BBMasterLayout>();

		bootstrapper.preCloudObjects = new GameObject[] { fonts.gameObject, resolution.gameObject, gamepad.gameObject, sound.gameObject, cloud.gameObject };
		bootstrapper.postCloudObjects = new GameObject[] { bookObject, game, layout };

		BuildHub(control);

		// the scene's objects wake once the scene is loaded, with their fields set
		GameObject creatorObject = new GameObject("ControllerCreator");
		creatorObject.SetActive(false);
		creatorObject.AddComponent<BBControllerCreator>().sceneControlPrefab = control;
		creatorObject.SetActive(true);
		return creatorObject;
	}

	// The title screen: the book's button, the episode panel, the device-id info and the message popup.
	static void BuildHub(GameObject control)
	{
		GameObject hubObject = Child(control, "Hub");
		HubControl hub = hubObject.AddComponent<HubControl>();
		hub.curve = AnimationCurve.Linear(0, 0, 1, 1);

		GameObject title = Child(hubObject, "TitleMenu");
		hub.titleCanvasGroup = title.AddComponent<CanvasGroup>();
		Label(title, "Title", "Program");
		hub.buttonParent = Child(title, "Buttons");
		Button play = Child(hub.buttonParent, "PlayButton").AddComponent<Button>();
		UnityEventTools.AddStringPersistentListener(play.onClick, hub.clickGame, bookID);
		Label(play.gameObject, "Label", "Read the sample book");

		GameObject episodes = Child(hubObject, "EpisodeSelect");
		hub.episodeCanvasGroup = episodes.AddComponent<CanvasGroup>();
		hub.episodeCanvasGroup.alpha = 0;

		GameObject info = Child(hubObject, "Info");
		hub.guidText = Label(info, "DeviceID", "");
		info.SetActive(false);

		GameObject popup = Child(hubObject, "GenericPopup");
		hub.popupText = Label(popup, "Message", "");
		Button okay = Child(popup, "OkayButton").AddComponent<Button>();
		UnityEventTools.AddVoidPersistentListener(okay.onClick, hub.hideGenericPopup);
		hub.popupButton = Label(okay.gameObject, "Label", "");
	}

	// a curve through the points (time, value, time, value, ...)
	static AnimationCurve Curve(params float[] points)
	{
		Keyframe[] keys = new Keyframe[points.Length / 2];
		for (int i = 0; i < keys.Length; i++) keys[i] = new Keyframe(points[2 * i], points[2 * i + 1]);
		return new AnimationCurve(keys);
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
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

	static Text Label(GameObject parent, string name, string text)
	{
		Text label = Child(parent, name).AddComponent<Text>();
		label.text = text;
		return label;
	}
}
