/*
 * Drives a book's chunks through the built scene and checks what the player sees in Shown, the
 * main camera's LensAberrations, and named scene objects and particle systems. Each test plays one
 * or two sections, then moves on with Tap, Press or EngineHost.RunFor, so the order of those calls
 * is the order of the story's steps. Assertions read the scene state between steps. Effects
 * started early in a section are undone by later chunks, and the tests check both the start and
 * the undoing.
 */
using System.Linq;
using UnityEngine;
using UnityStandardAssets.CinematicEffects;
using Xunit;

// Miss Fisher's effects through the game's scene: the rate prompt, the camera's image effects, masks, ink, captions,
// custom objects, particles and the credits, each from the book's chunks.
public class MissFisherTests : DetectiveTest
{
	[Fact]
	public void TheRatePromptHoldsTheStoryUntilItIsDismissed()
	{
		// The rate chunk supplies the title, the message and the three button labels. The
		// waitForTap after it lets the test see whether a tap reaches the story while the prompt
		// is up.
		Play("'1':[{'type':'text','value':'Case closed.'},{'type':'rate','value':'Please rate the book.','title':'Rate the book','yes':'Rate it'," +
			"'no':'Later','never':'No, thanks'},{'type':'waitForTap'},{'type':'text','value':'After.'}]");
		// The expected order is the text already laid out, then the title, the message, and the
		// yes, no and never labels.
		Assert.Equal(new[] { "Case closed.", "Rate the book", "Please rate the book.", "Rate it", "Later", "No, thanks" }, Shown);
		Tap();
		Assert.Equal("Case closed.", Shown.First());         // the story waits under the prompt
		// Dismissing with the no button removes every prompt text and leaves the earlier story
		// text alone.
		Press("LaterButton");
		Assert.Equal(new[] { "Case closed." }, Shown);
		// Only now does a tap reach the waitForTap, which clears the screen before the next text.
		Tap();
		Assert.Equal(new[] { "After." }, Shown);
	}

	[Fact]
	public void ScreenEffectsMasksInkCaptionsAndParticlesComeAndGoAsTheBookSays()
	{
		// The first half starts each effect with a time. After the tap, the second half undoes
		// them, mostly with a fade time given as the value.
		Play("'1':[{'type':'screenEffect','value':'blur','time':'0.5'},{'type':'particle','value':'Rain'}," +
			"{'type':'overlayCaption','value':'Nine the night before','time':'0.5'},{'type':'showMaskBase','value':'base','time':'0.3'}," +
			"{'type':'inkBlotMask','value':'blot','time':'0.1'},{'type':'inkSplat','value':'splat','time':'0.1'}," +
			"{'type':'showCustomObject','value':'Newspaper','time':'0.3'},{'type':'text','value':'Then.'},{'type':'waitForTap'}," +
			"{'type':'screenEffect','value':'default','time':'0.5'},{'type':'stopParticles'},{'type':'hideOverlayCaption','value':'0.3'}," +
			"{'type':'hideMasks'},{'type':'hideMaskBase','value':'0.3'},{'type':'hideOverlayImages','value':'0.3'}," +
			"{'type':'hideAllCustomObjects','value':'0.3'},{'type':'text','value':'Now.'}]");
		LensAberrations lens = Camera.main.GetComponent<LensAberrations>();
		Assert.True(lens.enabled);
		// The 'blur' setting is expected to give a vignette blur of 1, and 'default' later brings
		// it back to 0.
		Assert.Equal(1f, lens.vignette.blur, 2);
		Assert.True(GameObject.Find("Rain").GetComponent<ParticleSystem>().isPlaying);
		// Skip(1) passes over the first shown text. The caption and the custom object's text
		// follow in the book's order.
		Assert.Equal(new[] { "Nine the night before", "THE MELBOURNE HERALD: PEER FOUND DEAD IN HIS STUDY" }, Shown.Skip(1));
		Assert.NotNull(GameObject.Find("MaskCamera"));
		Assert.Equal("base", GameObject.Find("MaskedOverlay").GetComponent<UnityEngine.UI.RawImage>().texture.name);
		Assert.Equal("blot", GameObject.Find("Mask1").GetComponent<UnityEngine.UI.RawImage>().texture.name);
		Assert.Equal("splat", GameObject.Find("InkSplat1").GetComponent<UnityEngine.UI.RawImage>().texture.name);
		EngineHost.RunFor(1);                                  // the ink spreads over ten times the chunk's time
		// After one second the mask has grown to a z scale of 2 and the splat has faded fully in.
		Assert.Equal(2f, GameObject.Find("Mask1").GetComponent<UnityEngine.UI.RawImage>().rectTransform.localScale.z, 2);
		Assert.Equal(1f, GameObject.Find("InkSplat1").GetComponent<UnityEngine.UI.RawImage>().color.a, 2);

		Tap();
		// One second covers every hide's 0.3 s or 0.5 s fade.
		EngineHost.RunFor(1);
		Assert.False(lens.enabled);
		Assert.Equal(0f, lens.vignette.blur, 2);
		Assert.Null(GameObject.Find("Rain"));
		// hideMasks empties the mask's texture but keeps the Mask1 object, whereas the splat and
		// the mask camera are removed entirely.
		Assert.Null(GameObject.Find("Mask1").GetComponent<UnityEngine.UI.RawImage>().texture);
		Assert.Null(GameObject.Find("MaskCamera"));
		Assert.Null(GameObject.Find("InkSplat1"));
		Assert.Equal(new[] { "Now." }, Shown);
	}

	// effects turned off in the settings and on again: the book's screen effect comes back
	[Fact]
	public void AScreenEffectComesBackWhenEffectsAreTurnedOnAgain()
	{
		Play("'1':[{'type':'screenEffect','value':'blur','time':'0.2'},{'type':'text','value':'Then.'}]");
		LensAberrations lens = Camera.main.GetComponent<LensAberrations>();
		// The setting goes to 0 and then to 1: the effect must turn off, then return with its old
		// settings rather than defaults.
		foreach (int vfx in new[] { 0, 1 })
		{
			PlayerPrefs.SetInt("vfx", vfx);
			// The setting is read only when VFXChange is posted, so the pref is set before the
			// post.
			BBNotificationServer.instance.postNotification("VFXChange");
			EngineHost.RunFor(1);
			Assert.Equal(vfx == 1, lens.enabled);
		}
		Assert.Equal(1f, lens.vignette.blur, 2);
	}

	// the plane: shown, it bobs until the book crashes it, then it flies off to its crash place and stays there
	[Fact]
	public void ThePlaneBobsUntilItCrashesAway()
	{
		Play("'1':[{'type':'plane','toggleON':true},{'type':'animatePlane'},{'type':'text','value':'Flying.'},{'type':'waitForTap'},{'type':'crashPlane'},{'type':'text','value':'Down.'}]");
		Transform plane = GameObject.Find("Plane").transform;
		// A nonzero height right after the chunks shows that the bobbing has moved the plane.
		Assert.NotEqual(0f, plane.localPosition.y);
		Tap();
		// Six seconds are allowed for the flight to finish. An exact position shows the plane
		// stopped there instead of still bobbing.
		EngineHost.RunFor(6);
		Assert.Equal(new Vector3(600, -450, 0), plane.localPosition);
	}

	// the credits
	[Fact]
	public void TheCreditsRollTheCreditsSectionAndATapOffersToSkipThem()
	{
		// Section 0 holds the credits text. Its comment chunk is skipped, so only the two text
		// chunks roll.
		Play("'0':[{'type':'text','value':'Written by A.'},{'type':'comment','value':'not shown'},{'type':'text','value':'Thanks.'}]," +
			"'1':[{'type':'text','value':'The end.'},{'type':'credits'},{'type':'waitForTap'},{'type':'text','value':'After.'}]");
		Assert.Equal(new[] { "The end.", "Written by A.", "Thanks." }, Shown);
		Tap();
		Assert.Equal("The end.", Shown.First());             // the story waits under the credits
		// Click reports whether the credits object took the click. The skip offer appears after a
		// short delay.
		Assert.True(EngineHost.Click(GameObject.Find("Credits")));
		EngineHost.RunFor(0.6f);
		Assert.Contains("Skip the credits", Shown);
		Press("SkipCreditsButton");
		EngineHost.RunFor(0.7f);
		Assert.Equal(new[] { "The end." }, Shown);
		Tap();
		Assert.Equal(new[] { "After." }, Shown);
	}
}
