/*
 * Each test writes a book's sections as JSON, builds the scene, starts watching chunk types and
 * clicks the book, then checks what was laid out, the layout's wait mode and what was saved. Start
 * bundles that order. Tests that need a Listener, or chunk types other than text, call the same
 * steps themselves so that the listener is attached before the click. Tests that load another
 * section, pass a wait or expect queued work step or run the host before asserting.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// BBMasterLayout laying out the book's sections and chunk types, through the game's scene (book on disk, offline).
public class LayoutTests : EngineTest
{
	/// <summary>
	/// Watching has to start before ClickBook, or the section's first chunks would be laid out
	/// unseen.
	/// </summary>
	Recorder Start(string sections, string extra = "", params string[] types)
	{
		WriteBook(sections, extra);
		BuildScene();
		// An empty types array falls back to recording text chunks only.
		Recorder recorder = Recorder.Watch(types.Length == 0 ? new[] { "text" } : types);
		ClickBook();
		return recorder;
	}

	[Fact]
	public void ASectionAppliesItsLeadingConfigThenLaysItsChunksOut()
	{
		// Section 1 opens with two config chunks that must take effect before its first text. The
		// waitForTap holds the layout, so "never" is not reached. Section 2 sets k again to check
		// the switch.
		WriteBook("'1':[{'type':'config','configKey':'k','configValue':'one'},{'type':'pickupConfig','configKey':'hat','configValue':'red'}," +
			"{'type':'text','value':'first'},{'type':'waitForTap'},{'type':'text','value':'never'}]," +
			"'2':[{'type':'config','configKey':'k','configValue':'two'},{'type':'text','value':'second'}]");
		BuildScene();
		Listener listener = Listener.Hear("BBSectionWillChange", "BBSectionDidChange");
		Recorder recorder = Recorder.Watch("text");
		// From here on, seen texts show up in listener.heard, as the assertion below expects. This
		// gives one ordered record of notifications and texts.
		recorder.seen = listener.heard;
		ClickBook();
		// Expected order: will-change, then did-change with k=one already applied, then the first
		// text.
		Assert.Equal(new[] { "BBSectionWillChange", "BBSectionDidChange config k=one", "first" }, listener.heard);
		Assert.Equal(BBWaitMode.TAP, Layout.waitMode);
		// Reaching a section stores its number in PlayerPrefs.
		Assert.Equal(1, PlayerPrefs.GetInt("sample_en_currentSection"));

		Layout.loadSection(2);
		// loadSection alone is not checked; two steps pass before the new section's text is
		// expected.
		EngineHost.Step(2);
		Assert.Equal("second", listener.heard.Last());
		Assert.Equal("two", BBConfigManager.instance.stringForKey("k"));      // last section's temp config is gone
		Assert.Equal("red", BBConfigManager.instance.stringForKey("hat"));    // the character's config stays
		Assert.Equal(2, PlayerPrefs.GetInt("sample_en_currentSection"));
	}

	[Fact]
	public void PlaceholdersInChunksAreSubstituted()
	{
		// Trace: "substitute HERO" maps {{HERO}} to Ann. "substitute Title" puts the tag's
		// argument into __VALUE__, so {{Title:Who}} becomes "Dr. Who". {{Item:gold}} reads the
		// quantity picked up (4), and {{Config:mood}} reads the config value. The unknown {{NOPE}}
		// is dropped.
		Recorder recorder = Start("'1':[{'type':'config','configKey':'substitute HERO','configValue':'Ann'}," +
			"{'type':'config','configKey':'substitute Title','configValue':'Dr. __VALUE__'},{'type':'config','configKey':'mood','configValue':'calm'}," +
			"{'type':'pickup','value':{'gameID':'gold','qty':'4'}}," +
			"{'type':'text','value':'{{HERO}} has {{Item:gold}} gold, {{Config:mood}} mood, {{Title:Who}}{{NOPE}}.'},{'type':'text','value':'{{DeviceID}}'}]");
		// {{DeviceID}} becomes this device's unique identifier.
		Assert.Equal(new[] { "Ann has 4 gold, calm mood, Dr. Who.", SystemInfo.deviceUniqueIdentifier }, recorder.seen);
	}

	[Fact]
	public void FiltersSkipChunksUpToTheNextFilter()
	{
		// Trace: the key is picked up. The filter "key" holds, so "has key" shows, and "none" ends
		// the filter. "lantern" fails, so "has lantern" is skipped. The 'f' chunk acts as a
		// filter, and "key and not lantern" holds. After the next "none", "always" shows. The last
		// "lantern" fails, so "never" is skipped to the end of the section.
		Recorder recorder = Start("'1':[{'type':'pickup','value':{'gameID':'key','qty':'1'}}," +
			"{'type':'filter','value':'key'},{'type':'text','value':'has key'},{'type':'filter','value':'none'}," +
			"{'type':'filter','value':'lantern'},{'type':'text','value':'has lantern'}," +
			"{'type':'f','value':'key and not lantern'},{'type':'text','value':'key only'},{'type':'filter','value':'none'}," +
			"{'type':'text','value':'always'},{'type':'filter','value':'lantern'},{'type':'text','value':'never'}]");
		Assert.Equal(new[] { "has key", "key only", "always" }, recorder.seen);

		// the section ended inside a skipped filter: idle work (saves, logs) must go on
		bool ran = false;
		// The action is queued after layout has stopped, and three steps give the idle queue time
		// to run it.
		IdleWorkQueue.addAction(() => ran = true);
		EngineHost.Step(3);
		Assert.True(ran);
	}

	[Fact]
	public void IncludeSectionLaysTheSectionOutInPlace()
	{
		// Section 6's chunks are spliced in where the include stands, before section 1 goes on to
		// "c".
		Recorder recorder = Start("'1':[{'type':'text','value':'a'},{'type':'includeSection','value':'6'},{'type':'text','value':'c'}]," +
			"'6':[{'type':'text','value':'x'},{'type':'text','value':'y'}]");
		Assert.Equal(new[] { "a", "x", "y", "c" }, recorder.seen);
	}

	// nothing to include
	[Fact]
	public void LayoutGoesOnWhenNothingIsIncluded()
	{
		// An 'ins' chunk whose expression names nothing that is there, and an include of a section
		// the book lacks (99), both add no chunks.
		Recorder recorder = Start("'1':[{'type':'text','value':'a'},{'type':'ins','value':'owl','expression':'missing'}," +
			"{'type':'includeSection','value':'99'},{'type':'text','value':'b'}]");
		Assert.Equal(new[] { "a", "b" }, recorder.seen);
	}

	[Fact]
	public void JumpsAndLinksLoadTheirSection()
	{
		// openURL records its address and loads sectionNext (3), and jumpto loads section 4. In
		// both cases the chunks after them in the same section are never laid out.
		Recorder recorder = Start("'1':[{'type':'text','value':'a'},{'type':'openURL','value':'http://example.org/shop','sectionNext':'3'},{'type':'text','value':'never'}]," +
			"'3':[{'type':'text','value':'c'},{'type':'jumpto','value':'4'},{'type':'text','value':'never'}],'4':[{'type':'text','value':'d'}]");
		// The section loads are not instant; three steps let both of them finish.
		EngineHost.Step(3);
		Assert.Equal(new[] { "a", "c", "d" }, recorder.seen);
		Assert.Equal(new[] { "http://example.org/shop" }, EngineHost.openedURLs);
		Assert.Equal(4, Layout.currentSectionID);
		// Each section left behind counts as a been_<id> inventory item with quantity 1.
		Assert.Equal(1, Character.inventoryItemQuantity("been_1"));
		Assert.Equal(1, Character.inventoryItemQuantity("been_3"));
	}

	[Fact]
	public void ALockedPartStopsTheStoryAndRecordsTheLockLevel()
	{
		// Section 1 sets the book's lock level to 1 and then requires level 2, so the story stops
		// at that chunk. Section 2 raises the level to 5, so the same requirement passes.
		WriteBook("'1':[{'type':'config','configKey':'lock level','configValue':'1'},{'type':'text','value':'a'}," +
			"{'type':'requireLockLevel','value':'2','text':'Wait for part two.'},{'type':'text','value':'b'}]," +
			"'2':[{'type':'config','configKey':'lock level','configValue':'5'},{'type':'requireLockLevel','value':'2'},{'type':'text','value':'unlocked'}]");
		BuildScene();
		Listener listener = Listener.Hear("ReachedLastLockLevel");
		// turnto is watched too, because the lock point is expected to add a turnto chunk after
		// its message.
		Recorder recorder = Recorder.Watch("text", "turnto");
		ClickBook();
		Assert.Equal(new[] { "a", "Wait for part two.", "turnto" }, recorder.seen);
		Assert.Equal(BBWaitMode.INTERRUPT, Layout.waitMode);
		// The required level, 2, is saved for the book named "sample", and ReachedLastLockLevel is
		// posted once.
		Assert.Equal(2, CloudSave.LoadLockLevel("sample"));
		Assert.Equal(new[] { "ReachedLastLockLevel" }, listener.heard);

		Layout.loadSection(2);
		EngineHost.Step(2);
		Assert.Equal("unlocked", recorder.seen.Last());
	}

	[Fact]
	public void WaitsHoldTheLayoutUntilATapATimeOrAnAction()
	{
		Recorder recorder = Start("'1':[{'type':'text','value':'a'},{'type':'waitForTap'},{'type':'text','value':'b'},{'type':'waitForTime','value':'1'}," +
			"{'type':'text','value':'c'},{'type':'waitForAction'},{'type':'text','value':'d'}]");
		// Ten steps without a tap leave the layout at "a", so a tap wait never times out by
		// itself.
		EngineHost.Step(10);
		Assert.Equal(new[] { "a" }, recorder.seen);
		Assert.Equal(BBWaitMode.TAP, Layout.waitMode);

		Tap();
		Assert.Equal(new[] { "a", "b" }, recorder.seen);
		// waitForTime is 1 s: after 0.8 s "c" is still held, and after 1.2 s in total it is shown.
		EngineHost.RunFor(0.8f);
		Assert.Equal(new[] { "a", "b" }, recorder.seen);
		EngineHost.RunFor(0.4f);
		Assert.Equal(new[] { "a", "b", "c" }, recorder.seen);
		// After "c" the layout waits for an action.
		Settle();
		Assert.Equal(BBWaitMode.ACTION, Layout.waitMode);

		// Posting BBActionDidComplete is what releases an action wait.
		BBNotificationServer.instance.postNotification("BBActionDidComplete");
		EngineHost.Step(2);
		Assert.Equal(new[] { "a", "b", "c", "d" }, recorder.seen);
	}

	[Fact]
	public void BookChunksSetConfigPostNotificationsRollDiceAndSetEnemies()
	{
		// A configBlock sets one key per "[key] value" line. The dice "1d1+2" can only roll 1+2=3,
		// which is stored as the quantity of "roll". combatEnemy reads the 'orc' entry from the
		// extra gameObjects JSON. A comment chunk lays nothing out.
		WriteBook("'1':[{'type':'text','value':'a'},{'type':'configBlock','value':'[mood] dark\\n[hero] Ann'},{'type':'config','configKey':'weather','configValue':'rain'}," +
			"{'type':'notification','value':'Ping'},{'type':'randomValue','gameID':'roll','dice':'1d1+2'},{'type':'combatEnemy','value':'orc'}," +
			"{'type':'comment','value':'for the author'},{'type':'text','value':'z'},{'type':'quitApp'}]",
			",'gameObjects':[{'gameID':'orc','name':'Orc','type':'enemy','lifeValue':'7','attackValue':'3','defendValue':'2'}]");
		BuildScene();
		Listener listener = Listener.Hear("Ping");
		Recorder recorder = Recorder.Watch("text");
		ClickBook();

		Assert.Equal(new[] { "a", "z" }, recorder.seen);
		Assert.Equal("dark", BBConfigManager.instance.stringForKey("mood"));
		Assert.Equal("Ann", BBConfigManager.instance.stringForKey("hero"));
		Assert.Equal("rain", BBConfigManager.instance.stringForKey("weather"));
		Assert.Equal(new[] { "Ping" }, listener.heard);
		Assert.Equal(3, Character.inventoryItemQuantity("roll"));
		BBGameController game = BBGameController.instance;
		// Health and max health both come from lifeValue (7); attack and defence come from
		// attackValue (3) and defendValue (2).
		Assert.Equal(new object[] { "Orc", 7, 7, 3, 2 }, new object[] { game.currentEnemyName, game.currentEnemyHealth, game.currentEnemyMaxHealth, game.currentEnemyAttack, game.currentEnemyDefend });
		Assert.True(EngineHost.quitRequested);
	}
}
