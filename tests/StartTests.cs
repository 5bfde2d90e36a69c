/*
 * These tests drive a built scene through EngineHost frame steps, key presses and clicks, then
 * check what the game did: the broadcast messages a Listener heard, the texts a Recorder saw, and
 * the values saved to PlayerPrefs or the config. Most tests write a book on disk, build the scene
 * and click the book to start play at section 1. The download tests instead build the scene
 * against a BookServer whose folder Serve fills with a manifest and a flat book. Many tests end by
 * checking that EngineHost.exceptions stayed empty.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Start-up and the engine services, through the game's scene as the example builds it (example/Scene.cs).
public class StartTests : EngineTest
{
	/// <summary>
	/// A one-section book for WriteBook: section 1 holds a single text entry, so a Recorder
	/// watching "text" should see exactly "Once upon a time".
	/// </summary>
	const string OneText = "'1':[{'type':'text','value':'Once upon a time'}]";

	[Fact]
	public void TheControllerCreatorMakesTheSceneControlOnce()
	{
		GameObject creator = StartScene();
		EngineHost.Step();
		Assert.NotNull(GameObject.Find("_SCENE_CONTROL"));
		Assert.Equal("en", PlayerPrefs.GetString("au.com.privivel.language"));

		// The object is made inactive so the prefab field can be filled before activation lets the
		// new creator's start-up code run.
		GameObject second = new GameObject("SecondCreator");
		second.SetActive(false);
		second.AddComponent<BBControllerCreator>().sceneControlPrefab = creator.GetComponent<BBControllerCreator>().sceneControlPrefab;
		second.SetActive(true);
		EngineHost.Step();
		// Unity's bool conversion is false for a destroyed object, so this checks that the second
		// creator removed itself and left only one config manager.
		Assert.False(second);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<BBConfigManager>());
	}

	[Fact]
	public void TheBootstrapperStartsPreCloudThenPostCloudObjects()
	{
		StartScene();
		// Both messages are counted over a full second of frames, so a count of exactly 1 shows
		// that neither load nor bootstrap ran twice.
		Listener listener = Listener.Hear("BBCloudControllerDidLoad", "BBBootstrapDidFinish");
		EngineHost.RunFor(1);

		Assert.Equal(1, listener.Count("BBCloudControllerDidLoad"));
		Assert.Equal(1, listener.Count("BBBootstrapDidFinish"));
		Assert.True(GamepadController.instance.gamepadIsActive);            // pre-cloud, with the build-time flag
		Assert.NotNull(BBBookController.instance.book);                     // post-cloud: the book controller looked for the book
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void ChoosingTheBookStartsPlayAtSectionOne()
	{
		WriteBook(OneText);
		BuildScene();
		Recorder recorder = Recorder.Watch("text");
		Listener listener = Listener.Hear("GameAboutToStart");
		ClickBook();

		// Exactly one message, so the game start was announced once.
		Assert.Equal(new[] { "GameAboutToStart" }, listener.heard);
		Assert.Equal(new[] { "Once upon a time" }, recorder.seen);
		Assert.Equal(1, Layout.currentSectionID);
		Assert.Empty(EngineHost.exceptions);
	}

	// no book on disk
	[Fact]
	public void WithoutABookTheGameWarnsAndDoesNotStart()
	{
		BuildScene();
		Recorder recorder = Recorder.Watch("NoBookWarning");
		Listener listener = Listener.Hear("GameAboutToStart");
		EngineHost.Click(GameObject.Find("PlayButton"));
		// RunUntil returns false if the warning has not been seen before its limit of 5.
		Assert.True(EngineHost.RunUntil(() => recorder.seen.Count > 0, 5));
		// A few more frames make sure the game does not start late, after the warning.
		EngineHost.Step(3);
		Assert.Empty(listener.heard);
		Assert.Null(BBGameController.instance.character);

		WriteBook(OneText);                                   // the book is there now: the warning's button tries again
		Press("TryAgainButton");
		Assert.True(EngineHost.RunUntil(() => listener.heard.Count > 0, 5));
		Assert.Equal(1, Layout.currentSectionID);
		// After a successful retry, the warning fades until its alpha reaches 0.
		Assert.True(EngineHost.RunUntil(() => Alpha("NoBookWarning") == 0, 2));
	}

	/// <summary>
	/// Lays out a server folder as sample/manifest.txt naming the current manifest, plus
	/// sample/&lt;manifest&gt;.flat holding that version with one text in section 1. For example,
	/// Serve(folder, "3_sample", "Downloaded") writes sample/3_sample.flat. It returns the flat
	/// text so a test can compare it with the copy saved on disk.
	/// </summary>
	string Serve(string folder, string manifest, string firstText)
	{
		Directory.CreateDirectory(Path.Combine(folder, "sample"));
		string flat = J("{'version':'" + manifest + "','sections':{'1':[{'type':'text','value':'" + firstText + "'}]}}");
		File.WriteAllText(Path.Combine(folder, "sample", "manifest.txt"), manifest);
		File.WriteAllText(Path.Combine(folder, "sample", manifest + ".flat"), flat);
		return flat;
	}

	[Fact]
	public void ANewerBookOnTheServerIsDownloadedOnce()
	{
		BookServer server = Server(out string folder);
		string flat = Serve(folder, "3_sample", "Downloaded");
		Recorder recorder = null;
		void PlayOnce()
		{
			BuildScene(server);
			recorder = Recorder.Watch("text");
			ClickBook();
		}

		PlayOnce();
		Assert.Equal(new[] { "Downloaded" }, recorder.seen);
		// A download is kept in docs as sample_external.data, with its manifest name in
		// sample_manifest.txt.
		Assert.Equal(flat, File.ReadAllText(Path.Combine(docs, "sample_external.data")));
		Assert.Equal("3_sample", File.ReadAllText(Path.Combine(docs, "sample_manifest.txt")));

		// The server content changes but the manifest name stays "3_sample", so the saved copy is
		// reused and play still shows "Downloaded".
		Serve(folder, "3_sample", "Changed on the server, same manifest");
		NewScene();
		PlayOnce();
		Assert.Equal(new[] { "Downloaded" }, recorder.seen);

		// A new manifest name is treated as a newer book, so it is fetched and played.
		Serve(folder, "4_sample", "Version four");
		NewScene();
		PlayOnce();
		Assert.Equal(new[] { "Version four" }, recorder.seen);
	}

	// a set skipped for its language (a two-letter extension in English): the check still completes
	[Fact]
	public void ASetSkippedForItsLanguageStillCompletesTheCheck()
	{
		BuildScene(Server(out string _));
		Listener listener = Listener.Hear("BBCloudDownloadDidComplete");
		BBCloudDownload.instance.checkNewBook("sample.fr");
		EngineHost.RunFor(1);
		Assert.Equal(new[] { "BBCloudDownloadDidComplete" }, listener.heard);
		// An empty setsBeingProcessed list shows that the skipped set was not left pending.
		Assert.Empty(BBCloudDownload.instance.setsBeingProcessed);
	}

	[Fact]
	public void TheScreenSizeIsTrackedInTheConfig()
	{
		// The test starts windowed so that it can see start-up switch to full screen.
		Screen.fullScreen = false;
		WriteBook("'1':[{'type':'changeScreenMode','value':'window'}]");
		BuildScene();
		Assert.True(Screen.fullScreen);                                   // first run goes full screen
		// The config stores the resolution as width "x" height.
		Assert.Equal("1280x720", BBConfigManager.instance.stringForKey("currentscreenresolution"));

		Listener listener = Listener.Hear("BBAdjustToNewResolution");
		// A resize is noticed within three frames, stored, and announced with a single
		// BBAdjustToNewResolution.
		EngineHost.SetScreenSize(800, 600);
		EngineHost.Step(3);
		Assert.Equal("800x600", BBConfigManager.instance.stringForKey("currentscreenresolution"));
		Assert.Equal(new[] { "BBAdjustToNewResolution" }, listener.heard);

		// The book's changeScreenMode "window" entry takes effect only once play starts.
		ClickBook();
		Assert.False(Screen.fullScreen);
	}

	[Fact]
	public void TheBookChangesTheFontAndItsSize()
	{
		WriteBook("'1':[{'type':'changeFont','value':'dyslexic','sizeFactor':'1.5'},{'type':'text','value':'a'}]");
		BuildScene();
		BBFontController fonts = BBFontController.instance;
		Assert.Same(fonts.regularFont, fonts.defaultFont);
		ClickBook();

		Assert.Same(fonts.dyslexicFont, fonts.defaultFont);
		// With the dyslexic font the factor reads 1.2, not the book's 1.5. It reads 1.5 again once
		// the regular font is back.
		Assert.Equal(1.2f, fonts.fontSizeFactor, 3);
		Assert.Equal(1, PlayerPrefs.GetInt("BBDyslexicEnabled"));
		// While the dyslexic font is on, a named font is answered with the dyslexic font. After
		// switching to regular, an unknown name falls back to the regular font.
		Assert.Same(fonts.dyslexicFont, fonts.fontWithName("GAML/Fonts/Fancy"));

		fonts.changeFont("regular");
		Assert.Equal(1.5f, fonts.fontSizeFactor, 3);
		Assert.Same(fonts.regularFont, fonts.fontWithName("NoSuchFont"));
	}

	[Fact]
	public void GamepadAndKeysDriveTheLayout()
	{
		// The book turns the back button on, waits for a tap between "a" and "b", and gives
		// section 1100 as the menu.
		WriteBook("'1':[{'type':'config','configKey':'show back button','configValue':'YES'},{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'text','value':'b'}]," +
			"'1100':[{'type':'text','value':'menu'}]");
		BuildScene();
		Recorder recorder = Recorder.Watch("text");
		ClickBook();
		Assert.Equal(new[] { "a" }, recorder.seen);

		EngineHost.PressKey(KeyCode.Return);                 // A
		EngineHost.Step(4);
		Assert.Equal(new[] { "a", "b" }, recorder.seen);

		EngineHost.RunFor(0.6f);                             // input is held off for half a second after a press
		EngineHost.PressKey(KeyCode.Escape);                 // X: the menu section, remembering where we were
		EngineHost.Step(4);
		Assert.Equal(1100, Layout.currentSectionID);
		Assert.Equal("menu", recorder.seen.Last());
		Assert.Equal("jumpback", Character.lastCheckpoint);
	}

	// the kiosk's restart: d-pad left five times in a row, then the right trigger let go
	[Fact]
	public void FiveLeftPressesThenTheRightTriggerRestartTheGame()
	{
		WriteBook(OneText);
		BuildScene();
		ClickBook();
		// Waiting past the input hold-off lets the first d-pad press count.
		EngineHost.RunFor(0.6f);
		Assert.True(GamepadController.instance.gamepadIsActive);
		for (int i = 0; i < 5; i++)
		{
			// KeyCode.A stands in for d-pad left, and KeyCode.C below for the right trigger.
			EngineHost.PressKey(KeyCode.A);
			EngineHost.Step(3);
		}
		EngineHost.PressKey(KeyCode.C);
		EngineHost.Step(3);
		Assert.False(GamepadController.instance.gamepadIsActive);   // Application.LoadLevel(0)
	}

	/// <summary>
	/// Returns the effect player that is currently playing the named clip, or null if none is.
	/// </summary>
	AudioSource PlayingEffect(string clip)
	{
		return BBSoundFX.instance.effectPlayers.FirstOrDefault(p => p.isPlaying && p.clip != null && p.clip.name == clip);
	}

	[Fact]
	public void SoundEffectsPlayUntilTheBookTurnsSoundOff()
	{
		WriteBook("'1':[{'type':'soundEffect','value':'bell'},{'type':'text','value':'a'},{'type':'waitForTap'}," +
			"{'type':'changeSound','value':'off'},{'type':'soundEffect','value':'horn'},{'type':'text','value':'b'}]");
		BuildScene();
		// The clips are added after the scene is built but before play. The bell lasts ten seconds
		// at 44100 samples per second, so it is still playing when checked. The horn lasts one
		// second.
		BBSoundFX.instance.namedClips.Add(AudioClip.Create("bell", 44100 * 10, 1, 44100, false));
		BBSoundFX.instance.namedClips.Add(AudioClip.Create("horn", 44100, 1, 44100, false));
		Recorder recorder = Recorder.Watch("text");
		ClickBook();
		Assert.NotNull(PlayingEffect("bell"));

		Tap();
		Assert.Equal(new[] { "a", "b" }, recorder.seen);
		// The horn was requested after changeSound "off", so it never plays, and the off state is
		// saved as 0.
		Assert.Null(PlayingEffect("horn"));
		Assert.Equal(0, PlayerPrefs.GetInt("BBSoundEffectsOn"));
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void ConfigMusicPlaysAndTheBookStopsIt()
	{
		WriteBook("'1':[{'type':'config','configKey':'music','configValue':'theme'},{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'musicOverplayStop'}]");
		BuildScene();
		// A sixty-second stereo clip, long enough to still be looping when checked.
		BBSoundFX.instance.namedClips.Add(AudioClip.Create("theme", 44100 * 60, 2, 44100, false));
		ClickBook();
		AudioSource music = BBSoundFX.instance.musicSourceOverplay.source;
		Assert.True(music.isPlaying && music.loop);
		Assert.Equal("theme", music.clip.name);

		Tap();
		// After the tap the book reaches musicOverplayStop. The extra 1.5 seconds give the stop
		// time to take effect before the check.
		EngineHost.RunFor(1.5f);
		Assert.False(music.isPlaying);
		Assert.Empty(EngineHost.exceptions);
	}
}
