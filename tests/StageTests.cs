using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The story display as the player sees it, through the game's scene as the example builds it (book on disk, offline):
// the "main" stage's typed text, taps, choices, the hub's popups, the click hint, the screen fader, the stage's images.
public class StageTests : EngineTest
{
	[Fact]
	public void SectionTextIsTypedOutAndATapFinishesItThenGoesOn()
	{
		const string first = "Evening falls over the quiet village of Harrow.";
		Play("'1':[{'type':'text','value':'" + first + "'},{'type':'waitForTap'},{'type':'text','value':'The lamps are lit.'}]", false);
		// More than 3 characters means typing has begun. The check below confirms it has not
		// finished.
		Assert.True(EngineHost.RunUntil(() => Shown.Any(t => t.Length > 3), 2));
		string typed = Shown.Single();
		// A strict prefix of the sentence proves the text is only partly typed.
		Assert.True(typed.Length < first.Length && first.StartsWith(typed), typed);

		Tap();                                               // the tap finishes the typing, the story still waits
		Assert.Equal(new[] { first }, Shown);
		Assert.Equal(BBWaitMode.TAP, Layout.waitMode);
		// A tap straight after the last one is dropped, so the text stays the same after settling.
		EngineHost.Click(Object.FindObjectOfType<TapInput>().gameObject);   // too soon after the last tap: dropped
		Settle();
		Assert.Equal(new[] { first }, Shown);

		Tap();
		Assert.Equal(new[] { "The lamps are lit." }, Shown);
	}

	[Fact]
	public void ChoicesAppearAndAClickLoadsTheirSectionAndRecordsTheChoice()
	{
		Play("'1':[{'type':'text','value':'Where will you go?'},{'type':'turnto','value':{'link':'To the old mill','sectionID':'2'}}," +
			"{'type':'turnto','value':{'link':'Down to the cellar','sectionID':'3'}}],'2':[{'type':'text','value':'The mill wheel creaks.'}]");
		EngineHost.RunFor(1);                                // the boxes slide in one by one
		Assert.Equal(new[] { "Where will you go?", "To the old mill", "Down to the cellar" }, Shown);

		Assert.True(EngineHost.Click(Choice("To the old mill").gameObject));
		Settle();
		EngineHost.RunFor(0.5f);
		Assert.Equal(2, Layout.currentSectionID);
		Assert.Equal(new[] { "The mill wheel creaks." }, Shown);
		// The inventory records that a choice was made, that section 1 was visited and that its
		// first choice (chosen_1_1) was taken, not the second.
		Assert.Equal(new[] { 1, 1, 1, 0 }, new[] { "choicemade", "been_1", "chosen_1_1", "chosen_1_2" }.Select(Character.inventoryItemQuantity));
	}

	// skip to a tag: after a tap the stage's Skip button shows; pressed, the story goes on from the tag
	[Fact]
	public void TheSkipButtonSkipsToTheTag()
	{
		Play("'1':[{'type':'enableSkipButton','value':'end'},{'type':'text','value':'The bell rings high above you, then silence.'},{'type':'waitForTap'}," +
			"{'type':'text','value':'Two.'},{'type':'waitForTap'},{'type':'tag','value':'end'},{'type':'disableSkipButton'},{'type':'text','value':'Three.'}]", false);
		Tap(false);
		Assert.True(EngineHost.RunUntil(() => Shown.Contains("Skip"), 1));
		Press("SkipButton");                                 // while the text still types
		// The press lands while the text is still typing, and the skip still goes to the tag.
		Assert.True(Typing);
		Settle();
		Tap();
		Assert.Equal(new[] { "Three." }, Shown);
	}

	// skip to a tag: the Skip button hides itself after three seconds, and a tap shows it again
	[Fact]
	public void TheSkipButtonHidesItselfAndATapShowsItAgain()
	{
		Play("'1':[{'type':'enableSkipButton','value':'end'},{'type':'text','value':'One.'},{'type':'waitForTap'},{'type':'text','value':'Two.'}," +
			"{'type':'waitForTap'},{'type':'tag','value':'end'},{'type':'disableSkipButton'},{'type':'text','value':'Three.'}]");
		Tap(false);
		Assert.True(EngineHost.RunUntil(() => Shown.Contains("Skip"), 1));
		// After more than three seconds the button has hidden itself and the text is unchanged.
		EngineHost.RunFor(4);
		Assert.Equal(new[] { "One." }, Shown);
		Tap(false);
		Assert.True(EngineHost.RunUntil(() => Shown.Contains("Skip"), 1));
		Assert.Equal("One.", Shown.First());
		Press("SkipButton");
		Settle();
		Tap();
		Assert.Equal(new[] { "Three." }, Shown);
	}

	// names written with capitals: the 3D background and the portrait to flip are found; the background
	// turns on from the angle it stands at
	[Fact]
	public void ImagesNamedWithCapitalsAreFoundAndA3DBackgroundTurnsOnFromItsAngle()
	{
		Play("'1':[{'type':'backgroundImage','value':'Village_night','time':'0.2','rotation':'30'},{'type':'portrait','value':'0:Hero'}," +
			"{'type':'text','value':'Night.'},{'type':'waitForTap'},{'type':'flipPortrait','value':'Hero','time':'0.2'}," +
			"{'type':'backgroundImage','value':'Village_night','time':'1','rotation':'60'},{'type':'text','value':'Turn.'}]");
		Transform village = GameObject.Find("Canvas/Stage/Pan/Angle/Village").transform;
		Assert.Equal(30, village.localEulerAngles.y, 2);
		Tap(false);
		EngineHost.RunFor(0.3f);
		// Partway through the 1 s turn, the angle lies between the old 30 and the new 60.
		Assert.InRange(village.localEulerAngles.y, 30, 60);
		EngineHost.RunFor(1);
		Assert.Equal(60, village.localEulerAngles.y, 2);
		Assert.True(GameObject.Find("LeftPortrait").GetComponent<SpriteCrossFader>().isFlipped());
	}

	// a layer's position reads back as set, in the handler's relative units too; a flip during a fade keeps the new image
	[Fact]
	public void ALayersPositionReadsBackAsSetAndAFlipDuringAFadeKeepsTheNewImage()
	{
		Play("'1':[{'type':'portrait','value':'0:hero'},{'type':'text','value':'a'}]");
		SpriteCrossFader cross = GameObject.Find("LeftPortrait").GetComponent<SpriteCrossFader>();
		cross.setPositionAbsolute(50, -20);                  // the portrait's handler counts in relative units
		Vector3 relative = cross.getPosition();
		cross.handler.useAbsolutePosition = true;
		// The same absolute position must read back the same whichever units the handler counts
		// in.
		cross.setPositionAbsolute(50, -20);
		Assert.Equal(cross.getPosition().x, relative.x, 3);
		Assert.Equal(cross.getPosition().y, relative.y, 3);
		cross.handler.useAbsolutePosition = false;
		cross.setPosition(0.3f, 0.7f);
		Assert.Equal(0.3f, cross.getPosition().x, 3);
		Assert.Equal(0.7f, cross.getPosition().y, 3);

		Sprite villain = Resources.Load<Sprite>("villain");
		cross.fadeTo(villain, 1);
		EngineHost.RunFor(0.3f);
		// The flip starts 0.3 s into a 1 s fade. The texture slot must still hold the new image
		// afterwards.
		cross.flipHorizontal(0.2f);
		EngineHost.RunFor(0.5f);
		Assert.Same(villain.texture, cross.image.material.GetTexture("_TexA"));
		Assert.True(cross.isFlipped());
	}

	// a 3D background: a background named like one shows it (in that variation), another one leaves it
	[Fact]
	public void ABackgroundNamedLikeA3DBackgroundShowsItAndAnotherLeavesIt()
	{
		Play("'1':[{'type':'backgroundImage','value':'village_night','time':'0.2'},{'type':'text','value':'Night.'},{'type':'waitForTap'}," +
			"{'type':'backgroundImage','value':'bell_tower','time':'0.2'},{'type':'text','value':'Tower.'}]");
		EngineHost.RunFor(1);
		GameObject village = GameObject.Find("Canvas/Stage/Pan/Angle/Village");
		// A lower-case background name that matches the 3D background shows it, with that texture
		// as its variation.
		Assert.Equal("village_night", village.GetComponentInChildren<MeshRenderer>().material.GetTexture("_TexA").name);
		Tap();
		EngineHost.RunFor(1);
		Assert.False(village.activeSelf);
	}

	// a section number typed in, and the choices hidden by the book
	[Fact]
	public void ASectionInputLoadsTheTypedSectionAndHideOptionsTakesTheChoicesAway()
	{
		Play("'1':[{'type':'text','value':'Turn to a section.'},{'type':'sectioninput','value':{'link':'Your section'}}],'5':[{'type':'text','value':'Five.'}," +
			"{'type':'turnto','value':{'link':'Back','sectionID':'1'}},{'type':'waitForTap'},{'type':'hideOptions'},{'type':'text','value':'Gone.'}]");
		EngineHost.RunFor(1);
		Assert.Equal(new[] { "Turn to a section.", "Your section" }, Shown);
		// The section number goes in as typed text.
		Choice("Your section").GetComponentInChildren<InputField>().text = "5";
		Assert.True(EngineHost.Click(Choice("Your section").gameObject));
		Settle();
		EngineHost.RunFor(1);
		Assert.Equal(new[] { "Five.", "Back" }, Shown);

		Tap();
		EngineHost.RunFor(1);
		// hideOptions takes away the "Back" choice shown earlier in the section.
		Assert.Equal(new[] { "Gone." }, Shown);
	}

	// pooled boxes: a box with a button is made again from its pool though it never was a choice
	[Fact]
	public void APooledBoxWithAButtonIsMadeAgainThoughItNeverWasAChoice()
	{
		BuildScene();
		DialogBox template = OptionsArea.turnToTemplate["Plain"];
		Transform content = Object.FindObjectOfType<OptionsArea>().GetComponent<ScrollRect>().content;
		DialogBox box = template.makeDialogBox(content);
		box.gameObject.SetActive(false);
		// A deactivated box goes back to its pool, so the next make returns the same instance.
		Assert.Same(box, template.makeDialogBox(content));
	}

	[Fact]
	public void TheTitleAndThePopupsShowAndHideAndABookChunkTogglesOne()
	{
		const string question = "Would you like the font for dyslexic readers?", checking = "Checking for a new edition of the story...";
		const string warning = "The story could not be loaded. Check your connection and try again.";
		WriteBook("'1':[{'type':'NoBookWarning'},{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'NoBookWarning'},{'type':'text','value':'b'}]");
		BuildScene();
		Assert.Contains("Read the sample book", Shown);
		Assert.Contains(question, Shown);
		Press("RegularButton");
		EngineHost.RunFor(0.5f);
		Assert.DoesNotContain(question, Shown);
		// The -1 default tells an unset key apart from the 0 the Regular button stores.
		Assert.Equal(0, PlayerPrefs.GetInt("dyslexic", -1));

		Press("PlayButton");
		EngineHost.RunFor(0.5f);
		Assert.Contains(checking, Shown);
		Assert.DoesNotContain("Read the sample book", Shown);
		Assert.True(EngineHost.RunUntil(() => Shown.Contains("a"), 5));
		Settle();
		Assert.DoesNotContain(checking, Shown);
		Assert.Contains(warning, Shown);                   // shown by the book's chunk of its name

		Tap();                                               // the same chunk again hides it
		EngineHost.RunFor(0.5f);
		Assert.Contains("b", Shown);
		Assert.DoesNotContain(warning, Shown);
	}

	[Fact]
	public void TheClickHintShowsWhileTheStoryWaitsForATapAndGoesOnTheTap()
	{
		Play("'1':[{'type':'text','value':'A long sentence that takes its time.'},{'type':'waitForTap'},{'type':'text','value':'b'},{'type':'waitForAction'}]", false);
		EngineHost.RunFor(1);
		Assert.True(Typing);
		// There is no hint while the text types. It shows about a second after the story starts
		// waiting.
		Assert.Equal(0, Alpha("ClickHint"));
		Settle();
		EngineHost.RunFor(1.1f);
		Assert.Equal(1, Alpha("ClickHint"));

		Tap();
		EngineHost.RunFor(1.1f);
		// After the tap the story waits for an action, not a tap, so the hint stays hidden.
		Assert.Equal(0, Alpha("ClickHint"));
	}

	[Fact]
	public void TheScreenFadesOutAndInAndFlashesItsColour()
	{
		Play("'1':[{'type':'fadeOut','value':'1'},{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'fadeIn','value':'0.5'},{'type':'text','value':'b'}," +
			"{'type':'waitForTap'},{'type':'flash','value':'FF0000FF','time':'1'},{'type':'text','value':'c'}]");
		Image fader = GameObject.Find("ScreenFader").GetComponent<Image>();
		// "fadeOut" leaves the fader fully opaque black once the section is laid out.
		Assert.Equal(new Color(0, 0, 0, 1), fader.color);

		Tap();
		Assert.Equal(0, fader.color.a);

		Tap(false);
		EngineHost.RunFor(0.2f);
		Assert.True(fader.color.a > 0.5f);
		Assert.Equal(1, fader.color.r, 3);                  // "FF" is full red
		Assert.Equal(0, fader.color.g);
		EngineHost.RunFor(1);
		Assert.Equal(0, fader.color.a);

		CultureInfo culture = CultureInfo.CurrentCulture;   // a device that writes numbers with a decimal comma
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try { MercuryMouseActions.doChunk("fadeOut", new Dictionary<string, object> { { "type", "fadeOut" }, { "value", "0.5" } }); }
		finally { CultureInfo.CurrentCulture = culture; }
		EngineHost.RunFor(0.6f);
		// "0.5" must read as half a second and not 5 under a decimal comma, so after 0.6 s the
		// fade is complete.
		Assert.Equal(1, fader.color.a);
	}

	[Fact]
	public void APausedStageIgnoresTapsAndAHiddenOneHidesItsText()
	{
		Play("'1':[{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'text','value':'b'}]");
		ContentArea.pauseContent("main");
		Tap();
		// A tap while paused is dropped, not queued: after unpausing, one tap only reaches "b".
		Assert.Equal(new[] { "a" }, Shown);
		ContentArea.unpauseContent("main");
		Tap();
		Assert.Equal(new[] { "b" }, Shown);

		ContentArea.hideContent("main");
		EngineHost.RunFor(0.5f);
		// Hiding only hides the text. Unhiding shows the same text again.
		Assert.Empty(Shown);
		ContentArea.unhideContent("main");
		EngineHost.RunFor(0.5f);
		Assert.Equal(new[] { "b" }, Shown);
	}

	[Fact]
	public void InsertsShowTheVariantTheQuantityAndThePlayersName()
	{
		Play("'1':[{'type':'name','value':'The Lamplighter'},{'type':'pickup','value':{'gameID':'gold','qty':'4'}}," +
			"{'type':'conditionalText','gameID':'key/gold','value':'You hold a key./You count your coins./Your hands are empty.'},{'type':'waitForTap'}," +
			"{'type':'itemQuantity','value':'gold'},{'type':'waitForTap'},{'type':'playerName'},{'type':'waitForTap'},{'type':'playerFullName'}]");
		List<string> shown = new List<string> { Shown.Single() };
		for (int i = 0; i < 3; i++)
		{
			Tap();
			shown.Add(Shown.Single());
		}
		// With 4 gold and no key, the middle variant of "key/gold" is shown. The player's name
		// gives "Lamplighter", and the full name gives the whole name.
		Assert.Equal(new[] { "You count your coins.", "4", "Lamplighter", "The Lamplighter" }, shown);
	}

	// the image a stage layer shows: its texture's name once it has faded in, null when it shows nothing
	static string Showing(string layer)
	{
		SpriteCrossFader cross = GameObject.Find(layer).GetComponent<SpriteCrossFader>();
		// Only a fully faded-in layer counts as showing.
		bool shown = cross.GetComponent<CanvasGroup>().alpha == 1 && cross.isVisible() && cross.image.texture != null;
		return shown ? cross.image.texture.name : null;
	}

	[Fact]
	public void TheStageShowsBackgroundsPortraitsInTheirSlotsAndMovesTheCamera()
	{
		Play("'1':[{'type':'backgroundImage','value':'forest','time':'0.5'},{'type':'portrait','value':'hero'},{'type':'portrait','value':'villain'}," +
			"{'type':'title','value':'Hero'},{'type':'zoom','value':'1.5','time':'0.5'},{'type':'text','value':'a'},{'type':'waitForTap'}," +
			"{'type':'screenShake','value':'2'},{'type':'portrait','value':'2:hero'},{'type':'exitPortrait','value':'villain'},{'type':'text','value':'b'}]");
		Assert.Equal("forest", Showing("Background"));
		Assert.Equal(new[] { "hero", "villain", null }, new[] { "LeftPortrait", "MiddlePortrait", "RightPortrait" }.Select(Showing));
		Assert.Equal(new[] { "Hero", "a" }, Shown);
		Transform hero = GameObject.Find("LeftPortrait").transform, villain = GameObject.Find("MiddlePortrait").transform;
		// The speaker named by the title keeps scale 1, and the other portrait drops to 0.98.
		Assert.Equal(new[] { 1f, 0.98f }, new[] { hero.localScale.x, villain.localScale.x });   // the title's speaker in focus
		Assert.Equal(1.5f, GameObject.Find("Pan").transform.localScale.x);

		Tap(false);
		EngineHost.RunFor(0.3f);
		Assert.NotEqual(Vector3.zero, GameObject.Find("Shake").transform.localPosition);
		Settle();
		EngineHost.RunFor(0.5f);
		// When the shake ends it returns to zero.
		Assert.Equal(Vector3.zero, GameObject.Find("Shake").transform.localPosition);
		// "2:hero" moves the hero to the third slot, and the villain leaves.
		Assert.Equal(new[] { null, null, "hero" }, new[] { "LeftPortrait", "MiddlePortrait", "RightPortrait" }.Select(Showing));
	}

	[Fact]
	public void MarkedUpGlyphsMoveWhileEffectsAreOnAndTheOthersStay()
	{
		// Set before the book plays, so the effects start off.
		PlayerPrefs.SetInt("vfx", 0);
		Play("'1':[{'type':'text','value':'ab <wave>cd</wave> <shake>ef</shake> <pulse>gh</pulse>'},{'type':'waitForTap'}]");
		Assert.Equal(new[] { "ab cd ef gh" }, Shown);      // the markup is gone
		GlyphProbe probe = Object.FindObjectOfType<PortraitsArea>().dialog.textLabel.gameObject.AddComponent<GlyphProbe>();
		EngineHost.Step(2);
		List<Vector3[]> still = probe.quads;
		EngineHost.Step(10);
		Assert.Equal(still, probe.quads);                    // effects off: nothing moves

		PlayerPrefs.SetInt("vfx", 1);
		BBNotificationServer.instance.postNotification("VFXChange");
		HashSet<int> moved = new HashSet<int>();
		for (int frame = 0; frame < 20; frame++)
		{
			EngineHost.Step();
			for (int i = 0; i < still.Count; i++) if (!still[i].SequenceEqual(probe.quads[i])) moved.Add(i);
		}
		// There is one quad per character of "ab cd ef gh", spaces included, so c,d = 3,4, e,f =
		// 6,7 and g,h = 9,10. "ab" and the spaces stay still.
		Assert.Equal(new[] { 3, 4, 6, 7, 9, 10 }, moved.OrderBy(i => i));
	}
}

// Reads a rich text's glyph quads as they are drawn (added last, it sees what the other modifiers made of them).
public class GlyphProbe : RichTextModifier
{
	public List<Vector3[]> quads = new List<Vector3[]>();

	/// <summary>
	/// The list is replaced on every draw, so a reference kept from an earlier frame is a snapshot
	/// to compare against.
	/// </summary>
	public override void PostProcessAll(List<UIVertex[]> all)
	{
		quads = all.Select(quad => quad.Select(vertex => vertex.position).ToArray()).ToList();
	}
}
