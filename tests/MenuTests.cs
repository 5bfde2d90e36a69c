/*
 * Plays the game's scenes as a player would, with the book on disk and no network, and checks what
 * shows and what is stored. Covered are the loading scene, the progress bar, the forced back
 * button, forced config by device group, the device ID info, the menu over the paused story, menu
 * pages, reset, moods, touch effects, volumes, the dyslexic font and jumping to a typed section.
 * OpenMenu, Pick and Named wrap the common presses and lookups. Colours are compared channel by
 * channel with a small tolerance.
 */
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The loading scene, the progress bar, the forced config, the menus over the story and the settings, the look: each
// job as the player reaches it, through the game's scene as the example builds it (book on disk, offline).
public class MenuTests : EngineTest
{
	// the settings menu (the story's icon button), then its panel of that button's name, once faded in
	static void OpenMenu(string panelButton = null)
	{
		Press("HudSettings");
		EngineHost.RunFor(0.4f);
		// With no panel button, only the menu itself is opened.
		if (panelButton == null) return;
		Press(panelButton);
		EngineHost.RunFor(0.6f);
	}

	// a click on the choice of that label as soon as it takes clicks (it has faded in)
	static void Pick(string label)
	{
		// Polls for up to 3 s. The && counts a button only when Click reports that it took the
		// click, so a choice that is still fading in is tried again on a later poll.
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectsOfType<Button>().Any(b => b.GetComponentInChildren<Text>().text == label && EngineHost.Click(b.gameObject)), 3), label);
	}

	/// <summary>
	/// Finds the object by name and returns its component of type T.
	/// </summary>
	static T Named<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }

	static void SameColor(Color expected, Color actual)
	{
		// Compares r, g, b and a in turn, using the Near tolerance.
		Assert.Equal(new[] { expected.r, expected.g, expected.b, expected.a }, new[] { actual.r, actual.g, actual.b, actual.a }, new Near());
	}

	class Near : System.Collections.Generic.IEqualityComparer<float>
	{
		/// <summary>
		/// Two floats count as equal when they differ by less than 0.003, which is under one 8-bit
		/// colour step (1/255 ≈ 0.0039).
		/// </summary>
		public bool Equals(float a, float b) { return Mathf.Abs(a - b) < 0.003f; }
		/// <summary>
		/// A constant hash puts every value in one bucket, so any hash-based comparison falls back
		/// to Equals and its tolerance.
		/// </summary>
		public int GetHashCode(float f) { return 0; }
	}

	[Fact]
	public void TheLoadingSceneLoadsTheMainSceneByNameAndFadesOutOnceTheTitleIsUp()
	{
		WriteBook("'1':[{'type':'text','value':'a'}]");
		// The host reports no network, so no fetch can reach out.
		EngineHost.internetReachability = NetworkReachability.NotReachable;
		// The main scene is registered under the name the loading scene asks for, so it is built
		// only when that scene loads it.
		EngineHost.scenes["mainScene"] = () => Scene.Build("http://127.0.0.1:9/books/");
		Scene.BuildLoading();
		EngineHost.Step();
		// Before the main scene exists, only the loading texts are shown, and no controller
		// creator has been made yet.
		Assert.Equal(new[] { "Program", "Loading..." }, Shown);
		Assert.Null(Object.FindObjectOfType<BBControllerCreator>());

		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<HubControl>() != null, 1));
		Assert.True(EngineHost.RunUntil(() => Alpha("LoadScreen") < 1, 1));        // the hub asked it to fade
		Assert.Contains("Loading...", Shown);
		// The load screen is destroyed once it has faded out, and the title is up by then.
		Assert.True(EngineHost.RunUntil(() => GameObject.Find("LoadScreen") == null, 3));
		Assert.DoesNotContain("Loading...", Shown);
		Assert.True(TitleShown);
	}

	[Fact]
	public void TheProgressBarShowsWhileTheBookIsFetchedThenFillsAndHides()
	{
		WriteBook("'1':[{'type':'text','value':'a'}]");
		BuildScene();
		Press("RegularButton");
		Slider bar = Named<Slider>("Loading");
		// The starting value is kept so that a rise after Play can be detected.
		float start = bar.value;

		Press("PlayButton");
		// The bar is expected to become fully visible and start filling within 3 s, then reach 1,
		// then fade out before the first text shows.
		Assert.True(EngineHost.RunUntil(() => Alpha("LoadingBar") == 1 && bar.value > start, 3));
		Assert.True(EngineHost.RunUntil(() => bar.value == 1, 3));
		Assert.True(EngineHost.RunUntil(() => Alpha("LoadingBar") == 0, 2));
		Assert.True(EngineHost.RunUntil(() => Shown.Contains("a"), 3));
	}

	[Fact]
	public void TheBackButtonIsForcedOnSoEscapeOpensTheMenuSectionAnywhere()
	{
		Play("'1':[{'type':'text','value':'a'},{'type':'turnto','value':{'link':'On','sectionID':'2'}}],'2':[{'type':'text','value':'b'},{'type':'waitForTap'}]," +
			"'1100':[{'type':'text','value':'menu'},{'type':'turnto','value':{'link':'Back','sectionID':'2'}}]");
		// The book never sets "show back button", yet it reads as on.
		Assert.True(BBConfigManager.instance.boolForKey("show back button"));
		BBConfigManager.instance.addGameConfigEntryForKey("NO", "show back button", true);    // e.g. a config from elsewhere
		// The forced YES outlives a later game config entry of NO.
		Assert.Equal("YES", BBConfigManager.instance.stringForKey("show back button"));

		Pick("On");
		Settle();
		EngineHost.RunFor(0.6f);                             // input is held off for half a second after a press
		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.Step(4);
		Assert.Equal(1100, Layout.currentSectionID);         // the book never set the back button in section 2
	}

	// the remote config comes with the cloud copy (the "config" document of the App42 storage); a value forced
	// for a group of devices applies on this device (at the next config update) when the group lists it, and another group's does not
	[Fact]
	public void AValueForcedForADeviceGroupComesWithTheCloudConfig()
	{
		// Local storage under docs stands in for the cloud copy. Its config document maps device
		// names to IDs and lists, for each group, the name prefixes it takes. "reader-anna" is
		// this device and fits "reader-", so the "beta readers" group matches. The "tester-" entry
		// maps to another device, so "testers" does not.
		string storage = Path.Combine(docs, "App42", "feardb");
		Directory.CreateDirectory(storage);
		File.WriteAllText(Path.Combine(storage, "config.json"), J("[{'docId':'config1','jsonDoc':{'DeviceID':{'reader-anna':'" + SystemInfo.deviceUniqueIdentifier +
			"','tester-bob':'another device'},'beta readers':['reader-'],'testers':['tester-']}}]"));
		WriteBook("'1':[{'type':'config','configKey':'location','configValue':'mill'},{'type':'text','value':'a'}]");   // the config updates
		try
		{
			// The server's out value is not needed.
			StartScene(Server(out string _));
			// Both forces are created after the scene starts, and they are expected to apply at
			// the next config update.
			Force("beta", "beta readers");
			Force("demo", "testers");
			// Waits up to 10 s for the title and the first cloud save load.
			Assert.True(EngineHost.RunUntil(() => TitleShown && CloudSave.isFirstSaveLoaded, 10));
			Press("RegularButton");
			ClickBook();
			// The location config in section 1 triggers the update that applies "beta" but not
			// "demo".
			Assert.Equal("YES", BBConfigManager.instance.stringForKey("beta"));
			Assert.Null(BBConfigManager.instance.stringForKey("demo"));
		}
		finally
		{
			CloudSave.config = new Hashtable();
		}
	}

	static void Force(string key, string group)
	{
		// Forces YES for the key, but only when this device is in the named group.
		ForceConfig force = new GameObject("ForceConfig " + key).AddComponent<ForceConfig>();
		force.config = key;
		force.value = "YES";
		force.ifMatchDeviceID = true;
		force.deviceIDGroup = group;
	}

	[Fact]
	public void TheDeviceIDButtonShowsThisDevicesIDUntilClosed()
	{
		WriteBook("'1':[{'type':'text','value':'a'}]");
		BuildScene();
		Press("RegularButton");
		Press("DeviceIDButton");
		Assert.Contains("This device's ID:", Shown);
		Assert.Contains(SystemInfo.deviceUniqueIdentifier, Shown);

		Press("CloseInfoButton");
		// Closing the info hides the ID and shows the start screen again.
		Assert.DoesNotContain(SystemInfo.deviceUniqueIdentifier, Shown);
		Assert.Contains("Read the sample book", Shown);
	}

	[Fact]
	public void TheMenuPausesTheStoryShowsItsPanelsAndTheCreditsAndClosesAgain()
	{
		// Section 0 supplies the credits. The {{emph:...}} wrapper and the <b> tags are expected
		// to be shown as plain text, and the title chunk is left out.
		Play("'0':[{'type':'text','value':'{{emph:Story}}'},{'type':'text','value':'Written by <b>someone</b>'},{'type':'title','value':'not text'}]," +
			"'1':[{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'text','value':'b'}]");
		OpenMenu();
		// The menu lists the current section number, 1, among its entries, with the story's "a"
		// still shown under it.
		Assert.Equal(new[] { "a", "Menu", "Section", "1", "Jump to section", "Save and load", "Settings", "Credits", "Reset game", "Close menu" }, Shown);
		Tap();                                               // the story under the menu is paused
		Assert.Equal("a", Shown.First());

		Press("CreditsMenuButton");
		EngineHost.RunFor(0.6f);
		Assert.Equal(new[] { "a", "Credits", "Story", "Written by someone", "Back" }, Shown);
		Press("BackButton");
		EngineHost.RunFor(0.6f);
		Assert.Contains("Close menu", Shown);

		Press("CloseMenuButton");
		EngineHost.RunFor(0.4f);
		Assert.Equal(new[] { "a" }, Shown);
		Tap();
		Assert.Equal(new[] { "b" }, Shown);
	}

	[Fact]
	public void TheMenuButtonShowsTheMenuSectionAsAPageWhoseChoicesTurnItsPages()
	{
		Play("'1':[{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'text','value':'b'}]," +
			"'1100':[{'type':'text','value':'Paused.'},{'type':'turnto','value':{'link':'Options','sectionID':'1110'}},{'type':'turnto','value':{'link':'Resume','sectionID':'1101'}}]," +
			"'1110':[{'type':'turnto','value':{'link':'Back to the menu','sectionID':'1100'}}],'1101':[{'type':'closePanel'}]");
		// The menu button opens section 1100 as a page of boxes.
		Press("HudMenu");
		EngineHost.RunFor(1.5f);
		Assert.Equal(new[] { "a", "Paused.", "Options", "Resume" }, Shown);
		Tap();
		Assert.Equal("a", Shown.First());

		Pick("Options");
		EngineHost.RunFor(1.5f);
		Assert.Equal(new[] { "a", "Back to the menu" }, Shown);
		Pick("Back to the menu");
		// Resume leads to section 1101, whose closePanel shuts the menu. The story stays at
		// section 1 and goes on at the next tap.
		Pick("Resume");
		EngineHost.RunFor(1);
		Assert.Equal(new[] { "a" }, Shown);
		Assert.Equal(1, Layout.currentSectionID);
		Tap();
		Assert.Equal(new[] { "b" }, Shown);
	}

	[Fact]
	public void ResetGameFromTheMenuAsksThenStartsTheBookAgainWithANewCharacter()
	{
		Play("'1':[{'type':'text','value':'Start.'},{'type':'turnto','value':{'link':'On','sectionID':'2'}}],'2':[{'type':'text','value':'Two.'},{'type':'waitForTap'}]");
		EngineHost.RunFor(1);
		// Clicking the choice must be accepted, and it adds a "choicemade" item.
		Assert.True(EngineHost.Click(Choice("On").gameObject));
		Settle();
		Assert.Equal(1, Character.inventoryItemQuantity("choicemade"));

		OpenMenu();
		Press("ResetMenuButton");
		EngineHost.RunFor(0.4f);
		Assert.Contains("This will delete all progress and restart the game from the beginning. Are you sure you wish to continue?", Shown);
		Press("NoButton");                                   // CANCEL: nothing happens
		EngineHost.RunFor(0.4f);
		Assert.Equal(2, Layout.currentSectionID);
		Press("ResetMenuButton");
		EngineHost.RunFor(0.4f);                             // the question fades in before it takes an answer
		Press("YesButton");
		// Yes wipes the character and reloads the book from section 1, which can take up to 8 s.
		Assert.True(EngineHost.RunUntil(() => Layout.currentSectionID == 1 && Shown.Contains("Start."), 8));
		Assert.Equal(0, Character.inventoryItemQuantity("choicemade"));
		// After the reset, GameWasReloaded reads NO.
		Assert.Equal("NO", PlayerPrefs.GetString("GameWasReloaded"));
	}

	[Fact]
	public void TheBooksMoodTurnsTheThemeColoursAndTheBackdropToItsPreset()
	{
		// The night mood is set after the tap, so the first checks see the base mood colours.
		Play("'1':[{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'config','configKey':'mood','configValue':'night'},{'type':'text','value':'b'}]");
		MoodController mood = MoodController.instance;
		Material backdrop = Named<Image>("MoodBackdrop").material;
		BBConfigManager config = BBConfigManager.instance;
		// Day uses the base key and night the "night" preset key.
		Color dayA = config.colorForKey("mood gradient A"), nightA = config.colorForKey("mood night gradient A");
		SameColor(dayA, mood.backgroundBottomLeft);
		SameColor(dayA, backdrop.GetColor("_BottomLeft"));

		Tap(false);
		EngineHost.RunFor(0.5f);                             // half way through the mood's change time (1 s)
		// A 0.05 margin on both sides demands a true midway value. This needs night's red to be
		// lower than day's.
		Assert.InRange(mood.backgroundBottomLeft.r, nightA.r + 0.05f, dayA.r - 0.05f);
		EngineHost.RunFor(1);
		SameColor(nightA, mood.backgroundBottomLeft);
		SameColor(config.colorForKey("mood night gradient D"), backdrop.GetColor("_TopRight"));
		SameColor(config.colorForKey("mood night foreground"), mood.getCurrentColor(ColorType.Foreground));
		// In the night mood the font size is expected to be 26.
		Assert.Equal(26, mood.fontSize);

		BBGradientQuad quad = Object.FindObjectOfType<BBGradientQuad>();    // the gradient quad behind the camera, painted at start
		Color[] colors = quad.GetComponent<MeshFilter>().mesh.colors;
		// The mesh's vertex colours are expected in the order A, D, B, C.
		Color[] painted = { quad.colorA, quad.colorD, quad.colorB, quad.colorC };
		for (int i = 0; i < 4; i++) SameColor(painted[i], colors[i]);
	}

	[Fact]
	public void ATouchPlaysTheClickAndTheParticlesWhereTheScreenWasTouched()
	{
		Play("'1':[{'type':'text','value':'a'},{'type':'waitForTap'}]");
		BBScreenTouchEffect touch = Object.FindObjectOfType<BBScreenTouchEffect>();
		Assert.False(touch.system.gameObject.activeSelf);

		// The tap lands on the top right corner of a 1280×720 screen.
		EngineHost.MouseTap(new Vector2(1280, 720));         // the top right corner
		EngineHost.Step(2);
		Assert.True(touch.system.gameObject.activeSelf && touch.system.isPlaying);
		Vector3 at = touch.system.transform.localPosition;
		// Each pixel covers orthographicSize*2/720 world units. The corner is 640 and 360 pixels
		// from the centre. For example, an orthographic size of 5 gives 10/720 units per pixel, so
		// the expected position is about (4.44, 2.5).
		float unitsAPixel = Camera.main.orthographicSize * 2 / 720f;
		Assert.Equal(new[] { 640 * unitsAPixel, 360 * unitsAPixel }, new[] { at.x, at.y }, new Near());
		Assert.True(BBSoundFX.instance.clickPlayer.isPlaying);

		GameObject parent = new GameObject("Parent");
		BBParticleController.spawnEffect("smoke", parent.transform);
		ParticleSystem smoke = parent.GetComponentInChildren<ParticleSystem>();
		// The effect is a clone of the SmokePuff prefab, already active and playing.
		Assert.Equal("SmokePuff(Clone)", smoke.name);
		Assert.True(smoke.gameObject.activeInHierarchy && smoke.isPlaying);
	}

	[Fact]
	public void TheVolumeSlidersSetTheLevelsOfTheMusicAndTheSoundEffects()
	{
		Play("'1':[{'type':'text','value':'a'},{'type':'waitForTap'}]");
		OpenMenu("SettingsMenuButton");
		// The defaults are 0.65 for music and 0.5 for effects, compared as text.
		Assert.Equal(new[] { "[0.65]", "[0.5]" }, new[] { "[" + Named<Slider>("MusicSlider").value + "]", "[" + Named<Slider>("SFXSlider").value + "]" });

		Named<Slider>("MusicSlider").value = 0.3f;
		Named<Slider>("SFXSlider").value = 0;
		BBSoundFX sound = BBSoundFX.instance;
		Assert.Equal(0.3f, sound.musicSourceOverplay.source.volume);
		Assert.Equal(0.3f, PlayerPrefs.GetFloat("BBMusicLevel"));
		Assert.All(sound.effectPlayers, player => Assert.Equal(0f, player.volume));
		// An effects level of 0 is stored as sound effects off (0).
		Assert.Equal(0, PlayerPrefs.GetInt("BBSoundEffectsOn"));
		GameObject parent = new GameObject("Parent");
		BBParticleController.spawnEffect("sparkle", parent.transform);
		EngineHost.Step();
		Assert.Equal(0f, parent.GetComponentInChildren<AudioSource>().volume);    // an effect's own sound is off too

		Named<Slider>("SFXSlider").value = 0.7f;
		Assert.All(sound.effectPlayers, player => Assert.Equal(0.7f, player.volume));
		BBParticleController.spawnEffect("sparkle", parent.transform);
		EngineHost.Step();
		// After effects are turned back on, the second sparkle's own source plays at volume 1, not
		// at the 0.7 slider level.
		Assert.Equal(1f, parent.GetComponentsInChildren<AudioSource>()[1].volume);
	}

	[Fact]
	public void TheDyslexicFontSettingSwitchesTheStorysTextsAndBack()
	{
		Play("'1':[{'type':'text','value':'a'},{'type':'waitForTap'}]");
		BBFontController fonts = BBFontController.instance;
		Text story = Object.FindObjectOfType<PortraitsArea>().dialog.textLabel;
		int size = story.fontSize;
		Assert.Same(fonts.regularFont, story.font);

		OpenMenu("SettingsMenuButton");
		Press("DyslexicSwitch");
		Assert.Contains("ON", Shown);
		Assert.Same(fonts.dyslexicFont, story.font);
		// The dyslexic font scales sizes by 0.6764706, rounded; for example, a size of 30 gives
		// round(20.29) = 20.
		Assert.Equal(Mathf.RoundToInt(size * 0.6764706f), story.fontSize);
		Assert.Same(fonts.dyslexicFont, fonts.defaultFont);
		Assert.Same(fonts.dyslexicFont, Named<Text>("Header").font);            // the menu's own texts too
		Assert.Same(fonts.dyslexicFont, Object.FindObjectOfType<DeducePanel>().listTitle.font);   // and the panels' over the story
		// The font switch reaches the menu's texts and the panels over the story as well.
		Assert.Same(fonts.dyslexicFont, Object.FindObjectOfType<Dial>().text.font);

		Press("DyslexicSwitch");
		Assert.Same(fonts.regularFont, story.font);
		Assert.Equal(size, story.fontSize);
		// Switching back restores the regular font, the original size and a size factor of 1.
		Assert.Equal(1f, fonts.fontSizeFactor);
	}

	[Fact]
	public void TheMenuShowsTheSectionNumberAndJumpsToATypedSection()
	{
		Play("'1':[{'type':'text','value':'One.'},{'type':'turnto','value':{'link':'Two','sectionID':'2'}}],'2':[{'type':'text','value':'Two.'}],'3':[{'type':'text','value':'Three.'}]");
		OpenMenu();
		Assert.Equal("1", Named<Text>("SectionNumber").text);

		// Jumping loads section 3 directly, skipping section 2.
		Named<InputField>("JumpField").text = "3";
		Press("JumpButton");
		Settle();
		EngineHost.RunFor(0.5f);
		Assert.Equal(new[] { "Three." }, Shown);
		Assert.Equal(3, Layout.currentSectionID);
		// Leaving section 1 by the jump still counts it as visited.
		Assert.Equal(1, Character.inventoryItemQuantity("been_1"));
		Assert.Equal("3", Named<Text>("SectionNumber").text);
	}
}
