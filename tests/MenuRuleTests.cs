/*
 * Tests the rules behind the menu area and the settings. A menu section's chunks are turned into
 * visible dialog boxes or run as actions, with the story held under it. Font, effects and volume
 * settings are expected to survive a new scene. Config keys are built from mood presets, and a
 * forced config is applied by device group. Play brings a book to its first section, Area and
 * Boxes read the menu's live state, and Pick clicks a labelled choice once it accepts clicks.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rules the menus and settings rest on: how a menu section's chunks are routed, which settings are kept across
// runs and applied when the game starts again, the mood's preset keys, and which devices a forced config applies to.
public class MenuRuleTests : EngineTest
{
	/// <summary>
	/// Answers the opening questions, clicks the book, and waits up to 2 s for the new-book check
	/// to fade out.
	/// </summary>
	void Play(string sections)
	{
		WriteBook(sections);
		BuildScene();
		Press("RegularButton");
		Press("OkayButton");
		ClickBook();
		Assert.True(EngineHost.RunUntil(() => Alpha("NewBookCheck") == 0, 2));
	}

	static MenuArea Area { get { return Object.FindObjectOfType<MenuArea>(); } }

	/// <summary>
	/// Only boxes whose handler alpha is above zero count, so hidden or faded-out boxes are
	/// ignored.
	/// </summary>
	static DialogBox[] Boxes { get { return Area.GetComponentsInChildren<DialogBox>().Where(box => box.handler.getAlpha() > 0).ToArray(); } }

	static void Pick(string label)
	{
		// Polls for up to 3 s. Because of the &&, a button counts only when Click reports that it
		// took the click. The label is the failure message.
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectsOfType<Button>().Any(b => b.GetComponentInChildren<Text>().text == label && EngineHost.Click(b.gameObject)), 3), label);
	}

	/// <summary>
	/// Section 1 gives a lamp and waits for a tap between "a" and "b", so a paused story and a
	/// reset can both be checked. Section 2 is the target of the typed jump.
	/// </summary>
	const string story = "'1':[{'type':'pickup','value':{'gameID':'lamp','qty':'1'}},{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'text','value':'b'}]," +
		"'2':[{'type':'text','value':'Two.'}],";

	[Fact]
	public void AMenuSectionsTextChoicesAndSectionInputBecomeBoxesAndItsOtherChunksAreLeftOut()
	{
		// Section 1100 mixes chunks. The text, the turnto and the sectioninput should become
		// boxes; the config, the title and the jumpback should not.
		Play(story + "'1100':[{'type':'config','configKey':'x','configValue':'y'},{'type':'title','value':'T'},{'type':'text','value':'Paused.'}," +
			"{'type':'turnto','value':{'link':'Page','sectionID':'1110'}},{'type':'sectioninput','value':{'link':'Go'}},{'type':'jumpback'}],'1110':[{'type':'text','value':'Page two.'}]");
		Area.activatePanel(1100);
		EngineHost.RunFor(2);
		Assert.Equal(new[] { "Paused.", "Page", "Go" }, Boxes.Select(box => box.textLabel.text));
		Assert.Equal(new[] { DialogBoxType.TextBox, DialogBoxType.TurnToBox, DialogBoxType.TurnToBox }, Boxes.Select(box => box.type));
		// Only the sectioninput box carries an input field.
		Assert.NotNull(Boxes[2].inputField);
		// A config chunk in a menu section is not applied.
		Assert.Null(BBConfigManager.instance.objectForKey("x"));
		Assert.Equal(1, Layout.currentSectionID);

		Pick("Page");                                        // a choice turns the menu's page, not the story's section
		EngineHost.RunFor(1.5f);
		Assert.Equal(new[] { "Page two." }, Boxes.Select(box => box.textLabel.text));
		Assert.Equal(1, Layout.currentSectionID);

		Area.activatePanel(1100);
		EngineHost.RunFor(2);
		// The typed number is read when Go is picked.
		Boxes[2].inputField.text = "2";
		Pick("Go");                                          // the typed section is the story's; the menu closes
		EngineHost.RunFor(1);
		Assert.Equal(2, Layout.currentSectionID);
		// A CanvasGroup alpha of 0 means the menu area has closed.
		Assert.Equal(0, Area.GetComponent<CanvasGroup>().alpha);
	}

	[Fact]
	public void AMenuPageWhoseChoicesAreHiddenLeavesTheNextPageFree()
	{
		Play(story + "'1100':[{'type':'turnto','value':{'link':'Page','sectionID':'1110'}}],'1110':[{'type':'text','value':'Page two.'}]");
		// With turnto boxes hidden, page 1100 shows no boxes at all. Page 1110 is then opened to
		// check that it still lays out its text.
		Area.showTurnTo = false;                             // the choices are not shown
		Area.activatePanel(1100);
		EngineHost.RunFor(2);
		Assert.Empty(Boxes);
		Area.activatePanel(1110);
		EngineHost.RunFor(2);
		Assert.Equal(new[] { "Page two." }, Boxes.Select(box => box.textLabel.text));
	}

	[Fact]
	public void AMenuSectionsActionChunksCloseOpenResetRestartAndQuit()
	{
		// Each choice on page 1100 leads to a section that holds one action chunk, or two for the
		// reset.
		Play(story + "'1100':[{'type':'turnto','value':{'link':'Reset','sectionID':'1101'}},{'type':'turnto','value':{'link':'Restart','sectionID':'1102'}}," +
			"{'type':'turnto','value':{'link':'Other','sectionID':'1103'}},{'type':'turnto','value':{'link':'Quit','sectionID':'1104'}}]," +
			"'1101':[{'type':'resetCharacter'},{'type':'closePanel'}],'1102':[{'type':'restartScene'}],'1103':[{'type':'showMenuArea','value':'1105'}]," +
			"'1104':[{'type':'quitApp'}],'1105':[{'type':'text','value':'Other page.'},{'type':'turnto','value':{'link':'Hide','sectionID':'1106'}}],'1106':[{'type':'hideMenuArea'}]");
		// A stored checkpoint lets the test check that the reset clears it.
		PlayerPrefs.SetString("BBCheckpoints", "mill");
		Area.activatePanel(1100);
		EngineHost.RunFor(2);                                // the page is all in
		Pick("Other");                                       // showMenuArea opens the page given
		EngineHost.RunFor(1.5f);
		Assert.Equal(new[] { "Other page.", "Hide" }, Boxes.Select(box => box.textLabel.text));
		Tap();
		Assert.Equal(new[] { "a" }, Shown.Take(1));           // the story under the menu is paused
		Pick("Hide");                                        // hideMenuArea closes the menu: the story goes on
		EngineHost.RunFor(1);
		Assert.Equal(0, Area.GetComponent<CanvasGroup>().alpha);
		Tap();
		Assert.Equal(new[] { "b" }, Shown);

		Area.activatePanel(1100);
		Pick("Reset");                                       // a new character, no checkpoints
		EngineHost.RunFor(1);
		Assert.Equal(0, Character.inventoryItemQuantity("lamp"));
		// The reset empties the checkpoint string and closes the menu.
		Assert.Equal("", PlayerPrefs.GetString("BBCheckpoints"));
		Assert.Equal(0, Area.GetComponent<CanvasGroup>().alpha);

		Area.activatePanel(1100);
		Pick("Restart");                                     // the book is fetched again and starts over
		// Restart sets GameWasReloaded to YES at once. The flag is back to NO once the book has
		// been fetched again and the new-edition check has shown.
		Assert.Equal("YES", PlayerPrefs.GetString("GameWasReloaded"));
		Assert.True(EngineHost.RunUntil(() => Shown.Contains("Checking for a new edition of the story..."), 1));
		Assert.True(EngineHost.RunUntil(() => PlayerPrefs.GetString("GameWasReloaded") == "NO", 5));

		Area.deactivatePanel();
		Area.activatePanel(1100);
		Pick("Quit");
		// The quit request is not immediate; it takes effect one step later.
		Assert.False(EngineHost.quitRequested);
		EngineHost.Step();
		Assert.True(EngineHost.quitRequested);
	}

	[Fact]
	public void TheFontEffectsAndVolumeSettingsAreKeptAndAppliedWhenTheGameStartsAgain()
	{
		const string sections = "'1':[{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'text','value':'b'}]";
		Play(sections);
		Press("HudSettings");
		EngineHost.RunFor(0.4f);
		Press("SettingsMenuButton");
		EngineHost.RunFor(0.6f);
		// The dyslexic font is switched on, effects are switched off, music is set to 0.2 and
		// sound effects to 0, all before the scene is torn down.
		Press("DyslexicSwitch");
		Press("VFXSwitch");
		GameObject.Find("MusicSlider").GetComponent<Slider>().value = 0.2f;
		GameObject.Find("SFXSlider").GetComponent<Slider>().value = 0;

		NewScene();                                          // the program is closed and started again
		BuildScene();
		// Only OkayButton is pressed here, where Play also pressed RegularButton.
		Press("OkayButton");                                 // the font question is not asked again
		ClickBook();
		PortraitsArea stage = Object.FindObjectOfType<PortraitsArea>();
		Assert.Same(BBFontController.instance.dyslexicFont, stage.dialog.textLabel.font);
		// With effects off, every rich-text modifier except the teletype one is expected to be
		// paused.
		Assert.All(stage.dialog.GetComponentsInChildren<RichTextModifier>().Where(m => !(m is RichTextModifierTeletype)), m => Assert.True(m.IsPaused));
		GameObject parent = new GameObject("Parent");
		BBParticleController.spawnEffect("sparkle", parent.transform);
		EngineHost.Step();
		// A spawned effect's own audio follows the saved sound-effects level of 0.
		Assert.Equal(0f, parent.GetComponentInChildren<AudioSource>().volume);

		Press("HudSettings");
		EngineHost.RunFor(0.4f);
		Press("SettingsMenuButton");
		EngineHost.RunFor(0.6f);
		// Each switch reports its state through the Text on its "State" child.
		Assert.Equal(new[] { "ON", "OFF" }, new[] { GameObject.Find("DyslexicSwitch"), GameObject.Find("VFXSwitch") }.Select(s => s.transform.Find("State").GetComponent<Text>().text));
		Assert.Equal(new[] { 0.2f, 0f }, new[] { "MusicSlider", "SFXSlider" }.Select(s => GameObject.Find(s).GetComponent<Slider>().value));
		Assert.Equal(0.2f, BBSoundFX.instance.musicSourceOverplay.source.volume);          // and set on the music
		BBSoundFX.instance.PlayClickSound();                                               // sound effects stay off
		Assert.False(BBSoundFX.instance.clickPlayer.isPlaying);
	}

	[Fact]
	public void AMoodsColoursAndFontSizeAreReadFromItsPresetKeysWithTheOthersKept()
	{
		// The preset is inserted after the first word: ("storm", "mood", "gradient A") gives "mood
		// storm gradient A". A null or empty preset gives the key without it.
		Assert.Equal("mood storm gradient A", BBConfigManager.configKeyWithPreset("storm", "mood", "gradient A"));
		Assert.Equal("mood gradient A", BBConfigManager.configKeyWithPreset(null, "mood", "gradient A"));
		Assert.Equal("mood gradient A", BBConfigManager.configKeyWithPreset("", "mood", "gradient A"));

		Make<BBNotificationServer>();
		GameObject helpers = new GameObject("Helpers");
		// The object is inactive while its components are set up, so the curves and initial config
		// are in place before Unity runs their start-up on activation.
		helpers.SetActive(false);
		BBAnimationHelper animation = helpers.AddComponent<BBAnimationHelper>();
		// Linear curves make the halfway check below predictable.
		animation.linear = animation.easeInEaseOut = AnimationCurve.Linear(0, 0, 1, 1);
		BBConfigManager config = helpers.AddComponent<BBConfigManager>();
		// Base keys: foreground black, gradient A blue. The storm preset sets foreground red and
		// font size 30. A change time of 1 s sets how long a switch between moods takes.
		config.initialConfig = new[] { "[mood foreground] 000000", "[mood gradient A] 0000FF", "[mood storm foreground] FF0000", "[mood storm font size] 30", "[mood change time] 1" };
		helpers.SetActive(true);
		MoodController mood = Make<MoodController>();
		EngineHost.Step();
		Assert.Equal(Color.black, mood.foreground);                      // no mood: the keys without a preset
		Assert.Equal(Color.blue, mood.backgroundBottomLeft);
		Assert.Equal(Color.white, mood.backgroundTopRight);              // no key: the inspector's colour

		// Sets the temporary config "mood" to "storm", which starts the colour change.
		config.addTempConfigValueForKey("storm", "mood", true);
		EngineHost.RunFor(0.5f);
		// At 0.5 s into the 1 s change, the red channel is expected to be between its old and new
		// values.
		Assert.InRange(mood.foreground.r, 0.1f, 0.9f);                   // on the way, over the change time
		EngineHost.RunFor(1);
		Assert.Equal(Color.red, mood.getCurrentColor(ColorType.Foreground));
		Assert.Equal(Color.blue, mood.getCurrentColor(ColorType.BackgroundBottomLeft));   // not in the preset: kept
		Assert.Equal(30, mood.fontSize);
		// The storm preset gives no font, so none is set.
		Assert.Null(mood.font);
		MoodController later = Make<MoodController>();                   // one that starts in a mood takes its font size
		EngineHost.Step();
		Assert.Equal(30, later.fontSize);

		config.resetTempConfig(true);                                    // no mood any more: the last one stays
		EngineHost.RunFor(1.5f);
		Assert.Equal(Color.red, mood.foreground);
	}

	// (the config from the cloud document: MenuTests)
	[Fact]
	public void AForcedConfigForAGroupThatTheConfigDoesNotListMatchesNoDevice()
	{
		// The device ID table names this device "reader-anna", and the "testers" group lists the
		// prefix "reader-". No group called "beta readers" is listed, so the force for that group
		// must not apply.
		Make<BBNotificationServer>();
		BBConfigManager config = Make<BBConfigManager>();
		ForceConfig beta = Make<ForceConfig>();
		beta.config = "beta";
		beta.value = "YES";
		beta.ifMatchDeviceID = true;
		beta.deviceIDGroup = "beta readers";
		try
		{
			CloudSave.config = new Hashtable { { "DeviceID", new Hashtable { { "reader-anna", SystemInfo.deviceUniqueIdentifier } } }, { "testers", new ArrayList { "reader-" } } };
			EngineHost.Step(2);
			// With no force in effect, a later game config entry of NO for "beta" is kept as it
			// is.
			config.addGameConfigEntryForKey("NO", "beta", true);
			Assert.Equal("NO", config.stringForKey("beta"));
		}
		finally
		{
			// CloudSave.config is static, so it is emptied even if an assertion fails, keeping
			// other tests free of it.
			CloudSave.config = new Hashtable();
		}
	}
}
