/*
 * These tests drive the game's scene frame by frame through EngineHost and check what the online
 * services receive or show. Each fact prepares its inputs first: a book through WriteBook, a feed
 * through Server, stored choices, or PlayerPrefs. It then starts the scene with StartScene and
 * plays with PlayBook or WaitForTitle, or calls a controller directly. Finally it asserts on
 * Analytics.recordedEvents, DBWorker items, SteamStandIn, visible texts or PlayerPrefs.
 * SteamStandIn and the recorded events are static, so they are cleared around every fact. Most
 * facts end with NoExceptions, so an error the scene logs also fails the fact.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DDBHelper;
using Steamworks;
using com.shephertz.app42.paas.sdk.csharp.storage;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Xunit;

// The platform and the online services (Steam, push, analytics, readers' choices, news), through the game's scene
// as the example builds it (example/Scene.cs) and the stand-ins of the services.
public class ServicesTests : EngineTest
{
	/// <summary>
	/// xUnit builds a new instance for every fact, so clearing the static Steam state and the
	/// recorded events here keeps achievements or events from an earlier fact out of this one's
	/// assertions.
	/// </summary>
	public ServicesTests()
	{
		SteamStandIn.Reset();
		Analytics.recordedEvents.Clear();
	}

	public override void Dispose()
	{
		base.Dispose();
		// This runs after base.Dispose, so a running Steam client set by one fact (clientRunning =
		// true) does not carry over into the next.
		SteamStandIn.Reset();
	}

	// the title shows (its fade-in done), then the player picks the book; section 1 is laid out
	static void PlayBook()
	{
		WaitForTitle();
		// Click returns false until the button can be clicked, so RunUntil keeps retrying it for
		// up to 10 seconds.
		Assert.True(EngineHost.RunUntil(() => EngineHost.Click(GameObject.Find("PlayButton")), 10));
		// Both the character and the current section must exist before section 1 counts as
		// started.
		Assert.True(EngineHost.RunUntil(() => BBGameController.instance.character != null && BBBookController.instance.currentSection != null, 10));
		EngineHost.Step(3);
	}

	static void WaitForTitle()
	{
		// The check uses alpha > 0.99 instead of == 1, so a fade that ends just short of 1 still
		// counts as shown.
		Assert.True(EngineHost.RunUntil(() => HubControl.instance != null && HubControl.instance.titleCanvasGroup.alpha > 0.99f, 10));
	}

	static void NoExceptions()
	{
		// If the check fails, its message lists every logged exception, one per line.
		Assert.True(EngineHost.exceptions.Count == 0, string.Join("\n", EngineHost.exceptions));
	}

	/// <summary>
	/// The game stores its own choices under this device ID, as the analytics test reads back.
	/// </summary>
	static string DeviceID { get { return SystemInfo.deviceUniqueIdentifier; } }

	// a choice stored by another reader's device
	static void StoreChoice(string table, string device, string arc, string branch)
	{
		// The item's keys are the device and "arc_branch", so reader-c below can hold one choice
		// at arc 3 and another at arc 5.
		DBObject item = new DBObject(device, arc + "_" + branch, false);
		item.SetString("DeviceID", device);
		item.SetString("Arc", arc);
		item.SetString("Branch", branch);
		// The callback is null, so the result of the put is ignored.
		DBWorker.Instance.PutItem(table, item, null);
	}

	/// <summary>
	/// The dial on the Statistics object, which the choiceStatistics chunks fill.
	/// </summary>
	static Dial StageDial { get { return GameObject.Find("Statistics").GetComponent<Dial>(); } }

	[Fact]
	public void ThePlatformPrefabFollowsTheConfigAndTheFrameRateIsCapped()
	{
		// Setting -1 first means the assertion on 30 can pass only if the scene itself sets the
		// cap.
		Application.targetFrameRate = -1;
		StartScene();
		EngineHost.Step(3);
		Assert.Equal(30, Application.targetFrameRate);
		SteamManager steam = UnityEngine.Object.FindObjectOfType<SteamManager>();
		Assert.NotNull(steam);                                                    // config "steamworksIsAvailable" YES
		Assert.StartsWith("_SCENE_CONTROL", steam.transform.parent.name);

		NewScene();
		StartScene();
		// The config entry is set after StartScene but before any frame runs, so the platform
		// prefab is never made in this second scene.
		BBConfigManager.instance.addGameConfigEntryForKey("NO", "steamworksIsAvailable", false);
		EngineHost.Step(3);
		Assert.Null(UnityEngine.Object.FindObjectOfType<SteamManager>());
		Assert.NotNull(BBSteamController.instance);
		Assert.False(BBSteamController.instance.steamIsAvailable);

		EngineHost.UnloadScene();                                                 // the controllers outlive a scene load
		Assert.NotNull(BBConfigManager.instance);
		Assert.NotNull(BBSteamController.instance);
		// Scene objects such as the Canvas are gone, while the two controllers above remain.
		Assert.Null(GameObject.Find("Canvas"));
		NoExceptions();
	}

	[Fact]
	public void AnAnalyticsChunkRecordsTheEventAndWritesTheChoice()
	{
		// The value parses as event "LevelFinished" with Arc = 3 and Branch = 1, and "=Job42"
		// names the table "ChoicesJob42" that the choice is written to.
		WriteBook("'1':[{'type':'analytics','value':'LevelFinished.Arc3.Branch1.Game0=Job42'},{'type':'text','value':'Done'}]");
		StartScene();
		PlayBook();

		// Assert.Single also proves that the chunk is recorded only once.
		KeyValuePair<string, Dictionary<string, object>> sent = Assert.Single(Analytics.recordedEvents);
		Assert.Equal("LevelFinished", sent.Key);
		Assert.Equal(3, sent.Value["Arc"]);
		Assert.Equal(1, sent.Value["Branch"]);
		DBObject stored = null;
		// The next assertion holds only if GetItem has already called back by the time it returns.
		DBWorker.Instance.GetItem("ChoicesJob42", DeviceID, "3_1", (item, e) => stored = item);
		Assert.NotNull(stored);
		// ArcBranch repeats the item's range key, "3_1".
		Assert.Equal(new[] { DeviceID, "3", "1", "3_1" }, new[] { stored.GetString("DeviceID"), stored.GetString("Arc"), stored.GetString("Branch"), stored.GetString("ArcBranch") });
		// The current time in Unix seconds; the range accepts a write up to 60 s earlier and 1 s
		// later.
		double now = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		Assert.InRange(stored.GetNumber("Date"), now - 60, now + 1);               // when the level was finished
		NoExceptions();
	}

	[Fact]
	public void TheDialShowsTheShareCountedFromStoredChoices()
	{
		// The table holds three readers at arc 3 (branches 1, 2, 2) and one at arc 5. The book's
		// own analytics chunk adds this device at 3_1. That makes 4 at arc 3, of which 2 are at
		// branch 1, so the share is 0.5.
		StoreChoice("ChoicesJob43", "reader-a", "3", "1");
		StoreChoice("ChoicesJob43", "reader-b", "3", "2");
		StoreChoice("ChoicesJob43", "reader-c", "3", "2");
		StoreChoice("ChoicesJob43", "reader-c", "5", "1");
		WriteBook("'1':[{'type':'analytics','value':'LevelFinished.Arc3.Branch1.Game0=Job43'},{'type':'statistics','toggleON':true},"
			+ "{'type':'choiceStatistics','value':'LevelFinished.Arc3.Branch1.Game0=Job43'}]");
		StartScene();
		PlayBook();
		// 2.5 seconds leaves time for the dial to animate.
		EngineHost.RunFor(2.5f);

		Assert.Contains("You and 50% of players have ended up here.", EngineHost.VisibleTexts());   // 2 of the 4 at arc 3
		Assert.Equal(0.5f, StageDial.value, 3);
		// DeltaAngle compares the angle modulo 360, so a reading of 360 or -0 still counts as 0.
		Assert.Equal(0f, Mathf.DeltaAngle(0, StageDial.needle.rectTransform.eulerAngles.z), 1);    // halfway from 90 to -90
		NoExceptions();
	}

	// a section posts the notification; the story is frozen (no choice answers, no autosave) until the panel's Close
	[Fact]
	public void TheAnalyticsSummaryPanelFreezesTheStoryUntilItsCloseButton()
	{
		// The "On" choice leads to section 2, which posts the notification, and its "Further"
		// choice leads on to section 3.
		WriteBook("'1':[{'type':'text','value':'a'},{'type':'turnto','value':{'link':'On','sectionID':'2'}}]," +
			"'2':[{'type':'notification','value':'TriggerAnalyticsSummaryPanel'},{'type':'turnto','value':{'link':'Further','sectionID':'3'}}],'3':[{'type':'text','value':'c'}]");
		StartScene();
		PlayBook();
		// The listener is registered after PlayBook, so only notifications from the choice onward
		// are heard.
		ServiceListener listener = ServiceListener.Hear("FreezeMainContent", "UnfreezeMainContent");
		Assert.True(EngineHost.RunUntil(() => EngineHost.Click(ChoiceButton("On")), 3));
		EngineHost.RunFor(1);

		Assert.Equal(new[] { "FreezeMainContent" }, listener.heard);
		Transform content = GameObject.Find("AnalyticsSummary").transform.Find("Content");
		// The panel lays out a text, a space, a loading indicator and the Close button, in that
		// order.
		Assert.Equal(new[] { "Text(Clone)", "Space(Clone)", "Loading(Clone)", "Button(Clone)" }, Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).name));
		Assert.Contains("Checking subscription status. Hang on while I look this up...", EngineHost.VisibleTexts());
		// While frozen, the choice under the panel cannot be clicked.
		Assert.False(EngineHost.Click(ChoiceButton("Further")));
		string save = Path.Combine(docs, "saves", "autosave.sample.json");
		// The autosave is deleted, so its reappearance below proves that autosaving resumes only
		// after the unfreeze.
		File.Delete(save);

		Button close = content.GetComponentInChildren<Button>();
		Assert.Equal("Close", close.GetComponentInChildren<Text>().text);
		Assert.True(EngineHost.Click(close.gameObject));
		EngineHost.RunFor(1);
		Assert.Equal(new[] { "FreezeMainContent", "UnfreezeMainContent" }, listener.heard);
		// Close empties the panel's content, leaving no children.
		Assert.Equal(0, content.childCount);
		Assert.DoesNotContain("Close", EngineHost.VisibleTexts());
		Assert.True(EngineHost.Click(ChoiceButton("Further")));
		Assert.True(EngineHost.RunUntil(() => File.Exists(save), 2));
		Assert.Equal(3, Layout.currentSectionID);

		bool done = false;
		// makeNewDial is called directly on the emptied panel, and its callback runs once the dial
		// is done, within 2 seconds.
		AnalyticsSummaryPanel.instance.makeNewDial(0.25f, () => done = true);
		EngineHost.RunFor(2);
		Assert.True(done);
		Assert.Equal(0.25f, content.GetComponentInChildren<Dial>().value, 3);
		NoExceptions();
	}

	static GameObject ChoiceButton(string label)
	{
		// Returns the first Button whose child Text equals the label, or null if none matches.
		return UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.GetComponentInChildren<Text>()?.text == label)?.gameObject;
	}

	// the device record is one App42 document; saving the record again updates it
	[Fact]
	public void SavingTheDeviceRecordUpdatesItsDocument()
	{
		Make<BBNotificationServer>();
		// The storage service is started on "feardb" before the controller is made.
		CloudServices.startStorageService("feardb");
		CloudController cloud = Make<CloudController>();
		// Forcing this to true lets getDeviceRecord and both saves reach storage.
		cloud.internetIsAvailable = true;
		cloud.getDeviceRecord();
		cloud.setUserAttribute("name", "Ann");
		cloud.saveUserRecord();
		cloud.setUserAttribute("name", "Bo");
		cloud.saveUserRecord();

		List<string> records = new List<string>();
		// Every document in device_records is read. A single one holding "Bo" shows that the
		// second save updated the first document.
		CloudServices.getAllJSON("device_records", callback => records.AddRange(((Storage)callback.responseObject).GetJsonDocList().Select(d => d.GetJsonDoc())));
		Assert.Single(records);
		Assert.Contains("\"name\":\"Bo\"", records[0]);
		NoExceptions();
	}

	[Fact]
	public void TheBulletinShowsTheFeedWithNewBadgesAndPostsALinksGameCommand()
	{
		BookServer server = Server(out string folder);
		Directory.CreateDirectory(Path.Combine(folder, "news"));
		// Both items are dated before today and no bulletinLastSeen is set, so both carry a "new"
		// badge and the badge count reads "2".
		File.WriteAllText(Path.Combine(folder, "news", "feed.json"), J("{'maxentries':'10','news':["
			+ "{'date':'" + Day(-1) + "','message':'Episode two is out','link':{'gamecommand':'Pong episode2'}},"
			+ "{'date':'" + Day(-3) + "','message':'Read the blog','link':'http://127.0.0.1/blog'}]}"));
		StartScene(server);
		// The gamecommand "Pong episode2" arrives as notification "Pong" with the argument
		// "episode2".
		Listener listener = Listener.Hear("Pong");
		Bulletin bulletin = UnityEngine.Object.FindObjectOfType<Bulletin>();
		Assert.True(EngineHost.RunUntil(() => bulletin.GetComponent<CanvasGroup>().interactable, 10));   // new items: it shows itself

		List<string> texts = EngineHost.VisibleTexts();
		Assert.Contains("Episode two is out", texts);
		Assert.Contains("Read the blog", texts);
		Assert.Equal(2, texts.Count(t => t == "new"));
		Assert.Equal("2", GameObject.Find("NewsBadge").GetComponentInChildren<Text>().text);

		// A plain string link is opened as a URL, while the gamecommand link posts its
		// notification, hides the bulletin and removes the badge.
		Assert.True(EngineHost.Click(Link(bulletin, "Read the blog")));
		Assert.Equal(new[] { "http://127.0.0.1/blog" }, EngineHost.openedURLs);
		Assert.True(EngineHost.Click(Link(bulletin, "Episode two is out")));
		EngineHost.RunFor(1);
		Assert.Equal(new[] { "Pong" }, listener.heard);
		Assert.Equal("episode2", listener.lastArgument);
		Assert.Equal(0, bulletin.GetComponent<CanvasGroup>().alpha);
		// GameObject.Find returns null here, and Unity's bool conversion turns null into false.
		Assert.False(GameObject.Find("NewsBadge"));
		// bulletinLastSeen takes the newest item's date, Day(-1).
		Assert.Equal(Day(-1), PlayerPrefs.GetString("bulletinLastSeen"));
		NoExceptions();
	}

	// the link button of the news item with that message
	static GameObject Link(Bulletin bulletin, string message)
	{
		// Each item has a Text named Message, and its Link sits under the same parent.
		foreach (Text text in bulletin.GetComponentsInChildren<Text>())
			if (text.name == "Message" && text.text == message) return text.transform.parent.Find("Link").gameObject;
		return null;
	}

	/// <summary>
	/// A local date shifted by the given days, with no time part. For example, Day(-1) gives
	/// yesterday as "yyyy-MM-dd", the form the feed and bulletinLastSeen use.
	/// </summary>
	static string Day(int days) { return DateTime.Now.Date.AddDays(days).ToString("yyyy-MM-dd"); }

	[Fact]
	public void WithoutASteamClientTheGameGoesOn()
	{
		WriteBook("'1':[{'type':'text','value':'Once upon a time'}]");
		StartScene();
		EngineHost.Step(3);
		Assert.False(SteamManager.Initialized);
		Assert.False(BBSteamController.instance.steamIsAvailable);
		// Without a client, gainAchievement stores nothing and does not stop the story.
		BBSteamController.gainAchievement("ACH_LANTERN_LIT");
		PlayBook();
		EngineHost.RunFor(6);

		Assert.Empty(SteamStandIn.storedAchievements);
		Assert.Equal(1, Layout.currentSectionID);
		NoExceptions();
	}

	[Fact]
	public void WithASteamClientAnAchievementIsSetAndStored()
	{
		// With a running client and an app ID set, SteamManager initializes.
		SteamStandIn.clientRunning = true;
		SteamStandIn.appID = 480;
		StartScene();
		WaitForTitle();
		Assert.True(SteamManager.Initialized);
		Assert.True(BBSteamController.instance.steamIsAvailable);
		EngineHost.Step(2);                                                       // stats received
		BBSteamController.gainAchievement("ACH_LANTERN_LIT");
		// The achievement is not stored at once, only on the timed store after 6 seconds.
		Assert.Empty(SteamStandIn.storedAchievements);
		EngineHost.RunFor(6);                                                     // stored every 5 s, on idle

		Assert.Equal(new[] { "ACH_LANTERN_LIT" }, SteamStandIn.storedAchievements);
		NoExceptions();
	}

	[Fact]
	public void APushCarryingABookStartsThatBook()
	{
		WriteBook("'1':[{'type':'text','value':'Once upon a time'}]");
		StartScene();
		WaitForTitle();
		// The last argument is false here, while the next fact passes true for the case it names.
		Assert.True(OneSignal.DeliverNotification("A story is waiting", new Dictionary<string, object> { { "book", Scene.bookID } }, false));

		Assert.True(EngineHost.RunUntil(() => BBGameController.instance.character != null && BBBookController.instance.currentSection != null, 10));
		Assert.Equal(1, Layout.currentSectionID);
		NoExceptions();
	}

	// rules

	[Fact]
	public void APushWhileTheGameIsInFrontOrWithoutABookStartsNothing()
	{
		WriteBook("'1':[{'type':'text','value':'Once upon a time'}]");
		StartScene();
		WaitForTitle();
		// These three pushes come while in front, with no book key, and with null data, and none
		// of them may start the book.
		OneSignal.DeliverNotification("A story is waiting", new Dictionary<string, object> { { "book", Scene.bookID } }, true);
		OneSignal.DeliverNotification("News", new Dictionary<string, object>(), false);
		OneSignal.DeliverNotification("News", null, false);
		EngineHost.RunFor(4);

		Assert.Null(BBBookController.instance.currentSection);
		// The title stays fully shown.
		Assert.Equal(1, HubControl.instance.titleCanvasGroup.alpha);
	}

	[Fact]
	public void AnEventIsRecordedOnceAndOnlyALevelWithArcAndBranchIsWritten()
	{
		// "Opened.Chapter1" appears twice, and the LevelFinished event has an arc but no branch.
		WriteBook("'1':[{'type':'analytics','value':'Opened.Chapter1'},{'type':'analytics','value':'LevelFinished.Arc7.Game0=Rules'},"
			+ "{'type':'analytics','value':'Opened.Chapter1'},{'type':'text','value':'Done'}]");
		StartScene();
		PlayBook();

		// The repeated "Opened" is not recorded again.
		Assert.Equal(new[] { "Opened", "LevelFinished" }, Analytics.recordedEvents.Select(e => e.Key));
		Assert.Equal(1, Analytics.recordedEvents[0].Value["Chapter"]);
		// Starting at -1 means the check fails if the callback never runs.
		int scanned = -1;
		// Counting Arc = 7 in ChoicesRules gives 0, because a level without a branch writes no
		// choice.
		DBWorker.Instance.QueryCount("ChoicesRules", "Arc-index", "Arc", "7", "Branch", "", (s, c, e) => scanned = s, false);
		Assert.Equal(0, scanned);
	}

	[Fact]
	public void TheDialsPercentagesWithZeroCountsAndGivenValues()
	{
		StartScene();
		WaitForTitle();
		Dial dial = StageDial;
		// Builds a choiceStatistics chunk whose sentence has "(%)" replaced by the percentage.
		Dictionary<string, object> Chunk(string value) { return new Dictionary<string, object> { { "type", "choiceStatistics" }, { "value", value }, { "sentence", "(%)% chose this." } }; }

		// No book is played here, so this is the only choice at arc 2: 0 of 1 reader took branch
		// 1, which gives 0%.
		StoreChoice("ChoicesZero", "reader-a", "2", "2");
		MercuryMouseActions.doChunk("choiceStatistics", Chunk("LevelFinished.Arc2.Branch1.Game0=Zero"));   // none of 1 chose it
		EngineHost.RunFor(2.5f);
		Assert.Equal("0% chose this.", dial.text.text);
		Assert.Equal(0f, dial.value);

		// Arc 9 has no entries, so 0 of 0 must not print NaN and the dial stays at 0.
		MercuryMouseActions.doChunk("choiceStatistics", Chunk("LevelFinished.Arc9.Branch1.Game0=Zero"));   // nobody has reached it yet
		EngineHost.RunFor(2.5f);
		Assert.DoesNotContain("NaN", dial.text.text);
		Assert.Equal(0f, dial.value);

		// A plain number is used as the share directly, so the text reads "25%" at once and the
		// dial reaches 0.25 after its animation.
		MercuryMouseActions.doChunk("choiceStatistics", Chunk("0.25"));                                   // a share given by the book
		Assert.Equal("25% chose this.", dial.text.text);
		EngineHost.RunFor(2.5f);
		Assert.Equal(0.25f, dial.value, 3);
		NoExceptions();
	}

	[Fact]
	public void TheFeedKeepsItsGroupsDatesAndLimitAndMarksOnlyUnseenItemsNew()
	{
		BookServer server = Server(out string folder);
		Directory.CreateDirectory(Path.Combine(folder, "news"));
		// With maxentries 4, only four items show. The others are left out by their future date,
		// unreadable date, blank message, group or excluded group, and "Over the limit" comes
		// after the four.
		File.WriteAllText(Path.Combine(folder, "news", "feed.json"), J("{'maxentries':'4','news':["
			+ "{'date':'" + Day(30) + "','message':'Not yet'},"
			+ "{'date':'someday','message':'No date'},"
			+ "{'date':'" + Day(-1) + "','message':' '},"
			+ "{'date':'" + Day(-2) + "','message':'For desktops','group':'desk'},"
			+ "{'date':'" + Day(-3) + "','message':'For phones','group':'mobile'},"
			+ "{'date':'" + Day(-4) + "','message':'Not for desktops','excludegroup':'desktop'},"
			+ "{'date':'" + Day(-5) + "','message':'Not for phones','excludegroup':'mobile','group':' '},"
			+ "{'date':'" + Day(-6) + "','message':'Already seen'},"
			+ "{'date':'" + Day(-7) + "','message':'Also seen'},"
			+ "{'date':'" + Day(-8) + "','message':'Over the limit'}]}"));
		// Items newer than Day(-6) are new: Day(-2) and Day(-5), which gives the badge "2". The
		// item dated exactly Day(-6) is not new.
		PlayerPrefs.SetString("bulletinLastSeen", Day(-6));
		StartScene(server);
		Bulletin bulletin = UnityEngine.Object.FindObjectOfType<Bulletin>();
		Assert.True(EngineHost.RunUntil(() => bulletin.GetComponent<CanvasGroup>().alpha == 1, 10));

		Transform content = bulletin.templateObject.transform.parent;
		// Only active children are kept as shown items.
		List<Transform> items = Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i)).Where(t => t.gameObject.activeSelf).ToList();
		Assert.Equal(new[] { "For desktops", "Not for phones", "Already seen", "Also seen" }, items.Select(t => t.Find("Message").GetComponent<Text>().text));
		Assert.Equal(new[] { true, true, false, false }, items.Select(t => t.Find("NewBadge").gameObject.activeSelf));
		// The date appears in the device culture's short date form.
		Assert.Equal(DateTime.Now.Date.AddDays(-2).ToShortDateString(), items[0].Find("Date").GetComponent<Text>().text);
		Assert.Equal("2", GameObject.Find("NewsBadge").GetComponentInChildren<Text>().text);
		NoExceptions();
	}

	[Fact]
	public void SeenNewsDoesNotShowItselfAgainUntilDaysHavePassed()
	{
		BookServer server = Server(out string folder);
		Directory.CreateDirectory(Path.Combine(folder, "news"));
		File.WriteAllText(Path.Combine(folder, "news", "feed.json"), J("{'maxentries':'10','news':[{'date':'" + Day(-2) + "','message':'Old news'}]}"));
		PlayerPrefs.SetString("bulletinLastSeen", Day(-2));
		// The only item has been seen and the bulletin was open 3 days ago, so it stays hidden.
		PlayerPrefs.SetString("bulletinLastOpen", DateTime.Now.AddDays(-3).ToLongDateString());
		PlayerPrefs.Save();
		StartScene(server);
		Bulletin bulletin = UnityEngine.Object.FindObjectOfType<Bulletin>();
		EngineHost.RunFor(3);
		Assert.Equal(0, bulletin.GetComponent<CanvasGroup>().alpha);
		Assert.False(GameObject.Find("NewsBadge"));

		NewScene();
		// This is set after NewScene and before the next StartScene reads it.
		PlayerPrefs.SetString("bulletinLastOpen", DateTime.Now.AddDays(-8).ToLongDateString());   // a week and more since it was open
		StartScene(server);
		bulletin = UnityEngine.Object.FindObjectOfType<Bulletin>();
		Assert.True(EngineHost.RunUntil(() => bulletin.GetComponent<CanvasGroup>().alpha == 1, 10));
		NoExceptions();
	}
}

// Observer of the notifications these tests wait for.
public class ServiceListener : MonoBehaviour
{
	/// <summary>
	/// Notification names in the order they arrived.
	/// </summary>
	public List<string> heard = new List<string>();

	public static ServiceListener Hear(params string[] names)
	{
		ServiceListener listener = new GameObject("ServiceListener").AddComponent<ServiceListener>();
		// The methods below carry the notification names, so each posted notification appends its
		// own name.
		foreach (string name in names) BBNotificationServer.instance.addObserver(listener.gameObject, name);
		return listener;
	}

	void FreezeMainContent() { heard.Add("FreezeMainContent"); }
	void UnfreezeMainContent() { heard.Add("UnfreezeMainContent"); }
}
