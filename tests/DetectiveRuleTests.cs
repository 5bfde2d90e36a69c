using System.Linq;
using UnityEngine;
using Xunit;

// The rules under the detective panels: which actions and clues are offered, how clues pair, how hidden objects are
// counted, when an outfit is locked.
public class DetectiveRuleTests : DetectiveTest
{
	// an action shows only when the section gives it turn-tos (deduce: its marker); a blocked filter's turn-tos are left out
	[Fact]
	public void OnlyTheActionsThatHaveTurnTosShow()
	{
		// the maid shows; the shadow and the attic sit under a lantern filter that is not met, so
		// move has no turn-to left; "none" ends the filter
		Play("'1':[{'type':'text','value':'A hall.'},{'type':'actionPanel','value':'talk'},{'type':'turnto','value':{'link':'The maid','sectionID':'1','image':'maid'}}," +
			"{'type':'filter','value':'lantern'},{'type':'turnto','value':{'link':'The shadow','sectionID':'1','image':'shadow'}},{'type':'filter','value':'none'}," +
			"{'type':'actionPanel','value':'move'},{'type':'filter','value':'lantern'},{'type':'turnto','value':{'link':'The attic','sectionID':'1','image':'attic'}}]");
		Assert.Equal(new[] { false, true, false, false }, new[] { "MoveButton", "TalkButton", "ExamineButton", "DeduceButton" }.Select(n => GameObject.Find(n) != null));
		Press("TalkButton");
		EngineHost.RunFor(1);
		Assert.Contains("The maid", Shown);
		Assert.DoesNotContain("The shadow", Shown);
	}

	// the magnifier dragged onto a hotspot names it, dragged off hides the name; a tap on it where it rests takes the hotspot
	[Fact]
	public void ThePointerDraggedOntoAHotspotNamesItAndATapOnItTakesIt()
	{
		Play(DetectiveTests.Study);
		Press("ExamineButton");
		EngineHost.RunFor(1);
		// the drag moves the pointer onto the desk, which names the hotspot without taking it
		Assert.True(EngineHost.Drag(GameObject.Find("ExamineArea"), GameObject.Find("Desk")));
		EngineHost.RunFor(0.7f);
		Assert.Contains("the writing desk", Shown);
		Assert.True(EngineHost.Drag(GameObject.Find("ExamineArea"), GameObject.Find("ExamineArea")));
		EngineHost.RunFor(0.7f);
		Assert.DoesNotContain("the writing desk", Shown);
		// naming a hotspot does not load its section
		Assert.Equal(1, Layout.currentSectionID);

		Assert.True(EngineHost.Drag(GameObject.Find("ExamineArea"), GameObject.Find("Desk")));
		EngineHost.RunFor(0.2f);
		// the tap is on the pointer where it rests, not on the hotspot
		Assert.True(EngineHost.Touch(GameObject.Find("ExaminePointer")));
		Settle();
		Assert.Equal(4, Layout.currentSectionID);
	}

	// "A+B" is looked up both ways round
	[Fact]
	public void APairGivesItsSectionInEitherOrder()
	{
		// the key reads clue 2 then clue 1, but the player picks them in the other order
		Play(Clues("{'type':'config','configKey':'studyClue2+studyClue1','configValue':'5'},", ""));
		Press("DeduceButton");
		EngineHost.RunFor(1);
		ClickClue("studyClue1");
		// the first clue is already chosen, so one click puts it in a slot; clue 2 needs one click
		// to choose it and one to place it
		ClickClue("studyClue2");
		ClickClue("studyClue2");
		Assert.Equal(new[] { "studyClue1", "studyClue2" }, new[] { Deduce.deduceItemA.name, Deduce.deduceItemB.name });
		Press("MakeDeductionButton");
		Settle();
		Assert.Equal(5, Layout.currentSectionID);
	}

	// the list holds this location's clues that are held and not marked old
	[Fact]
	public void OldUsedUpAndOtherPlacesCluesAreNotOffered()
	{
		// clue 3 is marked old, the garden clue belongs to another place, and clue 4 is picked up
		// and then dropped
		Play(Clues("{'type':'config','configKey':'studyClue3Old','configValue':'YES'},",
			"{'type':'pickup','value':{'gameID':'gardenClue1','qty':'1'}},{'type':'pickup','value':{'gameID':'studyClue4','qty':'1'}}," +
			"{'type':'drop','value':{'gameID':'studyClue4','qty':'1'}},"));
		Press("DeduceButton");
		EngineHost.RunFor(1);
		Assert.Equal(new[] { "studyClue1", "studyClue2" }, Deduce.listButtons.Where(b => b.gameObject.activeSelf).Select(b => b.name).OrderBy(n => n));
	}

	// with no clue to offer here the panel opens on an empty list
	[Fact]
	public void WithNoClueHereTheListIsEmpty()
	{
		Play("'1':[{'type':'config','configKey':'location','configValue':'garden'},{'type':'pickup','value':{'gameID':'studyClue1','qty':'1'}}," +
			"{'type':'text','value':'The garden.'},{'type':'actionPanel','value':'deduce'}]");
		Press("DeduceButton");
		EngineHost.RunFor(1);
		Assert.DoesNotContain(Deduce.listButtons, b => b.gameObject.activeSelf);
		// an empty list must open without throwing
		Assert.Empty(EngineHost.exceptions);
	}

	// a deduction needs both slots; a clue clicked in its slot goes back, emptying it
	[Fact]
	public void ADeductionNeedsTwoCluesAndAClueCanBeTakenBack()
	{
		Play(Clues("{'type':'config','configKey':'studyClue1+studyClue2','configValue':'5'},", ""));
		Press("DeduceButton");
		EngineHost.RunFor(1);
		ClickClue("studyClue1");
		Assert.Equal("studyClue1", Deduce.deduceItemA.name);
		Assert.False(Deduce.deduceButton.interactable);
		// with one slot filled, the button takes the click but nothing happens; the story stays in
		// section 1
		Assert.True(EngineHost.Click(Deduce.deduceButton.gameObject));
		EngineHost.RunFor(0.5f);
		Assert.Equal(1, Layout.currentSectionID);

		// a click on the filled slot sends its clue back
		Assert.True(EngineHost.Click(Deduce.deduceItemA.gameObject));
		EngineHost.RunFor(0.6f);
		Assert.Equal("EMPTY", Deduce.deduceItemA.name);
	}

	// a found item is gone from the scene (a second tap finds nothing); a tap on nothing finds nothing
	[Fact]
	public void AnItemIsCountedOnceAndATapOnNothingCountsNothing()
	{
		Play(Shelf);
		Press("StartSearchButton");
		EngineHost.RunFor(0.6f);
		Find("Gloves_1");
		PopupCloses();
		// a second tap on an item already found
		Assert.True(EngineHost.Touch(GameObject.Find("Gloves_1")));   // its picture is faded out, its collider off
		EngineHost.RunFor(2);
		// a tap on no item at all
		Assert.True(EngineHost.Touch(GameObject.Find("HiddenArea")));
		EngineHost.RunFor(2);
		Assert.Contains("Gloves\n1 / 2", Shown);
		Assert.Contains("Key\n0 / 1", Shown);
		Assert.DoesNotContain("Found!", Shown);
		Assert.Equal(0, Character.inventoryItemQuantity("prize"));
	}

	// a drag moves the searched scene, its items with it: a tap where an item now is finds it
	[Fact]
	public void TheSceneDraggedAboutCarriesItsItems()
	{
		Play(Shelf);
		Press("StartSearchButton");
		EngineHost.RunFor(0.6f);
		Vector3 before = GameObject.Find("Gloves_1").transform.position;
		// dragging from the area's centre onto the key shifts the whole scene by that distance
		Assert.True(EngineHost.Drag(GameObject.Find("HiddenArea"), GameObject.Find("Key_1")));
		Vector3 moved = GameObject.Find("Gloves_1").transform.position - before;
		Assert.Equal(120f, moved.x, 1);
		Assert.Equal(220f, moved.y, 1);
		// the glove is tapped where it has moved to
		Find("Gloves_1");
		Assert.Contains("Gloves\n1 / 2", Shown);
	}

	// the player may stop searching: the story goes on without the item
	[Fact]
	public void StoppingTheSearchGoesOnWithoutTheItem()
	{
		Play(Shelf);
		// giving up asks "Stop searching?" first; the second button confirms
		Press("GiveUpButton");
		Press("StopSearchingButton");
		Assert.True(EngineHost.RunUntil(() => Shown.Contains("Done."), 3));
		Assert.Equal(0, Character.inventoryItemQuantity("prize"));
		Assert.DoesNotContain("Stop searching?", Shown);
	}

	// too few pieces: the lock shows the count, the page what is missing, and Wear is off
	[Fact]
	public void AnOutfitWithPiecesMissingIsLocked()
	{
		// one of the coat's two pieces is held
		Play(Wardrobe("{'type':'pickup','value':{'gameID':'Costume2Collected','qty':'1'}},"));
		EngineHost.RunFor(1);
		Assert.Contains("1/2 collected", Shown);
		Assert.True(EngineHost.Click(Choice("Travelling coat").gameObject));
		EngineHost.RunFor(0.5f);
		Assert.Contains("Need to collect <b>1 more piece</b> in order unlock this outfit.", Shown);
		Assert.False(GameObject.Find("WearButton").GetComponent<UnityEngine.UI.Button>().interactable);
	}

	// the outfit worn is marked, and cannot be put on again
	[Fact]
	public void TheOutfitWornIsMarkedAndCannotBeWornAgain()
	{
		Play(Wardrobe(""));
		EngineHost.RunFor(1);
		// "Wearing" follows the worn outfit; the pickupConfig makes costume 1 the one worn
		Assert.Equal(new[] { "Day dress", "Wearing" }, Shown.SkipWhile(t => t != "Day dress").Take(2));
		Assert.True(EngineHost.Click(Choice("Day dress").gameObject));
		EngineHost.RunFor(0.5f);
		Assert.Contains("A silk dress.\n\n<b>(Currently wearing this.)</b>", Shown);
		Assert.False(GameObject.Find("WearButton").GetComponent<UnityEngine.UI.Button>().interactable);
	}

	// an outfit not in the wardrobe (Wardrobe not YES) is not offered
	[Fact]
	public void OnlyWardrobeOutfitsAreOffered()
	{
		// this config comes after the block's YES, so its NO is the value that holds
		Play(Wardrobe("{'type':'config','configKey':'Costume3Wardrobe','configValue':'NO'},"));
		EngineHost.RunFor(1);
		Assert.DoesNotContain("Evening gown", Shown);
		Assert.Contains("Day dress", Shown);
	}
}
