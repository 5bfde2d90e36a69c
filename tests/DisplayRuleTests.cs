/*
 * Tests the rich-text display and the story stage by building components on fresh objects,
 * stepping the engine host and comparing what comes out. Markup parsing is checked directly on
 * RichTextParser output. Modifier call order is checked through HookLog, whose instances all write
 * into one static list under their own labels. Typing time is checked through
 * RichTextModifierTeletype. The stage and choice tests go through the book-writing and scene
 * helpers inherited from EngineTest, which resets the engine before each test.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rules the story display rests on: markup parsing, the order modifiers are called in, typing times, the order
// the stage runs its chunks in, and the conditions on choices.
public class DisplayRuleTests : EngineTest
{
	/// <summary>
	/// Fails the test at the call if the element is not a Tag, so later lines can use the tag's
	/// members directly.
	/// </summary>
	static RichTextParser.Tag TagOf(RichTextParser.Element element) { return Assert.IsType<RichTextParser.Tag>(element); }
	/// <summary>
	/// Comparing unparsed texts checks where the string was split and that no characters were lost
	/// between elements.
	/// </summary>
	static string[] Texts(IEnumerable<RichTextParser.Element> elements) { return elements.Select(e => e.GetFullUnparsedText()).ToArray(); }

	[Fact]
	public void MarkupParsesIntoNestedTagsWithValuesAndAttributes()
	{
		// A lone "<" and a closing tag with no opener count as no markup, and Parse returns null
		// instead of one plain element.
		Assert.Null(RichTextParser.Parse("no markup, a < b and a stray </b>"));

		RichTextParser.Element[] top = RichTextParser.Parse("a<b>bold <i>both</i></b> c");
		Assert.Equal(new[] { "a", "<b>bold <i>both</i></b>", " c" }, Texts(top));
		RichTextParser.Tag bold = TagOf(top[1]);
		Assert.Equal(new[] { "bold ", "<i>both</i>" }, Texts(bold.Children));
		Assert.Equal(new[] { "b", "</b>", "i" }, new[] { bold.Name, bold.CloseTagUnparsed, TagOf(bold.Children.Last()).Name });

		RichTextParser.Tag pause = TagOf(RichTextParser.Parse("x<pause=2/>y")[1]);
		Assert.True(pause.Empty);
		Assert.Empty(pause.Children);
		// The value after "=" in the tag itself is read by passing null as the attribute name.
		Assert.Equal(2f, pause.TryGetAttribute<float>(null));

		RichTextParser.Tag pulse = TagOf(RichTextParser.Parse("<pulse strength=2 frequency=\"0.5\" curve='heartbeat'>x</pulse>")[0]);
		// Quoted and unquoted numbers both parse. "heartbeat" is not a float, so it gives null,
		// and pulse has no value of its own, so null again.
		Assert.Equal(new float?[] { 2f, 0.5f, null, null }, new[] { pulse.TryGetAttribute<float>("strength"), pulse.TryGetAttribute<float>("frequency"),
			pulse.TryGetAttribute<float>("curve"), pulse.TryGetAttribute<float>(null) });
		Assert.True(pulse.TryGetAttribute("curve", out string curve));
		Assert.Equal("heartbeat", curve);
		Assert.Equal("#ff0000", TagOf(RichTextParser.Parse("<color=#ff0000>red</color>")[0]).Value);

		// a tag left open holds the rest of its parent; closing the parent closes it too
		const string unclosed = "<wave>ab<shake>cd</wave>ef<pulse>gh";
		top = RichTextParser.Parse(unclosed);
		// The unclosed shake ends where its parent wave closes, giving "<wave>ab<shake>cd</wave>".
		// The unclosed pulse runs to the end of the string.
		Assert.Equal(new[] { "<wave>ab<shake>cd</wave>", "ef", "<pulse>gh" }, Texts(top));
		RichTextParser.Tag shake = TagOf(TagOf(top[0]).Children.Last());
		Assert.Equal(new[] { "shake", "" }, new[] { shake.Name, shake.CloseTagUnparsed });
		// Joining every top-level unparsed text rebuilds the input exactly, even with tags left
		// open.
		Assert.Equal(unclosed, string.Concat(Texts(top)));
	}

	// a rich text on its own object, with the modifiers given (in that order), its text set
	static RichTextComponent RichText(string text, params System.Type[] modifiers)
	{
		// The RectTransform is added at creation, and a 600 by 100 size gives the text an area to
		// lay out in.
		GameObject go = new GameObject("RichText", typeof(RectTransform));
		go.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 100);
		RichTextComponent rich = go.AddComponent<RichTextComponent>();
		rich.font = new Font("regular");
		rich.fontSize = 20;
		// Modifiers are added in the given order, which is the order GetComponents later returns
		// and the order the rich text calls them in. The text is set last, so its first build sees
		// every modifier.
		foreach (System.Type modifier in modifiers) go.AddComponent(modifier);
		rich.text = text;
		return rich;
	}

	[Fact]
	public void ModifiersAreCalledInTheirOrderAndTheFirstToTakeATagOwnsIt()
	{
		// The log is static and shared by all HookLog instances, so it is cleared before use.
		HookLog.log.Clear();
		// The first build runs before the labels are set and logs under "?". That is why the text
		// is set again below and the log is read from the last "A parse" on.
		RichTextComponent rich = RichText("<mark>x</mark>y", typeof(HookLog), typeof(HookLog));
		HookLog[] logs = rich.GetComponents<HookLog>();
		logs[0].label = "A";
		logs[1].label = "B";
		rich.text = "<mark>x</mark>yz";
		EngineHost.Step();
		// Per-character "char" entries are dropped so the expected list stays short.
		List<string> log = HookLog.log.Skip(HookLog.log.LastIndexOf("A parse")).Where(entry => !entry.Contains("char")).ToList();
		// Only A, which owns the mark tag over character 0, gets the build and process calls for
		// it. Both modifiers get post calls for each of the three characters x, y and z, and one
		// PostProcessAll with a count of 3.
		Assert.Equal(new[] { "A parse", "B parse", "A tag mark", "A rebuild", "B rebuild", "A build 0", "A built", "B built",
			"A process 0", "A post 0", "B post 0", "A post 1", "B post 1", "A post 2", "B post 2", "A all 3", "B all 3" }, log);

		// Disabling A on the next frame hands the mark tag to B, the next in order, and A gets no
		// calls at all.
		logs[0].enabled = false;                             // the next modifier takes the tag
		HookLog.log.Clear();
		EngineHost.Step();
		Assert.Contains("B tag mark", HookLog.log);
		Assert.Contains("B process 0", HookLog.log);
		Assert.DoesNotContain(HookLog.log, entry => entry.StartsWith("A"));
	}

	// 20 characters a second, punctuation .!? x5 and ,;: x2, whitespace x0.1 (not after "Mr." and the like); each glyph
	// then takes a second to fade in
	[Theory]
	[InlineData("abcd", 0.2f)]
	[InlineData("a, b.", 0.455f)]
	[InlineData("Mr. X", 0.205f)]
	[InlineData("ab<pause=2/>cd", 2.2f)]
	[InlineData("ab<pause/>cd", 1.2f)]
	[InlineData("<textspeedscale=2>abcd</textspeedscale>ef", 0.2f)]
	[InlineData("ab<totaltime=2>cd</totaltime>", 2.1f)]
	[InlineData("<totaltime=1>ab</totaltime>cd<totaltime=0.5>ef</totaltime>gh", 1.7f)]
	public void TypingTakesTheTimeItsTextAndMarkupAskFor(string text, float typing)
	{
		RichTextComponent rich = RichText(text, typeof(RichTextModifierTeletype));
		RichTextModifierTeletype teletype = rich.GetComponent<RichTextModifierTeletype>();
		float finished = -1;
		// finished stays -1 until the callback records the time typing ends.
		teletype.StartTyping(() => finished = Time.time);
		EngineHost.Step();
		// Worked example for "a, b.": a 0.05 + comma 0.1 + space 0.005 + b 0.05 + period 0.25 =
		// 0.455. "Mr. X" gives 0.205 because its period counts as a plain 0.05. Both totals add
		// the one-second fade.
		Assert.Equal(typing + 1, teletype.TotalAnimationTime, 3);
		Assert.True(EngineHost.RunUntil(() => finished >= 0, 10));
		// The finish time is measured in frame steps, so it is only checked to one decimal.
		Assert.Equal(typing + 1, finished, 1);
	}

	// an inline image keeps its material while an animated modifier rebuilds the text every frame
	[Fact]
	public void AnInlineImageKeepsItsMaterialThroughRebuilds()
	{
		RichTextComponent rich = RichText("lamp", typeof(InlineImage));
		// The private material field is set by reflection, since the test has no inspector to set
		// it.
		typeof(RichTextComponent).GetField("m_InlineSpriteMaterial", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.SetValue(rich, new Material((Shader)null));      // as the inspector sets it
		EngineHost.Step();
		Material material = rich.canvasRenderer.GetMaterial(1);
		Assert.NotNull(material);
		EngineHost.Step(2);
		// The material must be the same object two frames later, even though InlineImage makes the
		// text rebuild every frame.
		Assert.Same(material, rich.canvasRenderer.GetMaterial(1));
	}

	static bool Playing(string clip)
	{
		// A clip counts only while an effect player is actually playing it under that name.
		return BBSoundFX.instance.effectPlayers.Any(p => p.isPlaying && p.clip != null && p.clip.name == clip);
	}

	// the stage's chunks wait their turn behind the text being typed; an [[inline]] chunk runs when the typing reaches it
	[Fact]
	public void StageChunksRunInTurnAndInlineChunksAtTheirPlaceInTheText()
	{
		const string second = "One [[sfx:horn]]two three four five six seven.";
		WriteBook("'1':[{'type':'text','value':'Hello there, my old friend.'},{'type':'title','value':'Ann'},{'type':'sfx','value':'bell'}," +
			"{'type':'text','value':'" + second + "'},{'type':'waitForTap'}]");
		BuildScene();
		// Each clip is ten seconds long (44100 × 10 samples at 44100 Hz), so it is still playing
		// when checked.
		foreach (string clip in new[] { "bell", "horn" }) BBSoundFX.instance.namedClips.Add(AudioClip.Create(clip, 44100 * 10, 1, 44100, false));
		// ClickBook(false) returns as soon as the section is there, so the test can watch it while
		// it types.
		ClickBook(false);
		Assert.True(EngineHost.RunUntil(() => Shown.Contains("Hello there, my old friend."), 5));
		// The title and the bell wait behind the first text until its last glyphs have faded in.
		Assert.True(Typing);                                 // its last glyphs are still fading in
		Assert.DoesNotContain("Ann", Shown);
		Assert.False(Playing("bell"));

		Assert.True(EngineHost.RunUntil(() => Playing("bell"), 5));
		Assert.Contains("Ann", Shown);
		Assert.False(Playing("horn"));

		// The inline horn plays when typing reaches its place, while the rest of the sentence is
		// still hidden.
		Assert.True(EngineHost.RunUntil(() => Playing("horn"), 2));
		Assert.True(Typing);                                 // mid-sentence
		Assert.DoesNotContain("One two three four five six seven.", Shown);
		Settle();
		Assert.Contains("One two three four five six seven.", Shown);
	}

	// a choice's "expression" (a filter expression) must hold for it to take clicks
	[Fact]
	public void AChoiceTakesClicksOnlyWhenItsExpressionHolds()
	{
		// The pickups leave key at 1 and gold at 2. So "key" holds, "gold >= 3" fails, "not key"
		// fails and the empty expression holds.
		WriteBook("'1':[{'type':'pickup','value':{'gameID':'key','qty':'1'}},{'type':'pickup','value':{'gameID':'gold','qty':'2'}},{'type':'text','value':'Which door?'}," +
			"{'type':'turnto','value':{'link':'Key door','sectionID':'2','expression':'key'}},{'type':'turnto','value':{'link':'Gold door','sectionID':'3','expression':'gold >= 3'}}," +
			"{'type':'turnto','value':{'link':'Keyless door','sectionID':'3','expression':'not key'}},{'type':'turnto','value':{'link':'Plain door','sectionID':'3','expression':''}}]," +
			"'2':[{'type':'text','value':'Through the key door.'}],'3':[{'type':'text','value':'Elsewhere.'}]");
		BuildScene();
		ClickBook();
		EngineHost.RunFor(1.5f);
		string[] doors = { "Key door", "Gold door", "Keyless door", "Plain door" };
		Assert.Equal(new[] { true, false, false, true }, doors.Select(door => Choice(door).interactable));

		// A click on the non-interactable Gold door leaves the story in section 1.
		EngineHost.Click(Choice("Gold door").gameObject);
		EngineHost.RunFor(0.5f);
		Assert.Equal(1, Layout.currentSectionID);
		Assert.True(EngineHost.Click(Choice("Key door").gameObject));
		Settle();
		Assert.Equal(2, Layout.currentSectionID);
	}
}

// Logs each call a rich text makes on it, by its label; takes the tag <mark>.
public class HookLog : RichTextModifier
{
	/// <summary>
	/// One list is shared by every instance; entries are kept apart only by their label prefix.
	/// </summary>
	public static List<string> log = new List<string>();
	public string label = "?";

	void Log(string entry) { log.Add(label + " " + entry); }
	public override void OnPreParse() { Log("parse"); }
	public override bool TryProcessMarkupTag(RichTextParser.Tag tag)
	{
		// Returning false for any other tag lets the next modifier in order try it.
		if (tag.Name != "mark") return false;
		Log("tag mark");
		// The pushed markup info names this modifier as the owner of the tagged characters.
		RichTextComponent.PushMarkupInfo(new RichTextMarkupInfo(this, tag));
		return true;
	}
	public override void OnPreRebuild() { Log("rebuild"); }
	public override ProcessCharacterResult OnPreBuildCharacter(int characterIndex, char character, bool shouldAdd, RichTextComponent.TextStateInfo stateInfo)
	{
		Log("char " + characterIndex);
		return ProcessCharacterResult.AddQuad;
	}
	public override ProcessCharacterResult OnBuildCharacter(int characterIndex, char character, RichTextMarkupInfo markupInfo, UIVertex[] quad, RichTextComponent.TextStateInfo stateInfo, RichTextComponent.StrippedLine line, float blockTopY)
	{
		Log("build " + characterIndex);
		return ProcessCharacterResult.AddQuad;
	}
	public override void OnPostRebuild() { Log("built"); }
	public override ProcessCharacterResult ProcessCharacter(int characterIndex, RichTextMarkupInfo markupInfo, UIVertex[] quad)
	{
		Log("process " + characterIndex);
		return ProcessCharacterResult.AddQuad;
	}
	public override void PostProcessCharacter(int characterIndex, UIVertex[] quad) { Log("post " + characterIndex); }
	public override void PostProcessAll(List<UIVertex[]> quads) { Log("all " + quads.Count); }
}

// Draws an image over the text (an inline image); animated, so its text is rebuilt every frame.
public class InlineImage : RichTextModifier
{
	/// <summary>
	/// Being animated makes the text rebuild every frame, and each PostProcessAll adds the same 10
	/// by 10 image with full UVs again.
	/// </summary>
	readonly Texture2D image = new Texture2D(2, 2);
	public override bool IsAnimated { get { return true; } }
	public override void PostProcessAll(List<UIVertex[]> quads) { RichTextComponent.AddImageRect(image, new Rect(0, 0, 10, 10), new Rect(0, 0, 1, 1), Color.white); }
}
