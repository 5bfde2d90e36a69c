using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The illustrated-story stage (IllustrationsArea) as the "main" stage of the example's scene ("illustrated"),
// its book served by the book server as in the example.
public class IllustrationsTests : EngineTest
{
	static IllustrationsArea Stage { get { return Object.FindObjectOfType<IllustrationsArea>(); } }

	// the dialog box's text as the screen shows it (typed so far)
	static string Dialog { get { return string.Join("|", EngineHost.VisibleTexts()).Replace("\n", " "); } }

	/// <summary>
	/// This hides the base Typing and watches only the dialog's teletype.
	/// </summary>
	static bool Typing { get { return Stage.dialog.textLabel.GetComponent<RichTextModifierTeletype>().IsTyping; } }

	static string Picture(RawImage image) { return image.texture == null ? null : image.texture.name; }
	static string Background { get { return Picture(Stage.background.image); } }
	static string Sky { get { return Picture(Stage.sky.image); } }
	/// <summary>
	/// Slots are numbered from 1; images[0] is slot 1.
	/// </summary>
	static string Slot(int n) { return Picture(Stage.images[n - 1]); }

	// The scene "illustrated" with the given book (the shipped book when null), up to section 1 on screen.
	void Play(string sections = null)
	{
		BookServer server = Server(out string folder);
		string book = Path.Combine(folder, Scene.illustratedBookID);
		Directory.CreateDirectory(book);
		// The manifest names 1_test, and that is the file written next to it.
		File.WriteAllText(Path.Combine(book, "manifest.txt"), "1_test");
		File.WriteAllText(Path.Combine(book, "1_test.flat"), sections == null
			? File.ReadAllText(Path.Combine(repo, "src", "books", Scene.illustratedBookID, "1_illustrated.flat"))
			: J("{'version':'1','sections':{" + sections + "}}"));
		EngineHost.hostMap["www.google.com"] = server.address;
		Scene.Build(server.bookURL, "illustrated");
		// the title has faded in when its buttons take clicks
		Assert.True(EngineHost.RunUntil(() => GameObject.Find("PlayButton") != null && GameObject.Find("TitleMenu").GetComponent<CanvasGroup>().blocksRaycasts
			&& BBMasterLayout.instance.inputResponder.actionOne != null, 10));
		// Only the font question is answered; being online, the offline note doesn't come.
		Assert.True(EngineHost.Click(GameObject.Find("RegularButton")));
		ClickBook(false);
	}

	// a tap on the screen, as the example gives it (a click on the tap catcher)
	static void TapScreen()
	{
		Assert.True(EngineHost.Click(Object.FindObjectOfType<TapInput>().gameObject));
		// The extra step lets the click take effect before the next check.
		EngineHost.Step();
	}

	static void UntilTyped(string text)
	{
		Assert.True(EngineHost.RunUntil(() => !Typing && Dialog.EndsWith(text), 15), "not typed: " + text + " / shown: " + Dialog);
	}

	// after a text is typed out the stage waits: a second later it still shows it
	static void Waits(string text)
	{
		UntilTyped(text);
		EngineHost.RunFor(2);
		Assert.EndsWith(text, Dialog);
	}

	[Fact]
	public void TheIllustratedBookIsTypedOutTapByTapWithItsPictures()
	{
		Play();
		Waits("The Archmage's Bedtime|High in the tower, the archmage closes the last book of the evening.");
		Assert.Equal("tower_study", Background);
		Assert.Equal("night_sky", Sky);
		Assert.Equal(1, Stage.background.image.color.a);

		TapScreen();
		Waits("\"Bed,\" she tells her apprentice. \"Now.\"");
		Assert.Equal("archmage", Slot(1));

		TapScreen();
		Waits("\"One more story?\" asks the apprentice from the window seat.");
		Assert.Equal("apprentice", Slot(3));
		Assert.Equal("archmage", Slot(1));
		Assert.Equal(1.5f, Stage.panObject.transform.localScale.x, 3);

		TapScreen();
		Waits("The candle gutters out. The tower fades, and a meadow of sleeping stars takes its place.");
		Assert.Equal("dream_meadow", Background);
		Assert.Null(Sky);

		TapScreen();
		Waits("The archmage smiles. The story can wait until morning.");
		Assert.Equal("dream_sky", Sky);
		Assert.Equal(1, Stage.panObject.transform.localScale.x, 3);

		TapScreen();
		UntilTyped("Good night.");
		Assert.Empty(EngineHost.exceptions);
	}

	// steps until the text "then" is typed out; true when the text "first" was shown whole on the way
	static bool ShownWholeBefore(string first, string then)
	{
		bool whole = false;
		Assert.True(EngineHost.RunUntil(() =>
		{
			// whole is latched, so the first text only has to be shown complete on one frame.
			whole |= Dialog.EndsWith(first);
			return !Typing && Dialog.EndsWith(then);
		}, 20), "not typed: " + then + " / shown: " + Dialog);
		return whole;
	}

	// inline chunks (in the text, or marked inline in the book) run at once; the queue goes on in its order
	[Fact]
	public void InlineChunksRunAtOnceAndLeaveTheQueueInOrder()
	{
		Play("'1':[{'type':'text','value':'Dusk [[backgroundImage:meadow]]falls slowly over the hills and the river.'},{'type':'text','value':'Night.'}," +
			"{'type':'waitForTap'},{'type':'backgroundFadeOut','value':'1'},{'type':'skyImage','value':'stars','inline':true},{'type':'text','value':'Dawn.'}]");
		// The inline background in the text has run before the next text starts.
		Assert.True(ShownWholeBefore("Dusk falls slowly over the hills and the river.", "Night."));
		Assert.Equal("meadow", Background);
		Waits("Night.");

		TapScreen();
		EngineHost.RunFor(0.5f);
		Assert.Equal("stars", Sky);                      // the inline sky came at once
		// Still "Night.", because the queued background fade-out holds back "Dawn."
		Assert.EndsWith("Night.", Dialog);               // while the background still fades out before the text
		Assert.NotNull(Background);
		UntilTyped("Dawn.");
		Assert.Null(Background);
		Assert.Empty(EngineHost.exceptions);
	}

	// queued chunks run one after another: the next text waits for the fades before it and for the text before it
	[Fact]
	public void QueuedChunksRunOneAfterAnother()
	{
		Play("'1':[{'type':'backgroundImage','value':'hall','time':'0'},{'type':'backgroundFadeIn','value':'1'}," +
			"{'type':'text','value':'In the hall the candles burn low and the clocks tick on and on.'},{'type':'text','value':'Later.'}," +
			"{'type':'waitForTap'},{'type':'skyFadeOut','value':'1'},{'type':'skyFadeIn','value':'1'},{'type':'text','value':'At last.'}]");
		Assert.True(ShownWholeBefore("In the hall the candles burn low and the clocks tick on and on.", "Later."));
		Assert.Equal("hall", Background);
		Waits("Later.");
		TapScreen();
		EngineHost.RunFor(0.5f);
		// The sky fades hold back "At last." past half a second.
		Assert.EndsWith("Later.", Dialog);
		Waits("At last.");
		Assert.Empty(EngineHost.exceptions);
	}

	// "N:name" puts the picture in slot N, which stays the slot for a plain name
	[Fact]
	public void PortraitNumberChoosesTheSlot()
	{
		Play("'1':[{'type':'portrait','value':'2:cat'},{'type':'text','value':'A cat.'},{'type':'waitForTap'}," +
			"{'type':'portrait','value':'3:owl'},{'type':'portrait','value':'fox'},{'type':'text','value':'An owl, a fox.'}]");
		Waits("A cat.");
		Assert.Null(Slot(1));
		Assert.Equal("cat", Slot(2));
		// images[1] is slot 2.
		Assert.Equal(1, Stage.images[1].GetComponent<CanvasGroup>().alpha);

		TapScreen();
		UntilTyped("An owl, a fox.");
		Assert.Null(Slot(1));
		Assert.Equal("cat", Slot(2));
		// The plain "fox" goes to slot 3, the slot last picked by number.
		Assert.Equal("fox", Slot(3));
		Assert.Empty(EngineHost.exceptions);
	}

	// a tap while the text types shows it whole and stops at the next wait; the zoom and pan go on to their end
	[Fact]
	public void ATapWhileTypingFinishesTheTextOnly()
	{
		const string Long = "The archmage reads aloud from the longest book in the tower, page after page after page.";
		Play("'1':[{'type':'backgroundImage','value':'tower','time':'0'},{'type':'zoom','value':'2','time':'3'},{'type':'pan','value':'0.25,0.5','time':'3'}," +
			"{'type':'text','value':'" + Long + "'},{'type':'waitForTap'},{'type':'text','value':'Then sleep.'}]");
		Assert.True(EngineHost.RunUntil(() => Dialog.Contains("The archmage reads"), 10));
		Assert.True(Typing);

		TapScreen();
		EngineHost.RunFor(1);
		Assert.False(Typing);
		Assert.EndsWith(Long, Dialog);
		// Together with the second above, this runs past the three-second zoom and pan.
		EngineHost.RunFor(3);
		Assert.EndsWith(Long, Dialog);                                     // no further than the wait
		Assert.Equal(2f, Stage.panObject.transform.localScale.x, 3);      // the zoom went on
		Assert.Equal(640f, Stage.panObject.transform.localPosition.x, 1); // and the pan (kept in view)

		TapScreen();
		UntilTyped("Then sleep.");
		Assert.Empty(EngineHost.exceptions);
	}
}
