/*
 * Checks the smaller components one rule at a time, each test building only the objects and
 * services it needs, running the engine host by frames or seconds and reading back transforms,
 * text, activity and sizes. Rect and Config set up sized rect objects and game config entries, and
 * Items fills a parent with sized children for the layout checks. The gamepad checks drive a whole
 * scene instead, through WriteBook, BuildScene, Press, ClickBook and Settle, and compare what
 * Shown lists. Expectations tied to the screen assume 1280x720 unless a test sets another size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rules the remaining components rest on: how 3D text is measured and filled, how the gamepad focus behaves,
// how fitting counts the fitted parents, when orientation objects show, how the layout helpers place and size,
// and what the utilities give back.
public class ComponentRuleTests : EngineTest
{
	// a new run of the program: no turn-to click in progress (a static, which outlives the engine's reset)
	public ComponentRuleTests() { BBActionGoBack._clicked = false; }

	/// <summary>
	/// Parents before sizing; a new RectTransform's anchors meet at one point, so sizeDelta is the
	/// rect's size and the layout checks can read sizes back from rect.
	/// </summary>
	static GameObject Rect(string name, float width, float height, GameObject parent = null)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		if (parent != null) go.transform.SetParent(parent.transform);
		go.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
		return go;
	}

	static void Config(string key, string value)
	{
		// The value comes first and the key second, the reverse of this helper's order.
		BBConfigManager.instance.addGameConfigEntryForKey(value, key, false);
	}

	// ---- scene objects shown by command or config ----

	[Fact]
	public void AHandlerStartedEarlyTakesItsParentAndTogglesItsGroupsWithoutACommand()
	{
		GameObject parent = Rect("Parent", 200, 100);
		GameObject child = Rect("Child", 10, 10, parent);
		child.transform.localPosition = new Vector3(50, 25, 0);
		GameObjectHandler handler = child.AddComponent<GameObjectHandler>();
		// The child sits at (50, 25) in a 200x100 parent, so its relative position is 50 / 200 =
		// 0.25 and 25 / 100 = 0.25, and taking it leaves the child where it was.
		handler.forceStart();                                            // before its own Start: the parent is its reference
		Assert.Equal(new Vector3(0.25f, 0.25f, 0), handler.relativePosition);
		Assert.Equal(new Vector3(50, 25, 0), child.transform.localPosition);

		handler.executeCommand(null);                                    // no command: no others to hide
		Assert.True(handler.isGroupToggled("Default"));
		handler.executeConfig("Intro");                                  // a group named with capitals: on, then off
		handler.executeConfig("Intro");
		Assert.False(handler.isGroupToggled("Intro"));
	}

	// ---- 3D text ----

	// hears the message a text mesh sends when its content changes
	public class MeshDisplay : MonoBehaviour
	{
		/// <summary>
		/// Counts updateMeshDisplay calls; the method is private, so it is reached only by name.
		/// </summary>
		public int updates;
		void updateMeshDisplay() { updates++; }
	}

	[Fact]
	public void AWrappedTextMeasuresMarkupAsTheTokensItStandsFor()
	{
		ComponentTests.Services();
		Config("tags to trim", "<b>,</b>");
		Config("tags to replace", "^,~");
		BBTextMeshWordWrap wrap = ComponentTests.Text3D<BBTextMeshWordWrap>("Wrapped");
		wrap.wrapWidth = 5;
		// With wrapWidth 5 the break falls after "see the", and the expected text keeps the
		// original tags; only the measuring uses the replacements.
		wrap.setContent("see the <b>lamp</b> now");      // measured as "see the ^lamp~ now": the tags count one character each
		Assert.Equal("see the\n<b>lamp</b> now", wrap.theMesh.text);
		Assert.Equal(2, wrap.lineCount);
	}

	[Fact]
	public void AWrappedTextStillWrapsWhenTheTagListsDoNotMatch()
	{
		ComponentTests.Services();
		Config("tags to trim", "<b>,</b>");
		Config("tags to replace", "^");                      // one short: an error is logged, the tags are left as they are
		BBTextMeshWordWrap wrap = ComponentTests.Text3D<BBTextMeshWordWrap>("Wrapped");
		wrap.wrapWidth = 5;
		// The content holds a ^ of its own; with the tag lists mismatched it is left as typed and
		// the text still wraps into two lines.
		wrap.setContent("the lamp is lit ^");
		Assert.Equal("the lamp\nis lit ^", wrap.theMesh.text);

		wrap.setContent("");                                 // no content: a placeholder, wrapped
		Assert.Equal("cannot\nfind\ncontent.", wrap.theMesh.text);
	}

	[Fact]
	public void ATextMeshTakesTheFontSettingsAndTellsItsObjectOfNewContent()
	{
		ComponentTests.Services();
		UnityEngine.Object.FindObjectOfType<BBFontController>().baseFontSize = 40;
		Assert.Equal(20f, BBFontController.pointSize(5));   // before anything asked for the font controller
		// Line spacing is read from a key ending in the font's name, here regular, so the new mesh
		// below gets 1.5.
		Config("font linespacing regular", "1.5");
		BBFontController.instance.currentFontAdjust = 2;
		BBTextMesh text = ComponentTests.Text3D<BBTextMesh>("Text");
		MeshDisplay display = text.gameObject.AddComponent<MeshDisplay>();
		Assert.Equal(("regular", 1.5f), (text.theMesh.font.name, text.theMesh.lineSpacing));

		text.setContent("lamp");
		Assert.Equal(("lamp", 3f, 1), (text.theMesh.text, text.theMesh.characterSize, display.updates));   // 1 + the font adjust
		text.transform.localScale = new Vector3(2, 2, 1);
		Assert.Equal((6f, 3f), (text.meshWidth(), text.meshHeight()));     // in the text's own units, whatever its scale
		text.setAlpha(0.25f);
		Assert.Equal(0.25f, text.theMesh.color.a);

		Config("font linespacing regular", "0");             // no setting for the font: the font controller's spacing
		text.setFont(new Font("regular"));
		Assert.Equal(0.9f, text.theMesh.lineSpacing);
	}

	[Fact]
	public void TextSettersLocalizersAndChangersFillTheirTextMesh()
	{
		ComponentTests.Services();
		BBTextMesh text = ComponentTests.Text3D<BBTextMesh>("Text");
		text.gameObject.SetActive(false);

		// Setting content on a setter turns its inactive text mesh back on before filling it.
		BBTextSetter setter = ComponentTests.Make<BBTextSetter>();
		setter.myText = text;
		setter.setContent("Chapter one");
		Assert.True(text.gameObject.activeSelf);
		Assert.Equal("Chapter one", text.theMesh.text);

		Config("title", "The Lamplighter");
		// The localizer looks its key up in the config, where Config just put the title, and
		// writes the value into its mesh.
		BBTextMeshLocalizer localizer = ComponentTests.Make<BBTextMeshLocalizer>();
		localizer.myMesh = text;
		localizer.key = "title";
		localizer.updateDisplay();
		Assert.Equal("The Lamplighter", text.theMesh.text);

		BBTextMeshChanger changer = ComponentTests.Make<BBTextMeshChanger>();
		changer.myMesh = text;
		EngineHost.Step();                                   // Start: it listens
		// The changer hears ChangeFacebookLoadingText and puts the notification's object into its
		// mesh.
		BBNotificationServer.instance.postNotification("ChangeFacebookLoadingText", "Connecting...");
		Assert.Equal("Connecting...", text.theMesh.text);
	}

	[Fact]
	public void ADriftingTextWaitsThenMovesByItsOffsetAndFadesOut()
	{
		ComponentTests.Services();
		GameObject textObject = new GameObject("Damage");
		textObject.AddComponent<TextMesh>().text = "-3";
		textObject.GetComponent<Renderer>().material = new Material(Shader.Find("GUI/Text Shader")) { color = new Color(1, 0, 0, 0.5f) };
		BBTextDrifter drifter = textObject.AddComponent<BBTextDrifter>();
		drifter.driftOffset = new Vector3(0, 2, 0);
		drifter.driftTime = 1;
		GameObject ended = null;
		drifter.driftDidEndAction = go => ended = go;

		// drift raises the alpha from the material's 0.5 to 1 before waiting.
		drifter.drift();
		Assert.Equal(1f, textObject.GetComponent<Renderer>().material.color.a);
		EngineHost.RunFor(0.9f);                             // still waiting (1 s)
		Assert.Equal(Vector3.zero, textObject.transform.localPosition);
		// At 1.5 s, half a second into a 1 s drift, the text is part-way up and part-faded.
		EngineHost.RunFor(0.6f);
		float y = textObject.transform.localPosition.y, alpha = textObject.GetComponent<Renderer>().material.color.a;
		Assert.True(y > 0 && y < 2 && alpha > 0 && alpha < 1, y + " " + alpha);
		// At 2.5 s the drift is over: moved by the full offset, fully faded, and driftDidEndAction
		// has been handed the text's object.
		EngineHost.RunFor(1);
		Assert.Equal(new Vector3(0, 2, 0), textObject.transform.localPosition);
		Assert.Equal(0f, textObject.GetComponent<Renderer>().material.color.a);
		Assert.Same(textObject, ended);
	}

	// ---- gamepad ----

	// the scene as the example builds it, with the question and its two choices on screen
	void Choices()
	{
		// Section 1 shows a question and two choices leading to sections 2 and 3; only section 2
		// has content, and one check below takes that choice.
		WriteBook("'1':[{'type':'text','value':'Where will you go?'},{'type':'turnto','value':{'link':'To the old mill','sectionID':'2'}}," +
			"{'type':'turnto','value':{'link':'Down to the cellar','sectionID':'3'}}],'2':[{'type':'text','value':'The mill wheel creaks.'}]");
		BuildScene();
		// The two presses and ClickBook go from the start screens into the book; RunFor(1) lets
		// the section's text and choices appear before any key is pressed.
		Press("RegularButton");
		Press("OkayButton");
		ClickBook();
		EngineHost.RunFor(1);
	}

	[Fact]
	public void TheFocusWrapsRoundTheChoices()
	{
		Choices();
		EngineHost.PressKey(KeyCode.W);                      // up with nothing focused: the last choice
		EngineHost.RunFor(0.2f);
		// Shown lists the screen's entries in order, with the focus marker right after the focused
		// choice; each key press is followed by 0.2 s of running before the check.
		Assert.Equal(new[] { "Where will you go?", "To the old mill", "Down to the cellar", "< gamepad focus" }, Shown);
		EngineHost.PressKey(KeyCode.S);                      // down from the last: the first
		EngineHost.RunFor(0.2f);
		Assert.Equal(new[] { "Where will you go?", "To the old mill", "< gamepad focus", "Down to the cellar" }, Shown);
		EngineHost.PressKey(KeyCode.D);                      // right goes on like down
		EngineHost.RunFor(0.2f);
		Assert.Equal(new[] { "Where will you go?", "To the old mill", "Down to the cellar", "< gamepad focus" }, Shown);
	}

	[Fact]
	public void ATapEndsGamepadModeAndAFirstAPressBringsTheFocusBack()
	{
		Choices();
		Tap();
		EngineHost.PressKey(KeyCode.S);                      // the gamepad is off: no focus
		EngineHost.RunFor(0.2f);
		Assert.Equal(new[] { "Where will you go?", "To the old mill", "Down to the cellar" }, Shown);
		EngineHost.PressKey(KeyCode.Return);                 // A turns it back on, on the first choice
		EngineHost.RunFor(0.2f);
		Assert.Equal(new[] { "Where will you go?", "To the old mill", "< gamepad focus", "Down to the cellar" }, Shown);
		// The first A only brings the focus back, so the book is still on section 1; the second
		// takes the focused first choice, and Settle lets section 2 come in.
		Assert.Equal(1, Layout.currentSectionID);
		EngineHost.PressKey(KeyCode.Return);
		EngineHost.RunFor(0.2f);
		Settle();
		Assert.Equal(2, Layout.currentSectionID);
	}

	// (the portraits stage itself goes on with the next text on the tap catcher's "Tapped", which A does not post)
	[Fact]
	public void WithNoChoiceFocusedAEndsTheLayoutsWaitForATap()
	{
		WriteBook("'1':[{'type':'text','value':'The lamps are lit.'},{'type':'waitForTap'},{'type':'text','value':'Night falls.'}]");
		BuildScene();
		Press("RegularButton");
		Press("OkayButton");
		ClickBook();
		Assert.Equal(new[] { "The lamps are lit." }, Shown);
		// waitForTap stops the layout after the first text with waitMode TAP, and A with no choice
		// focused sets it back to NONE.
		Assert.Equal(BBWaitMode.TAP, Layout.waitMode);
		EngineHost.PressKey(KeyCode.Return);
		EngineHost.RunFor(0.2f);
		Assert.Equal(BBWaitMode.NONE, Layout.waitMode);
	}

	[Fact]
	public void TheFocusPassesOverChoicesTheBookHides()
	{
		// The third choice is gated by the gatekey expression and, with onlyShowFiltered set
		// below, left off the screen, so the focus order has only two choices.
		WriteBook("'1':[{'type':'text','value':'Where will you go?'},{'type':'turnto','value':{'link':'To the old mill','sectionID':'2'}}," +
			"{'type':'turnto','value':{'link':'Down to the cellar','sectionID':'3'}}," +
			"{'type':'turnto','value':{'link':'Through the locked gate','sectionID':'4','expression':'gatekey'}}],'3':[{'type':'text','value':'The cellar is dark.'}]");
		BuildScene();
		UnityEngine.Object.FindObjectOfType<OptionsArea>().onlyShowFiltered = true;   // the gate's choice is hidden
		Press("RegularButton");
		Press("OkayButton");
		ClickBook();
		EngineHost.RunFor(1);
		Assert.Equal(new[] { "Where will you go?", "To the old mill", "Down to the cellar" }, Shown);
		EngineHost.PressKey(KeyCode.W);                      // up: the last choice shown
		EngineHost.RunFor(0.2f);
		Assert.Equal(new[] { "Where will you go?", "To the old mill", "Down to the cellar", "< gamepad focus" }, Shown);
		// A takes the focused last shown choice, to section 3, not the hidden gate.
		EngineHost.PressKey(KeyCode.Return);
		EngineHost.RunFor(0.2f);
		Settle();
		Assert.Equal(3, Layout.currentSectionID);
	}

	[Fact]
	public void GamepadActivatorsAndSpriteImagesShowWhatFitsTheInput()
	{
		GamepadController gamepad = ComponentTests.Make<GamepadController>();
		GameObject padHint = new GameObject("PressA"), touchHint = new GameObject("TapHere"), widget = new GameObject("Widget");
		GameObject holder = new GameObject("Hints");
		holder.SetActive(false);
		// withPad shows its list only with a gamepad active; withoutPad, with activeWithGamepad
		// left at its default, shows its list only without one. The sprite image hides its widget
		// while there is no gamepad.
		GamepadActivator withPad = holder.AddComponent<GamepadActivator>();
		withPad.activeWithGamepad = true;
		withPad.activateList = new List<GameObject> { padHint };
		GamepadActivator withoutPad = holder.AddComponent<GamepadActivator>();
		withoutPad.activateList = new List<GameObject> { touchHint };
		holder.AddComponent<GamepadSpriteImage>().theWidget = widget;

		// Turning the holder on runs each component's first check; after gamepadIsActive changes,
		// the two updateDisplay calls redo the activators'.
		holder.SetActive(true);                              // no gamepad yet
		Assert.Equal((false, true, false), (padHint.activeSelf, touchHint.activeSelf, widget.activeSelf));
		gamepad.gamepadIsActive = true;
		withPad.updateDisplay();
		withoutPad.updateDisplay();
		Assert.Equal((true, false), (padHint.activeSelf, touchHint.activeSelf));
	}

	[Fact]
	public void TheDesktopCursorFollowsTheMouseInPlaceOfTheSystemOne()
	{
		Camera camera = ComponentTests.Make<Camera>("Camera");
		camera.orthographicSize = 3.6f;                      // 100 pixels a unit on 1280x720
		camera.transform.position = new Vector3(10, 0, -10);
		GameObject cursors = new GameObject("Cursors");
		cursors.SetActive(false);
		MouseFollower follower = cursors.AddComponent<MouseFollower>();
		follower.camera = camera;
		follower.arrowCursor = new GameObject("Arrow");
		follower.rightFlipCursor = new GameObject("Right");
		follower.leftFlipCursor = new GameObject("Left");
		follower.currentCursor = follower.arrowCursor;
		// Activating the cursors object only after the camera and cursor objects are set lets the
		// follower find them from its first frame.
		cursors.SetActive(true);

		// At 100 pixels a unit, (740, 460) is 100 pixels right of and above the centre (640, 360),
		// one unit each way; the camera's own x of 10 does not enter the cursor's position.
		EngineHost.MouseTap(new Vector2(740, 460));
		EngineHost.Step(2);
		Assert.False(Cursor.visible);
		Assert.Equal((true, false), (follower.arrowCursor.activeSelf, follower.rightFlipCursor.activeSelf));
		Assert.Equal(new Vector3(1, 1, 0), follower.arrowCursor.transform.localPosition);   // 100 px right and up of the centre

		// Switching cursor hides the arrow and shows the right cursor, which the next frame moves
		// to the mouse's place.
		follower.changeToRightCursor();
		EngineHost.Step();
		Assert.Equal((false, true), (follower.arrowCursor.activeSelf, follower.rightFlipCursor.activeSelf));
		Assert.Equal(new Vector3(1, 1, 0), follower.rightFlipCursor.transform.localPosition);
	}

	// ---- screen fitting ----

	[Fact]
	public void FittingLetterboxesAndFillingCrops()
	{
		Rect portraitPage = new Rect(0, 0, 768, 1024);
		// Fitting takes the smaller scale, min(1280 / 768, 720 / 1024) = 0.703125, giving 540x720;
		// filling takes the larger, 1280 / 768, giving 1280 wide by about 1706.7 high.
		Assert.Equal(new Rect(0, 0, 540, 720), ResolutionAdjustment.fitToScreen(portraitPage));   // on 1280x720
		Assert.Equal(new Rect(0, 0, 1280, 1024 * 1280 / 768f), ResolutionAdjustment.fillScreen(portraitPage));
		Assert.Equal(new Rect(0, 0, 1280, 720), ResolutionAdjustment.fitToScreen(new Rect(0, 0, 640, 360)));
		// On a 1000x1000 screen a 100x200 rect fits at min(10, 5) = 5, giving 500x1000, and fills
		// at max(10, 5) = 10, giving 1000x2000.
		Assert.Equal(new Rect(0, 0, 500, 1000), ResolutionAdjustment.fitToScreen(new Rect(0, 0, 100, 200), 1000, 1000));
		Assert.Equal(new Rect(0, 0, 1000, 2000), ResolutionAdjustment.fillScreen(new Rect(0, 0, 100, 200), 1000, 1000));
	}

	[Fact]
	public void AFitterCountsOnlyTheScaleOfFittedParents()
	{
		GameObject root = new GameObject("Root");
		root.transform.localScale = new Vector3(5, 5, 1);    // not a fitter: left out
		GameObject fitted = new GameObject("Fitted");
		fitted.transform.SetParent(root.transform);
		fitted.AddComponent<ResolutionAdjustment>();
		fitted.transform.localScale = new Vector3(2, 2, 1);
		GameObject child = new GameObject("Child");
		child.transform.SetParent(fitted.transform);
		// Only the fitted parent's scale of 2 counts, not the root's 5, so the effective screen is
		// 1280 / 2 by 720 / 2.
		Assert.Equal(new Vector3(2, 2, 1), ResolutionAdjustment.resolutionScale(child.transform));
		Assert.Equal((640f, 360f), (ResolutionAdjustment.effectiveScreenWidth(child.transform), ResolutionAdjustment.effectiveScreenHeight(child.transform)));

		FitScreenRelative plain = child.AddComponent<FitScreenRelative>();
		plain.normalWidth = 640;
		plain.normalHeight = 360;
		// A 640x360 design against the full 1280x720 screen scales by 2; against the 640x360 its
		// fitted parent leaves, by 1.
		plain.BBAdjustToNewResolution();                     // against the whole screen
		Assert.Equal(new Vector3(2, 2, 1), child.transform.localScale);
		plain.useEffectiveScale = true;                      // against the screen the fitted parent leaves it
		plain.BBAdjustToNewResolution();
		Assert.Equal(new Vector3(1, 1, 1), child.transform.localScale);
	}

	[Fact]
	public void FittersAdjustAtStartWhenAskedAndOnEachNewResolution()
	{
		ComponentTests.Services();
		FitScreenRelative atStart = ComponentTests.Make<FitScreenRelative>("AtStart");
		atStart.adjustAtStart = true;
		atStart.normalWidth = 640;
		atStart.normalHeight = 480;
		FillScreenStretch stretch = ComponentTests.Make<FillScreenStretch>("Backdrop");
		FitScreenFEARHack hack = ComponentTests.Make<FitScreenFEARHack>("Page");
		FillScreenRelative fill = ComponentTests.Make<FillScreenRelative>("Fill");
		EngineHost.Step();
		// The one asked to adjust at start fits 640x480 into 1280x720 at min(2, 1.5) = 1.5; the
		// other three stay at one until a BBAdjustToNewResolution arrives.
		Assert.Equal(new Vector3(1.5f, 1.5f, 1), atStart.transform.localScale);
		Assert.Equal(new[] { Vector3.one, Vector3.one, Vector3.one }, new[] { stretch.transform.localScale, hack.transform.localScale, fill.transform.localScale });

		EngineHost.SetScreenSize(768, 1024);
		BBNotificationServer.instance.postNotification("BBAdjustToNewResolution");
		// On 768x1024 the 640x480 design scales by min(768 / 640, 1024 / 480) = 1.2.
		Assert.Equal(new Vector3(1.2f, 1.2f, 1), atStart.transform.localScale);
		Assert.Equal(new Vector3(768, 1024, 1), stretch.transform.localScale);   // a unit quad stretched over the screen
		Assert.Equal(new Vector3(1, 1, 1), hack.transform.localScale);           // its 768x1024 page fits a 768x1024 screen
		Assert.Equal(new Vector3(0.5f, 0.5f, 1), fill.transform.localScale);     // a 1536x2048 picture fills it at half size

		EngineHost.SetScreenSize(1280, 720);
		BBNotificationServer.instance.postNotification("BBAdjustToNewResolution");
		// Back on 1280x720 the 768x1024 page is held by the height, 720 / 1024.
		Assert.Equal(new Vector3(720f / 1024, 720f / 1024, 1), hack.transform.localScale);
	}

	[Fact]
	public void AStretchedQuadFollowsItsRectEveryFrame()
	{
		GameObject quad = Rect("Quad", 300, 200);
		quad.AddComponent<FillRectTransformStretch>();
		EngineHost.Step();
		// The scale matches the rect's size each frame, so a unit quad covers its rect, and a
		// later size change is followed on the next frame.
		Assert.Equal(new Vector3(300, 200, 1), quad.transform.localScale);
		quad.GetComponent<RectTransform>().sizeDelta = new Vector2(120, 80);
		EngineHost.Step();
		Assert.Equal(new Vector3(120, 80, 1), quad.transform.localScale);
	}

	// ---- orientation ----

	public class Mover : BBOrientationAnimation
	{
		/// <summary>
		/// Records each callback in order; the will entry notes isLandscape at that moment and the
		/// did entry notes Time.time, so the length of the change can be checked.
		/// </summary>
		public List<string> calls = new List<string>();
		public override void setupAnimation() { calls.Add("setup"); }
		public override void orientationPreChange() { calls.Add("pre"); }
		public override void orientationWillChange() { calls.Add("will " + BBOrientationController.instance.isLandscape); }
		public override void moveToLerp(float lerpValue) { calls.Add("lerp " + lerpValue.ToString("0.##")); }
		public override void orientationDidChange() { calls.Add("did " + Time.time.ToString("0.##")); }
	}

	[Fact]
	public void TheOrientationControllerTellsItsMoversOfAChangeInOrder()
	{
		ComponentTests.Services();
		ComponentTests.Make<BBOrientationController>();
		Mover mover = ComponentTests.Make<Mover>(), gone = ComponentTests.Make<Mover>();
		EngineHost.Step();
		// gone is destroyed after its first frame, so it receives setup and none of the change
		// calls.
		UnityEngine.Object.Destroy(gone.gameObject);
		EngineHost.SetScreenSize(1300, 720);                 // the same shape: nothing
		EngineHost.Step();
		Assert.Equal(new[] { "setup" }, mover.calls);

		float start = Time.time;
		EngineHost.SetScreenSize(720, 1280);
		EngineHost.RunFor(1);
		// On turning portrait, pre and will come first, isLandscape already reads False, and the
		// lerps start at 0, rise in order to 1, and the did call comes at least half a second
		// after the start.
		Assert.Equal(new[] { "setup", "pre", "will False", "lerp 0" }, mover.calls.Take(4));
		List<float> lerps = mover.calls.Where(c => c.StartsWith("lerp")).Select(c => float.Parse(c.Substring(5))).ToList();
		Assert.Equal(lerps.OrderBy(l => l), lerps);
		Assert.Equal(1f, lerps.Last());
		Assert.StartsWith("did", mover.calls.Last());
		Assert.True(float.Parse(mover.calls.Last().Substring(4)) >= start + 0.5f);
		Assert.Equal(new[] { "setup" }, gone.calls);
	}

	[Fact]
	public void TheScreenShapeTellsLandscapeWideAndTablet()
	{
		BBOrientationController orientation = ComponentTests.Make<BBOrientationController>();
		// The Select is lazy, so each size is set and read in turn only as Assert.Equal walks the
		// results. 1280x720 and 2560x1080 read as wide, 1024x768 and 768x1024 as tablets, and
		// 720x1280 as neither.
		var shapes = new[] { (1280, 720), (2560, 1080), (1024, 768), (768, 1024), (720, 1280) }.Select(size =>
		{
			EngineHost.SetScreenSize(size.Item1, size.Item2);
			return (orientation.isLandscape, orientation.isWide, orientation.isTablet);
		});
		Assert.Equal(new[] { (true, true, false), (true, true, false), (true, false, true), (false, false, true), (false, false, false) }, shapes);
	}

	[Fact]
	public void OrientationActivatorsShowTheirObjectInTheirShapesOnly()
	{
		ComponentTests.Services();
		ComponentTests.Make<BBOrientationController>();
		// Built inactive so the three flags are set before the activator's first check, which runs
		// when the object is turned on.
		BBOrientationActivator Activator(string name, bool landscape, bool tabletPortrait, bool phonePortrait)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			BBOrientationActivator a = go.AddComponent<BBOrientationActivator>();
			(a.activeInLandscape, a.activeInPortrait, a.activeInNonTabletPortrait) = (landscape, tabletPortrait, phonePortrait);
			go.SetActive(true);
			return a;
		}
		BBOrientationActivator landscape = Activator("Landscape", true, false, false), tablet = Activator("Tablet", false, true, false),
			phone = Activator("Phone", false, false, true);
		bool[] Showing() { return new[] { landscape, tablet, phone }.Select(a => a.gameObject.activeSelf).ToArray(); }
		EngineHost.Step();
		Assert.Equal(new[] { true, false, false }, Showing());
		EngineHost.SetScreenSize(768, 1024);                 // a desktop (the player here) keeps its landscape objects shown
		EngineHost.Step();
		// A tablet upright shows the tablet portrait object beside the landscape one.
		Assert.Equal(new[] { true, true, false }, Showing());
		EngineHost.SetScreenSize(720, 1280);
		EngineHost.Step();
		// A phone upright shows the phone portrait object beside the landscape one, and 1024x768
		// goes back to the landscape one alone.
		Assert.Equal(new[] { true, false, true }, Showing());
		EngineHost.SetScreenSize(1024, 768);
		EngineHost.Step();
		Assert.Equal(new[] { true, false, false }, Showing());

		PlayerPrefs.SetInt("BBSkinMode", 1);                 // the retro skin, which the landscape object is not for
		landscape.activeInRetro = false;
		EngineHost.SetScreenSize(1280, 720);
		EngineHost.Step();
		// With activeInRetro off, the landscape object hides even on a landscape screen.
		Assert.Equal(new[] { false, false, false }, Showing());
	}

	[Fact]
	public void AnOrientationActivatorCanSwitchItsChildrenOrRemoveItselfWhenNeverShown()
	{
		ComponentTests.Services();
		ComponentTests.Make<BBOrientationController>();
		GameObject panel = new GameObject("Panel");
		panel.SetActive(false);
		GameObject left = new GameObject("Left"), right = new GameObject("Right");
		left.transform.SetParent(panel.transform);
		right.transform.SetParent(panel.transform);
		BBOrientationActivator children = panel.AddComponent<BBOrientationActivator>();
		children.targetChildren = true;                      // portrait only (the defaults)
		panel.SetActive(true);
		// With targetChildren the panel itself stays active and its children are switched instead,
		// both off in landscape.
		Assert.Equal((true, false, false), (panel.activeSelf, left.activeSelf, right.activeSelf));

		GameObject never = new GameObject("Never");
		never.SetActive(false);
		BBOrientationActivator nowhere = never.AddComponent<BBOrientationActivator>();
		// With portrait turned off as well this activator can never show, and after a frame its
		// object is destroyed; Unity's overloaded == reports a destroyed object as null.
		nowhere.activeInPortrait = false;
		never.SetActive(true);
		EngineHost.Step();
		Assert.True(never == null);

		EngineHost.SetScreenSize(768, 1024);                 // a tablet held upright
		EngineHost.Step();
		Assert.Equal((true, true), (left.activeSelf, right.activeSelf));
	}

	[Fact]
	public void ANewOrientationActivatorChecksHalfASecondAfterStartAndOnANewResolution()
	{
		ComponentTests.Services();
		GameObject holder = new GameObject("Holder"), portraitArt = new GameObject("PortraitArt");
		BBNewOrientationActivator activator = holder.AddComponent<BBNewOrientationActivator>();
		activator.target = portraitArt;                      // portrait only (the defaults)
		// The target stays as it was for the first 0.4 s; the check half a second after Start
		// hides it on the landscape screen.
		EngineHost.RunFor(0.4f);
		Assert.True(portraitArt.activeSelf);
		EngineHost.RunFor(0.2f);
		Assert.False(portraitArt.activeSelf);

		EngineHost.SetScreenSize(720, 1280);
		// A portrait screen plus the notification shows the target again at once, with no
		// half-second wait.
		BBNotificationServer.instance.postNotification("BBAdjustToNewResolution");   // as ResolutionController posts it
		Assert.True(portraitArt.activeSelf);
	}

	// ---- layout helpers ----

	static List<RectTransform> Items(GameObject parent, params (float, float)[] sizes)
	{
		// n is captured by the lambda, so children are named Item1, Item2 and so on in order, and
		// ToList creates them all within this call.
		int n = 0;
		return sizes.Select(size => Rect("Item" + ++n, size.Item1, size.Item2, parent).GetComponent<RectTransform>()).ToList();
	}

	[Fact]
	public void AHorizontalLayoutPlacesItsShownChildrenSideBySideAndFollowsChanges()
	{
		GameObject row = Rect("Row", 600, 100);
		List<RectTransform> items = Items(row, (100, 50), (100, 50), (100, 50));
		Rect("Ignored", 500, 500, row).tag = "IgnoreFitterAndLayout";
		ContentLayout layout = row.AddComponent<ContentLayout>();
		layout.layoutType = ContentLayoutType.Horizontal;
		EngineHost.Step();
		// Three 100-wide children make a 300-wide row centred on zero, at 100, 0 and -100. The
		// scale is 600 / 300 = 2, which the 50 high in 100 also allows. The tagged 500x500 child
		// is left out of both placing and sizing.
		Assert.Equal(new[] { 100f, 0f, -100f }, items.Select(i => i.localPosition.x));   // first on the right
		Assert.Equal(600f / 300f, row.transform.localScale.x);

		items[1].gameObject.SetActive(false);
		EngineHost.Step();
		Assert.Equal(new[] { 50f, -50f }, new[] { items[0], items[2] }.Select(i => i.localPosition.x));
		Assert.Equal(2f, row.transform.localScale.x);           // 200 wide would take scale 3, but 50 high fits 100 at 2

		items.Add(Rect("Item4", 100, 50, row).GetComponent<RectTransform>());   // a new child is picked up
		EngineHost.Step();
		Assert.Equal(new[] { 100f, 0f, -100f }, new[] { items[0], items[2], items[3] }.Select(i => i.localPosition.x));
	}

	[Fact]
	public void ALayoutLeavesItsPaddingAtBothEnds()
	{
		GameObject list = Rect("List", 200, 380);
		List<RectTransform> items = Items(list, (100, 100), (100, 100), (100, 100));
		ContentLayout layout = list.AddComponent<ContentLayout>();
		layout.spacing = 10;
		layout.padding = 20;                                 // 360 high in all
		EngineHost.Step();
		// 20 + 100 + 10 + 100 + 10 + 100 + 20 = 360, centred on zero, so it spans ±180: the first
		// item's top is 20 below 180 and the last one's bottom 20 above -180, whatever the 380 of
		// the rect.
		Assert.Equal(180f - 20f, items[0].localPosition.y + 50);        // the first child's top
		Assert.Equal(-180f + 20f, items[2].localPosition.y - 50);       // the last one's bottom
	}

	[Fact]
	public void AGridTakesTheRowsThatBestFitItsRectAndCentresTheLastRow()
	{
		GameObject grid = Rect("Grid", 300, 200);
		List<RectTransform> items = Items(grid, (100, 100), (100, 100), (100, 100), (100, 100), (100, 100));
		grid.AddComponent<ContentLayout>().layoutType = ContentLayoutType.Grid;
		EngineHost.Step();
		// Five 100x100 items in a 300x200 rect take two rows, three across at y 50 and two centred
		// at y -50; 300x200 fits exactly, so the scale is 1.
		Assert.Equal(new[] { (100f, 50f), (0f, 50f), (-100f, 50f), (50f, -50f), (-50f, -50f) }, items.Select(i => (i.localPosition.x, i.localPosition.y)));
		Assert.Equal(1f, grid.transform.localScale.x);

		GameObject wide = Rect("Wide", 400, 200);               // four tall cards in a wide rect: one row, full size
		List<RectTransform> cards = Items(wide, (100, 200), (100, 200), (100, 200), (100, 200));
		wide.AddComponent<ContentLayout>().layoutType = ContentLayoutType.Grid;
		// Four 100x200 cards make one 400x200 row, which fills the 400x200 rect at scale 1 with
		// every card at y 0.
		EngineHost.Step();
		Assert.Equal(1f, wide.transform.localScale.x);
		Assert.Equal(new[] { 0f, 0f, 0f, 0f }, cards.Select(c => c.localPosition.y));
	}

	[Fact]
	public void AScrollContentFitterSizesItsContentAndLeavesTheScrollWhereThePlayerPutsIt()
	{
		GameObject view = Rect("View", 300, 200);
		ScrollRect scroll = view.AddComponent<ScrollRect>();
		GameObject content = Rect("Content", 300, 10, view);
		scroll.content = content.GetComponent<RectTransform>();
		List<RectTransform> items = Items(content, (300, 100), (300, 100), (300, 100));
		ScrollContentFitter fitter = content.AddComponent<ScrollContentFitter>();
		fitter.spacing = 10;
		fitter.padding = 10;
		EngineHost.Step();
		// 10 + 100 + 10 + 100 + 10 + 100 + 10 = 340 high, so the content spans ±170 with the
		// padding inside each end.
		Assert.Equal(340f, content.GetComponent<RectTransform>().rect.height);
		Assert.Equal(170f - 10f, items[0].localPosition.y + 50);
		Assert.Equal(-170f + 10f, items[2].localPosition.y - 50);
		Assert.True(scroll.vertical);

		scroll.verticalNormalizedPosition = 0.3f;            // the player scrolls
		// Three more frames leave the scroll at 0.3, so refitting does not reset it.
		EngineHost.Step(3);
		Assert.Equal(0.3f, scroll.verticalNormalizedPosition);

		GameObject strip = Rect("Strip", 200, 100);           // the same across
		ScrollRect across = strip.AddComponent<ScrollRect>();
		GameObject row = Rect("Row", 10, 100, strip);
		across.content = row.GetComponent<RectTransform>();
		List<RectTransform> cards = Items(row, (100, 100), (100, 100));
		ScrollContentFitter rowFitter = row.AddComponent<ScrollContentFitter>();
		(rowFitter.fitType, rowFitter.spacing, rowFitter.padding) = (ScrollContentFitterType.HORIZONTAL, 10, 10);
		EngineHost.Step();
		// Across, 10 + 100 + 10 + 100 + 10 = 230 wide; half is 115, and 115 - 10 - 50 puts the
		// card centres at ±55.
		Assert.Equal(230f, row.GetComponent<RectTransform>().rect.width);
		Assert.Equal(new[] { 55f, -55f }, cards.Select(c => c.localPosition.x));   // the first on the right, as ContentLayout
		across.horizontalNormalizedPosition = 0.6f;
		EngineHost.Step(3);
		Assert.Equal(0.6f, across.horizontalNormalizedPosition);

		GameObject list = Rect("List", 300, 10, Rect("ListView", 300, 200));   // a list picked by hand: the middle row left out
		list.transform.parent.gameObject.AddComponent<ScrollRect>();
		List<RectTransform> rows = Items(list, (300, 100), (300, 100), (300, 100));
		list.AddComponent<ScrollContentFitter>().children = new List<RectTransform> { rows[0], rows[2] };
		// Only the two listed rows count; 100 + 100 = 200 shows the default spacing and padding
		// add nothing here.
		EngineHost.Step(2);
		Assert.Equal(200f, list.GetComponent<RectTransform>().rect.height);
	}

	[Fact]
	public void ImageFittersKeepTheSpritesAspect()
	{
		GameObject canvas = Rect("Canvas", 800, 600);
		canvas.AddComponent<Canvas>();
		Sprite wideSprite = Sprite.Create(new Texture2D(200, 100), new Rect(0, 0, 200, 100), new Vector2(0.5f, 0.5f));
		Image Picture(string name, float width, float height)
		{
			Image image = Rect(name, width, height, canvas).AddComponent<Image>();
			image.sprite = wideSprite;
			return image;
		}
		// The sprite is 200x100, twice as wide as high: 300 wide gives 150 high, 90 high gives 180
		// wide, 400 wide gives 200 high, and 2000 wide would give 1000 high but is capped at half
		// the 600 canvas, 300.
		Image byWidth = Picture("ByWidth", 300, 10), byHeight = Picture("ByHeight", 10, 90), sized = Picture("Sized", 400, 10), capped = Picture("Capped", 2000, 10);
		byWidth.gameObject.AddComponent<ImageFitter>();
		byHeight.gameObject.AddComponent<ImageFitter>().fitterType = ImageFitterType.ResizeWidthFromHeight;
		sized.gameObject.AddComponent<ImageSizeFitter>().resizeVertical = true;
		ImageSizeFitter cap = capped.gameObject.AddComponent<ImageSizeFitter>();
		(cap.resizeVertical, cap.capAtScreenHeight, cap.relativeHeightCap) = (true, true, 0.5f);
		EngineHost.Step();
		Assert.Equal(new Vector2(300, 150), byWidth.rectTransform.rect.size);
		Assert.Equal(new Vector2(180, 90), byHeight.rectTransform.rect.size);
		Assert.Equal(new Vector2(400, 200), sized.rectTransform.rect.size);
		Assert.Equal(new Vector2(2000, 300), capped.rectTransform.rect.size);   // half the canvas, not 1000
	}

	[Fact]
	public void CamerasAndViewportLocationsFollowTheScreen()
	{
		Camera camera = ComponentTests.Make<Camera>("Camera");
		camera.gameObject.AddComponent<PixelPerfectCamera>();
		EngineHost.Step();
		// The orthographic size is half the screen's height at 100 pixels a unit: 720 / 2 / 100 =
		// 3.6, then 1080 / 2 / 100 = 5.4.
		Assert.Equal(3.6f, camera.orthographicSize);         // half the screen's height at 100 pixels a unit
		EngineHost.SetScreenSize(1920, 1080);
		EngineHost.Step();
		Assert.Equal(5.4f, camera.orthographicSize);

		GameObject marker = new GameObject("Marker");
		marker.transform.SetParent(camera.transform);
		// The marker sits halfway from the centre to the right edge and to the bottom edge;
		// getViewportLocation measures from the centre, so it reads 0.25 and -0.25.
		marker.transform.position = new Vector3(camera.orthographicSize * 1920 / 1080 / 2, -camera.orthographicSize / 2, 0);
		ViewportLocation location = marker.AddComponent<ViewportLocation>();
		Assert.Equal(new Vector3(0.25f, -0.25f, 0), location.getViewportLocation());   // the camera found above it
		Assert.Same(camera, location.myCamera);
		Assert.Equal(location.getViewportLocation(), ViewportLocation.viewportLocationFromTransform(marker.transform));
	}

	/// <summary>
	/// Turns Euler z from 0..360 into -180..180, so a swing below zero reads as a negative angle.
	/// </summary>
	static float ZAngle(Transform t) { float z = t.localEulerAngles.z; return z > 180 ? z - 360 : z; }

	[Fact]
	public void SpinnersTurnAtTheirSpeedAndADangleSwingsWithinItsAngle()
	{
		AutoRotate rotate = ComponentTests.Make<AutoRotate>();
		float start = rotate.transform.localEulerAngles.z;
		rotate.speed = 90;
		EngineHost.RunFor(1);
		// 90 degrees a second for 1 s turns 90 degrees, taken modulo 360 as Euler angles are.
		Assert.Equal((start + 90) % 360, rotate.transform.localEulerAngles.z, 2);

		BBSpinner spinner = ComponentTests.Make<BBSpinner>();   // -10 degrees a second
		EngineHost.RunFor(3);
		Assert.Equal(-30f, ZAngle(spinner.transform), 2);

		GameObject sign = new GameObject("Sign");
		sign.SetActive(false);
		sign.transform.localEulerAngles = new Vector3(0, 0, 20);
		AutoDangle dangle = sign.AddComponent<AutoDangle>();
		dangle.speed = 40;
		sign.SetActive(true);
		// The dangle takes its maximum from the starting z of 20 when it is first turned on.
		Assert.Equal(20f, dangle.maxAngle, 3);
		List<float> angles = new List<float>();
		// Over 300 frames at speed 40 the sign swings within about ±20 degrees, going past 18 each
		// way and still moving on the last frame.
		for (int i = 0; i < 300; i++) { EngineHost.Step(); angles.Add(ZAngle(sign.transform)); }
		Assert.True(angles.All(a => Math.Abs(a) <= 21), string.Join(" ", angles));
		Assert.True(angles.Min() < -18 && angles.Max() > 18);     // all the way one way, then back
		Assert.True(angles.Last() != angles[angles.Count - 2]);
	}

	// ---- showing and hiding ----

	// a fade run with a time of its own and cut short: the next one takes the animator's own time again
	[Fact]
	public void AnAnimationCutShortLeavesItsOwnTimeToTheNext()
	{
		GameObject box = Rect("Box", 100, 100, Rect("Canvas", 800, 600));
		box.SetActive(false);
		CanvasGroup group = box.AddComponent<CanvasGroup>();
		box.AddComponent<FadeObjectAnimator>().time = 0.5f;
		box.SetActive(true);
		EngineHost.Step();
		GameObjectHandler handler = box.GetComponent<GameObjectHandler>();
		// The first run asks for 5 s; the second, 0.2 s later and with no time given, must use the
		// animator's 0.5 s, so 0.6 s later the alpha is back at 1.
		handler.runAnimations("Default", true, null, 5f);
		EngineHost.RunFor(0.2f);
		handler.runAnimations("Default", true);
		EngineHost.RunFor(0.6f);
		Assert.Equal(1f, group.alpha);
	}

	// a group shown while a config is on, and taking clicks only then: off from the start, it takes none
	[Fact]
	public void AGroupHiddenByItsConfigFromTheStartTakesNoClicks()
	{
		Make<BBNotificationServer>();
		Make<BBConfigManager>();
		GameObject extras = new GameObject("Extras");
		extras.AddComponent<CanvasGroup>();
		Button more = Rect("More", 100, 50, extras).AddComponent<Button>();
		ShowIfConfig show = extras.AddComponent<ShowIfConfig>();
		(show.configToWatch, show.modifyInteractable) = ("show extras", true);
		EngineHost.Step();
		// With the config unset the group starts hidden at alpha 0 and, because modifyInteractable
		// is set, the button takes no click; Click returns whether it did.
		Assert.Equal(0f, extras.GetComponent<CanvasGroup>().alpha);
		Assert.False(EngineHost.Click(more.gameObject));
		Config("show extras", "YES");
		BBNotificationServer.instance.postNotification("BBConfigDidUpdate");
		// After the config reads YES and BBConfigDidUpdate is posted, the group shows and the
		// button takes the click.
		Assert.True(EngineHost.Click(more.gameObject));
	}

	// ---- utilities ----

	[Fact]
	public void AHashTableFollowsKeyPaths()
	{
		Dictionary<string, object> source = new Dictionary<string, object>
		{
			{ "player", new Dictionary<string, object> { { "stats", new Dictionary<string, object> { { "life", 12.0 } } }, { "name", "Ada" } } },
		};
		BBHashTable table = new BBHashTable(source);
		// Dots split the key path into nested lookups; a missing key, or a step into a value that
		// is not a table, gives null.
		Assert.Equal(12.0, table.valueForKeyPath("player.stats.life"));
		Assert.Equal("Ada", table.valueForKeyPath("player.name"));
		Assert.Null(table.valueForKeyPath("player.name.first"));   // through a value that is not a table
		Assert.Null(table.valueForKeyPath("player.luck"));
		Assert.Null(table.valueForKeyPath("enemy.stats"));

		BBHashTable more = new BBHashTable { { "player", "Bo" }, { "turn", 3.0 } };
		table.addEntries(more);
		// addEntries overwrites player with Bo in the table, while source keeps its dictionary for
		// player, so the table holds entries of its own.
		Assert.Equal(("Bo", 3.0), (table["player"], table["turn"]));
		Assert.True(table.Contains("Bo"));                   // values, not keys
		Assert.False(table.Contains("turn"));
		Assert.True(source.ContainsKey("player") && source["player"] is Dictionary<string, object>);   // the source is left as it was
	}

	[Fact]
	public void AByteArrayGivesBackTheBytesWrittenInOrder()
	{
		ByteArray bytes = new ByteArray();
		Assert.Empty(bytes.GetAllBytes());
		bytes.writeByte(0x47);
		bytes.writeByte(0x41);
		// GetAllBytes gives the bytes back in the order they were written.
		Assert.Equal(new byte[] { 0x47, 0x41 }, bytes.GetAllBytes());
		bytes.writeByte(0xFF);                               // reading does not stop later writes
		Assert.Equal(new byte[] { 0x47, 0x41, 0xFF }, bytes.GetAllBytes());
	}

	[Fact]
	public void BitmapDataReadsPixelsFromTheBottomLeftAndClampsAtTheEdges()
	{
		Texture2D texture = new Texture2D(3, 2);
		Color[] pixels = Enumerable.Range(0, 6).Select(i => new Color(i / 10f, 0, 0, 1)).ToArray();
		texture.SetPixels(pixels);
		BitmapData bitmap = new BitmapData(texture);
		Assert.Equal((3, 2), (bitmap.width, bitmap.height));
		// Pixels are laid out from the bottom-left row by row, index y * 3 + x, so (2, 1) is pixel
		// 5. Out-of-range coordinates clamp to the edge: (1, 9) reads (1, 1), pixel 4; (-4, 7)
		// reads (0, 1), pixel 3; (5, -1) reads (2, 0), pixel 2.
		Assert.Equal(pixels[0], bitmap.getPixelColor(0, 0));
		Assert.Equal(pixels[5], bitmap.getPixelColor(2, 1));
		Assert.Equal(pixels[4], bitmap.getPixelColor(1, 9));  // above the top: the top row
		Assert.Equal(pixels[3], bitmap.getPixelColor(-4, 7));
		Assert.Equal(pixels[2], bitmap.getPixelColor(5, -1));
	}
}
