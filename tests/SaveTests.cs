/*
 * Plays small books written to disk in the built scene and checks what survives a save: history
 * autosaves, snapshots, checkpoints, deathpoints, going back, the HUD history and the cloud copy.
 * Most tests play a book, quit or start a NewScene, and play the same book again. They then
 * compare the section, the inventory and the texts seen by a Recorder watching text chunks. The
 * autosave name and path are shared by the tests that read the save file directly. Cloud tests
 * need a local BookServer and wait for the first save to load before saving.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Saves, snapshots, checkpoints and going back, through the game's scene (book on disk).
public class SaveTests : EngineTest
{
	/// <summary>
	/// The save name the tests read and write. Its file is stored under docs/saves as this name
	/// plus .json.
	/// </summary>
	const string Autosave = "autosave.sample";

	/// <summary>
	/// Each section picks up one item before its text, so the inventory shows which pickups were
	/// replayed or undone: gold 2, key 1 and coin 1.
	/// </summary>
	const string ThreeSections =
		"'1':[{'type':'pickup','value':{'gameID':'gold','qty':'2'}},{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'jumpto','value':'2'}]," +
		"'2':[{'type':'pickup','value':{'gameID':'key','qty':'1'}},{'type':'text','value':'b'},{'type':'waitForTap'},{'type':'jumpto','value':'3'}]," +
		"'3':[{'type':'pickup','value':{'gameID':'coin','qty':'1'}},{'type':'text','value':'c'},{'type':'waitForTap'},{'type':'text','value':'d'}]";

	string SavePath { get { return Path.Combine(docs, "saves", Autosave + ".json"); } }

	/// <summary>
	/// The recorder is started before ClickBook so that the first laid-out text is caught.
	/// </summary>
	Recorder Play(string sections, BookServer server = null)
	{
		WriteBook(sections);
		BuildScene(server);
		Recorder recorder = Recorder.Watch("text");
		ClickBook();
		return recorder;
	}

	[Fact]
	public void TheHistoryIsSavedAtEachSectionAndResumedInANewScene()
	{
		Play(ThreeSections);
		Tap();
		// The first tap jumps to section 2, which writes the autosave, and the saved list holds a
		// section tag.
		Assert.True(EngineHost.RunUntil(() => File.Exists(SavePath), 2));
		List<object> saved = CloudSave.LoadFromDisk(Autosave) as List<object>;
		Assert.Contains(saved, tag => (tag as Dictionary<string, object>)["type"] as string == "section");

		NewScene();
		Recorder recorder = Play(ThreeSections);
		// The resumed game starts in section 2 showing only b, with section 1's gold restored from
		// the history.
		Assert.Equal(2, Layout.currentSectionID);
		Assert.Equal(new[] { "b" }, recorder.seen);
		Assert.Equal(2, Character.inventoryItemQuantity("gold"));
		Assert.Equal(1, Character.inventoryItemQuantity("key"));    // the section's pickup is replayed once
	}

	// frozen content and local-only saves
	[Fact]
	public void FrozenContentIsNotAutosavedAndALocalSaveStaysOffTheCloud()
	{
		BookServer server = Server(out string _);
		Play("'1':[{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'jumpto','value':'2'}],'2':[{'type':'text','value':'b'}]", server);
		// Waiting for the first save to load before freezing means that a missing file afterwards
		// comes from the freeze.
		Assert.True(EngineHost.RunUntil(() => CloudSave.isFirstSaveLoaded, 2));
		BBNotificationServer.instance.postNotification("FreezeMainContent");
		Tap();
		EngineHost.RunFor(1);
		Assert.False(File.Exists(SavePath));

		// A local save writes the file but leaves the cloud copy empty.
		BBNotificationServer.instance.postNotification("BBSaveAllDataLocal");
		Assert.True(EngineHost.RunUntil(() => File.Exists(SavePath), 2));
		Assert.Null(CloudSave.LoadFromCloud(Autosave));
	}

	[Fact]
	public void ASnapshotRestoresTheExactPlaceInANewScene()
	{
		string book = "'1':[{'type':'text','value':'a'},{'type':'pickupConfig','configKey':'mood','configValue':'dark'},{'type':'pickup','value':{'gameID':'gold','qty':'5'}}," +
			"{'type':'waitForTap'},{'type':'jumpto','value':'2'}]," +
			"'2':[{'type':'text','value':'b'},{'type':'dropConfig','configKey':'mood'},{'type':'pickup','value':{'gameID':'gem','qty':'1'}},{'type':'waitForTap'},{'type':'text','value':'c'}]";
		WriteBook(book);
		BuildScene();
		// Set before ClickBook so the game restores and saves snapshots instead of the history.
		BBGameController.instance.snapshotInsteadOfHistory = true;
		ClickBook();
		Tap();
		EngineHost.Quit();                                     // saves on quit

		NewScene();
		BuildScene();
		BBGameController.instance.snapshotInsteadOfHistory = true;
		Recorder recorder = Recorder.Watch("text");
		ClickBook();
		Assert.Equal(2, Layout.currentSectionID);
		Assert.Empty(recorder.seen);                           // nothing laid out again
		Tap();
		Assert.Equal(new[] { "c" }, recorder.seen);
		// Both pickups are kept without being replayed: gold 5 from section 1, and gem 1 picked up
		// in section 2 before the snapshot.
		Assert.Equal(5, Character.inventoryItemQuantity("gold"));
		Assert.Equal(1, Character.inventoryItemQuantity("gem"));
		Assert.Null(BBConfigManager.instance.stringForKey("mood"));   // dropped before the snapshot
	}

	// the game saving snapshots, its book on disk: the book picked (a snapshot saved before is restored)
	Recorder Snapshots(string book)
	{
		WriteBook(book);
		BuildScene();
		BBGameController.instance.snapshotInsteadOfHistory = true;
		Recorder recorder = Recorder.Watch("text");
		ClickBook();
		return recorder;
	}

	// snapshots taken in an included section, in an action wait and in a time wait (no text on screen) resume there
	[Fact]
	public void ASnapshotResumesInAnIncludedSectionAndInActionAndTimeWaits()
	{
		// Section 2 includes section 5, then hides the text and waits first for an action and then
		// for 2 s. Each wait is a place where a snapshot is taken and resumed.
		const string book = "'1':[{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'jumpto','value':'2'}]," +
			"'2':[{'type':'includeSection','value':'5'},{'type':'hideText','value':'0'},{'type':'waitForAction'},{'type':'waitForTime','value':'2'}," +
			"{'type':'text','value':'c'}],'5':[{'type':'text','value':'b'},{'type':'waitForTap'},{'type':'text','value':'b2'}]";
		Snapshots(book);
		Tap();                                                 // the included section's b, waiting for a tap
		EngineHost.Quit();

		NewScene();
		// Resumed in the included section's tap wait, one tap shows b2, and section 2 then goes on
		// to its action wait.
		Recorder recorder = Snapshots(book);
		Tap();
		Assert.Equal(new[] { "b2" }, recorder.seen);           // then the text hidden, waiting for an action
		EngineHost.Quit();

		NewScene();
		Snapshots(book);
		// Completing the action moves on to the time wait, where the next snapshot is taken.
		BBNotificationServer.instance.postNotification("BBActionDidComplete");
		EngineHost.Step(3);
		Assert.Equal(BBWaitMode.TIME, Layout.waitMode);        // then waiting 2 s
		EngineHost.Quit();

		NewScene();
		recorder = Snapshots(book);
		// Resumed in the time wait, the 2 s pass and c appears.
		EngineHost.RunFor(2.5f);
		Assert.Equal(new[] { "c" }, recorder.seen);
	}

	// the choices on screen are restored with the snapshot, and again from a snapshot taken after that
	[Fact]
	public void RestoredChoicesAreKeptInTheNextSnapshot()
	{
		const string book = "'1':[{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'jumpto','value':'2'}]," +
			"'2':[{'type':'text','value':'b'},{'type':'turnto','value':{'link':'To C','sectionID':'3'}}],'3':[{'type':'text','value':'c'}]";
		Snapshots(book);
		Tap();
		Assert.True(EngineHost.RunUntil(() => Shown.Contains("To C"), 3));
		// Two rounds: the first restores from the original snapshot, the second from a snapshot
		// saved after a restore.
		for (int run = 0; run < 2; run++)
		{
			EngineHost.Quit();
			NewScene();
			Snapshots(book);
			Assert.True(EngineHost.RunUntil(() => Shown.Contains("To C"), 3), "run " + run);
		}
	}

	/// <summary>
	/// Builds a saved history of one ingamePickup tag per item, then a section tag for section 2,
	/// so Tags("gold", "gem") has three entries.
	/// </summary>
	static List<object> Tags(params string[] items)
	{
		List<object> tags = new List<object>();
		foreach (string item in items) tags.Add(BBJSONParser.JsonDecode(J("{'type':'ingamePickup','gameID':'" + item + "','qty':'1'}")));
		tags.Add(BBJSONParser.JsonDecode(J("{'type':'section','value':'2','tagID':'sectionTag_2'}")));
		return tags;
	}

	[Fact]
	public void ANewerCloudSaveIsOfferedAtTheTitleAndCanReplaceTheLocalOne()
	{
		BookServer server = Server(out string _);
		WriteBook(ThreeSections);
		BuildScene(server);
		Assert.True(EngineHost.RunUntil(() => CloudSave.isFirstSaveLoaded, 2));
		// The cloud copy gets three tags and the disk copy two, and the cloud copy is expected to
		// be the one offered.
		CloudSave.SaveToCloud(Autosave, Tags("gold", "gem"));
		CloudSave.SaveToDisk(Autosave, Tags("gold"));

		NewScene();
		StartScene(server);
		Recorder recorder = Recorder.Watch("NewerSaveWarning");
		Assert.True(EngineHost.RunUntil(() => recorder.chunks.Count > 0, 5));
		// The warning is a chunk turned on with toggleON, and useCloudSave sends it again with
		// toggleOFF.
		Assert.True((bool)recorder.chunks.Single()["toggleON"]);

		BBGameController.instance.useCloudSave();
		Assert.True((bool)recorder.chunks.Last()["toggleOFF"]);
		// The cloud's three tags now replace the local save on disk.
		Assert.Equal(3, (CloudSave.LoadFromDisk(Autosave) as List<object>).Count);
		// The game then loads from that save: section 2, and the gem that only the cloud copy had.
		Assert.True(EngineHost.RunUntil(() => BBGameController.instance.character != null && BBBookController.instance.currentSection != null, 5));
		EngineHost.Step(3);
		Assert.Equal(2, Layout.currentSectionID);
		Assert.Equal(1, Character.inventoryItemQuantity("gem"));
	}

	[Fact]
	public void LoadingACheckpointRewindsTheCharacterAndItsSection()
	{
		Recorder recorder = Play("'1':[{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'jumpto','value':'2'}]," +
			"'2':[{'type':'checkpoint','value':'mill'},{'type':'text','value':'b'},{'type':'waitForTap'},{'type':'pickup','value':{'gameID':'key','qty':'1'}},{'type':'jumpto','value':'3'}]," +
			"'3':[{'type':'pickup','value':{'gameID':'coin','qty':'1'}},{'type':'text','value':'c'},{'type':'waitForTap'},{'type':'loadCheckpoint','value':'mill'}]");
		// The first tap leads to section 2, the mill checkpoint and b. The second picks up the
		// key, moves to section 3, takes the coin and shows c. The third loads the checkpoint.
		Tap();
		Tap();
		Assert.Equal(new[] { "mill" }, Layout.checkpoints());
		Tap();
		Assert.Equal(2, Layout.currentSectionID);
		Assert.Equal(new[] { "a", "b", "c", "b" }, recorder.seen);
		// Both pickups came after the checkpoint, so both are undone.
		Assert.Equal(0, Character.inventoryItemQuantity("key"));
		Assert.Equal(0, Character.inventoryItemQuantity("coin"));
	}

	// death
	[Fact]
	public void UndeathRewindsToTheLastDeathpoint()
	{
		Play("'1':[{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'jumpto','value':'2'}]," +
			"'2':[{'type':'text','value':'b'},{'type':'waitForTap'},{'type':'jumpto','value':'3'}]," +
			"'3':[{'type':'deathpoint','value':'cliff'},{'type':'text','value':'c'},{'type':'waitForTap'},{'type':'pickup','value':{'gameID':'coin','qty':'1'}},{'type':'jumpto','value':'4'}]," +
			"'4':[{'type':'text','value':'d'},{'type':'waitForTap'},{'type':'undeath'}]");
		// Three taps reach section 4, with the coin picked up after the deathpoint in section 3.
		Tap();
		Tap();
		Tap();
		Assert.Equal(4, Layout.currentSectionID);
		Tap();
		Assert.Equal(3, Layout.currentSectionID);
		// The fourth tap runs undeath, which returns to section 3 with the coin undone.
		Assert.Equal(0, Character.inventoryItemQuantity("coin"));
	}

	[Fact]
	public void GoingBackReloadsThePreviousSection()
	{
		Recorder recorder = Play(ThreeSections);
		Tap();
		Tap();
		Assert.Equal(3, Layout.currentSectionID);
		// Going from section 3 back to 2 shows b again. The key stays at 1, not picked up twice,
		// and section 3's coin is undone.
		Layout.goBack();
		EngineHost.Step(3);
		Assert.Equal(2, Layout.currentSectionID);
		Assert.Equal("b", recorder.seen.Last());
		Assert.Equal(1, Character.inventoryItemQuantity("key"));
		Assert.Equal(0, Character.inventoryItemQuantity("coin"));

		// The value 1 goes under the key back button override in the temp layer, and with it set
		// the second goBack is expected to reach section 1.
		BBConfigManager.instance.addTempConfigValueForKey("1", "back button override", false);
		Layout.goBack();
		EngineHost.Step(3);
		Assert.Equal(1, Layout.currentSectionID);
	}

	// the history: the HUD's button goes back a section at a time, where only the chosen choice answers, and the
	// chosen choices lead forward to the present, where the story goes on
	[Fact]
	public void TheHistoryButtonGoesBackAndTheChosenChoicesLeadForwardToThePresent()
	{
		Play("'1':[{'type':'text','value':'a'},{'type':'turnto','value':{'link':'To B','sectionID':'2'}}]," +
			"'2':[{'type':'text','value':'b'},{'type':'turnto','value':{'link':'To C','sectionID':'3'}},{'type':'turnto','value':{'link':'Stay','sectionID':'2'}}]," +
			"'3':[{'type':'text','value':'c'},{'type':'turnto','value':{'link':'To D','sectionID':'4'}}]," +
			"'4':[{'type':'text','value':'d'},{'type':'turnto','value':{'link':'To E','sectionID':'5'}}],'5':[{'type':'text','value':'e'}]");
		// Reading forward to section 4 gives the history three earlier sections.
		Pick("To B", 2);
		Pick("To C", 3);
		Pick("To D", 4);
		Press("HudHistory");
		Assert.True(EngineHost.RunUntil(() => Layout.currentSectionID == 3 && Shown.Contains("To D"), 3));
		Press("HudHistory");
		Assert.True(EngineHost.RunUntil(() => Layout.currentSectionID == 2, 3));
		Assert.True(EngineHost.RunUntil(() => Shown.Contains("Stay"), 3));      // section 2 again, its choices
		Assert.Contains("b", Shown);
		// In history mode only the chosen choice answers: Stay was never picked, so it is shown
		// but not interactable.
		Assert.False(Choice("Stay").interactable);
		Assert.True(Character.historyMode);
		Press("HudHistory");                                                     // no section read before: it stays
		Assert.True(EngineHost.RunUntil(() => Shown.Contains("Stay"), 3));
		Assert.Equal(2, Layout.currentSectionID);

		// Picking the chosen choices again walks forward, and reaching section 4, the present,
		// ends history mode.
		Pick("To C", 3);
		Pick("To D", 4);
		Assert.False(Character.historyMode);
		Pick("To E", 5);
		Assert.Contains("e", Shown);
	}

	void Pick(string label, int section)
	{
		// Clicking inside the predicate makes RunUntil retry until a matching interactable button
		// exists and takes the click. The null-conditional skips buttons that have no Text child.
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectsOfType<UnityEngine.UI.Button>().Any(b => b.GetComponentInChildren<UnityEngine.UI.Text>()?.text == label && b.interactable && EngineHost.Click(b.gameObject)), 3), label);
		Assert.True(EngineHost.RunUntil(() => Layout.currentSectionID == section, 3), label);
		Settle();
	}

	// a section visited again: it is the one saved and resumed, and going back from it goes to the visit before
	[Fact]
	public void ARevisitedSectionIsSavedAndResumedAndGoingBackGoesToTheVisitBefore()
	{
		const string loop = "'1':[{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'jumpto','value':'2'}]," +
			"'2':[{'type':'text','value':'b'},{'type':'waitForTap'},{'type':'jumpto','value':'3'}],'3':[{'type':'text','value':'c'},{'type':'waitForTap'},{'type':'jumpto','value':'2'}]";
		// The taps go from 1 to 2, from 2 to 3 and from 3 back to 2, so section 2 is visited
		// twice.
		Play(loop);
		Tap();
		Tap();
		Tap();
		Assert.Equal(2, Layout.currentSectionID);
		EngineHost.Quit();

		NewScene();
		Play(loop);
		// The resumed save is the latest visit to section 2.
		Assert.Equal(2, Layout.currentSectionID);
		Layout.goBack();
		EngineHost.Step(3);
		Assert.Equal(3, Layout.currentSectionID);
		Layout.goBack();                                       // the section gone back to is not counted again
		EngineHost.Step(3);
		Assert.Equal(2, Layout.currentSectionID);
	}

	// the story started again: deleting the save deletes its cloud copy too, so that it does not come back
	[Fact]
	public void DeletingTheSaveDeletesItsCloudCopyToo()
	{
		BookServer server = Server(out string _);
		WriteBook(ThreeSections);
		BuildScene(server);
		Assert.True(EngineHost.RunUntil(() => CloudSave.isFirstSaveLoaded, 2));
		CloudSave.SaveToCloud(Autosave, Tags("gold"));
		// The save is deleted after the cloud save, so the new scene must find neither copy.
		BBGameController.instance.deleteCloudSave();

		NewScene();
		BuildScene(server);
		Assert.True(EngineHost.RunUntil(() => CloudSave.isFirstSaveLoaded, 2));
		Assert.Null(CloudSave.LoadFromCloud(Autosave));
		Assert.Null(CloudSave.LoadFromDisk(Autosave));
	}

	[Fact]
	public void ResettingTheCharacterClearsItAndItsStepFiles()
	{
		// A step file and an unrelated file are written before play. The reset must delete the
		// first and keep the second.
		File.WriteAllText(Path.Combine(docs, "step_4"), "old step");
		File.WriteAllText(Path.Combine(docs, "keep.txt"), "kept");
		Recorder recorder = Play("'1':[{'type':'pickup','value':{'gameID':'gold','qty':'3'}},{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'jumpto','value':'2'}]," +
			"'2':[{'type':'text','value':'b'},{'type':'waitForTap'},{'type':'resetCharacter'},{'type':'text','value':'c'}]");
		Tap();
		BBCharacter before = Character;
		Tap();
		// The reset makes a new character object with no gold, and the story goes on to c.
		Assert.NotSame(before, Character);
		Assert.Equal(0, Character.inventoryItemQuantity("gold"));
		Assert.Equal("c", recorder.seen.Last());
		Assert.False(File.Exists(Path.Combine(docs, "step_4")));
		Assert.True(File.Exists(Path.Combine(docs, "keep.txt")));

		int level = -1;
		// loadLevel is hooked to catch the level the restart loads. The finally unhooks it for the
		// other tests, even if the call throws.
		EngineHost.loadLevel = index => level = index;
		try { Layout.restartApplication(); }
		finally { EngineHost.loadLevel = null; }
		// The restart is expected to load level 0.
		Assert.Equal(0, level);
	}
}
