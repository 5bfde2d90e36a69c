using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The remaining components, one test a job: 3D text (54), gamepad focus on the choices (72), screen fitting (74),
// orientation activators (75), layout helpers (76) and the small utilities (80). The ones the game's scene holds
// run in the scene as the example builds it; the others on GameObjects of their own, through the frame loop.
public class ComponentTests : EngineTest
{
	// a new run of the program: no turn-to click in progress (a static, which outlives the engine's reset)
	public ComponentTests() { BBActionGoBack._clicked = false; }

	// The engine's services that components read: notifications, config, fonts (a regular default font) and the
	// animation curves.
	public static void Services()
	{
		GameObject services = new GameObject("Services");
		services.AddComponent<BBNotificationServer>();
		services.AddComponent<BBConfigManager>();
		BBFontController fonts = services.AddComponent<BBFontController>();
		fonts.regularFont = fonts.defaultFont = new Font("regular");
		BBAnimationHelper animation = services.AddComponent<BBAnimationHelper>();
		animation.linear = AnimationCurve.Linear(0, 0, 1, 1);
		animation.easeInEaseOut = AnimationCurve.EaseInOut(0, 0, 1, 1);
		animation.easeIn = AnimationCurve.Linear(0, 0, 1, 1);
	}

	// A 3D text of this kind: a TextMesh of font size 10 (one unit a line, half a unit a character at character size 1).
	public static T Text3D<T>(string name) where T : BBTextMesh
	{
		GameObject textObject = new GameObject(name);
		textObject.AddComponent<TextMesh>().fontSize = 10;
		return textObject.AddComponent<T>();
	}

	// the sample book's first section as the stage tests play it: a question and its choices
	protected void PlayChoices()
	{
		WriteBook("'1':[{'type':'text','value':'Where will you go?'},{'type':'turnto','value':{'link':'To the old mill','sectionID':'2'}}," +
			"{'type':'turnto','value':{'link':'Down to the cellar','sectionID':'3'}}],'2':[{'type':'text','value':'The mill wheel creaks.'}]," +
			"'3':[{'type':'text','value':'The cellar is dark.'}]");
		BuildScene();
		Press("RegularButton");
		Press("OkayButton");
		ClickBook();
		Assert.True(EngineHost.RunUntil(() => Alpha("NewBookCheck") == 0, 2));
		EngineHost.RunFor(1);                                // the choices slide in
	}

	[Fact]
	public void TextMeshesWrapShrinkAndMaskTheirText()
	{
		Services();
		BBTextMeshWordWrap wrap = Text3D<BBTextMeshWordWrap>("Wrapped");
		// at half a unit a character, width 5 holds ten characters; "the lamp is" is eleven, so
		// the first line breaks after "lamp"
		wrap.wrapWidth = 5;                                  // ten characters
		wrap.setContent("the lamp is lit over the quiet mill");
		Assert.Equal("the lamp\nis lit\nover the\nquiet mill", wrap.theMesh.text);
		Assert.Equal(4, wrap.lineCount);
		Assert.Equal(1 + 3 * 0.9f, wrap.wrapHeight, 3);      // the font controller's line spacing

		BBTextMeshWordScale scaled = Text3D<BBTextMeshWordScale>("Scaled");
		scaled.scaleWidth = 20;
		scaled.setContent("Harrow");                         // 30 units wide at size 10: shrunk to 6
		Assert.Equal(("Harrow", 6f, 6f), (scaled.theMesh.text, scaled.theMesh.characterSize, scaled.scaleHeight));

		BBTextMeshPassword password = Text3D<BBTextMeshPassword>("Password");
		password.scaleWidth = 20;
		password.setContent("secret");
		// the mesh shows one star per character while rawContent keeps the typed text; "secret"
		// has as many characters as "Harrow", so it shrinks to the same size
		Assert.Equal(("******", "secret", 6f), (password.theMesh.text, password.rawContent, password.theMesh.characterSize));
		// a refresh must not mask the stars a second time; it works from rawContent
		password.refreshWrap();                              // masked again from the password itself
		Assert.Equal(("******", "secret"), (password.theMesh.text, password.rawContent));
	}

	[Fact]
	public void TheGamepadMovesTheFocusAmongTheChoicesAndAPressesTheFocusedOne()
	{
		PlayChoices();
		Assert.Equal(new[] { "Where will you go?", "To the old mill", "Down to the cellar" }, Shown);

		EngineHost.PressKey(KeyCode.S);                      // D-pad down: the first choice
		EngineHost.RunFor(0.2f);
		// the focus marker follows the focused choice in the shown list
		Assert.Equal(new[] { "Where will you go?", "To the old mill", "< gamepad focus", "Down to the cellar" }, Shown);
		EngineHost.PressKey(KeyCode.S);
		EngineHost.RunFor(0.2f);
		Assert.Equal(new[] { "Where will you go?", "To the old mill", "Down to the cellar", "< gamepad focus" }, Shown);

		EngineHost.PressKey(KeyCode.Return);                 // A
		EngineHost.RunFor(0.2f);
		Settle();
		EngineHost.RunFor(0.5f);
		Assert.Equal(3, Layout.currentSectionID);
		Assert.Equal(new[] { "The cellar is dark." }, Shown);
		// been_1 marks the first section as visited; chosen_1_2 is its second choice, the one
		// pressed
		Assert.Equal(new[] { 1, 0, 1 }, new[] { "been_1", "chosen_1_1", "chosen_1_2" }.Select(Character.inventoryItemQuantity));
	}

	[Fact]
	public void TheStageFitsTheScreenAndItsBackgroundsFillItWhenTheResolutionChanges()
	{
		BuildScene();
		Transform stage = GameObject.Find("Stage").transform, backgrounds = stage.Find("Pan/Angle");
		Assert.Equal((1f, 1f), (stage.localScale.x, backgrounds.localScale.x));

		// the 1280x720 stage fits a 720-wide screen at 720 / 1280 = 0.5625, so it is 405 pixels
		// high
		EngineHost.SetScreenSize(720, 1280);                 // turned to portrait: 1280x720 fits at 720 wide
		EngineHost.RunFor(0.2f);
		Assert.Equal(new Vector3(0.5625f, 0.5625f, 1), stage.localScale);
		// to fill 1280 pixels, the backgrounds scale by 1280 / 0.5625 / 720 ≈ 3.16, uniformly
		Assert.Equal(1280f / 0.5625f / 720f, backgrounds.localScale.y, 4);   // fills the screen's height, cropped at the sides
		Assert.Equal(backgrounds.localScale.y, backgrounds.localScale.x);

		// exactly twice 1280x720: the stage doubles and the backgrounds need no extra scale
		EngineHost.SetScreenSize(2560, 1440);
		EngineHost.RunFor(0.2f);
		Assert.Equal(new Vector3(2, 2, 1), stage.localScale);
		Assert.Equal(new Vector3(1, 1, 1), backgrounds.localScale);
	}

	[Fact]
	public void TheRotateHintShowsOnlyOnAPortraitScreen()
	{
		BuildScene();
		GameObject hint = GameObject.Find("Canvas").transform.Find("RotateHint").gameObject;
		Assert.False(hint.activeSelf);

		EngineHost.SetScreenSize(720, 1280);
		// one frame is enough for the activator to follow the new screen
		EngineHost.Step();
		Assert.True(hint.activeSelf);
		Assert.Contains("Turn the screen sideways for the whole picture.", Shown);

		EngineHost.SetScreenSize(1280, 720);
		EngineHost.Step();
		Assert.False(hint.activeSelf);
	}

	[Fact]
	public void AContentLayoutStacksItsChildrenAndScalesToItsRect()
	{
		GameObject list = new GameObject("List", typeof(RectTransform));
		list.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 400);
		List<RectTransform> items = Enumerable.Range(1, 3).Select(i =>
		{
			RectTransform item = new GameObject("Item" + i, typeof(RectTransform)).GetComponent<RectTransform>();
			item.SetParent(list.transform);
			item.sizeDelta = new Vector2(100, 100);
			return item;
		}).ToList();
		ContentLayout layout = list.AddComponent<ContentLayout>();
		layout.spacing = 10;
		EngineHost.Step();

		// three items of 100 and two gaps of 10 make 320; centred, they sit at +110, 0 and -110
		Assert.Equal(new[] { 110f, 0f, -110f }, items.Select(item => item.localPosition.y));   // 320 high, top to bottom
		// the height fits at 400 / 320 = 1.25; x takes the same scale, though the width alone
		// would allow 2
		Assert.Equal(400f / 320f, list.transform.localScale.y);
		Assert.Equal(list.transform.localScale.y, list.transform.localScale.x);
	}

	[Fact]
	public void AnArrayListDeepCopyIsEqualButSeparate()
	{
		BBArrayList original = new BBArrayList { "lamp", 2.0, new Dictionary<string, object> { { "key", new List<object> { "brass" } } } };
		BBArrayList copy = original.DeepCopy();
		Assert.Equal(BBJSONParser.JsonEncode(original), BBJSONParser.JsonEncode(copy));

		((List<object>)((Dictionary<string, object>)copy[2])["key"]).Add("iron");
		copy[0] = "oil";
		Assert.Equal("[\"lamp\",2.0,{\"key\":[\"brass\"]}]", BBJSONParser.JsonEncode(original));
	}
}
