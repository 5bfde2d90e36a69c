using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The detective's panels through the game's scene as the example builds it (book on disk, offline): the action menu
// built from a section's turn-tos, and the move, talk, examine, deduce, journal, hidden-object and wardrobe panels.
public class DetectiveTests : DetectiveTest
{
	// the study: its turn-tos after each actionPanel marker go to that action's list
	public const string Study =
		"'1':[{'type':'config','configKey':'location','configValue':'study'},{'type':'text','value':'The study.'}," +
		"{'type':'actionPanel','value':'move'},{'type':'turnto','value':{'link':'The garden','sectionID':'2','image':'garden'}}," +
		"{'type':'turnto','value':{'link':'The study','sectionID':'1','image':'study','isHere':'YES'}}," +
		"{'type':'turnto','value':{'link':'The cellar','sectionID':'2','image':'cellar','enableCondition':'lantern'}}," +
		"{'type':'actionPanel','value':'talk'},{'type':'turnto','value':{'link':'The butler','sectionID':'3','image':'butler'}}," +
		"{'type':'turnto','value':{'link':'The ghost','sectionID':'3','expression':'ghost'}}," +
		"{'type':'actionPanel','value':'examine'},{'type':'turnto','value':{'link':'Desk','readableName':'the writing desk','sectionID':'4'}}," +
		"{'type':'turnto','value':{'link':'Look around','sectionID':'4'}}," +
		"{'type':'actionPanel','value':'deduce'}]," +
		"'2':[{'type':'text','value':'The garden.'}],'3':[{'type':'text','value':'The butler bows.'}],'4':[{'type':'text','value':'A drawer.'}]";

	[Fact]
	public void TheActionMenuOffersTheActionsThatTheSectionsTurnTosGive()
	{
		Play(Study);
		Assert.Equal(BBWaitMode.ACTION, Layout.waitMode);
		// the journal button shows too, though the section has no journal marker
		Assert.Equal(new[] { "MoveButton", "TalkButton", "ExamineButton", "DeduceButton", "JournalButton" }.Select(n => GameObject.Find(n) != null), new[] { true, true, true, true, true });
		Assert.Contains("The study.", Shown);
		Assert.DoesNotContain("The garden", Shown);         // the turn-tos are the actions' now, not choices
	}

	[Fact]
	public void MovingShowsTheMapCardsAndTravelsToThePickedLocation()
	{
		Play(Study);
		Press("MoveButton");
		EngineHost.RunFor(1);
		List<string> shown = Shown;
		// each map card is followed by its state: new, here (isHere YES), or unavailable (its
		// lantern condition is not met)
		Assert.Equal(new[] { "The garden", "NEW LOCATION", "The study", "CURRENTLY HERE", "The cellar", "UNAVAILABLE" }, shown.Skip(shown.IndexOf("The garden")).Take(6));
		Assert.False(Choice("The study").interactable);
		Assert.False(Choice("The cellar").interactable);

		Assert.True(EngineHost.Click(Choice("The garden").gameObject));
		// the garden's section is 2
		Assert.True(EngineHost.RunUntil(() => Layout.currentSectionID == 2, 3));
		Settle();
		Assert.Equal(new[] { "The garden." }, Shown);
		// the move panel has faded out
		Assert.Equal(0, Alpha("MovePanel"));
	}

	[Fact]
	public void TalkingToACharacterLoadsTheirSection()
	{
		Play(Study);
		Press("TalkButton");
		EngineHost.RunFor(1);
		Assert.Contains("The butler", Shown);
		Assert.DoesNotContain("The ghost", Shown);          // its expression does not hold
		Assert.True(EngineHost.Click(Choice("The butler").gameObject));
		Settle();
		Assert.Equal(3, Layout.currentSectionID);
		Assert.Equal(new[] { "The butler bows." }, Shown);
	}

	[Fact]
	public void ExaminingZoomsInShowsTheHotspotUnderThePointerAndATapOnItLoadsItsSection()
	{
		Play(Study);
		Press("ExamineButton");
		EngineHost.RunFor(1);
		// examining zooms the stage to 1.5; it goes back to 1 when the section loads
		Assert.Equal(1.5f, Zoom, 2);
		Assert.Contains("Look around", Shown);              // no hotspot of that name: a choice
		Assert.Null(GameObject.Find("Window"));             // hotspots the section does not name stay off

		// the first touch only moves the pointer onto the desk
		Assert.True(EngineHost.Touch(GameObject.Find("Desk")));   // the pointer moves there
		EngineHost.RunFor(0.7f);
		Assert.Contains("the writing desk", Shown);
		Assert.True(EngineHost.Touch(GameObject.Find("Desk")));   // a tap on the pointer takes the hotspot
		Settle();
		EngineHost.RunFor(0.5f);
		Assert.Equal(4, Layout.currentSectionID);
		Assert.Equal(new[] { "A drawer." }, Shown);
		Assert.Equal(1f, Zoom, 2);
	}

	[Fact]
	public void TwoCluesThatBelongTogetherGiveTheirSectionAWrongPairGetsTheReply()
	{
		Play(Clues("{'type':'config','configKey':'studyClue1+studyClue2','configValue':'5'},", ""));
		Press("DeduceButton");
		EngineHost.RunFor(1);
		Assert.Contains("Torn letter", Shown);              // the first clue is chosen and shown
		// the first click places the chosen clue
		ClickClue("studyClue1");                             // a click on the chosen clue puts it in a slot
		ClickClue("studyClue3");                             // another: chosen, then into the other slot
		ClickClue("studyClue3");
		Press("MakeDeductionButton");
		EngineHost.RunFor(0.5f);
		Assert.Contains("No, these clues don't make sense together.", Shown);
		// after the reply the panel stays open and both slots are emptied
		EngineHost.RunFor(3);
		Assert.Equal(1, Alpha("DeducePanel"));
		Assert.Equal(new[] { "EMPTY", "EMPTY" }, new[] { Deduce.deduceItemA.name, Deduce.deduceItemB.name });

		Assert.True(EngineHost.Drag(Clue("studyClue1").gameObject, Deduce.deduceItemA.gameObject));   // or dragged there
		EngineHost.RunFor(0.3f);
		Assert.True(EngineHost.Drag(Clue("studyClue2").gameObject, Deduce.deduceItemB.gameObject));
		EngineHost.RunFor(0.3f);
		Press("MakeDeductionButton");
		Settle();
		Assert.Equal(5, Layout.currentSectionID);
		Assert.Equal(new[] { "The gardener did it." }, Shown);
		// savedSection keeps the section where the deduction was made
		Assert.Equal(1, Character.getExtraStateInt("savedSection"));
	}

	[Fact]
	public void HiddenObjectsAreFoundAndCountedAndAllFoundGivesTheItemAndGoesOn()
	{
		Play(Shelf);
		EngineHost.RunFor(1);
		// the hidden-object panel zooms the stage to 2
		Assert.Equal(2f, Zoom, 2);
		// each counter starts at zero out of its number of parts
		Assert.Equal(new[] { "The shelf", "Gloves\n0 / 2", "Key\n0 / 1" }, Shown.Take(3));
		Press("StartSearchButton");
		EngineHost.RunFor(0.6f);

		Find("Gloves_1");
		Assert.Contains("Gloves\n1 / 2", Shown);
		Assert.Contains("Found!", Shown);
		PopupCloses();
		Find("Key_1");
		PopupCloses();
		Find("Gloves_2");
		// gloves 2/2 and key 1/1: everything is found, so the prize is given and the story goes on
		Assert.True(EngineHost.RunUntil(() => Shown.Contains("All found!"), 2));
		Assert.True(EngineHost.RunUntil(() => Shown.Contains("Done."), 8));
		Assert.Equal(1, Character.inventoryItemQuantity("prize"));
		Assert.Equal(0, Alpha("HiddenObjectsPanel"));
		EngineHost.RunFor(2);
		Assert.Equal(1f, Zoom, 2);
	}

	[Fact]
	public void TheJournalShowsTheLocationsEntriesTabByTab()
	{
		Play(Clues("", ""));
		Press("JournalButton");
		EngineHost.RunFor(1);
		Assert.Contains("The study", Shown);                // the Locations tab first
		// the block names a person, but no person is picked up, so there is no people tab
		Assert.Null(GameObject.Find("PeopleTab"));           // no one met here yet
		Assert.DoesNotContain("The study.", Shown);         // the story is hidden under the journal

		Press("ClueTab");
		EngineHost.RunFor(1);
		Assert.Contains("Torn letter", Shown);
		Assert.Contains("CLUES", Shown);
		// three clues are held: 1, 3 and 2
		Assert.Equal(3, Journal.listButtons.Count(b => b.gameObject.activeSelf));
		// the pickups go in the order 1, 3, 2, so the third one found is clue 2
		Assert.True(EngineHost.Click(Journal.listButtons[Journal.listButtons.Count - 3].gameObject));   // the list fills from its end: the third clue found
		EngineHost.RunFor(1);
		Assert.Contains("Muddy boot print", Shown);

		Press("ClosePagesButton");
		EngineHost.RunFor(0.5f);
		Assert.Equal(0, Alpha("JournalPanel"));
		Assert.Contains("The study.", Shown);
	}

	[Fact]
	public void ACollectedOutfitIsWornALockedOneAsksTheStore()
	{
		// two pieces match the coat's Costume2Pieces of 2, so it is unlocked
		Play(Wardrobe("{'type':'pickup','value':{'gameID':'Costume2Collected','qty':'2'}},"));
		EngineHost.RunFor(1);
		Assert.Contains("Travelling coat", Shown);
		// Costume3IAP makes the gown a store item
		Assert.Contains("$0.99", Shown);                    // the gown is sold: its lock shows the price

		Assert.True(EngineHost.Click(Choice("Evening gown").gameObject));
		EngineHost.RunFor(0.5f);
		Assert.Contains("Contacting the store...", Shown);
		EngineHost.RunFor(1.5f);
		Assert.DoesNotContain("Contacting the store...", Shown);
		Assert.Contains("$0.99", Shown);                    // not paid: still locked
		// the purchase is not paid, so nothing is stored under "iap"
		Assert.Equal("", PlayerPrefs.GetString("iap"));

		Assert.True(EngineHost.Click(Choice("Travelling coat").gameObject));
		EngineHost.RunFor(0.5f);
		Assert.Contains("A long coat for cold nights.", Shown);
		Press("WearButton");
		Assert.True(EngineHost.RunUntil(() => Shown.Contains("Ready."), 3));
		// wearing the coat sets the costume substitute to 2 and moves the wearing item from 1 to 2
		Assert.Equal("2", BBConfigManager.instance.stringForKey("substitute PhryneCostume"));
		Assert.Equal(new[] { 0, 1 }, new[] { "wearing_1", "wearing_2" }.Select(Character.inventoryItemQuantity));
	}
}

// What the detective tests share: the scene up to the book's first section, the books' parts, the panels.
public abstract class DetectiveTest : EngineTest
{
	// the player answers the first-run font question and the offline note, picks the book; the story settles
	protected void Play(string sections)
	{
		WriteBook(sections);
		BuildScene();
		Press("RegularButton");
		Press("OkayButton");
		// the story settles in the RunFor that follows
		ClickBook();
		EngineHost.RunFor(1);
	}

	// the study with its entries (journal) and clues (deduce): clue 1 and 3 found, then clue 2 in the section
	protected static string Clues(string leading, string more)
	{
		// the pickups go in the order 1, 3, 2, which the journal test counts on; "more" comes
		// after them, so a drop follows its pickup
		return "'1':[" + leading + "{'type':'config','configKey':'location','configValue':'study'}," +
			"{'type':'configBlock','value':'[studyLocation1Title] The study\\n[studyLocation1Details] A desk, a window.\\n[studyClue1Title] Torn letter\\n" +
			"[studyClue1Details] Signed G.\\n[studyClue2Title] Muddy boot print\\n[studyClue2Details] Garden mud.\\n[studyClue3Title] Stopped watch\\n" +
			"[studyClue3Details] Ten past nine.\\n[studyPeople1Title] The butler'}," +
			"{'type':'pickup','value':{'gameID':'studyLocation1','qty':'1'}},{'type':'pickup','value':{'gameID':'studyClue1','qty':'1'}}," +
			"{'type':'pickup','value':{'gameID':'studyClue3','qty':'1'}},{'type':'pickup','value':{'gameID':'studyClue2','qty':'1'}}," + more +
			"{'type':'text','value':'The study.'},{'type':'actionPanel','value':'deduce'}],'5':[{'type':'text','value':'The gardener did it.'}]";
	}

	protected const string Shelf = "'1':[{'type':'text','value':'The shelf.'},{'type':'hiddenObjects','value':'The shelf','backgroundImage':'shelf_after'," +
		"'parts':{'Gloves':['Gloves_1','Gloves_2'],'Key':['Key_1']},'gameID':'prize'},{'type':'text','value':'Done.'}]";

	// the wardrobe: a day dress (no pieces), a coat (two pieces), a gown (sold in the store)
	protected static string Wardrobe(string more)
	{
		// costume 1 is worn from the start; "more" comes after the block, so its configs override
		// the block's values
		return "'1':[{'type':'pickupConfig','configKey':'substitute PhryneCostume','configValue':'1'}," +
			"{'type':'configBlock','value':'[wardrobe list] 1,2,3\\n[wardrobe full list] 1,2,3\\n" +
			"[Costume1Wardrobe] YES\\n[Costume1Name] Day dress\\n[Costume1Description] A silk dress.\\n[Costume1Pieces] 0\\n" +
			"[Costume2Wardrobe] YES\\n[Costume2Name] Travelling coat\\n[Costume2Description] A long coat for cold nights.\\n[Costume2Pieces] 2\\n" +
			"[Costume3Wardrobe] YES\\n[Costume3Name] Evening gown\\n[Costume3Description] For the theatre.\\n[Costume3Pieces] 0\\n[Costume3IAP] gown'}," +
			more + "{'type':'text','value':'Your wardrobe.'},{'type':'wardrobePanel'},{'type':'text','value':'Ready.'}]";
	}

	/// <summary>
	/// the zoom is read from the Pan object's x scale
	/// </summary>
	protected static float Zoom { get { return GameObject.Find("Canvas/Stage/Pan").transform.localScale.x; } }
	protected static DeducePanel Deduce { get { return Object.FindObjectOfType<DeducePanel>(); } }
	protected static JournalPanel Journal { get { return Object.FindObjectOfType<JournalPanel>(); } }

	// the clue card of that key in the deduce list
	protected static PhotoButton Clue(string key) { return Deduce.listButtons.Single(b => b.name == key && b.gameObject.activeInHierarchy); }

	protected static void ClickClue(string key)
	{
		Assert.True(EngineHost.Click(Clue(key).gameObject));
		// 0.6 seconds lets the card's move finish
		EngineHost.RunFor(0.6f);
	}

	// a tap on a hidden item; then its "found" popup shows (taps wait for it to close)
	protected static void Find(string item)
	{
		Assert.True(EngineHost.Touch(GameObject.Find(item)));
		// 1.6 seconds gives the "found" popup time to come up
		EngineHost.RunFor(1.6f);
	}

	// the "found" popup closes and the panel takes taps again
	protected static void PopupCloses()
	{
		// the popup must close within 4 seconds, or the test fails
		Assert.True(EngineHost.RunUntil(() => !GameObject.Find("HiddenObjectsPanel").transform.Find("FoundPopup").gameObject.activeSelf, 4));
	}
}
