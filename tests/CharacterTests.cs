/*
 * Exercises BBCharacter through the tag dictionaries a book would hand it and through its direct
 * item calls, then reads back item quantities, config values, posted notifications and the size of
 * the recorded tag list. Each test gets a fresh notification server, config manager and game
 * controller, with a new character set on that controller. Tags are written as single-quoted JSON,
 * passed through J and decoded by BBJSONParser before being applied.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// BBCharacter applies story tags (the save is the list of tags it records).
public class CharacterTests : EngineTest
{
	/// <summary>
	/// xUnit builds a new instance of the class for each test, so these fields and the objects made
	/// in the constructor never carry over between tests.
	/// </summary>
	readonly BBCharacter character;
	readonly BBConfigManager config;

	public CharacterTests()
	{
		Make<BBNotificationServer>();
		config = Make<BBConfigManager>();
		BBGameController game = Make<BBGameController>();
		// The character is set on the game controller so that code reaching it through
		// BBGameController.instance, as the section-change test does, finds this same object.
		character = game.character = new BBCharacter();
	}

	/// <summary>
	/// The as cast gives null for JSON that does not decode to an object; every tag here is an
	/// object.
	/// </summary>
	static Dictionary<string, object> Tag(string json)
	{
		return BBJSONParser.JsonDecode(J(json)) as Dictionary<string, object>;
	}

	[Fact]
	public void PickupDropAndSetChangeItemsWithinTheirLimits()
	{
		// The pickup adds 5 gold. The drop names ' gold ' with qty '-2' yet still takes 2 away, so
		// the ID is matched once trimmed and the drop's sign does not add, leaving 5 - 2 = 3.
		character.applyTag(Tag("{'type':'pickup','value':{'gameID':'gold','qty':'5'}}"));
		character.applyTag(Tag("{'type':'drop','value':{'gameID':' gold ','qty':'-2'}}"));
		Assert.Equal(3, character.inventoryItemQuantity("gold"));

		// A max_ or min_ item bounds its item: picking up 20 with max_gold 10 leaves 10, and
		// setting hp to -4 with min_hp 1 leaves 1.
		character.setItem("max_gold", 10);
		character.pickupItem("gold", 20);
		Assert.Equal(10, character.inventoryItemQuantity("gold"));
		character.setItem("min_hp", 1);
		character.setItem("hp", -4);
		Assert.Equal(1, character.inventoryItemQuantity("hp"));

		// Both gem pickups carry tagID id2.4, so only the first applies (gem is 1), and the text
		// tag is not kept; of the three tags only one is added to the record.
		int recorded = character.archiveRepresentation().Count;
		character.applyTag(Tag("{'type':'pickup','tagID':'id2.4','value':{'gameID':'gem','qty':1}}"));
		character.applyTag(Tag("{'type':'pickup','tagID':'id2.4','value':{'gameID':'gem','qty':1}}"));
		character.applyTag(Tag("{'type':'text','value':'not a tag the character keeps'}"));
		Assert.Equal(1, character.inventoryItemQuantity("gem"));
		Assert.Equal(recorded + 1, character.archiveRepresentation().Count);
	}

	[Fact]
	public void EqualsAndIfStatementsComputeItems()
	{
		character.setItem("gold", 3);
		// With gold at 3 and the usual precedence, 3 * 2 + 1 = 7.
		character.applyTag(Tag("{'type':'equals','expression':'gold = gold * 2 + 1'}"));
		Assert.Equal(7, character.inventoryItemQuantity("gold"));

		// Gold is 7, so this if runs its then branch, two statements split by a newline: rich = 1
		// and score = 7 + 1 = 8. The next if fails and sets poor, and an equals with no assignment
		// changes nothing.
		character.applyTag(Tag("{'type':'ifStatement','if':'gold > 5','then':'rich = 1\\nscore = gold + 1','else':'poor = 1'}"));
		character.applyTag(Tag("{'type':'ifStatement','if':'gold > 100','then':'rich = 5','else':'poor = 1'}"));
		character.applyTag(Tag("{'type':'equals','expression':'no assignment here'}"));
		Assert.Equal(1, character.inventoryItemQuantity("rich"));
		Assert.Equal(8, character.inventoryItemQuantity("score"));
		Assert.Equal(1, character.inventoryItemQuantity("poor"));
	}

	[Fact]
	public void PickupConfigLivesInTheTempConfigUntilDropped()
	{
		// Counts each BBConfigDidUpdate posted from here on.
		Listener listener = Listener.Hear("BBConfigDidUpdate");
		character.applyTag(Tag("{'type':'pickupConfig','configKey':'mood','configValue':'dark'}"));
		Assert.Equal("dark", config.stringForKey("mood"));
		Assert.Equal(1, listener.Count("BBConfigDidUpdate"));

		// With false the character keeps the entry without putting it into the config, so hat
		// stays null until loadCharacterConfig(true) lays the character's config over the reset
		// temp config.
		character.applyTag(Tag("{'type':'pickupConfig','configKey':'hat','configValue':'red'}"), false);
		Assert.Null(config.stringForKey("hat"));
		config.resetTempConfig(false);              // a new section starts
		character.loadCharacterConfig(true);
		Assert.Equal("dark", config.stringForKey("mood"));
		Assert.Equal("red", config.stringForKey("hat"));

		character.applyTag(Tag("{'type':'dropConfig','configKey':'mood'}"));
		Assert.Null(config.stringForKey("mood"));
	}

	// a second book: no character is loaded when its section changes, and nothing is recorded or saved for it
	[Fact]
	public void ASectionChangeWithNoCharacterLoadedIsLeftAlone()
	{
		// EngineHost.exceptions gathers what is thrown while the two notifications are posted with
		// no character set.
		BBGameController.instance.character = null;
		EngineHost.Step();                                   // the game controller observes the section changes
		BBNotificationServer.instance.postNotification("BBCurrentSectionDidChangeInBook");
		BBNotificationServer.instance.postNotification("BBSectionDidChange");
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void TemporaryItemsArePurgedWhenATurnToIsTaken()
	{
		// The book's external data, found in docs under the book's name plus _external.data, lists
		// torch as a temporary item.
		File.WriteAllText(Path.Combine(docs, "sample_external.data"), J("{'sections':{'1':[]},'temporaryItems':['torch']}"));
		BBBookController books = Make<BBBookController>();
		books.book = new BBBook("sample");
		EngineHost.Step();
		character.pickupItem("torch", 1);
		character.pickupItem("key", 1);

		// Only torch, the listed temporary item, is cleared; key keeps its 1.
		BBNotificationServer.instance.postNotification("BBTurntoWasPressed");
		Assert.Equal(0, character.inventoryItemQuantity("torch"));
		Assert.Equal(1, character.inventoryItemQuantity("key"));
	}
}
